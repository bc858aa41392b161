/*
 * Enumerates None plus four sides, with None first so it is the default.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    public enum DirectionInParent
    {
        None,
        Left,
        Top,
        Right,
        Bottom
    }
}
