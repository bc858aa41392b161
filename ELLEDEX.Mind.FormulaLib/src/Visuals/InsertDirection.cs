/*
 * Four insert sides numbered 1 to 4; None is zero, the default.
 */
namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public enum InsertDirection
    {
        None = 0,
        Top = 1, Bottom, Left, Right
    }
}
