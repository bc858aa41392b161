/*
 * Runs the LaTeX help window: a tree of topics, a scrollable help panel built from
 * LatexHelpGroupView, and a keyword search box. Choosing a tree item scrolls the panel to that
 * view's measured position, and scrolling selects the tree item under the current offset. String
 * "from" markers let each handler ignore the event its own programmatic change raises. OnShow
 * measures positions and creates SeartchData, so searching depends on it having run. Repeating a
 * search for the same text steps through the matches one by one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RensaTro.Data.Formula;
using RensaTro.View.Formula;
using RensaTro.View.Formula.Latex;
using MM.UI.Commons;

namespace RensaTro.View.Formula
{
    public partial class LatexHelpWindow : MMBaseWindow
    {
        #region Hello
        /// <summary>
        /// Created with the window; its elements are added to panelHelp in the constructor, but
        /// positions are measured only in OnShow.
        /// </summary>
        protected LatexHelpGroupView GroupView = new LatexHelpGroupView();
        /// <summary>
        /// Debug dumps and console traces in OnShow and the tree and scroll handlers print only
        /// when this is true.
        /// </summary>
        protected readonly bool bDebug = false;
        //=> User Logic
        protected static string SeartchTextBorder_S = "#8ABFF9";
        protected static string SeartchTextBorder_N = "#000000";
        protected readonly string SearctchTextPlaceHolder;
        protected LatexHelpGroupViewData SeartchData;
        /// <summary>
        /// The last searched text and the match index; repeating the same text advances the index.
        /// </summary>
        protected string SeartchText_Last = null;
        protected int SeartchText_Tag_Index = -1;

        /// <summary>
        /// Set by GotoGroup so that the ScrollChanged event its scroll causes is skipped once.
        /// </summary>
        protected string ScrollView_Selected_From = null;
        /// <summary>
        /// Names the source of a programmatic tree selection so that TreeViewItem_Selected does not
        /// scroll in response.
        /// </summary>
        protected string TreeView_Selected_From = "";
        public LatexHelpWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            LatexHelpGroup.ShareInstance().CreateView(treeGroup);

            ShowSeatchResult(Visibility.Collapsed);
            seartchText.Visibility = Visibility.Visible;
            seartchText.GotFocus += SearcthText_GotFocus;
            seartchText.LostFocus += SearcthText_LostFocus;
            seartchText.TextChanged += SearcthText_TextChanged;
            seartchText.KeyDown += SearcthText_keyDown;
            seartchText.Focus();
            btnSeartchClear.Visibility = Visibility.Collapsed;
            this.MouseMove += mouseMove;
            GroupView.AddToView(panelHelp);
        }
        /// <summary>
        /// Scrolls to the recorded Y of the view with this ID and does nothing for an unknown ID.
        /// The marker is set before scrolling so the resulting ScrollChanged does not reselect the
        /// tree.
        /// </summary>
        protected void GotoGroup(long nID, string strFrom)
        {
            LatexHelpBaseView view = GroupView.GetView(nID);
            if (view == null) return;
            double nY = view.Position.Y;
            ScrollView_Selected_From = strFrom;
            viewHelp.ScrollToVerticalOffset(nY);
        }

        /// <summary>
        /// 关键词搜索: 自动循环搜索
        /// </summary>
        protected void SeartchKeyWord(string strFrom)
        {
            // Highlights from the previous search are cleared before anything else, so empty or
            // unmatched text leaves nothing coloured.
            SeartchData.ClearKeyWordColor();
            string text = seartchText.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                ShowSeatchResult(Visibility.Visible);
                SeartchData.EmptyData(panelResult);
                return;
            }
            if (SeartchData.KeyWordColor(text) == false)
            {
                ShowSeatchResult(Visibility.Visible);
                SeartchData.EmptyData(panelResult);
                return;
            }
            // Searching "frac" three times in a row uses indices 0, 1 and 2, while new text
            // restarts at 0.
            if ((string.IsNullOrEmpty(SeartchText_Last) != true) && (SeartchText_Last == text))
                SeartchText_Tag_Index++;
            else
            {
                SeartchText_Tag_Index = 0;
                SeartchText_Last = text;
            }
            long nTag = SeartchData.GetTag(SeartchText_Tag_Index);
            // A negative tag from GetTag ends the search without scrolling or updating the
            // results.
            if (nTag < 0)
                return;
            GotoGroup(nTag, strFrom);
            ShowSeatchResult(Visibility.Visible);
            // The "Seartch" source makes TreeViewItem_Selected ignore this selection instead of
            // scrolling a second time.
            SelectTreeView(nTag, "Seartch");
            SeartchData.AddToView(panelResult, ResultBtn_Click);
        }
        protected void ClearKeyWord(string strFrom)
        {
            // Clearing the last text makes the next search start again at index 0.
            SeartchText_Last = null;
            SeartchData.ClearKeyWordColor();
            ShowSeatchResult(Visibility.Collapsed);
            btnSeartchClear.Visibility = Visibility.Collapsed;
        }

        protected override void OnShow()
        {
            // Positions can only be measured here, after the elements are laid out inside
            // viewHelp. SeartchData is built from the group view afterwards.
            GroupView.UpdatePosition(viewHelp);
            SeartchData = new LatexHelpGroupViewData(GroupView);
            if (bDebug)
                GroupView.DumpPosition("viewHelp");
        }

        public static void ShowLatexHelp()
        {
            ShowWindow("RensaTro.View.Formula.LatexHelpWindow");
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            Point rPoint = e.GetPosition(this);
            // Only presses within the top 60 device-independent units start a window drag.
            if (rPoint.Y < 60)
                DragMove();
        }

        protected void ShowSeatchResult(Visibility visual)
        {
            viewResult.Visibility = visual;
            panelResult.Visibility = visual;
        }

        protected void SelectTreeView(long nID, string strFrom)
        {
            TreeViewItem item = LatexHelpGroup.ShareInstance().getTreeViewItem(nID);
            if (item == null) return;
            // The source is recorded only when the selection actually changes, because setting
            // IsSelected to a value it already has raises no Selected event that would consume the
            // marker.
            if (!item.IsSelected)
                TreeView_Selected_From = strFrom;
            item.IsSelected = true;
            item.BringIntoView();
        }
        #endregion
        #region Page LoadData
        private void SearcthText_GotFocus(object sender, System.EventArgs e)
        {
            seartchBorder.BorderBrush = ViewUtils.ToBrush(SeartchTextBorder_S);

            seartchTextPlaceHolder.Visibility = Visibility.Collapsed;
        }
        private void SearcthText_LostFocus(object sender, System.EventArgs e)
        {
            // The placeholder returns only when the box holds nothing but whitespace.
            if (string.IsNullOrWhiteSpace(seartchText.Text))
                seartchTextPlaceHolder.Visibility = Visibility.Visible;
            seartchBorder.BorderBrush = ViewUtils.ToBrush(SeartchTextBorder_N);
        }
        private void SearcthText_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(seartchText.Text))
            {
                seartchTextPlaceHolder.Visibility = Visibility.Visible;
                return;
            }
            seartchTextPlaceHolder.Visibility = Visibility.Collapsed;
        }
        #endregion

        #region Box Event
        private void mouseMove(object sender, MouseEventArgs e)
        {
            // The clear button is visible only while the mouse is over a search box that holds
            // text.
            if (IsMouseInElement(e, seartchBorder) && !string.IsNullOrEmpty(seartchText.Text))
            {
                seartchBorder.BorderBrush = ViewUtils.ToBrush(SeartchTextBorder_S);
                btnSeartchClear.Visibility = Visibility.Visible;
            }
            else
            {
                btnSeartchClear.Visibility = Visibility.Collapsed;
            }
        }
        private void SearcthText_keyDown(object sender, KeyEventArgs e)
        {
            // The handler checks the current keyboard state for Return rather than reading the
            // event's key.
            if (Keyboard.IsKeyDown(Key.Return))
                SeartchKeyWord("Enter");
        }
        #endregion
        #region Button Event
        //Close
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TreeViewItem_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicks on tree items are marked handled here, so they go no further.
            e.Handled = true;
        }

        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            string nID = "0";
            // Selections made by code are consumed here: the marker is reset and no scrolling
            // happens.
            if (TreeView_Selected_From == "OnScrollChanged" || TreeView_Selected_From == "Result" || TreeView_Selected_From == "Seartch")
            {
                TreeView_Selected_From = null;
                return;
            }
            if (sender is TreeView item)
            {
                if (item.SelectedItem is TreeViewItem selected && selected.Tag is string nTag)
                    nID = nTag;
            }
            // A missing or non-numeric Tag leaves nTagID at 0, and GotoGroup then ignores it
            // unless a view has ID 0.
            int.TryParse(nID, out int nTagID);
            if (bDebug)
                System.Console.WriteLine("TreeViewItem_Selected({0})", nTagID);
            GotoGroup(nTagID, "Selected");
            TreeView_Selected_From = null;
        }
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer item = (ScrollViewer)sender;
            // The wheel delta is applied directly as an offset; a delta of 120 moves the view up
            // by 120 units.
            item.ScrollToVerticalOffset(item.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        //Seartch
        private void SeartchBtn_Click(object sender, RoutedEventArgs e)
        {
            SeartchKeyWord("Click");
        }

        //tag - Clear
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            ClearKeyWord("Click");
            seartchText.Clear();
        }

        //Result
        private void ResultBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must be a boxed long; any other type makes this unboxing cast
            // throw.
            long nID = (long)((sender as Button).Tag);
            GotoGroup((int)nID, "Result");
            SelectTreeView((int)nID, "Result");
            int nIndex = SeartchData.GetTagIndex(nID);
            // The cycling index is updated only when GetTagIndex returns a value above zero.
            if (nIndex > 0)
                SeartchText_Tag_Index = nIndex;
        }

        //ScrollView
        private void ScrollView_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer item = sender as ScrollViewer;
            // One change is skipped after GotoGroup scrolls, then the marker is cleared.
            if (ScrollView_Selected_From != null)
            {
                ScrollView_Selected_From = null;
                return;
            }
            // The current offset is mapped to a help view, and the tree selects that view with the
            // "OnScrollChanged" source so no scroll comes back.
            LatexHelpBaseView view = GroupView.IsOffsetInView(item.VerticalOffset);
            if (view != null)
            {
                if (bDebug)
                    System.Console.WriteLine("ScrollView_OnScrollChanged({0}) - {1}", item.VerticalOffset, view.ID);
                SelectTreeView((int)view.ID, "OnScrollChanged");
            }
        }
        #endregion
    }
}
