namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// State an upload status panel shows.
    /// </summary>
    public enum UploadState {
        Uploading,
        Success,
        Error,
        UploadSuccess = Success,
        UploadFailed = Error
    }
}
