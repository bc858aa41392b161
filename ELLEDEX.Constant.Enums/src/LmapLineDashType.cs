namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Dash style numbers of the map file models (dashType); 0 is a solid line.
    /// </summary>
    public static class LmapLineDashType {
        public const int Solid = 0;
    }
}
