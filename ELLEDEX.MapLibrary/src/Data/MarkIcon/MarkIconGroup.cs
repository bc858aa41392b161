/*
 * Holds one named group of mark icons: the plist keys of its entries in ContentsKey and the items
 * built from them in Items; the list constructor copies items and ignores null.
 */
using System.Collections.Generic;

namespace ELLEDEX.MapLibrary.Data.MarkIcon
{
    public class MarkIconGroup
    {
        public string Name { get; set; }
        public List<MarkIconItem> Items { get; set; } = new List<MarkIconItem>();
        public List<string> ContentsKey { get; set; } = new List<string>();

        public MarkIconGroup(string name)
        {
            Name = name;
        }
        public MarkIconGroup(string name, List<MarkIconItem> items)
        {
            Name = name;
            if (items != null)
            {
                Items.AddRange(items);
            }
        }
    }
}
