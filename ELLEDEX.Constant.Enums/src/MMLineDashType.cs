namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Dash style of a connector line, stored as its number (dashType); 0 is solid.
    /// </summary>
    public enum MMLineDashType {
        Dashed1 = 1,
        Dashed2 = 2
    }
}
