namespace RensaTro.View.RightView
{
    //0文字，1背景，2边框
    public enum ColorPickType
    {
        /// <summary>
        /// Values follow declaration order, so the 0, 1, 2 noted above hold only while these stay
        /// first.
        /// </summary>
        Text,
        Back,
        Border,

        /// <summary>
        /// 节点分支线
        /// </summary>
        NodeLine,

        /// <summary>
        /// 联系线
        /// </summary>
        Line,

        /// <summary>
        /// 思维导图画布背景
        /// </summary>
        MapBack,

        /// <summary>
        /// 表格文字
        /// </summary>
        TableText,
        Bracket
    }
}
