/*
 * Names the kinds of attribute change sent from the panel to the editor or node. Members up to
 * ApplyToAllCell count up from none = 0, and every later name is an alias equal to one of them. A
 * switch can therefore have only one case label for each value.
 */
namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 文本、节点、单元格属性的变更种类（属性面板 → 编辑器/节点）；面板与编辑器对同一变更所用的不同名称取同一值
    /// </summary>
    public enum AttributeChangeType
    {
        none,
        ContentColor,
        BorderColor,
        BorderShape,
        ChangeFontName,
        ChangeFontSize,
        IncreaseFontSize,
        DecreaseFontSize,
        ApplyBold,
        ApplyItalic,
        UnderlineChanged,
        StrikeThroughChanged,
        ChangeAlignment,
        ChangeForegroundColor,
        ChangeBackgroundColor,
        HorizontalAlignment,
        VerticalAlignment,
        RowHeight,
        ColumnWidth,
        FitToRowHeight,
        FitToColumnWidth,
        ApplyToAllCell,
        /// <summary>
        /// A new distinct kind belongs above this line. A member added at the end without a value
        /// would take DeleteLine + 1, which equals ChangeAlignment.
        /// </summary>
        FontName = ChangeFontName,
        FontSize = ChangeFontSize,
        Bold = ApplyBold,
        Italic = ApplyItalic,
        IsBold = ApplyBold,
        IsItalic = ApplyItalic,
        IsUnderline = UnderlineChanged,
        IsStrikeThrough = StrikeThroughChanged,
        Marklines = UnderlineChanged,
        Outlines = StrikeThroughChanged,
        Alignment = ChangeAlignment,
        Foreground = ChangeForegroundColor,
        Background = ChangeBackgroundColor,
        ForegroundColor = ChangeForegroundColor,
        BackgroundColor = ChangeBackgroundColor,
        FgColorChange = ChangeForegroundColor,
        BgColorChange = ChangeBackgroundColor,
        UnderLine = UnderlineChanged,
        DeleteLine = StrikeThroughChanged
    }
}
