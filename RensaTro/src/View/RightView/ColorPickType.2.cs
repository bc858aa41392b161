/*
 * Enumerates seven color-pick targets, from Text through TableText.
 */
namespace RensaTro.View.RightView
{
    public enum ColorPickType
    {
        Text,
        Back,
        Border,
        NodeLine,
        Line,
        MapBack,
        TableText
    }
}
