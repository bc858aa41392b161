/*
 * Represents one column of table cells, keeping every cell's width in step with the column's own
 * rectangle and building the hit-test areas around it. Width changes go through SetColumnWidth or
 * SetColumnWidthForCells. Both compare the requested width with the widest editor minimum plus the
 * editor margin, write the width to the cells and then rebuild the track areas from the new
 * rectangle. RecordColumnWidth saves the current width and the first cell's custom width, and
 * MoveOffset keeps each cell's column number equal to the column's.
 */
using System;
using System.Linq;
using System.Windows;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class ColumnInfo : GroupCellsInfo
    {       
        /// <summary>
        /// Column 0 gets no left drag area in ConfigTrackArea, and MoveOffset copies this value
        /// into every cell.
        /// </summary>
        public int ColumnNum;
        /// <summary>
        /// Read straight from the rectangle, so it changes only when _rect is written by the width
        /// setters or the Rect property.
        /// </summary>
        internal double ColumnWidth
        {
            get
            {
                return _rect.Width;
            }
        }

        /// <summary>
        /// Saved by RecordColumnWidth together with RecordMinWidth.
        /// </summary>
        internal double RecordWidth
        {
            get;set;
        }

        internal double RecordMinWidth
        {
            get;set;
        }
        private ColumnInfo() { }

       
        /// <summary>
        /// A negative width is ignored; otherwise the width is raised to the layout minimum.
        /// Example: editor minimums 40 and 55 with a requested 30 give 55 plus EditorMargin. When
        /// isManual is true, each cell's CustomWidth is also set.
        /// </summary>
        public void SetColumnWidth(double width,bool isManual)
        {            
            if (width < 0)
            {
                return;
            }

            // Taken from the current editors before any cell is changed, so the clamp reflects the
            // content as it stands.
            var minWidth = GetMinLayoutWidth();
            if (width < minWidth)
            {
                //不能小于各个组件的内容最小值
                width = minWidth;
            }

            // With no cells, only the rectangle width changes.
            if (Cells != null && Cells.Any())
            {
                foreach (var cell in Cells)
                {
                    cell.Width = width;
                    if (isManual)
                    {
                        //同时更新手动拖动宽度的值
                        cell.CustomWidth = width;
                    }                   
                }
            }

            // Writes the field and not the Rect property, so ConfigTrackArea has to be called
            // explicitly for the handles to follow the new right edge.
            _rect.Width = width;
            ConfigTrackArea();
        }

        /// <summary>
        /// Every cell's CustomWidth becomes minWidth in all cases. The width itself is applied to
        /// the cells and the rectangle only when it is at least the layout minimum. Example: a
        /// minimum of 50 and a width of 40 leave the widths and track areas as they were.
        /// </summary>
        internal void SetColumnWidthForCells(double width,double minWidth)
        {
            double minLayoutWidth = GetMinLayoutWidth();
            foreach (var cell in Cells)
            {
                cell.CustomWidth = minWidth;

                if (width >= minLayoutWidth)
                {
                    cell.Width = width;
                }
            }
            if (width >= minLayoutWidth)
            {
                _rect.Width = width;
                ConfigTrackArea();
            }
        }


        /// <summary>
        /// 宽度是否符合最小layout宽度
        /// </summary>
        /// <param name="width"></param>
        /// <returns></returns>
        internal bool isValidWidth(double width)
        {
            // Uses the same comparison that SetColumnWidthForCells uses to decide whether to apply
            // a width.
            if (width >= GetMinLayoutWidth())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 获取最小设置宽度
        /// </summary>
        internal double GetMinLayoutWidth()
        {
            // The largest editor layout minimum, with EditorMargin added once; an empty column
            // yields just the margin.
            double width = 0.0;
            foreach (var cell in Cells)
            {
                width = Math.Max(width, cell.Editor.GetLayoutMinWidth());
            }
            width += VisualTableCell.EditorMargin;

            return width;
        }

        /// <summary>
        /// 记录参数
        /// </summary>
        internal void RecordColumnWidth()
        {
            // Needs at least one cell, because indexing Cells[0] throws on an empty list.
            RecordWidth = ColumnWidth;
            RecordMinWidth = Cells[0].GetColumnCustomWidth();
        }


        /// <summary>
        /// 基于当前的显示内容，获取当前列的宽度
        /// 如果自定义宽度大于当前宽度，则取自定义宽度
        /// </summary>
        /// <returns></returns>
        internal double GetRealColumnWidth()
        {
            // The widest GetRealWidth of any cell, with no margin added; 0 for an empty column.
            double width = 0;
            foreach (var cell in Cells)
            {
                width = Math.Max(cell.GetRealWidth(), width);
            }

            return width;
        }

        internal ColumnInfo(VisualTable table,int columnNum)
        {
            Table = table;

            // Insert handles 8 wide and 12 tall, replacing the base 3 by 3, placed above and below
            // the column.
            _InsertTrackAreaH = 12;
            _InsertTrackAreaW = 8;

            ColumnNum = columnNum;       
        }

        internal void AddCell(VisualTableCell cell)
        {
            // Does not change the cell's ColumnNum or width.
            Cells.Add(cell);
        }

        /// <summary>
        /// Example: column 2 moved by -1 becomes column 1, and so does each of its cells.
        /// </summary>
        internal void MoveOffset(int offset)
        {
            ColumnNum += offset;
            foreach (var cell in Cells)
            {
                cell.ColumnNum = ColumnNum;
            }
        }


        protected override void ConfigTrackArea()
        {
            base.ConfigTrackArea();

            // Corner insert areas sit outside the rectangle, above the top edge and below the
            // bottom edge. Example: with X=100, Y=20, W=80, H=30, LeftTop is (100,8,8,12),
            // RightTop is (172,8,8,12) and LeftBottom is (100,50,8,12).
            LeftTopTrackArea = new Rect(_rect.X, _rect.Y - _InsertTrackAreaH, _InsertTrackAreaW, _InsertTrackAreaH);
            LeftBottomTrackArea = new Rect(_rect.X, _rect.Bottom, _InsertTrackAreaW, _InsertTrackAreaH);
            RightTopTrackArea = new Rect(_rect.Right - _InsertTrackAreaW, _rect.Y - _InsertTrackAreaH, _InsertTrackAreaW, _InsertTrackAreaH);
            RightBottomTrackArea = new Rect(_rect.Right - _InsertTrackAreaW, _rect.Bottom, _InsertTrackAreaW, _InsertTrackAreaH);
            if (ColumnNum != 0)
            {
                //如果不是第一列头，则可以左移动拉动列
                LeftTrackArea = new Rect(_rect.Left, _rect.Y + _DragTrackAreaH, _DragTrackAreaW, _rect.Height - _DragTrackAreaH * 2);
            }
            else
            {
                //如果是第一列，则不能向左拉伸
                LeftTrackArea = Rect.Empty;
            }
            RightTrackArea = new Rect(_rect.Right - _DragTrackAreaW, _rect.Y + _DragTrackAreaH, _DragTrackAreaW, _rect.Height - _DragTrackAreaH * 2);

            // The select strips fill the gap between the corner areas; for W=80 they start at X+8
            // and are 64 wide.
            TopSelectTrackArea = new Rect(_rect.X + _InsertTrackAreaW, _rect.Y - _InsertTrackAreaH, _rect.Width - _InsertTrackAreaW * 2, _InsertTrackAreaH);
            BottomSelectTrackArea = new Rect(_rect.X + _InsertTrackAreaW, _rect.Bottom, _rect.Width - _InsertTrackAreaW * 2, _InsertTrackAreaH);        
        }

        internal bool PointInTrackArea(Point pt)
        {
            // Counts the body and the top and bottom select strips; the corner insert areas lie
            // outside these and are not counted.
            if (_rect.Contains(pt) || TopSelectTrackArea.Contains(pt) || BottomSelectTrackArea.Contains(pt))
            {
                return true;
            }
            return false;
        }
       
    }
}
