/*
 * Shows formula groups in an embedded group list and the selected group's formula items in a list
 * whose first entry is a fixed "+" item. Clicking an editable item sends its LaTeX and an optional
 * cursor offset out through LatexOutputInvoker. Clicking an item with CanEdit false opens a picker
 * window whose result replaces the group's items. Edit mode, toggled by the edit button, allows
 * drag reordering and deleting. After each change the view list, minus the "+" item, is copied
 * back into currFormulaGroupModel with ItemIndex renumbered, and the group's rows are deleted and
 * saved again in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Formula;
using System.Windows.Controls;
using System.Linq;
using ELLEDEX.Business.Repository;
using ELLEDEX.Tracker;
using Application = System.Windows.Application;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using RensaTro.Data.Formula;
using ELLEDEX.Infrastructure.Log;
using Button = System.Windows.Controls.Button;
using UserControl = System.Windows.Controls.UserControl;

namespace RensaTro.View.Formula
{
    /// <summary>
    /// FormulaPanelView.xaml 的交互逻辑
    /// </summary>
    public partial class FormulaPanelView
    {
        //激活聚焦节点的回调
        public delegate void ActiveNodeFocusCallBack();

        /// <summary>
        /// Raised through NodeFocus whenever the group list panel's NodeFocusNotifier fires; this
        /// class only forwards it.
        /// </summary>
        public ActiveNodeFocusCallBack ActiveNodeFocusInvoker;

        //关闭公式面板的回调
        public delegate void CloseFormulaPanelViewCallback();

        /// <summary>
        /// Raised by CloseBtn_Click after Fixed has been reset to false.
        /// </summary>
        public CloseFormulaPanelViewCallback CloseFormulaPanelInvoker;

        //公式面板添加公式符号后需要进行输出的回调
        public delegate void LatexOutputCallback(string latex, int movefor = 0);

        /// <summary>
        /// Called by SymbolBtn_Click with the item's LaTeX, plus a movefor value when MoveForInfo
        /// has an entry for that LaTeX; otherwise movefor keeps its default of 0.
        /// </summary>
        public LatexOutputCallback LatexOutputInvoker;

        //就是 “+” 的一个按钮，用于添加自定义的公式
        private readonly FormulaItemModel addFormulaItemModel = new FormulaItemModel
        {
            SourceName = "formula_add_icon@2x.png",
            Latex = null,
            Identifier = null,
            GroupIdentifier = null,
            CanEdit = false
        };

        /// <summary>
        /// Set only by OnSelectedGroupModelChanged; item clicks, edits, drops and deletes
        /// dereference it, so they rely on a group having been selected first.
        /// </summary>
        private FormulaGroupModel currFormulaGroupModel;

        private readonly ObservableCollection<FormulaGroupModel> formulaGroupModels =
            new ObservableCollection<FormulaGroupModel>();

        /// <summary>
        /// Bound as the list's ItemsSource; index 0 is always addFormulaItemModel, so a group item
        /// with ItemIndex k sits at position k+1 here.
        /// </summary>
        private readonly ObservableCollection<FormulaItemModel> formulaItemModels =
            new ObservableCollection<FormulaItemModel>();

        /// <summary>
        /// Edit-mode flag toggled by EditBtn_Click; it gates dragging and deleting and is copied
        /// into Editing on items added to the view.
        /// </summary>
        private bool isEdting;
        /// <summary>
        /// Toggled by the pin button and cleared on close; within this class it only decides the
        /// pin icon colour.
        /// </summary>
        public bool Fixed = false;

        public FormulaPanelView()
        {
            InitializeComponent();
            // Extends the item container style from XAML so every ListBoxItem accepts drops and
            // routes preview clicks and drops to the handlers below.
            SetupContainerStyle(formulaItemListView);

            formulaGrouplistPanel.SelectedFormulaGroupChangeInvoker += OnSelectedGroupModelChanged;
            formulaGrouplistPanel.NodeFocusNotifier += NodeFocus;
            // The "+" item goes in first so it takes index 0, which the reorder and save logic
            // depends on.
            formulaItemModels.Add(addFormulaItemModel);
            formulaItemListView.ItemsSource = formulaItemModels;

            // Groups are fetched once the control has loaded, not in the constructor.
            Loaded += FormulaPanelView_Loaded;

            // Clicking the item area ends any group rename in progress, as does a visibility
            // change below.
            latexlistBorder.MouseLeftButtonUp += LatxtlistBorder_MouseLeftButtonUp;
            IsVisibleChanged += FormulaPanelView_IsVisibleChanged;
        }


        private void FormulaPanelView_Loaded(object sender, RoutedEventArgs e)
        {
            GetFormulaGroupList();
        }

        /// <summary>
        ///     当公式面板关闭的时候更新分组名称显示 和 视图渲染
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulaPanelView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires on both show and hide, so leaving rename mode happens in either direction.
            formulaGrouplistPanel.EndupEditState();
        }

        private void LatxtlistBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            formulaGrouplistPanel.EndupEditState();
        }

        private void OnSelectedGroupModelChanged(FormulaGroupModel formulaGroupModel)
        {
            currFormulaGroupModel = formulaGroupModel;

            // Rebuilds the view from scratch: the "+" item first, then the group's items in their
            // stored order, each marked with the current edit state.
            formulaItemModels.Clear();
            formulaItemModels.Add(addFormulaItemModel);

            currFormulaGroupModel.FormulaItemModels.ForEach(formulaItem =>
            {
                formulaItem.Editing = isEdting;
                formulaItemModels.Add(formulaItem);
            });
        }

        private void NodeFocus()
        {
            ActiveNodeFocusInvoker?.Invoke();
        }

        private void SetupContainerStyle(ListBox listBox)
        {
            var itemStle = listBox.ItemContainerStyle;
            // Setters are added to the existing style object, so the XAML must define an
            // ItemContainerStyle for the list.
            itemStle.Setters.Add(new Setter(AllowDropProperty, true));
            itemStle.Setters.Add(new EventSetter(PreviewMouseLeftButtonDownEvent,
                new MouseButtonEventHandler(F_PreviewMouseLeftButtonDown)));
            itemStle.Setters.Add(new EventSetter(DropEvent, new DragEventHandler(FormulaItemListbox_Drop)));
        }

        /// <summary>
        ///     在鼠标左键点击Latex图片而不是点击删除的图片的时候，进行编辑状态下的拖拽操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Outside edit mode the click is left unhandled so the item's button click reaches
            // SymbolBtn_Click as usual.
            if (!isEdting)
            {
                e.Handled = false;
                return;
            }

            if (sender is ListBoxItem)
            {
                var listBoxItem = sender as ListBoxItem;
                var formulaItemModel = listBoxItem.DataContext as FormulaItemModel;
                var original = e.OriginalSource;
                if (original is Image)
                {
                    var image = original as Image;
                    // The image Tag tells the LaTeX image apart from the delete icon inside the
                    // item template.
                    if (image.Tag.Equals("latexImage"))
                    {
                        // Items with CanEdit false, such as the "+" item, cannot be dragged.
                        if (!formulaItemModel.CanEdit)
                        {
                            return;
                        }

                        // DoDragDrop runs until the drop ends, so the item is selected only after
                        // the move has finished.
                        DragDrop.DoDragDrop(listBoxItem, listBoxItem.DataContext, DragDropEffects.Move);
                        listBoxItem.IsSelected = true;
                    }
                    else if (image.Tag.Equals("deleteImage"))
                    {
                        // Leaves the event unhandled so the delete button under the icon still
                        // gets its click.
                        e.Handled = false;
                    }
                }
            }
        }

        /// <summary>
        ///     拖拽发送，会调用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulaItemListbox_Drop(object sender, DragEventArgs e)
        {
            // The payload is the FormulaItemModel passed as data to DoDragDrop.
            var sourceItem = e.Data.GetData(typeof(FormulaItemModel)) as FormulaItemModel;
            var targetItem = (sender as ListBoxItem).DataContext as FormulaItemModel;

            // The "+" item has null Latex and Identifier, so dropping onto it is ignored and it
            // stays at index 0.
            if (targetItem.Latex == null || targetItem.Identifier == null)
            {
                return;
            }

            // Both indices are positions in the view, which includes the "+" item at 0.
            var sourceIndex = formulaItemListView.Items.IndexOf(sourceItem);
            var targetIndex = formulaItemListView.Items.IndexOf(targetItem);

            // Moving down: insert after the target, then remove the original, whose index is
            // unaffected because it lies before the insert point. Example: [+,A,B,C], drag A(1)
            // onto C(3): insert at 4 gives [+,A,B,C,A], remove 1 gives [+,B,C,A].
            if (sourceIndex < targetIndex)
            {
                formulaItemModels.Insert(targetIndex + 1, sourceItem);
                formulaItemModels.RemoveAt(sourceIndex);
            }
            else
            {
                // Moving up: inserting at the target shifts the original one place right, so it is
                // removed at sourceIndex+1. Example: [+,A,B,C], drag C(3) onto A(1): insert at 1
                // gives [+,C,A,B,C], remove 4 gives [+,C,A,B]. Dropping an item on itself leaves
                // the list unchanged.
                var remove = sourceIndex + 1;
                if (formulaItemModels.Count + 1 > remove)
                {
                    formulaItemModels.Insert(targetIndex, sourceItem);
                    formulaItemModels.RemoveAt(remove);
                }
            }

            UpdateCurrFormulaItemsIndexAndSave();
        }

        /// <summary>
        ///     在拖拽，删除后更新index 和落库
        /// </summary>
        private void UpdateCurrFormulaItemsIndexAndSave()
        {
            try
            {
                // Copies the view order back into the group, skipping index 0, so the first real
                // item gets ItemIndex 0.
                currFormulaGroupModel.FormulaItemModels.Clear();
                for (var i = 1; i < formulaItemModels.Count; i++)
                {
                    var item = formulaItemModels[i];
                    item.ItemIndex = i - 1;
                    currFormulaGroupModel.FormulaItemModels.Add(item);
                }

                // The group's rows are deleted and saved again inside one transaction. Errors are
                // only logged, and the in-memory order stays changed even if saving fails.
                var transaction = new TransactionManager(DatabaseType.FormulaSymbolDb);
                transaction.ExecuteTransaction(() =>
                {
                    var repository = new FormulaItemRepository();
                    repository.DeleteByGroupFile(currFormulaGroupModel.Identifier);
                    repository.SaveToDatabase(currFormulaGroupModel.FormulaItemModels);
                });
            }
            catch (Exception exception)
            {
                Logger.LogException("更新公式分组内公式符号列表时出错！", exception);
            }
        }

        /// <summary>
        ///     获取数据库中的公式分组，用于更新视图
        /// </summary>
        private void GetFormulaGroupList()
        {
            // Results arrive through a callback; a null or empty list leaves the group panel as it
            // was.
            FormulaDataProcessor.GetInstance().GetFormulaGroupList(formulaGroupList =>
            {
                if (formulaGroupList != null && formulaGroupList.Any())
                {
                    formulaGrouplistPanel.UpdateDataContext(formulaGroupList);
                }
            });
        }

        /// <summary>
        ///     新建公式分组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupAddBtn_Click(object sender, RoutedEventArgs e)
        {
            // Two tracking events are recorded before the new group is created.
            TrackManager.Instance.RecordChargeableEvent("新建公式符号分组");
            TrackManager.Instance.RecordEvent("公式", "新建公式符号分组");

            formulaGrouplistPanel.CreateNewFormulaGroup();
        }

        /// <summary>
        ///     添加公式符号弹窗
        /// </summary>
        private void AddNewFormulaItem()
        {
            var window = new FormulaListWindow();

            // The window gets the current group; its result replaces the group's whole item list,
            // both in the view and in the model.
            window.ShowWithComplete(currFormulaGroupModel, result =>
            {
                // A null or empty result leaves the group and the database untouched.
                if (result != null && result.Any())
                {
                    formulaItemModels.Clear();
                    formulaItemModels.Add(addFormulaItemModel);

                    currFormulaGroupModel.FormulaItemModels.Clear();

                    result.ForEach(formulaItem =>
                    {
                        formulaItem.GroupIdentifier = currFormulaGroupModel.Identifier;
                        // ItemIndex is the count before each add, so items are numbered 0, 1, 2…
                        // in result order.
                        formulaItem.ItemIndex = currFormulaGroupModel.FormulaItemModels.Count;
                        formulaItem.Editing = isEdting;
                        formulaItemModels.Add(formulaItem);
                        currFormulaGroupModel.FormulaItemModels.Add(formulaItem);
                    });

                    var transaction = new TransactionManager(DatabaseType.FormulaSymbolDb);
                    transaction.ExecuteTransaction(() =>
                    {
                        var repository = new FormulaItemRepository();
                        repository.DeleteByGroupFile(currFormulaGroupModel.Identifier);
                        // Saves result directly; it holds the same items just copied into
                        // currFormulaGroupModel.
                        repository.SaveToDatabase(result);
                    });
                }
            });
        }

        private void SymbolBtn_Click(object sender, RoutedEventArgs e)
        {
            var formulaItemModel = (sender as Button).DataContext as FormulaItemModel;

            // Any item with CanEdit false, including the "+" item, opens the picker instead of
            // sending LaTeX.
            if (!formulaItemModel.CanEdit)
            {
                AddNewFormulaItem();
                return;
            }

            var latex = formulaItemModel.Latex;
            // MoveForInfo maps LaTeX strings to the movefor value passed with them.
            var dict = FormulaDataProcessor.GetInstance().MoveForInfo;

            if (dict.Keys.Contains(latex))
            {
                var movefor = dict[latex];
                LatexOutputInvoker?.Invoke(latex, movefor);
            }
            else
            {
                LatexOutputInvoker?.Invoke(latex);
            }
        }

        /// <summary>
        ///     点击编辑（完成）公式分组符号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void EditBtn_Click(object sender, RoutedEventArgs e)
        {
            isEdting = !isEdting;
            // The button caption switches between "完成" while editing and "编辑" otherwise.
            editBtn.Content = isEdting ? "完成" : "编辑";

            // Only the group's items are updated; the "+" item is not in this list, and items with
            // CanEdit false are always left out of edit mode.
            foreach (var model in currFormulaGroupModel.FormulaItemModels)
            {
                if (!model.CanEdit)
                {
                    model.Editing = false;
                    continue;
                }

                model.Editing = isEdting;
            }

            // Refreshing the view redraws the items so the new Editing values show.
            formulaItemListView.Items.Refresh();
        }

        /// <summary>
        ///     删除公式分组符号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // Outside edit mode the delete click does nothing and is left unhandled.
            if (!isEdting)
            {
                return;
            }

            // Marks the click handled so outer handlers do not act on it as well.
            e.Handled = true;

            var modelItem = (sender as Button).DataContext as FormulaItemModel;

            if (!modelItem.CanEdit)
            {
                return;
            }

            // Removing from the view and then saving renumbers the remaining items and rewrites
            // the group's rows.
            formulaItemModels.Remove(modelItem);

            UpdateCurrFormulaItemsIndexAndSave();
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is checked by type and Name before its
        /// own subtree, and the first match found is returned, or null if there is none.
        /// </summary>
        public T FindFirstVisualChild<T>(DependencyObject obj, string childName) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T && child.GetValue(NameProperty).Equals(childName))
                {
                    return (T) child;
                }

                var childOfChild = FindFirstVisualChild<T>(child, childName);

                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks up the visual tree and returns the nearest ancestor of type T, or null once the
        /// root is passed.
        /// </summary>
        public T FindFirstVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            var parent = VisualTreeHelper.GetParent(obj);

            if (parent == null)
            {
                return null;
            }

            if (parent is T)
            {
                return (T) parent;
            }

            var parentOfParent = FindFirstVisualParent<T>(parent);

            if (parentOfParent != null)
            {
                return parentOfParent;
            }

            return null;
        }

        /// <summary>
        ///     关闭公式面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing the panel also unpins it, so the icon is reset to grey.
            this.Fixed = false;
            this.UpdateFixButtonState();
            CloseFormulaPanelInvoker?.Invoke();
        }

        /// <summary>
        ///     tag icon
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FixedBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the pin state and recolours the icon to match.
            this.Fixed = !this.Fixed;
            this.UpdateFixButtonState();
        }
        /// <summary>
        /// 更新面板tag固定按钮
        /// </summary>
        private void UpdateFixButtonState()
        {
            // Expects the button's Content to be a Path; the same Path gets a new fill: blue
            // (66,150,250) when fixed, grey (102,102,102) otherwise.
            var shapePath = fixedBtn.Content as System.Windows.Shapes.Path;
            System.Windows.Media.Color fillColor = System.Windows.Media.Color.FromRgb(66, 150, 250);
            if (this.Fixed) {
                fillColor = System.Windows.Media.Color.FromRgb(66, 150, 250);
            }
            else {
                fillColor = System.Windows.Media.Color.FromRgb(102, 102, 102);
            }
            shapePath.Fill = new System.Windows.Media.SolidColorBrush(fillColor);
            fixedBtn.Content = shapePath;
        }
    }

    /// <summary>
    ///     图片转换器
    /// </summary>

    public class SymbolImageConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // A null value gives an empty path.
                return "";
            }

            var symbol = (value as FormulaItemModel).SourceName;
                
            var bathPath = "/RensaTro;component/Resource/Img/FormulaKeyboard/";

            var sourcePath = string.Empty;

            // Checks run in order, so a name containing both "template" and "symbol" goes to
            // Template.
            if (symbol.Contains("template"))
            {
                sourcePath = string.Format("{0}Template/{1}", bathPath, symbol);
            }
            else if (symbol.Contains("symbol"))
            {
                sourcePath = string.Format("{0}Symbol/{1}", bathPath, symbol);
            }
            else if (symbol.Contains("greekAlphabet"))
            {
                sourcePath = string.Format("{0}Greek/{1}", bathPath, symbol);
            }
            else if (symbol.Contains("function"))
            {
                sourcePath = string.Format("{0}Function/{1}", bathPath, symbol);
            }
            else
            {
                sourcePath = string.Format("{0}Others/{1}", bathPath, symbol);
            }

            return sourcePath;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way; converting back throws.
            throw new NotImplementedException();
        }
    }
}
