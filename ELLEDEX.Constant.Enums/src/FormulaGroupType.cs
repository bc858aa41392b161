namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Built-in or user formula group, stored as its number (FormulaGroupTable.type).
    /// </summary>
    public enum FormulaGroupType {
        Default = 0,
        Custom = 1
    }
}
