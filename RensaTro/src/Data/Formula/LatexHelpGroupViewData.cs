/*
 * Runs a keyword search over the help tree's views and builds a clickable result list.
 * LatexHelpGroupViewData walks the group view's main item views. Each LatexHelpMainItemSearchData
 * highlights a matching title and keeps the sub item views that match, and only nodes with a match
 * are kept. After KeyWordColor, GetTags flattens the matched IDs in display order, each main ID
 * before its sub IDs. AddToView adds one button per match, tagged with that ID. ClearKeyWordColor
 * removes highlighting from the kept matches only.
 */
using System.Collections.Generic;
using System;
using System.Windows.Controls;
using System.Windows;
using ELLEDEX.Infrastructure.Log;
using RensaTro.View.Formula.Latex;

namespace RensaTro.Data.Formula
{
    public abstract class SearchData
    {
        public static readonly string TextColor = "#7f7f7f";
        public static readonly int TextFontSize = 13;

        public abstract bool KeyWordColor(string strKeyWord);

        public abstract void ClearKeyWordColor();

        public abstract List<long> GetTags();

        public abstract void AddToView(StackPanel panel, RoutedEventHandler Click);

        /// <summary>
        /// Appends " ；" to the title and stores the ID as a long in Tag, so the click handler can
        /// tell which entry was chosen.
        /// </summary>
        protected Button CreateButton(string strTitle, long nID, RoutedEventHandler Click)
        {
            Button btn = ViewUtils.CreateButton(strTitle + " ；",
                TextFontSize, TextColor, "Transparent", "0,0,0,0", "0,0,0,0", null);
            btn.Tag = nID;
            btn.Click += Click;

            return btn;
        }

    }

	public class LatexHelpGroupViewData : SearchData
	{
		public readonly LatexHelpGroupView View;

		public List<LatexHelpMainItemSearchData> Children = new List<LatexHelpMainItemSearchData>();

		public LatexHelpGroupViewData(LatexHelpGroupView View)
		{
			this.View = View;
		}

		/// <summary>
		/// Children is rebuilt on each call, so a later ClearKeyWordColor reaches only the matches
		/// from the latest search.
		/// </summary>
		public override bool KeyWordColor(string strKeyWord)
		{
			Children.Clear();
			LatexHelpMainItemSearchData childData = null;
			foreach (LatexHelpMainItemView itemView in View.Children)
			{
				childData = new LatexHelpMainItemSearchData(itemView);
				if (childData.KeyWordColor(strKeyWord))
				{
					Children.Add(childData);
				}
			}

			if (Children.Count > 0)
			{
				return true;
			}
			return false;
		}

		public override void ClearKeyWordColor()
		{
			foreach (LatexHelpMainItemSearchData item in Children)
			{
				item.ClearKeyWordColor();
			}
		}

		public override List<long> GetTags()
		{
			List<long> tags = new List<long>();

			foreach (LatexHelpMainItemSearchData item in Children)
			{
				tags.AddRange(item.GetTags());
			}

			return tags;
		}

		/// <summary>
		/// Recomputes the tag list on each call. An index outside the list gives -1.
		/// </summary>
		public long GetTag(int index)
		{
			List<long> tags = GetTags();

			if (index < 0 || index >= tags.Count)
			{
				return -1;
			}

			return tags[index];
		}

		/// <summary>
		/// Returns the position of the first tag equal to nTag, or -1. Together with GetTag, this
		/// lets callers step through results by position.
		/// </summary>
		public int GetTagIndex(long nTag)
		{
			List<long> tags = GetTags();

			for (int i = 0; i < tags.Count; ++i)
			{
				if (tags[i] == nTag)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// The panel is cleared first, so repeated searches replace the earlier buttons instead of
		/// adding to them.
		/// </summary>
		public override void AddToView(StackPanel panel, RoutedEventHandler Click)
		{
			ClearData(panel);
			foreach (LatexHelpMainItemSearchData item in Children)
			{
				item.AddToView(panel, Click);
			}
		}

		public void ClearData(StackPanel panel)
		{
			panel.Children.Clear();
		}

		/// <summary>
		/// Replaces the panel's contents with a single grey text line.
		/// </summary>
		public void EmptyData(StackPanel panel)
		{
			panel.Children.Clear();

			TextBoxJson textJson = new TextBoxJson("无搜索结果", TextFontSize, TextColor,
				true, false, "Transparent", 0, "0,0,0,0");
			textJson.Margin = "0,10,0,10";
			panel.Children.Add(textJson.CreateView());
		}
	}

	public class LatexHelpMainItemSearchData : SearchData
	{
		public readonly LatexHelpMainItemView View;

		public SelectableTextBlock Title = null;

		public List<LatexHelpSubItemSearchData> Children = new List<LatexHelpSubItemSearchData>();

		public LatexHelpMainItemSearchData(LatexHelpMainItemView View)
		{
			this.View = View;
		}

		/// <summary>
		/// The title is matched using the sub item view's key colours. Sub items are checked even
		/// when the title matches. The result is true if either the title or any sub item matched.
		/// </summary>
		public override bool KeyWordColor(string strKeyWord)
		{
			Children.Clear();

			Title = null;
			if (View.Title.KeyWordColor(strKeyWord,LatexHelpSubItemView .TextKeyColor,LatexHelpSubItemView .TextKeyUnderlineColor))
			{
				Title = View.Title;
			}

			LatexHelpSubItemSearchData childData = null;
			foreach (LatexHelpSubItemView itemView in View.Children)
			{
				childData = new LatexHelpSubItemSearchData(itemView);
				if (childData.KeyWordColor(strKeyWord))
				{
					Children.Add(childData);
				}
			}

			if (Title != null)
			{
				return true;
			}
			if (Children.Count > 0)
			{
				return true;
			}
			return false;
		}

		public override void ClearKeyWordColor()
		{
			if (Title != null)
			{
				Title.ClearKeyWordColor();
			}

			foreach (LatexHelpSubItemSearchData item in Children)
			{
				item.ClearKeyWordColor();
			}
		}

		/// <summary>
		/// When the title matched, the main item's ID comes before its matching sub IDs, in the
		/// same order AddToView adds the buttons.
		/// </summary>
		public override List<long> GetTags()
		{
			List<long> tags = new List<long>();
			if (Title != null)
			{
				tags.Add(View.Data.ID);
			}

			foreach (LatexHelpSubItemSearchData item in Children)
			{
				tags.AddRange(item.GetTags());
			}

			return tags;
		}

		public override void AddToView(StackPanel panel, RoutedEventHandler Click)
		{
			if (Title != null)
			{
				Button btn = CreateButton(View.Data.Title, View.Data.ID, Click);

				panel.Children.Add(btn);
			}
			foreach (LatexHelpSubItemSearchData item in Children)
			{
				item.AddToView(panel, Click);
			}
		}
	}
}
