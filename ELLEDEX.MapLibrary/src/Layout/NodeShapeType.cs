/*
 * Node shape kinds, with None as the zero and default value.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Map;
using System.Windows;

namespace ELLEDEX.MapLibrary.Layout
{
    public enum NodeShapeType
    {
        None,
        Circle,
        Oval
    }
}
