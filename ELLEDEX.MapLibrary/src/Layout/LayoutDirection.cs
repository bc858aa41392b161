/*
 * Four layout directions, numbered implicitly with Left as zero.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    public enum LayoutDirection
    {
        Left,
        Right,
        Up,
        Down
    }
}
