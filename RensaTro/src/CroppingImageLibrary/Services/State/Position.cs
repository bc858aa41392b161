namespace CroppingImageLibrary.Services.State
{
    /// <summary>
    /// Where the crop rectangle stands after a tool state handled a mouse move.
    /// </summary>
    internal struct Position
    {
    }
}
