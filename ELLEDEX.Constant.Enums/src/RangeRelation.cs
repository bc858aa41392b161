namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// How one text range lies against another; flags, so callers can test several at once.
    /// </summary>
    [System.Flags]
    public enum RangeRelation {
        In = 1,
        LeftEqual = 2,
        RightEqual = 4,
        Equal = 8
    }
}
