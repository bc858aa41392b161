namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Quality an imported picture is kept at, as chosen in the import window.
    /// </summary>
    public enum ImageImportQuality {
        Low,
        High,
        Original,
        Hight = High
    }
}
