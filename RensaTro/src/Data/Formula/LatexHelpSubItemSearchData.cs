/*
 * Adds keyword search to a LaTeX help sub-item view. It colors matching text blocks in the view's
 * title and panel and matching grid items in its table. It keeps those matches so their coloring
 * can be cleared, and reports the view's data ID and a result button. KeyWordColor fills the lists
 * that ClearKeyWordColor and GetTags read, so it must run first.
 */
using RensaTro.View.Formula.Latex;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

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
            // Drops matches from any previous search so the lists hold only this keyword's hits.
            TextBlocks.Clear();
            LetexItems.Clear();

            List<UIElement> List = new List<UIElement>();
            if (this.View.Title != null)
            {
                ViewUtils.GetChildByClassName(this.View.Title, "SelectableTextBlock", List);
            }
            if (this.View.Panel != null)
            {
                ViewUtils.GetChildByClassName(this.View.Panel, "SelectableTextBlock", List);
            }

            SelectableTextBlock stb = null;
            foreach (UIElement Child in List)
            {
                stb = Child as SelectableTextBlock;
                if (stb != null)
                {
                    // Only blocks whose coloring call reports a match are kept for later clearing.
                    if (stb.KeyWordColor(strKeyWord, LatexHelpSubItemView.TextKeyColor, LatexHelpSubItemView.TextKeyUnderlineColor))
                    {
                        TextBlocks.Add(stb);
                    }
                }
            }
            if (this.View.Table != null)
            {
                // The table's returned list replaces this one rather than being appended to it.
                LetexItems = this.View.Table.KeyWordColor(strKeyWord);
            }
            if (this.TextBlocks.Count > 0) { return true; }
            if (this.LetexItems.Count > 0) { return true; }
            return false;
        }
        public override void ClearKeyWordColor()
        {
            foreach (SelectableTextBlock Child in this.TextBlocks)
            {
                Child.ClearKeyWordColor();
            }
            foreach (LatexGridItem Child in LetexItems)
            {
                Child.ClearKeyWordColor();
            }
        }

        /// <summary>
        /// Gives at most one ID, the view's data ID, when the last search matched anything;
        /// otherwise the list is empty.
        /// </summary>
        public override List<long> GetTags()
        {
            List<long> IDs = new List<long>();
            if (this.TextBlocks.Count > 0)
            {
                IDs.Add(this.View.Data.ID);
            }
            else if (this.LetexItems.Count>0)
            {
                IDs.Add(this.View.Data.ID);
            }

            return IDs;
        }

        public override void AddToView(StackPanel panel, RoutedEventHandler Click)
        {
            Button btn = CreateButton(this.View.Data.Title, this.View.Data.ID, Click);
            panel.Children.Add(btn);
        }
    }
}
