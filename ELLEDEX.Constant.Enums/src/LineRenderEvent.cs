namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Why a line is redrawn; its number is the LineRenderData mode (2 the full render).
    /// </summary>
    public enum LineRenderEvent {
        RelativeNodeMoved = 2
    }
}
