/*
 * Font name, size and CustomFontStyle for one text Range; LineBaseModel.TextAttributes keeps a
 * list of these for a line's label.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Business.Model.Font
{
    /// <summary>
    /// 文本片段的字体属性（存于 NodeTable.textAttributes）
    /// </summary>
    public class TextAttributeModel
    {
        public Range Range { get; set; }

        public string FName { get; set; }

        public double FSize { get; set; }

        public CustomFontStyle FStyle { get; set; }
    }
}
