namespace RensaTro.Data.Setting
{
    /// <summary>
    /// Same name as RensaTro.View.RightView.ColorType; Null marks no colour target.
    /// </summary>
    public enum ColorType
    {
        /// <summary>
        /// 空
        /// </summary>
        Null,


        /// <summary>
        /// 画布背景色
        /// </summary>
        MapBack,

        /// <summary>
        /// 节点分支线
        /// </summary>
        Line,

        /// <summary>
        /// 节点文本
        /// </summary>
        Content,

        /// <summary>
        /// 节点边框
        /// </summary>
        Border
    }
}
