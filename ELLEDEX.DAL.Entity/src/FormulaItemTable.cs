/*
 * Defines a sqlite-net table row for a formula item; identifier is the unique primary key.
 */
using SQLite;

namespace ELLEDEX.DAL.Entity
{
    public class FormulaItemTable
    {
        [PrimaryKey]
        [Unique]
        public string identifier { get; set; }
        public string groupIdentifier { get; set; }
        public string key { get; set; }
        public int itemindex { get; set; }
    }
}
