namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// State the export status bar shows.
    /// </summary>
    public enum ExportState {
        ExportIng,
        ExportDone,
        ExportError
    }
}
