/*
 * Opens a modal window whose map element has been given the preview of a mind map.
 */
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Map;

namespace RensaTro.View.Other;

/// <summary>
/// ImagePreviewTestWindow.xaml 的交互逻辑
/// </summary>
public partial class ImagePreviewTestWindow : Window
{
  public ImagePreviewTestWindow()
  {
    InitializeComponent();
  }

  public static void ShowWithMindMap(MindMap mindMap)
  {
    var window = new ImagePreviewTestWindow();
    window.map.GetImagePreviewForMindMap(mindMap);
    // ShowDialog blocks the caller until the window is closed.
    window.ShowDialog();
  }
}
