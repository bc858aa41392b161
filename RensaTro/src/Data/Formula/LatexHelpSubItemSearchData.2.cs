/*
 * Serves as the search result for one LaTeX help sub-item view. KeyWordColor collects the
 * SelectableTextBlock children of the view's title and panel, colors the keyword in each, and
 * keeps the ones that matched. It also takes the matching grid items from the view's table.
 * ClearKeyWordColor later uncolors those lists, and GetTags reports the view's data ID from them,
 * so KeyWordColor has to run first. AddToView adds one button carrying the item's title and ID.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RensaTro.View.Formula.Latex;

namespace RensaTro.Data.Formula
{
    public class LatexHelpSubItemSearchData : SearchData
    {
        public readonly LatexHelpSubItemView View;

        public List<SelectableTextBlock> TextBlocks = new List<SelectableTextBlock>();

        public List<LatexGridItem> LetexItems = new List<LatexGridItem>();

        public LatexHelpSubItemSearchData(LatexHelpSubItemView View)
        {
            this.View = View;
        }

        public override bool KeyWordColor(string strKeyWord)
        {
            // Clearing only drops the references to earlier matches without removing their color,
            // so ClearKeyWordColor must run before a new search.
            TextBlocks.Clear();
            LetexItems.Clear();

            List<UIElement> Items = new List<UIElement>();

            if (View.Title != null)
            {
                ViewUtils.GetChildByClassName(View.Title, "SelectableTextBlock", Items);
            }

            if (View.Panel != null)
            {
                ViewUtils.GetChildByClassName(View.Panel, "SelectableTextBlock", Items);
            }

            SelectableTextBlock textblock = null;
            foreach (UIElement e in Items)
            {
                textblock = e as SelectableTextBlock;
                // A block is kept only when its own KeyWordColor reports a match, so blocks
                // without the keyword are never cleared later.
                if (textblock != null && textblock.KeyWordColor(strKeyWord, LatexHelpSubItemView.TextKeyColor, LatexHelpSubItemView.TextKeyUnderlineColor))
                {
                    TextBlocks.Add(textblock);
                }
            }

            if (View.Table != null)
            {
                // The table's result replaces the list outright. If there is no table, the list
                // stays empty.
                LetexItems = View.Table.KeyWordColor(strKeyWord);
            }

            if (TextBlocks.Count > 0)
            {
                return true;
            }

            if (LetexItems.Count > 0)
            {
                return true;
            }

            return false;
        }

        public override void ClearKeyWordColor()
        {
            foreach (SelectableTextBlock textblock in TextBlocks)
            {
                textblock.ClearKeyWordColor();
            }

            foreach (LatexGridItem griditem in LetexItems)
            {
                griditem.ClearKeyWordColor();
            }
        }

        public override List<long> GetTags()
        {
            List<long> tags = new List<long>();

            // The ID is added at most once, whether the match came from text, the grid, or both.
            if (TextBlocks.Count > 0)
            {
                tags.Add(View.Data.ID);
            }
            else if (LetexItems.Count > 0)
            {
                tags.Add(View.Data.ID);
            }

            return tags;
        }

        public override void AddToView(StackPanel panel, RoutedEventHandler Click)
        {
            Button LatexTypeButton = CreateButton(View.Data.Title, View.Data.ID, Click);
            panel.Children.Add(LatexTypeButton);
        }
    }
}
