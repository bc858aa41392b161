namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Entry kind numbers of the map file models (fileType); a map file is MMMapType.File.
    /// </summary>
    public static class FileType {
        public const int Normal = (int)MMMapType.File;
    }
}
