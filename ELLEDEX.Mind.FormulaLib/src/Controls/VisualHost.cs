/*
 * A Canvas whose visual children come from the Visuals list instead of Children, so plain Visual
 * objects can be rendered and hit-tested. Visuals must be assigned before any child is added or
 * WPF walks the tree.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    internal class VisualHost : Canvas
    {
        public List<Visual> Visuals { get; set; }

        protected override int VisualChildrenCount
        {
            get { return Visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= Visuals.Count)
            {
                throw new System.ArgumentOutOfRangeException();
            }

            return Visuals[index];
        }

        public void AddVisual(Visual visual)
        {
            // A visual that is already in the list is ignored, so it is never parented twice.
            if (!Visuals.Contains(visual))
            {
                Visuals.Add(visual);
                this.AddVisualChild(visual);
                this.AddLogicalChild(visual);
            }
        }

        public void RemoveVisual(Visual visual)
        {
            Visuals.Remove(visual);
            this.RemoveVisualChild(visual);
            this.RemoveLogicalChild(visual);
        }
    }
}
