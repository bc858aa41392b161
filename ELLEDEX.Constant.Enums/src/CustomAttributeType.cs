namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Which custom text attribute MindMap.ClearCustomAttribute clears from the selected nodes.
    /// </summary>
    public enum CustomAttributeType {
        TextStyleAttribute,
        BackgroundColor,
        TextColor,
        TextUnderLineAttribute,
        StrikethroughAttribute,
        AllAttribute
    }
}
