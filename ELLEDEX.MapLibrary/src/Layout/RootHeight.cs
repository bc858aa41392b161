/*
 * Internal value type grouping three integer heights, each starting at zero.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    struct RootHeight
    {
        public int upHeight;
        public int downHeight;
        public int allHeight;
    }
}
