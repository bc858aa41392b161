/*
 * Internal enum of five relative positions, with Below as zero.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    enum PositionType
    {
        Below,
        Begin,
        End,
        Contain,
        Above
    }
}
