namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Whether an entry of the file tree is a map file or a folder, stored as its number
    /// (FileTable.itemType: 128 file, 256 folder).
    /// </summary>
    public enum MMMapType {
        File = 128,
        MMMapTypeFile = File,
        FileType = File,
        Map = File,
        MindMap = File,
        MMMap = File,
        CHART = File,
        normal = File,
        CloudMap = File,
        GlobalMap = File,
        ChildFile = File,
        SubMapKnowledgeMap = File,
        Folder = 256,
        MMMapTypeFolder = Folder,
        FolderType = Folder,
        FolderMap = Folder,
        Dir = Folder,
        DIRECTORY = Folder,
        group = Folder,
        NewFolder = Folder,
        MAP = Folder, // the recycle list collapses top-level folders with it
        DataMap = Folder, // has no root node
        Recycle = 512
    }
}
