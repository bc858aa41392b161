/*
 * Defines the per-entry view used by both table layouts, and the three-column table layout.
 * LatexHelpItemView turns one LatexHelpItem into three grid cells: the command text, the display
 * (LaTeX, an image fallback or a twin cell) and the keyboard input description. Given null, it
 * makes two placeholder cells instead. LatexHelpTableView2 builds a grid with a header row from
 * LatexHelpTableHeaderView2 and one row per entry. Its keyword search gathers the matching header
 * and entry cells into one list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RensaTro.Data.Formula;

namespace RensaTro.View.Formula.Latex
{
    public class LatexHelpItemView
    {
        /// <summary>
        /// Background colour painted behind math cells, and behind display cells in the paired
        /// layout.
        /// </summary>
        public static readonly string BgColor = "#FFFFFB";

        public readonly LatexHelpItem Data;
        public readonly LatexGridItem Math;
        public readonly LatexGridItem Display;
        public readonly LatexGridItem Input;

        /// <summary>
        /// A null item produces the filler slot: Data and Math stay null, and both other cells show
        /// TextItemEmpty.
        /// </summary>
        public LatexHelpItemView(
            LatexHelpItem item,
            string mathThickness,
            string displayThickness,
            string inputThickness,
            bool addBrace=false,
            double mathFontScale=0.87)
        {
            if (item != null)
            {
                Data = item;

                // With addBrace, a command text "x" is shown as "(x)".
                Math = new LatexGridItem(
                    mathThickness,
                    addBrace?string.Format("({0})", item.Math):item.Math,
                    null,
                    mathFontScale,
                    true);

                // An entry with a Twin value gets a LatexGridTwinItem built from the whole item
                // instead of a plain display cell.
                if (string.IsNullOrEmpty(item.Twin))
                {
                    double scale = 1;
                    // A zero or negative Scale falls back to 1.
                    if (item.Scale>0)
                    {
                        scale = item.Scale;
                    }
                    string latex = item.getLatex(false);
                    // When getLatex gives null, the cell receives the image path derived from the
                    // item's ID; otherwise the LaTeX string is passed with no image path.
                    if (latex == null)
                    {
                        string ImagePath = LatexHelpItem.getImagePathName(item.ID);
                        Display = new LatexGridItem(
                            displayThickness,
                            latex,
                            ImagePath,
                            scale,
                            false);
                    }
                    else
                    {
                        Display = new LatexGridItem(
                            displayThickness,
                            latex,
                            null,
                            scale,
                            false);
                    }
                }
                else
                {
                    Display = new LatexGridTwinItem(displayThickness,item);
                }

                // Input shows getDes(1) at a fixed 0.87 scale, whatever mathFontScale is.
                Input = new LatexGridItem(
                    inputThickness,
                    item.getDes(1),
                    null,
                    0.87,
                    false);
            }
            else
            {
                // Filler cells use scale 1.0 and leave Math unset; callers detect the filler by
                // that null.
                Display = new LatexGridItem(
                    displayThickness,
                    LatexHelpSubItemView.TextItemEmpty,
                    null,
                    1.0,
                    false);
                Input = new LatexGridItem(
                    inputThickness,
                    LatexHelpSubItemView.TextItemEmpty,
                    null,
                    1.0,
                    false); 
            }
        }

        /// <summary>
        /// Puts Math, Input and Display in three adjacent columns starting at column, all in one
        /// row. It needs a view built from a non-null item, since Math is created only then; the
        /// three-column table passes only real entries.
        /// </summary>
        public virtual int AddToGrid(Grid grid, int row, int column)
        {
            Math.AddToGrid(grid, row, column + 0, 1, VerticalAlignment.Center);
            Math.ChangeBorderBgColor(BgColor);
            Input.AddToGrid(grid, row, column + 1, 1, VerticalAlignment.Center);
            Display.AddToGrid(grid, row, column + 2, 1, VerticalAlignment.Center);
            return 1;
        }

        /// <summary>
        /// Each of the three cells is tested separately, so every cell containing the keyword is
        /// highlighted and returned; a filler view returns an empty list.
        /// </summary>
        public virtual List<LatexGridItem> KeyWordColor(string strKeyWord)
        {
            List<LatexGridItem> items = new List<LatexGridItem>();
            if (Data != null)
            {
                if (Math.KeyWordColor(strKeyWord))
                {
                    items.Add(Math);
                }
                if (Display.KeyWordColor(strKeyWord))
                {
                    items.Add(Display);
                }
                if (Input.KeyWordColor(strKeyWord))
                {
                    items.Add(Input);
                }
            }
            return items;
        }
    }

    public class LatexHelpTableHeaderView2
    {
        public readonly List<LatexGridHeaderItem> Titles = new List<LatexGridHeaderItem>();

        public LatexHelpTableHeaderView2(Grid Header)
        {
            for (int i = 0; i < LatexHelpTableView2.HeaderTitle.Length; i++)
            {
                string thickness = LatexGridItem.Thickness[0, i];
                string text = LatexHelpTableView2.HeaderTitle[i];
                // Only the first column gets divide set here, unlike the paired header, where
                // every even column does.
                bool divide = i== 0 ? true : false;

                LatexGridHeaderItem title = new LatexGridHeaderItem(
                    thickness,
                    text,
                    divide);
                title.AddToGrid(Header, 0, i, 1, VerticalAlignment.Center);
                Titles.Add(title);
            }
        }

        public List<LatexGridItem> KeyWordColor(string strKeyWord)
        {
            List<LatexGridItem> items = new List<LatexGridItem>();
            foreach (var title in Titles)
            {
                if (title.KeyWordColor(strKeyWord))
                {
                    items.Add(title);
                }
            }
            return items;
        }
    }

    public class LatexHelpTableView2 : LatexHelpTableView
    {
        public static readonly string RowHeights = "36";
        public static readonly string ColumnWidths = "180,180,180";
        public static readonly string[] HeaderTitle =
        {
            "符号名称",
            "键盘输入",
            "公式符号"
        };

        protected readonly LatexHelpTableHeaderView2 Header;
        protected readonly List<LatexHelpItemView> Contents = new List<LatexHelpItemView>();

        public LatexHelpTableView2(LatexHelpSubItem item)
            : base(item)
        {
            var items = LatexHelp.ShareInstance().getItems(item.ID);

            int rows = items.Count;
            // One grid row per entry plus one for the header: 4 entries give 5 rows.
            Table = ViewUtils.CreateGrid(RowHeights, rows + 1, ColumnWidths);
            Table.Margin = ViewUtils.ToMargin(LatexHelpSubItemView.TableMargin);

            Header = new LatexHelpTableHeaderView2(Table);

            int row = 0;
            int col = 0;
            LatexHelpItemView item1 = null;
            for (int i = 0; i < items.Count; i++)
            {
                row = i;
                // col stays 0: each entry fills columns 0 to 2 of its own row, at row i + 1 below
                // the header.
                col = 0;

                item1 = new LatexHelpItemView(
                        items[i],
                        LatexGridItem.Thickness[1, 0],
                        LatexGridItem.Thickness[1, 1],
                        LatexGridItem.Thickness[1, 1]);
                Contents.Add(item1);
                item1.AddToGrid(Table, row + 1, col);
            }
        }

        public override List<LatexGridItem> KeyWordColor(string strKeyWord)
        {
            // The list from Header is extended in place, header cells first, then each entry's
            // matches in row order.
            List<LatexGridItem> items = Header.KeyWordColor(strKeyWord);
            foreach (var view in Contents)
            {
                items.AddRange(view.KeyWordColor(strKeyWord));
            }
            return items;
        }
    }
}
