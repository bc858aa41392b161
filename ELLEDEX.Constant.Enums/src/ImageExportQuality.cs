namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Resolution an image export is rendered at: the three levels of the export window, plus
    /// the super-high level file exports use.
    /// </summary>
    public enum ImageExportQuality {
        Normal,
        Mid,
        High,
        SuperHigh,
        Origin,
        NormalQuality = Normal,
        MidQuality = Mid,
        Middle = Mid,
        HighQuality = High,
        HighQulity = High
    }
}
