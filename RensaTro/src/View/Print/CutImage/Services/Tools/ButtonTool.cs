/*
 * Creates confirm and cancel image buttons for a crop overlay and places them under the
 * bottom-right corner of the crop rectangle. Clicking them publishes FinishCroppingEvent on the
 * shared aggregator, with true for confirm and false for cancel. Redraw sets the buttons'
 * visibility from the crop size and positions them. DisplayButton sets a master flag that
 * ShowButton checks, so the flag only takes effect at the next ShowButton or Redraw call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CroppingImageLibrary.Services.Tools;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.Print.CutImage.Services.Tools;

internal class ButtonTool
{
  public Button ConfirmBtn { get; }

  public Button CancelBtn { get; }

  private readonly CropTool _cropTool;

  private readonly Canvas _canvas;

  /// <summary>
  /// Vertical gap between the crop rectangle's bottom edge and the buttons.
  /// </summary>
  private const double OffsetTop = 9;

  /// <summary>
  /// Horizontal gap between the crop rectangle's right edge and the button pair.
  /// </summary>
  private const double OffsetLeft = 5;

  /// <summary>
  /// Master switch: while it is false, ShowButton hides both buttons whatever it is asked.
  /// </summary>
  private bool _isVisible = true;

  public ButtonTool(Canvas canvas, CropTool cropTool)
  {
    _cropTool = cropTool;
    _canvas = canvas;

    // The buttons start Hidden rather than Collapsed. Hidden elements are still measured, so
    // ActualWidth and ActualHeight stay valid for the position maths in Redraw.
    ConfirmBtn = new Button
    {
      Content = new Image
      {
        Width = 16,
        Height = 16,
        Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Resource/Img/ic_ConfirmBtn@2x.png"))
      },
      BorderThickness = new Thickness(0),
      Margin = new Thickness(0),
      FontSize = 14,
      Focusable = false,
      Style = null,
      Background = Brushes.White,
      Visibility=Visibility.Hidden
    };

    CancelBtn = new Button
    {
      Content = new Image
      {
        Width = 16,
        Height = 16,
        Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Resource/Img/ic_CancelBtn@2x.png"))
      },
      BorderThickness = new Thickness(0),
      Margin = new Thickness(0),
      FontSize = 14,
      Focusable = false,
      Style = null,
      Background = Brushes.White,
      Visibility = Visibility.Hidden

    };

    ConfirmBtn.Click += ConfirmBtn_Click;
    CancelBtn.Click += CancelBtn_Click;
  }

  private void ConfirmBtn_Click(object sender, System.Windows.RoutedEventArgs e)
  {
    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FinishCroppingEvent>().Publish(true);
  }

  private void CancelBtn_Click(object sender, System.Windows.RoutedEventArgs e)
  {
    EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FinishCroppingEvent>().Publish(false);
  }

  public void ShowButton(bool isVisible)
  {
    // Both buttons always get the same visibility. They are visible only when _isVisible and
    // isVisible are both true.
    CancelBtn.Visibility = ConfirmBtn.Visibility = _isVisible ? (isVisible ? Visibility.Visible : Visibility.Hidden) : Visibility.Hidden;
  }

  public void Redraw()
  {
    // The buttons are hidden only when both Height and Width are at most 0. A rectangle with zero
    // height but positive width still shows them.
    if(_cropTool.Height<=0 && _cropTool.Width <= 0)
    {
      ShowButton(false);
    }
    else
    {
      ShowButton(true);
    }

    var _y = _cropTool.BottomRightY + OffsetTop;
    // The pair ends OffsetLeft to the left of the crop's right edge. With BottomRightX 300 and
    // both buttons 30 wide, _x = 300 - 30 - 30 - 5 = 235, so Cancel sits at 235 and Confirm at
    // 265, ending at 295.
    var _x = _cropTool.BottomRightX - ConfirmBtn.ActualWidth - CancelBtn.ActualWidth - OffsetLeft;
    if (_y + CancelBtn.ActualHeight > _canvas.ActualHeight)
    {
      // Keeps the buttons inside the canvas. With canvas height 400, button height 30 and
      // BottomRightY 380, _y is first 389; since 419 > 400, it becomes 400 - 30 - 9 = 361.
      _y = _canvas.ActualHeight - CancelBtn.ActualHeight - OffsetTop;
    }

    Canvas.SetLeft(CancelBtn, _x);
    Canvas.SetTop(CancelBtn, _y);

    // Confirm is placed to the right of Cancel, shifted by Confirm's own width.
    Canvas.SetLeft(ConfirmBtn, _x + ConfirmBtn.ActualWidth);
    Canvas.SetTop(ConfirmBtn, _y);
  }

  public void DisplayButton(bool isVisible)
  {
    // Visibility does not change here. It changes at the next ShowButton or Redraw call.
    _isVisible = isVisible;
  }
}
