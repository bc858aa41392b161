/*
 * Serves as the base for a row or column of table cells. It holds the cell list, the bounding
 * rectangle and a set of hit-test rectangles: insert corners, drag edges and select strips.
 * Subclasses rebuild these rectangles in ConfigTrackArea whenever the rectangle changes.
 * CaptureAreaAtPoint maps a point to the first area that contains it, in a fixed priority.
 * DrawInTrackArea paints the four corners, SetInsertDirection passes a direction on to the cells
 * and re-renders, and RemoveAllCell detaches the cells from a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Mind.FormulaLib.Data;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public class GroupCellsInfo
    {
        /// <summary>
        /// The subclasses' minimum-size, record and move methods all work over this list.
        /// </summary>
        internal List<VisualTableCell> Cells { get; set; } = new List<VisualTableCell>();


        /// <summary>
        /// 插入的轨道区域的高度
        /// </summary>
        protected int _InsertTrackAreaH = 3;

        /// <summary>
        /// 插入的轨道区域的宽度
        /// </summary>
        protected int _InsertTrackAreaW = 3;

        /// <summary>
        /// 拖动列宽的轨道区域高度
        /// </summary>
        protected int _DragTrackAreaH = 3;

        /// <summary>
        /// 拖动列宽的轨道区域宽度
        /// </summary>
        protected int _DragTrackAreaW = 3;

        /// <summary>
        /// 用于存储矩形区域的数值
        /// </summary>
        protected Rect _rect = new Rect(TableCellDefaultUtils.DefaultCustomCellSize);

        /// <summary>
        /// The setter rebuilds the track areas; code that writes _rect directly must call
        /// ConfigTrackArea itself.
        /// </summary>
        internal Rect Rect
        {
            get
            {
                return _rect;
            }
            set
            {
                _rect = value;
                ConfigTrackArea();
            }
        }


        /// <summary>
        /// 左上角的轨道区域
        /// </summary>
        protected Rect LeftTopTrackArea { get; set; }

        /// <summary>
        /// 左下角的轨道区域
        /// </summary>
        protected Rect LeftBottomTrackArea { get; set; }

        /// <summary>
        /// Areas a subclass never assigns keep the default Rect value. ColumnInfo leaves the top
        /// and bottom drag areas and the left and right select areas unset; RowInfo leaves the left
        /// and right drag areas and the top and bottom select areas unset.
        /// </summary>
        protected Rect RightTopTrackArea { get; set; }
        protected Rect RightBottomTrackArea { get; set; }
        protected Rect LeftTrackArea { get; set; }
        protected Rect RightTrackArea { get; set; }
        protected Rect TopTrackArea { get; set; }
        protected Rect BottomTrackArea { get; set; }
        protected Rect LeftSelectTrackArea { get; set; }
        protected Rect RightSelectTrackArea { get; set; }
        protected Rect TopSelectTrackArea { get; set; }
        protected Rect BottomSelectTrackArea { get; set; }


        /// <summary>
        /// Set by the subclass constructors and used by SetInsertDirection to re-render.
        /// </summary>
        protected VisualTable Table;
        /// <summary>
        /// Leaves Table null, so SetInsertDirection needs one of the subclass constructors.
        /// </summary>
        public GroupCellsInfo() { }
        protected static int insertGap = 2;

        /// <summary>
        /// 用于插入列的位置类型
        /// </summary>
        internal InsertDirection InsertDirection;


        /// <summary>
        /// 子类应该调用配置生成各自的区域
        /// </summary>
        protected virtual void ConfigTrackArea() { }

        /// <summary>
        /// Only the four corner insert areas are drawn, filled red with no outline pen; empty areas
        /// are skipped.
        /// </summary>
        internal void DrawInTrackArea(DrawingContext dc)
        {
            var brush = System.Windows.Media.Brushes.Red;
            if (!LeftTopTrackArea.IsEmpty)
            {
                dc.DrawRectangle(brush, null, LeftTopTrackArea);
            }
            if (!LeftBottomTrackArea.IsEmpty)
            {
                dc.DrawRectangle(brush, null, LeftBottomTrackArea);
            }
            if (!RightTopTrackArea.IsEmpty)
            {
                dc.DrawRectangle(brush, null, RightTopTrackArea);
            }
            if (!RightBottomTrackArea.IsEmpty)
            {
                dc.DrawRectangle(brush, null, RightBottomTrackArea);
            }
        }

        /// <summary>
        /// 当前点在手柄区域
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        internal CaptureArea CaptureAreaAtPoint(Point pt)
        {
            // The order matters wherever areas overlap. Corners win over drag edges, and drag
            // edges win over select strips. Unknown is returned when no area contains the point.
            if (LeftTopTrackArea.Contains(pt))
            {
                return CaptureArea.LeftTop;
            }
            if (LeftBottomTrackArea.Contains(pt))
            {
                return CaptureArea.LeftBottom;
            }
            if (RightTopTrackArea.Contains(pt))
            {
                return CaptureArea.RightTop;
            }
            if (RightBottomTrackArea.Contains(pt))
            {
                return CaptureArea.RightBottom;
            }
            if (RightTrackArea.Contains(pt))
            {
                return CaptureArea.Right;
            }
            if (LeftTrackArea.Contains(pt))
            {
                return CaptureArea.Left;
            }

            if (BottomTrackArea.Contains(pt))
            {
                return CaptureArea.Bottom;
            }
            if (TopTrackArea.Contains(pt))
            {
                return CaptureArea.Top;
            }

            if (TopSelectTrackArea.Contains(pt))
            {
                return CaptureArea.SelectTop;
            }
            if (BottomSelectTrackArea.Contains(pt))
            {
                return CaptureArea.SelectBottom;
            }
            if (LeftSelectTrackArea.Contains(pt))
            {
                return CaptureArea.SelectLeft;
            }
            if (RightSelectTrackArea.Contains(pt))
            {
                return CaptureArea.SelectRight;
            }

            return CaptureArea.Unknown;
        }

        internal void SetInsertDirection(InsertDirection insertDirection)
        {
            // Only acts on a change, so setting the same direction again does not re-render.
            if (this.InsertDirection != insertDirection)
            {
                this.InsertDirection = insertDirection;
                foreach (var cell in Cells)
                {
                    cell.InsertDirection = insertDirection;
                }

                // Redraws the table without the cell editor so the new direction shows.
                Table.RenderWithoutCellEditor();
            }
        }

        /// <summary>
        /// Removes each cell from the given table's list and its visual tree; this object's own
        /// Cells list is left unchanged.
        /// </summary>
        internal void RemoveAllCell(VisualTable table)
        {
            foreach (var cell in Cells)
            {
                table.Cells.Remove(cell);
                table.VisualTreeRemoveCell(cell);
            }
        }
    }
}
