namespace ELLEDEX.MapLibrary.Layout
{
    /// <summary>
    /// LineRenderData.Mode values: a drag preview draws selected, the full render draws the dropped line.
    /// </summary>
    public static class RenderMode
    {
        public const int Selected = 1;
        public const int DropLine = 2;
    }
}
