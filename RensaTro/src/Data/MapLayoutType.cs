/*
 * Names the four map layouts: Vertical1, Vertical2, Classical and Horizental.
 */
namespace RensaTro.Data
{
    public enum MapLayoutType
    {
        Vertical1,
        Vertical2,
        Classical,
        Horizental
    }
}
