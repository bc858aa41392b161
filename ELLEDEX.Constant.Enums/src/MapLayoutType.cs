namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Layout family a skin is chosen for (skin pages, map settings, MindMap.ConfigSkinInfo).
    /// Each layout offered in the map settings is a distinct key of its combobox table.
    /// </summary>
    public enum MapLayoutType {
        Vertical1 = 0,
        VERTIAL_1 = Vertical1,
        VerticalItem = Vertical1,
        Vertical = Vertical1,
        OrganizationChart = Vertical1,
        Binary_Tree = Vertical1,
        Vertical2 = 1,
        VerticalTree = Vertical2,
        TREE = Vertical2,
        Tree = Vertical2,
        TreeMap = Vertical2,
        Classical = 2,
        MIND = Classical,
        Mind = Classical,
        Classic = Classical,
        Bracket = Classical,
        MindMapping = Classical,
        Horizental = 3,
        HORIZENTAL = Horizental,
        Horizontal = Horizental,
        Logic = Horizental,
        LogicDiagram = Horizental,
        Constant = Horizental,
        FishBone = 4,
        Fishbone = FishBone,
        FishboneDiagramRight = FishBone,
        Classic_Fish = FishBone,
        FishBoneLeft = 5,
        FishboneDiagramLeft = FishBoneLeft,
        Classic_Fish_A = FishBoneLeft,
        LeftLogic = 6,
        Flow = 7
    }
}
