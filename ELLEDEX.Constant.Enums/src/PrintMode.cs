namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Values of BaseLayoutHelper.PrintMode (an int): 0 normal, 1 the page-split print of a
    /// logic layout, which lays out folded branches too, 2 the same for a free layout.
    /// </summary>
    public static class PrintMode {
        public const int Default = 0;
        public const int LogicCountPage = 1;
        public const int FreeCountPage = 2;
    }
}
