namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// How much of a formula or table the text selection covers.
    /// </summary>
    public enum SelectCoverType {
        None,
        Partial,
        All,
        SELECTED_COVER_TYPE_FONT,
        Cell,
        InnerFormulaSelect,
        NONE_COVER_TYPE = None,
        Null = None,
        PartCover = Partial,
        Half = Partial,
        TotalCover = All,
        CompletelyCover = All,
        FullSelect = All,
        SELECTED_COVER_TYPE = All
    }
}
