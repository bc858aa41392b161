namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// What a dragged line is over: a bare point (no node) or a node.
    /// </summary>
    public enum DargOverType {
        Pt = 0,
        DargOver_NO = Pt,
        OverNull = Pt,
        NONE = Pt,
        Node = 1,
        OverNode = Node
    }
}
