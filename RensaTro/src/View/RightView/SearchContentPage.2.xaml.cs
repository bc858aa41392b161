/*
 * Drives a search panel. A submitted keyword, or a search bar emptied by editing, shows the
 * loading indicator and raises StartSearch. Results come back through SetSearchItem, which hides
 * the indicator and shows the empty-results tip when nothing was found. Picking a result raises
 * SearchItemSelected with that node, and CurrentKeyword holds the keyword of the last search
 * started.
 */
using HandyControl.Data;
using RensaTro.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SearchContentPage.xaml 的交互逻辑
    /// </summary>
    public partial class SearchContentPage : Grid
    {
        //搜索请求回调
        public delegate void DeleWork();
        public event DeleWork StartSearch;

        //查找结果单项选择回调
        public delegate void OneArgsDeleWork(SearchNode searchNode);
        public event OneArgsDeleWork SearchItemSelected;
        

        /// <summary>
        /// Starts as the empty string and is compared with each submitted keyword, so the same
        /// search is not started twice in a row.
        /// </summary>
        public string CurrentKeyword;

        public SearchContentPage()
        {
            InitializeComponent();
            CurrentKeyword = "";
            searchListView.OnSelecting += SearchListView_OnSelecting;
            loading.Visibility = Visibility.Hidden;
            SearchBar.TextChanged += SearchBarStyle_TextChanged;
        }

        private void SearchBarStyle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only a bar emptied by editing does anything here: the keyword resets to "" and
            // StartSearch is raised. After this reset, resubmitting the previous keyword is no
            // longer skipped as a repeat.
            if(string.IsNullOrEmpty(SearchBar.Text))
            {
                loading.Visibility = Visibility.Visible;
                CurrentKeyword = "";
                StartSearch?.Invoke();
            }
        }

        /// <summary>
        /// 搜索结果项被选中时通知外部
        /// </summary>
        private void SearchListView_OnSelecting(object sender, SelectionChangedCancelEventArgs e)
        {
            // Only the first SearchNode among the items being selected is reported. Items of other
            // types are skipped, and any later nodes are ignored.
            if (e.ItemsToSelect != null)
            {
                foreach (var item in e.ItemsToSelect)
                {
                    if (item is SearchNode)
                    {
                        var searchNode = item as SearchNode;
                        SearchItemSelected?.Invoke(searchNode);
                        break;
                    }
                    else
                    {
                        continue;
                    }
                   
                }

                
            }
        }

        public void SetSearchItem(List<SearchNode> searchItems)
        {
            loading.Visibility = Visibility.Hidden;
            // A null or empty list shows the no-content tip. The list is still bound as given,
            // null included.
            if(searchItems != null && searchItems.Count > 0)
            {
                noContentTips.Visibility = Visibility.Hidden;
            }
            else
            {
                noContentTips.Visibility = Visibility.Visible;
            }
            searchListView.ItemsSource = searchItems;

        }

        private void SearchBarStyle_SearchStarted(object sender, FunctionEventArgs<string> e)
        {
            // An empty submission shows the no-content tip and stops without raising StartSearch
            // or changing CurrentKeyword.
            if (string.IsNullOrEmpty(e.Info))
            {
                noContentTips.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
                return;

            }

            // Example: submitting "map" twice raises StartSearch once, because the second
            // submission equals CurrentKeyword.
            if (!CurrentKeyword.Equals(e.Info))
            {
                loading.Visibility = Visibility.Visible;
                CurrentKeyword = e.Info;
                StartSearch?.Invoke();
                
            }
        }
    }
}
