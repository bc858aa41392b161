namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// Drag
    /// Normal:None,Prepare
    /// Drag:Dragging
    /// </summary>
    internal enum DragActionState
    {
        /// <summary>
        /// None is the default. Prepare is the state before Dragging begins.
        /// </summary>
        None, Prepare, Dragging
    }
}
