/*
 * Represents one row of table cells. The row's height is kept at least as tall as the tallest cell
 * content and the default minimum, is written to each cell, and the rectangle's height is taken
 * from the first cell. Each added cell's HeightChangebyWidthHandler is wired to SetRowHeight, so a
 * height change caused by a width change re-runs the row layout as non-manual. The track areas are
 * built to the left and right of the row.
 */
using System;
using System.Linq;
using System.Windows;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class RowInfo : GroupCellsInfo
    {
        /// <summary>
        /// Row 0 gets no top drag area in ConfigTrackArea, and MoveOffset copies this value into
        /// every cell.
        /// </summary>
        public int RowNum;
        public double RowHeight
        {
            get
            {
                return _rect.Height;
            }
        }

        /// <summary>
        /// Saved by RecordRowHeight together with RecordMinHeight.
        /// </summary>
        internal double RecordHeight
        {
            get; set;
        }

        internal double RecordMinHeight
        {
            get; set;
        }

        /// <summary>
        /// A fixed floor from the defaults, the same for every row.
        /// </summary>
        public double RowMinHeight
        {
            get
            {
                return TableCellDefaultUtils.DefaultCellMinSize.Height;
            }
        }

        private RowInfo() { }

        /// <summary>
        /// A negative height is ignored, and with no cells nothing changes at all. A manual call
        /// passes the height as minHeight, so each CustomHeight takes it. An automatic call passes
        /// -1, which leaves CustomHeight alone while RowMinHeight is not negative.
        /// </summary>
        internal void SetRowHeight(double height,bool isManual)
        {            
            if (height < 0)
            {
                return;
            }

            if (Cells != null && Cells.Any())
            {
                double tmpH = 0.0;
                foreach (var cell in Cells)
                {
                    tmpH = Math.Max(tmpH, cell.ContentSize.Height);
                }

                if (height < tmpH)
                {
                    height = tmpH;
                }
                if (isManual)
                {
                    SetRowHeightForCells(height, height, isManual);
                }
                else
                {
                    SetRowHeightForCells(height, -1, isManual);
                }
                
            }
        }

        /// <summary>
        /// Each cell's floor is RowMinHeight when the change is manual; otherwise it is the larger
        /// of RowMinHeight and the cell's CustomHeight. Example: with RowMinHeight 20, CustomHeight
        /// 40 and a height of 30, an automatic change gives 40 and a manual one gives 30.
        /// </summary>
        internal void SetRowHeightForCells(double height, double minHeight, bool isManual)
        {
            foreach (var cell in Cells)
            {
                if (minHeight >= RowMinHeight)
                {
                    cell.CustomHeight = height;
                }

                double dMinHeight = RowMinHeight;
                if (!isManual)
                {
                    //调整列的宽度，则要遵循回车换行无效时撤销对行高的调整
                    dMinHeight = Math.Max(RowMinHeight, cell.CustomHeight);
                }

                if (height >= dMinHeight)
                {
                    cell.Height = height;
                }
                else
                {
                    cell.Height = dMinHeight;
                }
            }

            // Taken from the first cell, so at least one cell is needed; cells can end up with
            // different heights when their CustomHeight values differ.
            _rect.Height = Cells[0].Height;
            ConfigTrackArea();
        }

        /// <summary>
        /// 记录参数
        /// </summary>
        internal void RecordRowHeight()
        {
            // Needs at least one cell, because indexing Cells[0] throws on an empty list.
            RecordHeight = RowHeight;
            RecordMinHeight = Cells[0].GetRowCustomHeight();
        }

        internal RowInfo(VisualTable table, int rowNum)
        {
            Table = table;

            // Insert handles 12 wide and 8 tall, placed to the left and right of the row.
            _InsertTrackAreaH = 8;
            _InsertTrackAreaW = 12;

            RowNum = rowNum;
        }

        internal void AddCell(VisualTableCell cell)
        {
            // Unsubscribing first means adding the same cell twice still leaves a single
            // subscription.
            cell.HeightChangebyWidthHandler -= Cell_HeightChangeHandler;
            cell.HeightChangebyWidthHandler += Cell_HeightChangeHandler;
            Cells.Add(cell);
        }

        void Cell_HeightChangeHandler(double height)
        {
            // A height change caused by a width change counts as automatic, so each cell's
            // CustomHeight stays a floor.
            SetRowHeight(height,false);
        }

        internal void MoveOffset(int offset)
        {
            RowNum += offset;
            foreach (var cell in Cells)
            {
                cell.RowNum = RowNum;
            }
        }

        /// <summary>
        /// 基于当前的显示内容，获取当前行的高度
        /// </summary>
        /// <returns></returns>
        internal double GetRealRowHeight()
        {
            // The tallest editor Size.Height, with no margin added; 0 for an empty row.
            double height = 0;
            foreach (var cell in Cells)
            {
                height = Math.Max(cell.Editor.Size.Height, height);
            }

            return height;
        }

        protected override void ConfigTrackArea()
        {
            base.ConfigTrackArea();


            // Corners sit outside the rectangle, to its left and right, aligned with its top and
            // bottom. Example: with X=100, Y=20, W=80, H=30, LeftTop is (88,20,12,8), LeftBottom
            // is (88,42,12,8) and RightTop is (180,20,12,8).
            LeftTopTrackArea = new Rect(_rect.X - _InsertTrackAreaW, _rect.Y, _InsertTrackAreaW, _InsertTrackAreaH);
            LeftBottomTrackArea = new Rect(_rect.X - _InsertTrackAreaW, _rect.Bottom - _InsertTrackAreaH, _InsertTrackAreaW, _InsertTrackAreaH);
            RightTopTrackArea = new Rect(_rect.Right, _rect.Y, _InsertTrackAreaW, _InsertTrackAreaH);
            RightBottomTrackArea = new Rect(_rect.Right, _rect.Bottom - _InsertTrackAreaH, _InsertTrackAreaW, _InsertTrackAreaH);

            if (RowNum != 0)
            {
                //如果不是第一行，则可以向上拉动行高
                TopTrackArea = new Rect(_rect.X + _DragTrackAreaW, _rect.Y, _rect.Width - _DragTrackAreaW * 2, _DragTrackAreaH);
            }
            BottomTrackArea = new Rect(_rect.X + _DragTrackAreaW, _rect.Bottom - _DragTrackAreaH, _rect.Width - _DragTrackAreaW * 2, _DragTrackAreaH);


            // The select strips fill the gap between the corners; for H=30 they start at Y+8 and
            // are 14 tall.
            LeftSelectTrackArea = new Rect(_rect.X - _InsertTrackAreaW, _rect.Y + _InsertTrackAreaH, _InsertTrackAreaW, _rect.Height - _InsertTrackAreaH * 2);
            RightSelectTrackArea = new Rect(_rect.Right, _rect.Y + _InsertTrackAreaH, _InsertTrackAreaW, _rect.Height - _InsertTrackAreaH * 2);
        }

        internal bool PointInTrackArea(Point pt)
        {
            // Counts the body and the side select strips; the corner insert areas are not counted.
            if (_rect.Contains(pt) || LeftSelectTrackArea.Contains(pt) || RightSelectTrackArea.Contains(pt))
            {
                return true;
            }
            return false;
        }
       

    }
}
