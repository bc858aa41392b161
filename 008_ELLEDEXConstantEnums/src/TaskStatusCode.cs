namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Result of a sync task; TaskStatusCodeString gives the message shown for each.
    /// </summary>
    public enum TaskStatusCode {
        Success,
        Disable,
        Offline,
        InvalidToken,
        Conflict,
        ConflictNotHandled,
        FailRequestData,
        FailRequestDel,
        NoLocalData,
        NoCloudData,
        FailBuildList,
        Exception,
        DataSaveFail,
        DataSyncFail,
        NetworkProblem,
        DataUploadFail,
        TimeOut,
        Cancel
    }
}
