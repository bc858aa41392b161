/*
 * Selectable line parts, with None as zero and two control points.
 */
namespace ELLEDEX.MapLibrary.Line
{
    public enum LineSelectType
    {
        None,
        Start,
        End,
        Middle,
        CtrlP1,
        CtrlP2,
    }
}
