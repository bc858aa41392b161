/*
 * Three FoldBtnPosition values; Left is zero and therefore the default.
 */
namespace ELLEDEX.MapLibrary.Node
{
    public enum FoldBtnPosition
    {
        Left,
        Right,
        Bottom
    }
}
