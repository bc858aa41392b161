namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Level numbers MindBaseNode.GetNodeType returns: 0 root topic, 1 branch, 2 sub node,
    /// 3 annotation, 4 bracket node.
    /// </summary>
    public static class MindNodeType {
        public const int Root = 0;
    }
}
