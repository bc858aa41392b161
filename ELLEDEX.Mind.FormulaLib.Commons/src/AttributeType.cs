/*
 * Four distinct kinds, Text = 0 through MarkLine = 3; every other name aliases one of them, so
 * TextForeground and FGColor both equal FgColor.
 */
namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 文本属性信息的种类；各处代码使用的不同名称指向同一种类
    /// </summary>
    public enum AttributeType
    {
        Text,
        FgColor,
        BgColor,
        MarkLine,
        TextStyle = Text,
        CustomAttributeInfo = Text,
        FGColor = FgColor,
        TextForeground = FgColor,
        CustomFgColor = FgColor,
        BGColor = BgColor,
        TextBackground = BgColor,
        CustomBgColor = BgColor,
        TextMarkLine = MarkLine,
        CustomMarkLine = MarkLine
    }
}
