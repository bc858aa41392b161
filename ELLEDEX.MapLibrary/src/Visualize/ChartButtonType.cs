/*
 * Two chart button kinds, with None as zero and therefore the default.
 */
namespace ELLEDEX.MapLibrary.Visualize
{
    public enum ChartButtonType
    {
        None,
        CreateNode
    }
}
