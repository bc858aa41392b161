/*
 * Base of the text attributes that apply to a range: each subtype clones itself, checks whether it
 * is usable and compares its content with another attribute.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 文本片段属性（字体、颜色、下划线…）的基类：作用范围 + 内容比较
    /// </summary>
    public abstract class BaseAttributeInfo
    {
        public Range Range { get; set; }

        public abstract BaseAttributeInfo Clone();

        public abstract bool IsValid();

        public abstract bool ContentEquals(BaseAttributeInfo baseAttribute);
    }
}
