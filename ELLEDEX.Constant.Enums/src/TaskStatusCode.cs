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
        Cancel,
        Fail,
        FailedDeleteFile,
        ConflictHandleFinish,
        CloudFileConflictedNotFound,
        AllMapsHaveBeenSyncedSoNoConflictFile,
        Succeed = Success,
        Ok = Success,
        OK = Success,
        SyncForbidden = Disable, // sync busy or not allowed now
        Unauthorized = Offline, // logged out
        UserLogined = Offline,
        NeedLogIn = InvalidToken, // login information no longer valid
        AuthInformationNotFoundInDB = InvalidToken,
        SyncTokenError = InvalidToken,
        ConflictDetected = Conflict,
        FileConflict = Conflict,
        LocalFileListError = FailBuildList,
        UnknowError = Exception,
        FailedSaveFile = DataSaveFail,
        SyncFailed = DataSyncFail,
        NetworkError = NetworkProblem,
        NetworkTimeOut = TimeOut
    }
}
