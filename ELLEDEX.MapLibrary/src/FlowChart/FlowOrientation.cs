/*
 * Enumerates four orientations, one per side, numbered implicitly from Right as zero.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Visualize;
using System.Windows;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public enum FlowOrientation
    {
        Right,
        Left,
        Top,
        Bottom
    }
}
