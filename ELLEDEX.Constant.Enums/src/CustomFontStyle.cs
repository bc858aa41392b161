namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Style of a text run; its number is the style index FontUtil.CreateTypeface takes
    /// (0 normal, 1 italic, 2 bold, 3 bold italic).
    /// </summary>
    public enum CustomFontStyle {
        Regular = 0,
        Italic = 1,
        Bold = 2,
        BoldItalic = 3,
        Bold_Italic = BoldItalic
    }
}
