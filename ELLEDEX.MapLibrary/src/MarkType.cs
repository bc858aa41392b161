/*
 * Two mark kinds with explicit values, Line zero and Arrow one.
 */
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Visualize;
using System.Windows;

namespace ELLEDEX.MapLibrary
{
    public enum MarkType
    {
        Line = 0,
        Arrow = 1
    }
}
