using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Controls
{
    /// <summary>
    /// The tabs of the open maps above the canvas. Each tab's Tag holds its file node; a change of
    /// the tab order raises ItemChanged so the owner can read the order back.
    /// </summary>
    public class MindTabControl : TabControl
    {
        public delegate void ItemChangedHandle();

        public event ItemChangedHandle ItemChanged;

        public void SetTabItems(List<MindTabItem> tabItems)
        {
            Items.Clear();
            tabItems.ForEach(item => Items.Add(item));
        }

        public void MoveItemToFirst(MindTabItem tabItem)
        {
            Items.Remove(tabItem);
            Items.Insert(0, tabItem);
            ItemChanged?.Invoke();
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }

    public class MindTabItem : TabItem
    {
    }
}
