/*
 * Defines a sqlite-net table row holding name and type, keyed by unique identifier.
 */
using SQLite;

namespace ELLEDEX.DAL.Entity
{
    public class RecycleTable
    {
        [Unique]
        [PrimaryKey]
        public string identifier { get; set; }
        public string name { get; set; }
        public int type { get; set; }
    }
}
