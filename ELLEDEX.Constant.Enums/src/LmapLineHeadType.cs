namespace ELLEDEX.Constant.Enums {
    /// <summary>
    /// Line end numbers of the map file models (fCap, eCap); they are LineCapType's numbers.
    /// </summary>
    public static class LmapLineHeadType {
        public const int ForwardArrow = (int)LineCapType.Arrow;
        public const int Round = (int)LineCapType.Circle;
    }
}
