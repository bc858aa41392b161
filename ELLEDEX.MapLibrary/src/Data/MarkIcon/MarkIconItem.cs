/*
 * Holds one mark icon's shape, its fill brush and the name of its group.
 */
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Data.MarkIcon
{
    public class MarkIconItem
    {
        public string GroupID { get; set; }
        public Geometry Geometry { get; set; }
        public Brush FillBrush { get; set; }

        public MarkIconItem()
        { }
    }
}
