/*
 * Search results for the formula help tree: each search-data object wraps a view, highlights a
 * keyword in it and records which parts matched. LatexHelpGroupViewData wraps the whole group view
 * and builds a LatexHelpMainItemSearchData per main item, which in turn builds one per sub item.
 * Only objects with a match are kept as Children. After KeyWordColor, GetTags lists the matched
 * IDs, AddToView writes the matches into a panel, and ClearKeyWordColor removes highlighting from
 * the kept matches.
 */
using RensaTro.View.Formula.Latex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.Data.Formula
{
    //搜索结果显示数据
    public abstract class SearchData
    {
        //文字颜色（2/2）
        public static readonly string        TextColor = "#7f7f7f";
        /// <summary>
        /// TextColor and this size are shared by result buttons and the no-results text.
        /// </summary>
        public static readonly int           TextFontSize = 13;

        /// <summary>
        /// Applies highlighting for strKeyWord and returns whether anything in this object matched;
        /// the implementations here rebuild their match list on each call.
        /// </summary>
        public        abstract bool          KeyWordColor(string strKeyWord);
        public        abstract void          ClearKeyWordColor();
        public        abstract List<long>    GetTags();
        public        abstract void          AddToView(StackPanel panel, RoutedEventHandler Click);

        /// <summary>
        /// The title gets a trailing " ；" separator before it becomes the button text.
        /// </summary>
        protected Button CreateButton(string strTitle, long nID, RoutedEventHandler Click)
        {
            Button button = ViewUtils.CreateButton(strTitle + " ；",
                    TextFontSize, TextColor, "Transparent", "0,0,0,0", "0,0,0,0");
            button.Tag = nID;
            button.Click += Click;
            return button;
        }
    }

    //对应于帮助组数据 「LatexHelpGroupView」
    public class LatexHelpGroupViewData : SearchData
    {
        public readonly LatexHelpGroupView View;
        public List<LatexHelpMainItemSearchData> Children = new List<LatexHelpMainItemSearchData>();

        public LatexHelpGroupViewData(LatexHelpGroupView View)
        {
            this.View = View;
        }

        /// <summary>
        /// Children is rebuilt from scratch with a new object per main item view, and main items
        /// without a match are dropped. Returns true when at least one remains.
        /// </summary>
        public override bool KeyWordColor(string strKeyWord)
        {
            this.Children.Clear();

            LatexHelpMainItemSearchData dataTmp = null;
            foreach (LatexHelpMainItemView child in View.Children)
            {
                dataTmp = new LatexHelpMainItemSearchData(child);
                if (dataTmp.KeyWordColor(strKeyWord))
                {
                    this.Children.Add(dataTmp);
                }
            }
            if (this.Children.Count > 0) return true;

            return false;
        }
        /// <summary>
        /// Clears highlighting only on the matches kept by the last KeyWordColor.
        /// </summary>
        public override void ClearKeyWordColor()
        {
            foreach (LatexHelpMainItemSearchData child in this.Children)
            {
                child.ClearKeyWordColor();
            }
        }

        /// <summary>
        /// Concatenates the children's tags in child order.
        /// </summary>
        public override List<long> GetTags()
        {
            List<long> result = new List<long>();
            foreach (LatexHelpMainItemSearchData child in this.Children)
            {
                result.AddRange(child.GetTags());
            }
            return result;
        }
        /// <summary>
        /// Rebuilds the tag list on every call. Tags [3, 51, 52] give GetTag(1) = 51 and GetTag(3)
        /// = -1.
        /// </summary>
        public long GetTag(int index)
        {
            List<long> tags = GetTags();
            if (index < 0 || index >= tags.Count) return -1;
            return tags[index];
        }
        /// <summary>
        /// Returns the index of the first equal tag, or -1; with the tags [3, 51, 52], 52 gives 2.
        /// </summary>
        public int GetTagIndex(long nTag)
        {
            List<long> tags = GetTags();
            for (int x = 0; x < tags.Count; x++)
            {
                if (tags[x] == nTag)
                    return x;
            }
            return -1;
        }

        /// <summary>
        /// The panel is emptied first, so a new search replaces the earlier results.
        /// </summary>
        public override void AddToView(StackPanel panel, RoutedEventHandler Click)
        {
            ClearData(panel);
            //搜索结果
            foreach (LatexHelpMainItemSearchData child in this.Children)
            {
                child.AddToView(panel, Click);
            }
        }

        //清空搜索结果
        public void ClearData(StackPanel panel)
        {
            panel.Children.Clear();
        }

        /// <summary>
        /// Replaces the panel contents with a single no-results message.
        /// </summary>
        public void EmptyData(StackPanel panel)
        {
            panel.Children.Clear();
            TextBoxJson json = new TextBoxJson("无搜索结果", SearchData.TextFontSize, SearchData.TextColor);
            json.Margin = "0,10,0,10";
            panel.Children.Add(json.CreateView());
        }
    }

    //对应于帮助组中的帮助数据 「LatexHelpMainItemView」
    public class LatexHelpMainItemSearchData : SearchData
    {
        public readonly LatexHelpMainItemView View;
        public SelectableTextBlock Title;
        public List<LatexHelpSubItemSearchData> Children = new List<LatexHelpSubItemSearchData>();

        public LatexHelpMainItemSearchData(LatexHelpMainItemView View)
        {
            this.View = View;
        }

        /// <summary>
        /// Title is set only when the title text itself matched, and sub items are kept only when
        /// they matched; the result is true if either holds.
        /// </summary>
        public override bool KeyWordColor(string strKeyWord)
        {
            Children.Clear();
            Title = null; //清空自己的数据

            if (View.Title.KeyWordColor(strKeyWord, LatexHelpSubItemView.TextKeyColor, LatexHelpSubItemView.TextKeyUnderlineColor))
            {
                Title = View.Title;
            }
            LatexHelpSubItemSearchData dataTmp = null;
            foreach (LatexHelpSubItemView child in View.Children)
            {
                dataTmp = new LatexHelpSubItemSearchData(child);
                if (dataTmp.KeyWordColor(strKeyWord))
                {
                    this.Children.Add(dataTmp);
                }
            }
            if (Title != null) return true;
            if (this.Children.Count > 0) return true;

            return false;
        }
        public override void ClearKeyWordColor()
        {
            if (Title != null)
            {
                Title.ClearKeyWordColor();
            }
            foreach (LatexHelpSubItemSearchData child in this.Children)
            {
                child.ClearKeyWordColor();
            }
        }

        /// <summary>
        /// The main item's own ID comes before its sub items' tags, the same order in which
        /// AddToView puts the title button before the children.
        /// </summary>
        public override List<long> GetTags()
        {
            List<long> result = new List<long>();
            if (Title != null)
            {
                result.Add(View.Data.ID);
            }
            foreach (LatexHelpSubItemSearchData child in this.Children)
            {
                result.AddRange(child.GetTags());
            }
            return result;
        }

        public override void AddToView(StackPanel panel, RoutedEventHandler Click)
        {
            //标题
            if (Title != null)
            {
                Button button = CreateButton(View.Data.Title, View.Data.ID, Click);
                panel.Children.Add(button);
            }
            //搜索结果
            foreach (LatexHelpSubItemSearchData child in this.Children)
            {
                child.AddToView(panel, Click);
            }
        }
    }
}
