/*
 * Builds the cells of the help tables. A base cell owns a Border plus either a text block or an
 * image, and AddToGrid places them in the same grid cell. The border is added first, so the
 * content is drawn above it. A header variant uses fixed border colours and header text. A twin
 * variant joins one formula and its twins into a generated StackPanel, separated by "；". The
 * Change* and keyword methods restyle an existing cell and do nothing when the element they touch
 * is absent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RensaTro.Data.Formula;
using RensaTro.View.Formula.Latex;

namespace RensaTro.View.Formula.Latex
{
    public class LatexGridItem
    {
        /// <summary>
        /// Border thickness strings arranged in four rows of four columns; some entries hold "-"
        /// instead of a thickness.
        /// </summary>
        public static string[,] Thickness = new string[,]{
            { "1,1,1,1", "0,1,1,1","0,1,1,1","0,1,1,1"},
            { "1,0,1,1", "0,0,1,1","0,0,1,1","0,0,1,1"},
            { "1,0,1,0", "0,0,1,0","-","-"},
            { "1,0,1,1", "0,0,1,1","-","-"},
        };
        public SelectableTextBlock Title;
        public Image Image;
        public Border Border;
        /// <summary>
        /// Recorded by the constructors so that the bold state chosen at build time is kept with
        /// the cell.
        /// </summary>
        protected bool Bold = false;
        public LatexGridItem()
        {

        }
        /// <summary>
        /// A null Text selects an image cell, and any other Text selects a text cell. imgSacale
        /// scales the image in one case and the font in the other.
        /// </summary>
        public LatexGridItem(string borderThickness, string Text, string imagePath = null, double imgSacale = 1.0, bool Bold = false)
        {
            Border = ViewUtils.CreateBorder(borderThickness);

            if (Text == null)
            {
                Image = ViewUtils.CreateImage(imagePath, UriKind.Absolute, imgSacale);
                Image.HorizontalAlignment = HorizontalAlignment.Center;
            }
            else
            {
                // The scaled font size is truncated to an int; for example, a product of 22.4
                // becomes size 22.
                int nSize = (int)(LatexHelpSubItemView.DefaultFontSize * imgSacale);
                Title = ViewUtils.CreateTextBlock(Text, nSize);
                this.Bold = Bold;
                if (this.Bold)
                {
                    Title.FontWeight = FontWeights.UltraBold;
                }
            }
        }
        /// <summary>
        /// The border goes in before the content so the content layers above it. A row span is set
        /// only when nRowSpan exceeds 1, and vAlign applies only to content that is not spanning
        /// rows.
        /// </summary>
        public virtual void AddToGrid(Grid grid, int row, int column, int nRowSpan = 1, VerticalAlignment vAlign = VerticalAlignment.Center)
        {
            if (Border != null)
            {
                ViewUtils.AddChild(grid, Border, row, column);
                if (nRowSpan > 1)
                    Grid.SetRowSpan(Border, nRowSpan);
            }
            // A cell with a title places only the title; the image is placed only when no title
            // exists.
            if (Title != null)
            {
                ViewUtils.AddChild(grid, Title, row, column);
                if (nRowSpan > 1)
                {
                    Grid.SetRowSpan(Title, nRowSpan);
                }
                else
                {
                    Title.VerticalAlignment = vAlign;
                }
            }
            else if (Image != null)
            {
                ViewUtils.AddChild(grid, Image, row, column);
                if (nRowSpan > 1)
                {
                    Grid.SetRowSpan(Image, nRowSpan);
                }
                else
                {
                    Image.VerticalAlignment = vAlign;
                }
            }
        }
        public bool KeyWordColor(string strKeyWord)
        {
            // Image-only cells have no text, so they report no keyword match.
            if (Title == null)
                return false;
            // Highlighting is delegated to the text block with the sub item view's shared key
            // colours.
            return Title.KeyWordColor(strKeyWord, LatexHelpSubItemView.TextKeyColor, LatexHelpSubItemView.TextKeyUnderlineColor);
        }
        public void ClearKeyWordColor()
        {
            if (Title == null)
                return;
            Title.ClearKeyWordColor();
        }
        public void ChangeBorderThickness(string borderThickness)
        {
            if (Border == null)
                return;
            Border.BorderThickness = ViewUtils.ToThickness(borderThickness);
        }
        public void ChangeBorderBgColor(string Background)
        {
            if (Border == null)
                return;
            Border.Background = ViewUtils.ToBrush(Background);
        }
        public void ChangeImageMargin(string borderThickness)
        {
            if (Image == null)
                return;
            Image.Margin = ViewUtils.ToMargin(borderThickness);
        }
        public void ChangeTitleMargin(string borderThickness)
        {
            if (Title == null)
                return;
            Title.Margin = ViewUtils.ToMargin(borderThickness);
        }
    }
    public class LatexGridHeaderItem : LatexGridItem
    {
        /// <summary>
        /// This constructor calls the parameterless base constructor, so it creates the border and
        /// title itself, always as text with the default font size.
        /// </summary>
        public LatexGridHeaderItem(string borderThickness, string Text, bool Bold = false)
        {
            Border = ViewUtils.CreateBorder(borderThickness, "#cccccc", "#f4f6f7");
            Title = ViewUtils.CreateTextBlock(Text, LatexHelpSubItemView.DefaultFontSize, null, true, true);
            this.Bold = Bold;
            if (this.Bold)
            {
                Title.FontWeight = FontWeights.UltraBold;
            }
        }
    }
    // 为双目录公式的生成编写的模型
    public class LatexGridTwinItem : LatexGridItem
    {
        public StackPanel Panel; //链接用: 视图.
        /// <summary>
        /// Appends one formula to the panel description. Latex text becomes a text box, and
        /// otherwise an image located by the item's ID is used.
        /// </summary>
        protected void AddUIJson(PanelJson panelData, LatexHelpItem item)
        {
            double nScale = 1.0;
            // A Scale of zero or below falls back to 1.0.
            if (item.Scale > 0)
                nScale = item.Scale;
            if (item.Latex != null)
            {
                int nSize = (int)(LatexHelpSubItemView.DefaultFontSize * nScale);
                panelData.AddUIJson(new TextBoxJson(item.Latex, nSize, "#ff000000", true));
            }
            else
            {
                string strImagePath = LatexHelpItem.getImagePathName(item.ID);
                panelData.AddUIJson(new ImageJson(strImagePath, 1, nScale));
            }
        }
        /// <summary>
        /// Builds the main formula first, then for each twin a "；" separator at 1.4 times the
        /// default font size followed by that twin.
        /// </summary>
        public LatexGridTwinItem(string borderThickness, LatexHelpItem item)
        {
            Border = ViewUtils.CreateBorder(borderThickness);
            PanelJson panelData = new PanelJson();
            AddUIJson(panelData, item);
            foreach (LatexHelpItem child in item.TWINs)
            {
                int nSize = (int)(LatexHelpSubItemView.DefaultFontSize * 1.4);
                panelData.AddUIJson(new TextBoxJson("；", nSize, "#ff000000", true));
                AddUIJson(panelData, child);
            }
            // The cast requires CreateView to return a StackPanel; any other element type throws
            // InvalidCastException.
            Panel = (StackPanel)panelData.CreateView();
            Panel.HorizontalAlignment = HorizontalAlignment.Center;
            Panel.VerticalAlignment = VerticalAlignment.Center;
        }
        /// <summary>
        /// Same placement rules as the base method, but the generated Panel takes the place of the
        /// title or image.
        /// </summary>
        public override void AddToGrid(Grid grid, int row, int column, int nRowSpan = 1, VerticalAlignment vAlign = VerticalAlignment.Center)
        {
            if (Border != null)
            {
                ViewUtils.AddChild(grid, Border, row, column);
                if (nRowSpan > 1)
                    Grid.SetRowSpan(Border, nRowSpan);
            }
            if (Panel != null)
            {
                ViewUtils.AddChild(grid, Panel, row, column);
                if (nRowSpan > 1)
                {
                    Grid.SetRowSpan(Panel, nRowSpan);
                }
                else
                {
                    Panel.VerticalAlignment = vAlign;
                }
            }
        }
    }
}
