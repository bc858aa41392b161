namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 表格中的单元格坐标（列 X，行 Y）
    /// </summary>
    public struct TablePoint
    {
        public int X { get; set; }

        public int Y { get; set; }

        public TablePoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// 单元格区域的列数、行数
    /// </summary>
    public struct TableSize
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public TableSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// 单元格矩形区域，Right、Bottom 为包含在内的最后一列、一行；默认值为空区域
    /// </summary>
    public struct TableRect
    {
        public TablePoint Location { get; set; }

        public TableSize Size { get; set; }

        public TableRect(TablePoint location, TableSize size)
        {
            Location = location;
            Size = size;
        }

        /// <summary>
        /// Both corners are inclusive. Example: (1, 2) to (3, 5) gives width 3 and height 4.
        /// </summary>
        public TableRect(TablePoint leftTop, TablePoint rightBottom)
            : this(leftTop, new TableSize(rightBottom.X - leftTop.X + 1, rightBottom.Y - leftTop.Y + 1))
        {
        }

        public int X => Location.X;

        public int Y => Location.Y;

        public int Width => Size.Width;

        public int Height => Size.Height;

        /// <summary>
        /// Inclusive. Example: X 2 with Width 3 gives Right 4.
        /// </summary>
        public int Right => X + Width - 1;

        public int Bottom => Y + Height - 1;

        /// <summary>
        /// Negative sizes count as empty as well. These come from corners given in reverse order,
        /// where right is less than left.
        /// </summary>
        public bool IsEmpty()
        {
            return Width <= 0 || Height <= 0;
        }
    }
}
