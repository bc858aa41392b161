namespace RensaTro.View.RightView
{
    /// <summary>
    /// Color类型常量
    /// </summary>
    public enum ColorType
    {
        Foreground = 0,

        /// <summary>
        /// Values are explicit and out of declaration order: Background is 3.
        /// </summary>
        Background = 3,

        /// <summary>
        /// 表格背景色
        /// </summary>
        CellBackground = 1,

        /// <summary>
        /// 表格轮廓色
        /// </summary>
        CellBorderColor = 2
    }
}
