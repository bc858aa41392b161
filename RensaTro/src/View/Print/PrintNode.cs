namespace RensaTro.View.Print
{
    /// <summary>
    /// Whether printing covers every node on the canvas or only selected ones.
    /// </summary>
    public enum PrintNode
    {
        /// <summary>
        /// 打印画布中所有节点
        /// </summary>
        MapNode,

        /// <summary>
        /// 只允许选中的节点
        /// </summary>
        SingleNode
    }
}
