namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// A side or a move direction. None is also what a layout helper's GetRelativeDirection gives
    /// when children have no single side (BracketLayout checks for it).
    /// </summary>
    public enum Direction {
        None = 0,
        NONE = None,
        Null = None,
        Undefined = None,
        AloadBranch = None,
        AUTO = None,
        Left = 1,
        LEFT = Left,
        DIR_AI_LEFT = Left,
        Prev = Left, // the block before the caret
        Right = 2,
        RIGHT = Right,
        Up = 3,
        Top = Up,
        Down = 4,
        Bottom = Down,
        Unknow = 5, // ChangeActiveBlock leaves the caret where it is
        Forward = 6,
        Backward = 7,
        DIR_AI_HOME = 8
    }
}
