/*
 * Edge, corner and selection-side positions; Unknown is zero, the default value.
 */
namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public enum CaptureArea
    {
        Unknown = 0, Left, Right, Top, Bottom, LeftTop, LeftBottom, RightTop, RightBottom,SelectTop,SelectBottom,SelectLeft,SelectRight,
    }
}
