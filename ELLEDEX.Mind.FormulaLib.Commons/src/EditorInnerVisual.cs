using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 编辑器内部的绘制层：可绘制（RenderOpen）并可挂子层（Children）的 DrawingVisual
    /// </summary>
    public class EditorInnerVisual : DrawingVisual
    {
    }
}
