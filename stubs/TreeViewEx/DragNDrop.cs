// Stand-in for the TreeViewEx library's System.Windows.Controls.DragNDrop: TreeNodeBase, the base of
// tree items that TreeViewEx lets the user rename, expand and drag, and DragContent, the dragged items.
using System.Collections.Generic;

namespace System.Windows.Controls.DragNDrop
{
    public class TreeNodeBase
    {
        public string Name { get; set; }

        public bool IsExpanded { get; set; }

        public bool AllowDrag { get; set; }

        public bool AllowDrop { get; set; }

        public bool AllowInsert { get; set; }

        /// <summary>
        /// Dragged items dropped onto this item.
        /// </summary>
        public virtual void OnDrop(object obj)
        {
        }

        /// <summary>
        /// Dragged items inserted among this item's children at index.
        /// </summary>
        public virtual void OnInsert(int index, object obj)
        {
        }

        /// <summary>
        /// Dragged items inserted at index among the tree's top-level items, next to this one.
        /// </summary>
        public virtual void OnTopInsert(int index, object obj)
        {
        }
    }

    public class DragContent
    {
        public DragContent(IEnumerable<object> items)
        {
            Items = items;
        }

        public IEnumerable<object> Items { get; }
    }
}
