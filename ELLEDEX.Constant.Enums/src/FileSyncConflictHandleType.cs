namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// How a sync resolves conflicts: None marks them for the user, UseLocal keeps the local
    /// files, Download keeps the cloud files.
    /// </summary>
    public enum FileSyncConflictHandleType {
        None = 0,
        Normal = None,
        No = None,
        Default = None,
        AutoKeepAll = None,
        UseLocal = 1,
        Local = UseLocal,
        Upload = UseLocal,
        UploadOnConfilct = UseLocal,
        Download = 2,
        Cloud = Download,
        DownloadOnConflict = Download
    }
}
