namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Which local SQLite store a DAL opens.
    /// </summary>
    public enum DatabaseType {
        User,
        Temp,
        Recycle,
        Formula
    }
}
