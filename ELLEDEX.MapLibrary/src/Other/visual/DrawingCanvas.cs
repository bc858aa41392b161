using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Other.visual
{
    /// <summary>
    /// A canvas that shows drawing visuals as its own visual children (the print preview page).
    /// </summary>
    public class DrawingCanvas : Canvas
    {
        private readonly List<Visual> visuals = new List<Visual>();

        protected override int VisualChildrenCount => visuals.Count;

        protected override Visual GetVisualChild(int index) => visuals[index];

        public void AddVisual(DrawingVisual visual)
        {
            visuals.Add(visual);
            AddVisualChild(visual);
            AddLogicalChild(visual);
        }
    }
}
