/*
 * Declares an empty class with only a parameterless constructor and no state.
 */
namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class TableUtils
    {
        public TableUtils()
        { }
    }
}
