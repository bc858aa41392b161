namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Layout of a map page.
    /// </summary>
    public enum PageLayoutType {
        Tree,
        TreeRight,
        DTree,
        Vertical,
        FlowChart,
        FishHeadLeft,
        FishHeadRight
    }
}
