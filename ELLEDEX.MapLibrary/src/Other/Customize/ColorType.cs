/*
 * Two color targets, Foreground zero and Backgroud one, numbered implicitly.
 */
namespace ELLEDEX.MapLibrary.Other.Customize
{
    public enum ColorType
    {
        Foreground,
        Backgroud
    }
}
