/*
 * Each color kind has an explicit value, and the declaration order differs from the numeric order.
 */
namespace RensaTro.View.RightView
{
    public enum ColorType
    {
        Foreground = 0,
        Background = 3,
        CellBackground = 1,
        CellBorderColor = 2,
    }
}
