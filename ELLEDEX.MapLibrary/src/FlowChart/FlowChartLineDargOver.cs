/*
 * Base drag-over hit test for a flow-chart line that keeps the line, map and drag rectangle. The
 * virtual DragMove here always reports a bare point with no node target.
 */
using System.Windows;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Line.Drag;
using ELLEDEX.MapLibrary.Map;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartLineDargOver
    {
        protected MindLine line;
        protected MindMap map;
        protected Rect dragRect = Rect.Empty;

        public FlowChartLineDargOver(MindLine _line, MindMap _map, Rect _dragRect)
        {
            this.line = _line;
            this.map = _map;
            this.dragRect = _dragRect;
        }

        public virtual DargOverData DragMove(Point ptNow, string strFrom = null)
        {
            var newDragOver = new DargOverData(ptNow);
            return newDragOver;
        }
    }
}
