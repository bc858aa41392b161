/*
 * Draws a copy of the adorned element at the current mouse cursor, as drag feedback. OnRender
 * reads the screen cursor position and converts it into adorner coordinates. It then paints an
 * optional system-highlight rectangle and, over it, a VisualBrush of the element at the element's
 * actual size.
 */
using System.Windows.Documents;
using System.Windows.Media;
using MM.UI.Commons.Util;

namespace RensaTro.View.Other;

public class DragDropAdorner : Adorner
{
  // Be sure to call the base class constructor.
  public DragDropAdorner(System.Windows.UIElement parent) : base(parent)
  {
    // With hit testing off, the adorner never takes mouse input away from the elements beneath it.
    IsHitTestVisible = false;
    // If the parent is not a FrameworkElement, this is null and OnRender draws nothing.
    mDraggedElement = parent as System.Windows.FrameworkElement;
  }

  protected override void OnRender(DrawingContext drawingContext)
  {
    base.OnRender(drawingContext);

    if (mDraggedElement is not null)
    {
      Win32.POINT ptScreen;
      ptScreen = default;
      // If reading the cursor fails, nothing is drawn on this render pass.
      if (Win32.GetCursorPos(ref ptScreen))
      {
        var ptClient = PointFromScreen(new System.Windows.Point(ptScreen.X, ptScreen.Y));
        // The cursor point becomes the top-left corner of the drawn copy.
        var rectangle = new System.Windows.Rect(ptClient.X, ptClient.Y, mDraggedElement.ActualWidth, mDraggedElement.ActualHeight);

        drawingContext.PushOpacity(1.0);

        var highlightBrush = mDraggedElement.TryFindResource(System.Windows.SystemColors.HighlightBrushKey) as Brush;
        if (highlightBrush is not null)
        {
          drawingContext.DrawRectangle(highlightBrush, new System.Windows.Media.Pen(System.Windows.Media.Brushes.Red, 0), rectangle);
        }
        // The element image is painted after the highlight, so the highlight shows only through
        // transparent parts of the element.
        drawingContext.DrawRectangle(new System.Windows.Media.VisualBrush(mDraggedElement), new System.Windows.Media.Pen(System.Windows.Media.Brushes.Transparent, 0), rectangle);

        drawingContext.Pop();
      }
    }
  }

  #region Member Variables

  private System.Windows.FrameworkElement? mDraggedElement;

  #endregion // Member Variables
}
