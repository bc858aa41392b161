namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// What a paste board holds: nothing, data copied inside the program, or content the
    /// system clipboard received (set by the main window's clipboard watcher).
    /// </summary>
    public enum CurrentVaildPasteType {
        Null,
        TextData,
        CopyFormula,
        None = Null,
        custom = TextData,
        SystemClipboard = CopyFormula,
        PasteSystem = CopyFormula,
        All = CopyFormula
    }
}
