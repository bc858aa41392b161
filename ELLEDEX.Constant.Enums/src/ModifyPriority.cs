namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// How far a map has changed since the last sync, stored as its number
    /// (FileTable.modifyPriority). Ordered: a change only ever raises it, sync sets it back to
    /// None, and above DataInit a file shows as modified.
    /// </summary>
    public enum ModifyPriority {
        None = 0,
        FILE = None,
        ModifiyTypeNo = None,
        DataInit = 1,
        PriorityUnModified = DataInit,
        Name = 2,
        NameModify = Name,
        PriorityModified = Name,
        LightModify = Name,
        Low = Name,
        Move = 3,
        Hight = 4, // content changed: beats a cloud update as a conflict
        high = Hight,
        Highest = Hight,
        Child = Hight,
        DirContentModify = Hight,
        FileContent = Hight,
        PriorityCloudModified = Hight,
        NodeModified = Hight,
        NODES_CHANGED = Hight,
        ModifiyNodeContent = Hight,
        ModifiyAddNode = Hight,
        ModityStyle = Hight,
        MEDIUM_IMPORTANT = Hight,
        Self = Hight,
        LocalPriority = Hight,
        StructLock = 5
    }
}
