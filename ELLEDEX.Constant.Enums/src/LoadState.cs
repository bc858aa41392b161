namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// State of a cloud list load, shown by the list's loading panel.
    /// </summary>
    public enum LoadState {
        Loading,
        Success,
        Failed,
        LOADING = Loading,
        Completed = Success,
        SUCCESSED = Success,
        LOADED = Success,
        Failure = Failed,
        FAILED = Failed,
        FAILURE = Failed,
        LoadingFailed = Failed
    }
}
