/*
 * Defines a sqlite-net table row for a formula group; identifier is the unique primary key.
 */
using SQLite;

namespace ELLEDEX.DAL.Entity
{
    public class FormulaGroupTable
    {
        [PrimaryKey]
        [Unique]
        public string identifier { get; set; }
        public string name { get; set; }
        public int groupindex { get; set; }
        public int type { get; set; }
    }
}
