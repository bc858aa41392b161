namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Line type numbers of the map file models (int fields); they are MMLineType's numbers.
    /// </summary>
    public static class LmapLineType {
        public const int None = (int)MMLineType.None;
        public const int CurveLine = (int)MMLineType.Curve;
    }
}
