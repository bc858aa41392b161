// Stand-in for the TreeViewEx library's TreeViewExItem: the item container of TreeViewEx. Clicks go
// to the tree's multi-selection, a drag starts the tree's drag and drop, and expanding writes back
// to a TreeNodeBase item.
using System.Windows.Controls.DragNDrop;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Clicking sets the item's IsExpanded to the opposite of its current value.
    /// </summary>
    public class TreeViewExItem : TreeViewItem
    {
        private bool _isRightClick;
        private Point? _dragStart;

        /// <summary>
        /// The handler changes IsExpanded on the item that was clicked.
        /// </summary>
        public TreeViewExItem()
        {
            // The stub fires on every reload of the tree control, but the real TreeViewEx fires
            // only on the first load.
            Loaded += (s, e) =>
            {
                ParentTreeView?.UpdateVisual(this);
                ParentTreeView?.RaiseItemChanged(this);
            };
        }

        public TreeViewEx ParentTreeView
        {
            get
            {
                ItemsControl owner = ItemsControlFromItemContainer(this);
                while (owner != null && !(owner is TreeViewEx))
                    owner = ItemsControlFromItemContainer(owner);
                return owner as TreeViewEx;
            }
        }

        public bool IsRightClick
        {
            get => _isRightClick;
            set
            {
                _isRightClick = value;
                ParentTreeView?.UpdateVisual(this);
            }
        }

        /// <summary>
        /// Left edge of the header in the tree's scrolled content, i.e. the item's indent.
        /// </summary>
        public double Offset
        {
            get
            {
                var tree = ParentTreeView;
                return tree == null ? 0 : HeaderElement.TranslatePoint(new Point(), tree).X + tree.ScrollPositionX;
            }
        }

        internal FrameworkElement HeaderElement => (GetTemplateChild("PART_Header") as FrameworkElement) ?? this;

        internal static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? FindChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal static void Prepare(DependencyObject container, object item)
        {
            if (container is TreeViewExItem treeItem && item is TreeNodeBase node)
                treeItem.IsExpanded = node.IsExpanded;
        }

        protected override DependencyObject GetContainerForItemOverride() => new TreeViewExItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeViewExItem;

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Prepare(element, item);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var row = (GetTemplateChild("Bd") as FrameworkElement) ?? HeaderElement;
            row.MouseEnter += (s, e) => ParentTreeView?.RaiseItemEnter(this);
            row.MouseLeave += (s, e) => ParentTreeView?.RaiseItemLeave(this);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            var tree = ParentTreeView;
            if (tree == null)
            {
                base.OnMouseLeftButtonDown(e);
                return;
            }
            if (e.ClickCount == 2 && HasItems)
                IsExpanded = !IsExpanded;
            tree.OnItemClicked(this);
            _dragStart = e.GetPosition(tree);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var tree = ParentTreeView;
            if (e.LeftButton != MouseButtonState.Pressed || _dragStart == null || tree == null || tree.onEditing)
            {
                _dragStart = null;
                return;
            }
            Vector moved = e.GetPosition(tree) - _dragStart.Value;
            if (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                _dragStart = null;
                tree.StartDrag(this);
                e.Handled = true;
            }
        }

        protected override void OnExpanded(RoutedEventArgs e)
        {
            base.OnExpanded(e);
            OnExpandChanged();
        }

        protected override void OnCollapsed(RoutedEventArgs e)
        {
            base.OnCollapsed(e);
            OnExpandChanged();
        }

        /// <summary>
        /// A change that differs from the TreeNodeBase item (a user click, or a caller setting
        /// IsExpanded) is written back and raises ItemExpandChanged.
        /// </summary>
        private void OnExpandChanged()
        {
            var node = TreeViewEx.ItemOf(this) as TreeNodeBase;
            if (node != null && node.IsExpanded == IsExpanded)
                return;
            if (node != null)
                node.IsExpanded = IsExpanded;
            ParentTreeView?.RaiseItemExpandChanged(this);
        }
    }
}
