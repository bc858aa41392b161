/*
 * Shows formula groups in a list box, lets the user rename them in place, and creates and deletes
 * them, saving each change through FormulaGroupRepository. The list box is bound to
 * formulaGroupModels, so adding or removing a model updates the view directly. Selection changes
 * go out through SelectedFormulaGroupChangeInvoker. A right-click builds a rename/delete menu for
 * the selected group. Renaming swaps a named TextBlock for a named TextBox inside the item's
 * visual tree, and leaving edit mode cuts the text to 30 characters and saves it.
 * editingListboxItem records which item is being edited, so each path can close the previous edit
 * before it starts another.
 */
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace RensaTro.View.Formula
{
    /// <summary>
    /// FormulaGrouplistPanel.xaml 的交互逻辑
    /// </summary>
    public partial class FormulaGrouplistPanel : UserControl
    {
        /// <summary>
        /// This is the list box's ItemsSource, so its indexes match formulaGroupListView.Items, and
        /// adding or removing a model changes the view directly.
        /// </summary>
        private ObservableCollection<FormulaGroupModel> formulaGroupModels = new ObservableCollection<FormulaGroupModel>();

        /// <summary>
        /// Holds the ListBoxItem whose text box is showing, and is null when nothing is being
        /// renamed. Every path that starts or ends editing reads or resets it.
        /// </summary>
        private ListBoxItem editingListboxItem = null;

        /// <summary>
        /// Holds the model last reported to subscribers. The selection handler compares against it,
        /// so selecting the same model again sends no second notification.
        /// </summary>
        private FormulaGroupModel selectedFormulaGroupModel;

        public delegate void SelectedFormulaGroupChanged(FormulaGroupModel formulaGroupModel);
        /// <summary>
        /// Called with the newly selected, non-null model whenever the selection moves to a
        /// different group.
        /// </summary>
        public SelectedFormulaGroupChanged SelectedFormulaGroupChangeInvoker;

        public delegate void FormulaPanelNotifier();
        /// <summary>
        /// Invoked at the end of every confirmed single click on a list item.
        /// </summary>
        public FormulaPanelNotifier NodeFocusNotifier;


        public FormulaGrouplistPanel()
        {
            InitializeComponent();

            formulaGroupListView.ItemsSource = formulaGroupModels;
            formulaGroupListView.SelectionChanged += FormulaGroupListView_SelectionChanged;
            // A right-button release anywhere on the list opens the menu for the currently
            // selected group, not necessarily the item under the pointer.
            formulaGroupListView.MouseRightButtonUp += FormulaGroupListView_MouseRightButtonUp;
        }

        //退出编辑状态
        public void EndupEditState()
        {
            // Closing the edit goes through the commit branch of UpdateListboxItemEditState, so
            // the typed name is trimmed and saved before the field is cleared.
            if (editingListboxItem != null)
            {
                UpdateListboxItemEditState(editingListboxItem, false);
                editingListboxItem = null;
            }
        }


        public void UpdateDataContext(List<FormulaGroupModel> list)
        {
            // Clearing sets the selection to null, which the selection handler ignores. Selecting
            // the first item afterwards notifies subscribers only if it is a different model from
            // the last one reported. An empty list leaves nothing selected and sends no
            // notification.
            formulaGroupModels.Clear();
            list.ForEach(groupModel =>
            {
                formulaGroupModels.Add(groupModel);
            });
            formulaGroupListView.SelectedItem = formulaGroupModels.FirstOrDefault();
        }

        public void CreateNewFormulaGroup()
        {
            FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
            // GroupIndex is the number of stored groups before this one is saved, so the new group
            // goes last: with 3 stored groups it gets index 3.
            var list = formulaGroupRepository.GetAll();
            var guidStr = Guid.NewGuid().ToString();
            FormulaGroupModel newModel = new FormulaGroupModel()
            {
                Identifier = guidStr,
                Name = "新建模板",
                GroupIndex = list.Count,
                Type = FormulaGroupType.Custom,
                FormulaItemModels = new List<FormulaItemModel>(),
            };
            // The group is written to the database before it is added to the view, so a later
            // rename saves over an existing record.
            formulaGroupRepository.SaveToDatabase(newModel);
            formulaGroupModels.Add(newModel);
            formulaGroupListView.Items.Refresh();
            // Selecting and scrolling to the new item makes the list box create its container. The
            // rename below has to find that container.
            formulaGroupListView.SelectedItem = formulaGroupModels.LastOrDefault();
            int lastIndex = formulaGroupModels.IndexOf(newModel);
            formulaGroupListView.ScrollIntoView(formulaGroupListView.Items[lastIndex]);

            // Rename runs on the UI dispatcher after DoWork's default 300 ms delay, after the
            // selection and scroll above have been processed.
            DoWork(new Action(() =>
            {
                RenameFormulaGroup(newModel);
            }));
        }

        /// <summary>
        /// Takes Dispatcher.CurrentDispatcher from the calling thread, so it must be called on the
        /// UI thread. BeginInvoke on the delegate runs DoWorkAsync on a pool thread, which waits
        /// and then posts the action back to that dispatcher.
        /// </summary>
        public static void DoWork(Action action, int millisecond = 300)
        {
            new Action<Dispatcher, Action, int>(DoWorkAsync).BeginInvoke(Dispatcher.CurrentDispatcher, action, millisecond, null, null);
        }

        private static void DoWorkAsync(Dispatcher dispatcher, Action action, int millisecond)
        {
            // The sleep blocks only the background thread, so the UI stays responsive during the
            // delay.
            Thread.Sleep(millisecond);
            dispatcher.BeginInvoke(action, new object[0]);
        }

        private void FormulaGroupListView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Any open rename is committed and saved before the menu appears.
            if (editingListboxItem != null)
            {
                UpdateListboxItemEditState(editingListboxItem, false);
                editingListboxItem = null;
            }

            // No menu is shown when nothing is selected, because GetListboxContextMenu returns
            // null for a null model.
            var FormulaGroupListView_ContextMenu = GetListboxContextMenu((FormulaGroupModel)formulaGroupListView.SelectedItem);
            if (FormulaGroupListView_ContextMenu != null)
            {
                FormulaGroupListView_ContextMenu.IsOpen = true;
            }
        }

        private ContextMenu GetListboxContextMenu(FormulaGroupModel formulaGroupModel)
        {
            if (formulaGroupModel != null)
            {
                ContextMenu FormulaGroupListView_ContextMenu = new ContextMenu();
                FormulaGroupListView_ContextMenu.Style = null;

                MenuItem RenameItem = new MenuItem();
                RenameItem.Header = "重命名";
                // The clicked menu item's DataContext carries the group, so the click handlers
                // work on the group the menu was built for even if the selection has moved.
                RenameItem.DataContext = formulaGroupModel;
                RenameItem.Click += RenameItem_Click;
                RenameItem.Style = null;
                FormulaGroupListView_ContextMenu.Items.Add(RenameItem);

                MenuItem DeleteItem = new MenuItem();
                DeleteItem.Header = "删除";
                DeleteItem.DataContext = formulaGroupModel;
                DeleteItem.Style = null;
                DeleteItem.Click += DeleteItem_Click;
                FormulaGroupListView_ContextMenu.Items.Add(DeleteItem);

                // Default groups still get a menu, but both actions are disabled, which keeps them
                // from being renamed or deleted.
                if (formulaGroupModel.Type == FormulaGroupType.Default)
                {
                    RenameItem.IsEnabled = false;
                    DeleteItem.IsEnabled = false;
                }
                return FormulaGroupListView_ContextMenu;
            }
            return null;
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            FormulaGroupModel selectedItem = (sender as MenuItem).DataContext as FormulaGroupModel;
            // The neighbour has to be found before Remove, because GetNearestItem works with the
            // item's index in the current collection.
            var nearestItem = GetNearestItem(selectedItem);
            // Removing the selected model clears the selection. The selection handler ignores
            // null, so subscribers hear nothing until the neighbour below is selected.
            this.formulaGroupModels.Remove(selectedItem);

            FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
            formulaGroupRepository.Delete(selectedItem);

            // When the last remaining group is deleted there is no neighbour. The list is left
            // with no selection, and subscribers keep the deleted model as their last selected
            // group.
            if (nearestItem != null)
            {
                formulaGroupListView.SelectedItem = nearestItem;
            }
        }

        /// <summary>
        /// Picks the next item, or the previous one when the removed item is last. With 4 items,
        /// removing index 3 gives 2 and removing index 1 gives 2. A negative result is rejected by
        /// the check below, so null is returned only when no other item remains.
        /// </summary>
        private FormulaGroupModel GetNearestItem(FormulaGroupModel removedItem)
        {
            int removedIndex = formulaGroupModels.IndexOf(removedItem);
            int nearestIndex = 0;
            if (removedIndex >= (this.formulaGroupModels.Count - 1))
            {
                nearestIndex = removedIndex - 1;
            }
            else
            {
                nearestIndex = removedIndex + 1;
            }
            if (nearestIndex >= 0 && nearestIndex <= (this.formulaGroupModels.Count - 1))
                return this.formulaGroupModels[nearestIndex];
            return null;
        }

        private void RenameItem_Click(object sender, RoutedEventArgs e)
        {
            FormulaGroupModel selectedItem = (sender as MenuItem).DataContext as FormulaGroupModel;
            RenameFormulaGroup(selectedItem);
        }

        private void RenameFormulaGroup(FormulaGroupModel formulaGroupModel)
        {
            // May force a layout pass and a scroll to get a container for a model that is
            // virtualized or not yet generated.
            ListBoxItem editableItem = GetListBoxItemByItem(formulaGroupModel);

            // Asking to rename the item already being edited does nothing, so any text typed so
            // far stays in place.
            if (editingListboxItem != editableItem)
            {
                // On the first rename, editingListboxItem is null, which
                // UpdateListboxItemEditState accepts and skips.
                UpdateListboxItemEditState(editingListboxItem, false);
                UpdateListboxItemEditState(editableItem, true);
                editingListboxItem = editableItem;
            }
        }

        private void FormulaGroupListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var model = formulaGroupListView.SelectedItem as FormulaGroupModel;
            // Null selections, which happen during Clear and Remove, are ignored, and so is
            // reselecting the model already reported.
            if (model != null && selectedFormulaGroupModel != model)
            {
                selectedFormulaGroupModel = model;
                SelectedFormulaGroupChangeInvoker?.Invoke(model);
            }
        }

        private void ListBoxItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var element = (FrameworkElement)sender;
            // A first press starts a one-shot 200 ms timer stored in the item's Tag. If no second
            // press arrives in time, the timer fires on a pool thread and marshals the
            // single-click action to the UI thread. A second press inside the window sees
            // ClickCount above 1, stops the pending timer and runs the double-click action
            // instead, so one gesture does not trigger both.
            if (e.ClickCount == 1)
            {
                var timer = new Timer(200d);
                timer.AutoReset = false;
                timer.Elapsed += (o, ex) =>
                {
                    element.Dispatcher.Invoke(() =>
                    {
                        var t = (Timer)element.Tag;
                        t.Stop();
                        t.Dispose();
                        this.UIElement_Click(element, e);
                    });
                };
                timer.Start();
                element.Tag = timer;
            }
            if (e.ClickCount > 1)
            {
                // Without a timer in Tag, a repeated press is ignored.
                var timer = element.Tag as Timer;
                if (timer != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    UIElement_DoubleClick(sender, e);
                }
            }
        }

        private void UIElement_Click(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;

            // Editing ends unless the click lands on the inner TextBoxView of the item being
            // edited. Clicking inside the edit box keeps editing, while clicking any other item
            // commits and closes it.
            if (listBoxItem != editingListboxItem || e.OriginalSource.GetType().Name != "TextBoxView")
            {
                UpdateListboxItemEditState(editingListboxItem, false);
                editingListboxItem = null;
            }
            NodeFocusNotifier();
        }

        private void UIElement_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem listBoxItem = sender as ListBoxItem;
            // Double-clicking a default group only scrolls it into view. Default groups cannot
            // enter edit mode.
            formulaGroupListView.ScrollIntoView(listBoxItem);

            var listBoxModel = listBoxItem.DataContext as FormulaGroupModel;
            if (listBoxModel.Type == FormulaGroupType.Default)
            {
                return;
            }

            // Double-clicking the item already being edited leaves its text box as it is.
            if (listBoxItem != editingListboxItem)
            {
                UpdateListboxItemEditState(editingListboxItem, false);
                formulaGroupListView.SelectedItem = listBoxItem;
                UpdateListboxItemEditState(listBoxItem, true);
            }
            editingListboxItem = listBoxItem;
        }

        //根据编辑状态，显示不同的控件
        private async void UpdateListboxItemEditState(ListBoxItem listBoxItem, bool edit)
        {
            if (listBoxItem != null)
            {
                // Both controls are found by name in the item's visual tree. If either one is
                // missing, its visibility step is skipped.
                TextBlock textblock = FindFirstVisualChild<TextBlock>(listBoxItem, "groupTextblock");
                TextBox textbox = FindFirstVisualChild<TextBox>(listBoxItem, "groupTextbox");
                if (edit)
                {
                    if (textblock != null)
                    {
                        textblock.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    if (textbox != null)
                    {
                        textbox.Visibility = System.Windows.Visibility.Visible;
                        textbox.IsReadOnly = false;
                        // Focus and select-all run 100 ms after the text box is made visible, so
                        // the whole name is highlighted and ready to be replaced by typing.
                        await Task.Delay(100);
                        Keyboard.Focus(textbox);
                        textbox.SelectAll();
                    }
                }
                else
                {
                    if (textblock != null)
                    {
                        textblock.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (textbox != null)
                    {
                        textbox.Visibility = System.Windows.Visibility.Collapsed;
                        textbox.IsReadOnly = true;
                        Keyboard.ClearFocus();

                        var str = textbox.Text;
                        var model = listBoxItem.DataContext as FormulaGroupModel;
                        // Only non-empty text is kept, trimmed to 30 characters: a 35-character
                        // name keeps its first 30. Empty text puts back the model's current name
                        // and saves nothing.
                        if (str.Length > 0)
                        {
                            if (str.Length > 30)
                            {
                                str = str.Substring(0, 30);
                            }
                            textblock.Text = str;
                            textbox.Text = str;

                            // The database write happens only when the trimmed text differs from
                            // the stored name.
                            if (model != null && !model.Name.Equals(str))
                            {
                                model.Name = str;

                                FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
                                formulaGroupRepository.SaveToDatabase(model);
                            }
                        }
                        else
                        {
                            textbox.Text = model.Name;
                        }
                    }
                }
            }

        }

        private ListBoxItem GetListBoxItemByIndex(int index)
        {
            // A container may not exist yet when the list virtualizes or has not been laid out.
            // The method forces a layout, scrolls the index into view and tries once more, and it
            // can still return null.
            ListBoxItem listBoxItem = this.formulaGroupListView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            if (listBoxItem == null)
            {
                this.formulaGroupListView.UpdateLayout();
                this.formulaGroupListView.ScrollIntoView(formulaGroupListView.Items[index]);
                listBoxItem = this.formulaGroupListView.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
            }
            return listBoxItem;
        }

        private ListBoxItem GetListBoxItemByItem(FormulaGroupModel formulaGroupModel)
        {
            ListBoxItem listBoxItem = this.formulaGroupListView.ItemContainerGenerator.ContainerFromItem(formulaGroupModel) as ListBoxItem;
            if (listBoxItem == null)
            {
                this.formulaGroupListView.UpdateLayout();
                // The index comes from formulaGroupModels, which matches Items because that
                // collection is the ItemsSource.
                var index = formulaGroupModels.IndexOf(formulaGroupModel);
                this.formulaGroupListView.ScrollIntoView(formulaGroupListView.Items[index]);
                listBoxItem = this.formulaGroupListView.ItemContainerGenerator.ContainerFromItem(formulaGroupModel) as ListBoxItem;
            }
            return listBoxItem;
        }

        /// <summary>
        /// Searches depth-first, checking each child and then its whole subtree before the next
        /// sibling. It returns the first element that is of type T and whose Name equals childName,
        /// or null if none matches.
        /// </summary>
        public T FindFirstVisualChild<T>(DependencyObject obj, string childName) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is T && (child.GetValue(FrameworkElement.NameProperty).Equals(childName)))
                    return (T)child;
                else
                {
                    T childOfChild = FindFirstVisualChild<T>(child, childName);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the visual parents and returns the nearest ancestor of type T.
        /// </summary>
        public T FindFirstVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(obj);
            if (parent != null && parent is T)
            {
                return (T)parent;
            }
            else
            {
                T parentOfParent = FindFirstVisualParent<T>(parent);

                if (parentOfParent != null)
                    return parentOfParent;
            }
            return null;
        }

        /// <summary>
        /// Applies the same trimming and saving as leaving edit mode, but leaves the visibility of
        /// the text box and editingListboxItem unchanged. Empty text is replaced by the model's
        /// stored name.
        /// </summary>
        private void GroupTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textbox = sender as TextBox;
            var model = textbox.DataContext as FormulaGroupModel;
            ListBoxItem listBoxItem = FindFirstVisualParent<ListBoxItem>(textbox);
            TextBlock textblock = null;
            if (listBoxItem != null)
            {
                textblock = FindFirstVisualChild<TextBlock>(listBoxItem, "groupTextblock");
            }

            var str = textbox.Text;
            if (str.Length > 0)
            {
                if (str.Length > 30)
                {
                    str = str.Substring(0, 30);
                }
                textbox.Text = str;
                if (textblock != null)
                {
                    textblock.Text = str;
                }

                if (model != null && !model.Name.Equals(str))
                {
                    model.Name = str;

                    FormulaGroupRepository formulaGroupRepository = new FormulaGroupRepository();
                    formulaGroupRepository.SaveToDatabase(model);
                }
            }
            else
            {
                textbox.Text = model.Name;
            }
        }

        private void GroupTextbox_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter, checked on key release, commits the name and leaves edit mode for the item
            // that owns this text box.
            if (e.Key == Key.Enter)
            {
                TextBox textbox = sender as TextBox;
                ListBoxItem listBoxItem = FindFirstVisualParent<ListBoxItem>(textbox);
                UpdateListboxItemEditState(listBoxItem, false);
                editingListboxItem = null;
            }
        }
    }
}
