/*
 * Lays out a section's entries two per row of pairs. Each entry takes two grid rows: its display
 * cell sits above its bracketed command text in one column, and its keyboard input spans both rows
 * in the next column. LatexHelpTableView1 creates the grid, lets LatexHelpTableHeaderView1 fill
 * row 0, places each entry through LatexHelpItemView1.AddToGrid, and pads an odd count with a
 * blank slot. Keyword search walks the header cells and then the stored entries, collecting every
 * cell it highlighted.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RensaTro.Data.Formula;

namespace RensaTro.View.Formula.Latex
{
    public class LatexHelpItemView1 : LatexHelpItemView
    {
        public LatexHelpItemView1(LatexHelpItem item, string mathThickness, string displayThickness, string inputThickness)
            : base(item, mathThickness, displayThickness, inputThickness, true, 0.67)
        {
        }

        public override int AddToGrid(Grid grid, int row, int column)
        {
            // Math is null only for the blank filler slot built from a null item; its display cell
            // then fills both rows of the pair by itself.
            if (Math==null)
            {
                Display.AddToGrid(grid, row, 2 * column + 0, 2, VerticalAlignment.Center);
                Display.ChangeBorderThickness(LatexGridItem.Thickness[1, 1]);
                Display.ChangeBorderBgColor(BgColor);
            }
            else
            {
                // Display sits at the bottom of the upper row and Math at the top of the lower
                // row, so the two read as one cell; offsetV is applied as a gap on both sides of
                // that joint.
                Display.AddToGrid(grid, row, 2 * column + 0, 1, VerticalAlignment.Bottom);
                Display.ChangeBorderBgColor(BgColor);
                Display.ChangeImageMargin(string.Format("0,0,0,{0}", Data.offsetV));

                Math.AddToGrid(grid, row + 1, 2 * column + 0, 1, VerticalAlignment.Top);
                Math.ChangeBorderBgColor(BgColor);
                Math.ChangeTitleMargin(string.Format("0,{0},0,0", Data.offsetV));
            }

            // Input goes in column 2 * column + 1 and spans both rows. The method returns 1 even
            // though two grid rows are used; the caller computes the rows itself.
            Input.AddToGrid(grid, row, 2 * column + 1, 2, VerticalAlignment.Center);

            return 1;
        }
    }

    public class LatexHelpTableHeaderView1
    {
        public readonly List<LatexGridHeaderItem> Titles = new List<LatexGridHeaderItem>();

        public LatexHelpTableHeaderView1(Grid Header)
        {
            for (int i = 0; i < LatexHelpTableView1.HeaderTitle.Length; i++)
            {
                string thickness = LatexGridItem.Thickness[0, i];
                string text = LatexHelpTableView1.HeaderTitle[i];
                // Even columns, the first of each name/input pair, get divide set.
                bool divide = i % 2 == 0 ? true : false;

                LatexGridHeaderItem title = new LatexGridHeaderItem(
                    thickness,
                    text,
                    divide);
                // All header cells go in grid row 0, one per column.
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

    public class LatexHelpTableView1 : LatexHelpTableView
    {
        public static readonly string RowHeights = "24";
        public static readonly string ColumnWidths = "102,164,102,164";
        public static readonly string[] HeaderTitle =
        {
            "符号名称",
            "键盘输入",
            "符号名称",
            "键盘输入"
        };

        protected readonly LatexHelpTableHeaderView1 Header;
        protected readonly List<LatexHelpItemView1> Contents = new List<LatexHelpItemView1>();

        public LatexHelpTableView1(LatexHelpSubItem item)
            : base(item)
        {
            var items = LatexHelp.ShareInstance().getItems(item.ID);

            // Ceiling of count / 2: 5 entries give 3 rows of pairs.
            int rows = items.Count / 2;
            if (items.Count % 2 != 0)
            {
                rows++;
            }
            // rows counts pairs of entries, not grid rows; each pair uses two grid rows below the
            // header.
            Table = ViewUtils.CreateGrid2("36", "24,24", rows, ColumnWidths);
            Table.Margin = ViewUtils.ToMargin(LatexHelpSubItemView.TableMargin);

            Header = new LatexHelpTableHeaderView1(Table);

            int row = 0;
            int col = 0;
            LatexHelpItemView1 item1 = null;
            for (int i = 0; i < items.Count; i++)
            {
                // Entry i goes to pair row i / 2 on side i % 2; entry 3 lands in grid row 3 (2 * 1
                // + 1), at columns 2 and 3.
                row = i / 2;
                col = i % 2;

                item1 = new LatexHelpItemView1(
                        items[i],
                        LatexGridItem.Thickness[3, col],
                        LatexGridItem.Thickness[2, col],
                        LatexGridItem.Thickness[1, 1]);
                // Only real entries are kept in Contents, so keyword search never visits the
                // filler.
                Contents.Add(item1);
                item1.AddToGrid(Table, 2 * row + 1, col);
            }
            // With an odd count the last entry has an even index, so col is 0 here; col++ moves
            // the blank slot to the right side of that same last row.
            if (items.Count % 2 != 0)
            {
                col++;
                item1 = new LatexHelpItemView1(null,
                        LatexGridItem.Thickness[3, col],
                        LatexGridItem.Thickness[2, col],
                        LatexGridItem.Thickness[1, 1]);
                item1.AddToGrid(Table, 2 * row + 1, col);
            }
        }

        public override List<LatexGridItem> KeyWordColor(string strKeyWord)
        {
            // Header matches come first in the returned list, followed by entry cells in table
            // order.
            List<LatexGridItem> items = Header.KeyWordColor(strKeyWord);
            foreach (var view in Contents)
            {
                items.AddRange(view.KeyWordColor(strKeyWord));
            }
            return items;
        }
    }
}
