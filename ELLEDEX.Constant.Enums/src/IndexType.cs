namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Which index of a node among its siblings MindBaseNode.GetNodeIndexAt returns.
    /// </summary>
    public enum IndexType {
        LogicIndex,
        Total,
        Left
    }
}
