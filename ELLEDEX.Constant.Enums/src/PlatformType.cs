namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Platform of the current account.
    /// </summary>
    public enum PlatformType {
        None,
        Public
    }
}
