namespace ELLEDEX.MapLibrary.Other
{
    /// <summary>
    /// The tool bar's paste, copy and delete buttons: an icon button.
    /// </summary>
    public class OrientalContentIconButton : IconButton
    {
    }
}
