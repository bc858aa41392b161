namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 单元格水平对齐（存于 CellInfo.h_ali），None 表示取默认值
    /// </summary>
    public enum CellHorizontalAlignment
    {
        None,
        Left,
        Center,
        Right,
        Stretch
    }

    /// <summary>
    /// 单元格垂直对齐（存于 CellInfo.v_ali），None 表示取默认值
    /// </summary>
    public enum CellVerticalAlignment
    {
        None,
        Top,
        Center,
        Bottom,
        Stretch
    }
}
