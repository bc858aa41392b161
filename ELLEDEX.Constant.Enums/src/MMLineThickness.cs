namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Line thickness, stored as its picker position 0..7 (t025 = 0.25 pt ... t400 = 4 pt); a
    /// negative stored thickness is unset and Default inherits the root's.
    /// </summary>
    public enum MMLineThickness {
        Uncertain = -2, // the selected lines differ
        LineDifferent = Uncertain,
        MultiType = Uncertain,
        Thick_048 = Uncertain,
        Default = -1,
        Defalut = Default,
        NULL = Default,
        t025 = 0,
        Thin = t025,
        Thick_024 = t025,
        t050 = 1,
        t075 = 2,
        t100 = 3,
        Pt1 = t100,
        Line1 = t100,
        t150 = 4,
        t200 = 5,
        t300 = 6,
        t400 = 7
    }
}
