namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Text alignment of a node, stored as its number (NodeTable.alignment).
    /// </summary>
    public enum MMTextAlignment {
        Default = 0,
        AlignLeft = 1,
        Left = AlignLeft,
        AlignCenter = 2,
        Center = AlignCenter,
        AlignRight = 3
    }
}
