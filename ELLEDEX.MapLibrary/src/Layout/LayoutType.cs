/*
 * Two layout kinds, Horizental being zero and therefore the default value.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    public enum LayoutType
    {
        Horizental,
        Vertical
    }
}
