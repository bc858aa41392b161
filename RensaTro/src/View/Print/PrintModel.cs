namespace RensaTro.View.Print
{
    /// <summary>
    /// Selects printing the text outline or the mind-map layout.
    /// </summary>
    public enum PrintModel
    {
        /// <summary>
        /// 文字大纲
        /// </summary>
        Text,
        /// <summary>
        /// 思维导图
        /// </summary>
        MindMap
    }
}
