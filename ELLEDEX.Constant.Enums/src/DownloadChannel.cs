namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Channel the update check asks the server about.
    /// </summary>
    public enum DownloadChannel {
        OfficialWebsite
    }
}
