namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// End cap of a line, stored as its number (fCap, eCap, frontLineCap, endLineCap); a negative
    /// stored cap is unset, and a node with Default takes the root's cap.
    /// </summary>
    public enum LineCapType {
        Default = -1,
        NoArrow = 0,
        NoCap = NoArrow,
        None = NoArrow,
        Line_CAP_NONE = NoArrow,
        Silent = NoArrow,
        Arrow = 1,
        SolidArrow = Arrow,
        ArrowHead = Arrow,
        Line_CAP_ARROW = Arrow,
        arrow = Arrow,
        Spear = Arrow,
        Circle = 2,
        Uncertain = 3 // the selected lines differ
    }
}
