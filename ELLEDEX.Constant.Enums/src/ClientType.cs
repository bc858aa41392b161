namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Client a downloaded map is saved for.
    /// </summary>
    public enum ClientType {
        RensaTro
    }
}
