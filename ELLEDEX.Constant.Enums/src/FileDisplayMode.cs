namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Whether the file list shows the file tree or search results.
    /// </summary>
    public enum FileDisplayMode {
        File,
        Search,
        TreeView = File,
        SearchedList = Search
    }
}
