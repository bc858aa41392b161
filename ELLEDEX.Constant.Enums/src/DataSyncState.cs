namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// State the data sync status panel shows.
    /// </summary>
    public enum DataSyncState {
        Syncing,
        SyncFinish,
        SyncFailed
    }
}
