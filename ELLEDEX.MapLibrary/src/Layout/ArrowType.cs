/*
 * Three ArrowType values numbered 0 to 2 explicitly, Defult being zero.
 */
namespace ELLEDEX.MapLibrary.Layout
{
    public enum ArrowType
    {
        Defult = 0,
        Center = 1,
        OneSide=2
    }
}
