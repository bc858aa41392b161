/*
 * Adds nothing to DrawingVisual beyond a parameterless constructor.
 */
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Visualize
{
    public class MindVisual : DrawingVisual
    {
        public MindVisual()
        {
        }
    }
}
