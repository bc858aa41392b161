namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 清除哪种标记线：ALL（缺省 NONE、Line 同义）清除全部，UNDERLINE/STRIKETHROUGH 只清一种
    /// </summary>
    public enum MarklineType
    {
        ALL,
        UNDERLINE,
        STRIKETHROUGH,
        NONE = ALL,
        Line = ALL
    }
}
