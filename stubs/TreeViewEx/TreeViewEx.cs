// Stand-in for the TreeViewEx library's TreeViewEx: a tree with multi-selection (click, Ctrl, Shift),
// OnSelecting before a user selection changes, inline renaming, item events, and drag and drop of
// TreeNodeBase items.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.DragNDrop;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class TreeViewEx : TreeView
    {
        private static readonly Brush SelectedBrush = new SolidColorBrush(Color.FromArgb(0x40, 0x33, 0x99, 0xFF));
        private object _anchor;
        private TreeViewExItem _editItem;
        private EditAdorner _editAdorner;

        public delegate void TreeViewItemEvent(TreeViewExItem item);

        public event TreeViewItemEvent ItemEndEdting;
        public event TreeViewItemEvent ItemChanged;
        public event TreeViewItemEvent ItemExpandChanged;
        public event TreeViewItemEvent ItemEnter;
        public event TreeViewItemEvent ItemLeave;
        public event EventHandler<SelectionChangedCancelEventArgs> OnSelecting;
        public event ScrollChangedEventHandler ScrollChangedEvent;

        public TreeViewEx()
        {
            AllowDrop = true;
            SelectedItems.CollectionChanged += (s, e) => { foreach (var item in GetTreeViewAllItems()) UpdateVisual(item); };
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => ScrollChangedEvent?.Invoke(this, e)));
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        public bool onEditing => _editItem != null;

        public double ScrollPositionX => ScrollViewer?.HorizontalOffset ?? 0;

        private ScrollViewer ScrollViewer => TreeViewExItem.FindChild<ScrollViewer>(this);

        protected override DependencyObject GetContainerForItemOverride() => new TreeViewExItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewExItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            TreeViewExItem.Prepare(element, item);
        }

        /// <summary>
        /// Selects exactly these items without raising OnSelecting.
        /// </summary>
        public void SelectItems(System.Collections.IEnumerable items)
        {
            SelectedItems.Clear();
            foreach (var item in items)
                SelectedItems.Add(item);
        }

        public TreeViewExItem GetTreeViewExItem(Point point)
        {
            var hit = InputHitTest(point) as DependencyObject;
            while (hit != null && !(hit is TreeViewExItem))
                hit = hit is Visual ? VisualTreeHelper.GetParent(hit) : LogicalTreeHelper.GetParent(hit);
            return hit as TreeViewExItem;
        }

        public TreeViewExItem GetTreeViewItemFor(object item)
        {
            return GetTreeViewAllItems().FirstOrDefault(container => Equals(ItemOf(container), item));
        }

        /// <summary>
        /// Every item container generated so far, parents before their children.
        /// </summary>
        public List<TreeViewExItem> GetTreeViewAllItems()
        {
            var result = new List<TreeViewExItem>();
            Collect(this, result);
            return result;
        }

        private static void Collect(ItemsControl parent, List<TreeViewExItem> result)
        {
            foreach (var item in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewExItem container)
                {
                    result.Add(container);
                    Collect(container, result);
                }
            }
        }

        public void clearRightItem()
        {
            foreach (var item in GetTreeViewAllItems())
                item.IsRightClick = false;
        }

        public void ScrollToBottom()
        {
            ScrollViewer?.ScrollToBottom();
        }

        internal static object ItemOf(TreeViewExItem container)
        {
            object item = ItemsControlFromItemContainer(container)?.ItemContainerGenerator.ItemFromContainer(container);
            return item == null || item == DependencyProperty.UnsetValue ? container : item;
        }

        internal void UpdateVisual(TreeViewExItem item)
        {
            if (SelectedItems.Contains(ItemOf(item)))
                item.Background = SelectedBrush;
            else
                item.ClearValue(BackgroundProperty);
            item.BorderBrush = item.IsRightClick ? SystemColors.HighlightBrush : null;
            item.BorderThickness = new Thickness(item.IsRightClick ? 1 : 0);
        }

        internal void RaiseItemChanged(TreeViewExItem item) => ItemChanged?.Invoke(item);

        internal void RaiseItemExpandChanged(TreeViewExItem item) => ItemExpandChanged?.Invoke(item);

        internal void RaiseItemEnter(TreeViewExItem item) => ItemEnter?.Invoke(item);

        internal void RaiseItemLeave(TreeViewExItem item) => ItemLeave?.Invoke(item);

        /// <summary>
        /// A plain click selects only the item, Ctrl toggles it, Shift selects the visible run from
        /// the last clicked item. Listeners of OnSelecting may cancel the change.
        /// </summary>
        internal void OnItemClicked(TreeViewExItem container)
        {
            object item = ItemOf(container);
            var toSelect = new List<object>();
            var toUnselect = new List<object>();
            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0 && _anchor != null)
            {
                var visible = GetTreeViewAllItems().Where(c => c.IsVisible).Select(ItemOf).ToList();
                int from = visible.IndexOf(_anchor), to = visible.IndexOf(item);
                var range = from < 0 ? new List<object> { item } : visible.GetRange(Math.Min(from, to), Math.Abs(to - from) + 1);
                toSelect.AddRange(range.Where(i => !SelectedItems.Contains(i)));
                toUnselect.AddRange(SelectedItems.Where(i => !range.Contains(i)));
            }
            else if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                (SelectedItems.Contains(item) ? toUnselect : toSelect).Add(item);
            }
            else
            {
                toUnselect.AddRange(SelectedItems.Where(i => !Equals(i, item)));
                if (!SelectedItems.Contains(item))
                    toSelect.Add(item);
            }
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                _anchor = item;
            if (toSelect.Count == 0 && toUnselect.Count == 0)
                return;
            var args = new SelectionChangedCancelEventArgs(toSelect, toUnselect);
            OnSelecting?.Invoke(this, args);
            if (args.Cancel)
                return;
            foreach (var i in toUnselect)
                SelectedItems.Remove(i);
            foreach (var i in toSelect)
                SelectedItems.Add(i);
        }

        /// <summary>
        /// Opens a text box over the item's header; Enter or leaving the box commits, Escape cancels.
        /// </summary>
        public void EditItem(TreeViewExItem item)
        {
            if (item == null)
                return;
            EndEdting();
            var header = item.HeaderElement;
            var layer = AdornerLayer.GetAdornerLayer(header);
            if (layer == null)
                return;
            var box = new TextBox { Text = TreeViewExItem.FindChild<TextBlock>(header)?.Text ?? item.Header?.ToString() };
            box.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) EndEdting();
                else if (e.Key == Key.Escape) CloseEditor();
            };
            box.LostKeyboardFocus += (s, e) => EndEdting();
            _editItem = item;
            _editAdorner = new EditAdorner(header, box);
            layer.Add(_editAdorner);
            Dispatcher.BeginInvoke(new Action(() => { box.Focus(); box.SelectAll(); }));
        }

        /// <summary>
        /// Commits the open edit: a TreeNodeBase item takes the text as its Name (other items as
        /// Header), then ItemEndEdting is raised. Empty text cancels.
        /// </summary>
        public void EndEdting()
        {
            if (_editItem == null)
                return;
            var item = _editItem;
            string text = _editAdorner.Box.Text;
            CloseEditor();
            if (string.IsNullOrWhiteSpace(text))
                return;
            if (ItemOf(item) is TreeNodeBase node)
            {
                node.Name = text;
                var label = TreeViewExItem.FindChild<TextBlock>(item.HeaderElement);
                if (label != null)
                    Data.BindingOperations.GetBindingExpression(label, TextBlock.TextProperty)?.UpdateTarget();
            }
            else
            {
                item.Header = text;
            }
            ItemEndEdting?.Invoke(item);
        }

        private void CloseEditor()
        {
            if (_editItem == null)
                return;
            var adorner = _editAdorner;
            _editItem = null;
            _editAdorner = null;
            AdornerLayer.GetAdornerLayer(adorner.AdornedElement)?.Remove(adorner);
        }

        internal void StartDrag(TreeViewExItem container)
        {
            object item = ItemOf(container);
            var items = (SelectedItems.Contains(item) ? SelectedItems.ToList() : new List<object> { item })
                .Where(i => i is TreeNodeBase node && node.AllowDrag).ToList();
            if (items.Count > 0)
                DragDrop.DoDragDrop(container, new DataObject(typeof(DragContent), new DragContent(items)), DragDropEffects.Move);
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            e.Effects = FindDropTarget(e, out _, out _, out _) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// The middle of a droppable item drops onto it (OnDrop); its upper or lower half inserts
        /// before or after it, through the parent's OnInsert, or the item's OnTopInsert at top level.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            if (FindDropTarget(e, out var target, out var parent, out int index))
            {
                var content = (DragContent)e.Data.GetData(typeof(DragContent));
                if (index < 0)
                    target.OnDrop(content);
                else if (parent != null)
                    parent.OnInsert(index, content);
                else
                    target.OnTopInsert(index, content);
            }
            e.Handled = true;
        }

        private bool FindDropTarget(DragEventArgs e, out TreeNodeBase target, out TreeNodeBase parent, out int index)
        {
            target = parent = null;
            index = -1;
            var container = GetTreeViewExItem(e.GetPosition(this));
            if (!e.Data.GetDataPresent(typeof(DragContent)) || container == null || !(ItemOf(container) is TreeNodeBase node))
                return false;
            target = node;
            var header = container.HeaderElement;
            double y = e.GetPosition(header).Y, height = header.ActualHeight;
            if (node.AllowDrop && (!node.AllowInsert || (y > height / 4 && y < height * 3 / 4)))
                return true;
            if (!node.AllowInsert)
                return false;
            var owner = ItemsControlFromItemContainer(container);
            index = owner.ItemContainerGenerator.IndexFromContainer(container) + (y >= height / 2 ? 1 : 0);
            parent = owner is TreeViewExItem ownerItem ? ItemOf(ownerItem) as TreeNodeBase : null;
            return owner is TreeViewEx || parent != null;
        }

        private class EditAdorner : Adorner
        {
            public readonly TextBox Box;

            public EditAdorner(UIElement adorned, TextBox box) : base(adorned)
            {
                Box = box;
                AddVisualChild(box);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => Box;

            protected override Size ArrangeOverride(Size finalSize)
            {
                var size = AdornedElement.RenderSize;
                Box.Arrange(new Rect(0, 0, Math.Max(size.Width, 120), size.Height));
                return finalSize;
            }
        }
    }

    public class SelectionChangedCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public SelectionChangedCancelEventArgs(IList<object> itemsToSelect, IList<object> itemsToUnSelect)
        {
            ItemsToSelect = itemsToSelect;
            ItemsToUnSelect = itemsToUnSelect;
        }

        public IList<object> ItemsToSelect { get; }

        public IList<object> ItemsToUnSelect { get; }
    }
}
