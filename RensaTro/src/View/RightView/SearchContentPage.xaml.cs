/*
 * Backs a search panel that hands the actual search to outside code. Submitting a keyword that
 * differs from CurrentKeyword stores it, shows the loading indicator and raises StartSearch;
 * clearing the box does the same with an empty keyword. SetSearchItem takes a result list, hides
 * the loading indicator and toggles the empty-results tip. Picking a list entry raises
 * SearchItemSelected with the first SearchNode in the selection.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using RensaTro.Data;

#endregion

namespace RensaTro.View.RightView {
    /// <summary>
    ///     SearchContentPage.xaml 的交互逻辑
    /// </summary>
    public partial class SearchContentPage {
        public delegate void DeleWork();

        public delegate void OneArgsDeleWork(SearchNode searchNode);

        /// <summary>
        /// Starts empty and is compared with each submitted keyword, so submitting the same keyword
        /// twice in a row raises StartSearch only once.
        /// </summary>
        public string CurrentKeyword;

        public event DeleWork StartSearch;

        public event OneArgsDeleWork SearchItemSelected;

        public SearchContentPage() {
            InitializeComponent();
            
            CurrentKeyword = "";
            searchListView.OnSelecting += SearchListView_OnSelecting;
            // Stays hidden until a search is raised, and SetSearchItem hides it again.
            loading.Visibility = Visibility.Hidden;

            this.SearchBar.TextChanged += SearchBarStyle_TextChanged;
            
        }

        private void SearchBarStyle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an emptied box raises a search here; other edits wait for a submit. Resetting
            // CurrentKeyword to "" means that submitting the previous keyword again counts as new.
            if (string.IsNullOrEmpty(this.SearchBar.Text))
            {
                loading.Visibility = Visibility.Visible;

                this.CurrentKeyword = "";
                this.StartSearch?.Invoke();
            }
        }

        private void SearchListView_OnSelecting(object sender, SelectionChangedCancelEventArgs e) {
            // Non-SearchNode items are skipped, and the return after the first SearchNode means at
            // most one event per selection change.
            if (e.ItemsToSelect != null)
                foreach (var item in e.ItemsToSelect)
                    if (item is SearchNode searchNode) {
                        SearchItemSelected?.Invoke(searchNode);
                        return;
                    }
        }

        public void SetSearchItem(List<SearchNode> searchItems) {
            loading.Visibility = Visibility.Hidden;
            // A null or empty list shows the tip, and ItemsSource is still assigned, so null
            // clears the list.
            if (searchItems != null && searchItems.Count > 0)
                noContentTips.Visibility = Visibility.Hidden;
            else
                noContentTips.Visibility = Visibility.Visible;
            searchListView.ItemsSource = searchItems;
        }

       

        private void SearchBarStyle_SearchStarted(object sender, FunctionEventArgs<string> e)
        {
            // An empty submit shows the tip and hides the loading indicator without raising
            // StartSearch or touching CurrentKeyword.
            if (string.IsNullOrEmpty(e.Info))
            {
                noContentTips.Visibility = Visibility.Visible;
                loading.Visibility = Visibility.Hidden;
                return;
            }

            // For example, submitting "a" and then "a" again makes the second call do nothing,
            // because CurrentKeyword already equals "a".
            if (!this.CurrentKeyword.Equals(e.Info))
            {
                GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点内容-搜索");
                NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("节点内容-搜索");

                loading.Visibility = Visibility.Visible;

                this.CurrentKeyword = e.Info;
                this.StartSearch?.Invoke();
            }
        }
        
    }
}
