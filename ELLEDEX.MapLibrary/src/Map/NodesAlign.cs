/*
 * Declares NodesPosAlign, six alignment modes split three and three by V_ and H_ prefixes, and
 * NodesSpace, two equal-spacing modes split the same way.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using System.Windows;

namespace ELLEDEX.MapLibrary.Map
{
    public enum NodesPosAlign
    {
        V_Left,
        V_Middle,
        V_Right,
        H_Top,
        H_Middle,
        H_Bottom
    }

    public enum NodesSpace
    {
        H_Same,
        V_Same
    }
}
