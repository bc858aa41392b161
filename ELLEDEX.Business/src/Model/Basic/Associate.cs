/*
 * A formula suggestion record; ClearReplaceChar changes only its range and keeps the suggestion.
 */
namespace ELLEDEX.Business.Model.Basic
{
    /// <summary>
    /// 一条公式联想：关键字、要插入的 LaTeX（或文本），替换的文本范围和插入后光标回退数
    /// </summary>
    public class Associate
    {
        public string keyword { get; set; }

        public string latex { get; set; }

        public string textData { get; set; }

        public Range TextRange { get; set; }

        public int movefor { get; set; }

        /// <summary>
        /// latex 中含结构占位（已替换为结构公式）
        /// </summary>
        public bool isStruct { get; set; }

        public static Associate NewAssociate()
        {
            // Starts with an empty range at position 0.
            return new Associate { TextRange = new Range(0, 0) };
        }

        /// <summary>
        /// 不再替换已输入的字符：替换范围只留起点
        /// </summary>
        public void ClearReplaceChar()
        {
            // Range is a struct, so a new value must be assigned: {5, 3} becomes {5, 0}.
            TextRange = new Range(TextRange.Location, 0);
        }
    }
}
