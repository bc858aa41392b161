/*
 * Holds one picker entry: fill and border brushes, or a flag marking the clear or more entry.
 */
using System.Windows.Media;

namespace RensaTro.Data.Setting
{
    public class ColorPickerItem
    {
        public bool IsMoreItem { get; set; }

        public bool IsClearItem { get; set; }
        public SolidColorBrush ContentBrush { get; set; }

        public SolidColorBrush BorderBrush { get; set; }
    }
}
