namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Order of the file list, stored as its number in the user's ini file.
    /// </summary>
    public enum FileSortType {
        DateFromEarlyToOld
    }
}
