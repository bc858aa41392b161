namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Spacing style of a map (MapModel.type), stored as its number (FileTable.type: 3 a plain
    /// map, 19 the other value, here the loose style each layout helper checks for).
    /// </summary>
    public enum StyleType {
        Map = 3,
        Mind = Map,
        LOOSE = 19,
        Loose = LOOSE,
        LooseStyle = LOOSE,
        FishBone = LOOSE,
        BranchesSpaceOut = LOOSE,
        Logic = LOOSE
    }
}
