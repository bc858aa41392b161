/*
 * A Canvas that hosts DrawingVisuals directly as its visual children. The overrides of
 * VisualChildrenCount and GetVisualChild expose the visuals list, which is how WPF finds them to
 * render. An empty background visual always sits at index 0.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Map;
using System.Windows.Media;

namespace RensaTro.View.Other;

public class ImagePreviewView : Canvas
{

  private System.Collections.Generic.List<System.Windows.Media.DrawingVisual> visuals;

  DrawingVisual BackVisual;

  public ImagePreviewView()
  {
    BackVisual = new DrawingVisual();
    visuals = new();
    visuals.Add(BackVisual);

    this.AddVisualChild(BackVisual);
    this.AddLogicalChild(BackVisual);
  }

  private void AddVisual(DrawingVisual visual)
  {
    visuals.Add(visual);
    this.AddVisualChild(visual);
    this.AddLogicalChild(visual);
  }

  public void GetImagePreviewForMindMap(MindMap mindMap)
  {
    this.Width = mindMap.Width;
    this.Height = mindMap.Height;

    // Each call appends another visual, and earlier previews stay in place.
    AddVisual(mindMap.GetNodeDrawingVisual(mindMap.RootNode,false));
  }

  protected override int VisualChildrenCount => visuals.Count;

  protected override Visual GetVisualChild(int index)
  {
    // Any index outside the list throws, as the visual tree contract expects.
    if (index < 0 || index >= visuals.Count)
    {
      throw new ArgumentOutOfRangeException();
    }

    return visuals[index];
  }
}
