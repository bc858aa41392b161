namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 字号调大/调小（Macros.GetChangedFontSize 的方向）
    /// </summary>
    public enum FontSizeChangedType
    {
        Bigger,
        BigDecrease,
        /// <summary>
        /// BigIncrease equals Bigger, so the enum has only two distinct values.
        /// </summary>
        BigIncrease = Bigger
    }
}
