/*
 * Base for blocks rendered by an EditorVisual that subclasses supply.
 */
using ELLEDEX.Mind.FormulaLib.Commons;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class EditorBlock : BlockBase
    {
        public virtual EditorVisual Editor { get; }
    }
}
