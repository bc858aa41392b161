/*
 * A base drag-over handler that keeps a line, its map and the drag rectangle; DragMove only wraps
 * the current point in a DargOverData, and derived classes may override it.
 */
using System.Windows;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Line.Drag;
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.MapLibrary.Line
{
    public class LineDargOver
    {
        protected MindLine line;
        protected MindMap map;
        protected Rect dragRect = Rect.Empty;

        public LineDargOver(MindLine _line, MindMap _map, Rect _dragRect)
        {
            line = _line;
            map = _map;
            dragRect = _dragRect;
        }

        public virtual DargOverData DragMove(Point ptNow, string strFrom = null)
        {
            var data = new DargOverData(ptNow);
            return data;
        }
    }
}
