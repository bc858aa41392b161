namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Where a line meets a node, stored as its number in the line models (fPos, ePos). Left..Bottom
    /// are 1..4 (ListPointInNode is read at value - 1) and 5 is a free position.
    /// </summary>
    public enum PointInNodeType {
        NULL = 0, // no side given: layout picks one
        None = NULL,
        NONE = NULL,
        No = NULL,
        Default = NULL,
        SmartJudge = NULL,
        Left = 1,
        LEFT = Left,
        CenterLeft = Left,
        Top = 2,
        TOP = Top,
        TopCenter = Top,
        Right = 3,
        RIGHT = Right,
        CenterRight = Right,
        Bottom = 4,
        BOTTRM = Bottom,
        BottomCenter = Bottom,
        Position = 5,
        Middle = 6
    }
}
