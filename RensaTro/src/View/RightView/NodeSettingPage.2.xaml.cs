/*
 * Edits the node attribute object shared through CustomAttributeManager: while the page is visible
 * it holds the manager's current attribute and follows DataSourceChanged, and when hidden it lets
 * go of both. Color choices come from two cached quick lists or from a HandyControl color popup.
 * Each choice writes an ARGB string onto that attribute and records tracking events. Border-shape
 * buttons only store the chosen type and raise BorderTypeChanged. Background and border brush
 * requests are forwarded to PopColorPick listeners rather than handled here.
 */
using HandyControl.Data;
using RensaTro.Data;
using RensaTro.Data.Setting;
using RensaTro.EventOperation;
using RensaTro.Tools;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Tracker.Manager;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView {
  /// <summary>
  /// NodeSettingPage.xaml 的交互逻辑
  /// </summary>
  public partial class NodeSettingPage : Grid, INotifyPropertyChanged {
    /// <summary>
    /// Used only when FontSizes has not been assigned; the list goes into fontSizeBox once, on
    /// Loaded.
    /// </summary>
    int[] _defaultFontSizes = new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72, 96 };
    public delegate void AppearanceAttributeChange(NodeSettingPage stylePage);
    public event AppearanceAttributeChange BorderTypeChanged;
    public delegate void AttributeChanged(CustomAttribute customAttribute, AttributeChangeType changeType);
    public AttributeChanged OnAttributeChanged;

    private FontInfo _selectedFont;
    private SolidColorBrush _textColor;
    private SolidColorBrush _backColor;
    private SolidColorBrush _borderColor;
    private TextAlignment _alignment;
    private MMBorderType _borderType;
    public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);
    public event PopColorPickHandler PopColorPick;
    public event PropertyChangedEventHandler PropertyChanged;

    CustomAttribute m_customAttribute;
    /// <summary>
    /// Shared attribute that the colour handlers write to; it is null while the page is hidden,
    /// after DisconnectDataSource.
    /// </summary>
    public CustomAttribute CustomAttribute {
      get => m_customAttribute;
      // Once a non-null attribute is held, assigning another non-null one passes it to the held
      // object's UpdateData and raises no PropertyChanged, so anything bound to the held instance
      // keeps the same reference. Only null transitions swap the reference and notify. Example:
      // showing the page goes from null to A (swap plus notify), a data-source change with B calls
      // A.UpdateData(B), and hiding goes from A to null (swap plus notify).
      set {
        if (m_customAttribute == value) {
          return;
        } else {
          if (m_customAttribute != null && value != null) {
            m_customAttribute.UpdateData(value);
          } else {
            m_customAttribute = value;
            OnPropertyChanged("CustomAttribute");
          }
        }
      }
    }

    /// <summary>
    /// A null assignment falls back to a gray brush. Unlike BackColor, this setter does not paint
    /// any element.
    /// </summary>
    public SolidColorBrush BorderColor {
      get => _borderColor;
      set {
        if (value != null) {
          _borderColor = value;
        } else {
          _borderColor = new SolidColorBrush(Colors.Gray);
        }
      }
    }
    /// <summary>
    /// A null assignment falls back to white, and the result is pushed straight to backColorBorder
    /// so the swatch matches the stored brush.
    /// </summary>
    public SolidColorBrush BackColor {
      get => _backColor;
      set {
        if (value != null) {
          _backColor = value;
        } else {
          _backColor = new SolidColorBrush(Colors.White);
        }
        backColorBorder.Background = _backColor;
      }
    }
    private void OnPropertyChanged(string name) {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    public MMBorderType BorderType {
      get => _borderType;
      set {
        _borderType = value;
        SyncBorderType();
      }
    }
    public bool Enable { set; get; }

    /// <summary>
    /// Must be set before Loaded fires, because FontStylePage_Loaded reads it only once into
    /// fontSizeBox.
    /// </summary>
    public int[] FontSizes {
      get => _fontSizes ?? _defaultFontSizes;
      set => _fontSizes = value;
    }
    private int[] _fontSizes;

    /// <summary>
    /// Both quick colour lists share one click handler that tells them apart by sender, and both
    /// picker buttons share Button_Clicked.
    /// </summary>
    public NodeSettingPage() {

      InitializeComponent();
      this.Loaded += FontStylePage_Loaded;
      this.IsVisibleChanged += NodeSettingPage_IsVisibleChanged;
      bgColorPickerBtn.Clicked += Button_Clicked;
      foreColorPickerBtn.Clicked += Button_Clicked;
      ContentColorPickerList.DataContext = ColorCacheManager.GetInstance().BGItems;
      BorderColorPickerList.DataContext = ColorCacheManager.GetInstance().BDItems;
      BorderColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
      ContentColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
    }



    /// <summary>
    /// The colour type starts as CellBackground and changes only for the border list. A sender that
    /// matches neither list leaves selectedItem null, so nothing happens. The "more" item opens the
    /// popup for that type, a clear item writes null, and any other item writes its brush as an
    /// ARGB string.
    /// </summary>
    private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
      ColorPickerItem selectedItem = null;
      var type = ColorType.CellBackground;
      if (sender.Equals(BorderColorPickerList)) {
        type = ColorType.CellBorderColor;
        selectedItem = BorderColorPickerList.SelectedItem as ColorPickerItem;
      } else if (sender.Equals(ContentColorPickerList)) {
        selectedItem = ContentColorPickerList.SelectedItem as ColorPickerItem;
      }
      if (selectedItem != null) {
        // Tracking is recorded only for direct list picks; the popup path records its own events
        // when a colour is chosen.
        if (selectedItem.IsMoreItem) {
          popColorPickWindow(type);
        } else {
          switch (type) {
            case ColorType.CellBackground: {
                string args = null;
                if (!selectedItem.IsClearItem) {
                  args = selectedItem.ContentBrush.BrushToArgbStr();
                }
                CustomAttribute.ContentColor = args;
              }
              break;
            case ColorType.CellBorderColor: {
                string args = null;
                if (!selectedItem.IsClearItem) {
                  args = selectedItem.BorderBrush.BrushToArgbStr();
                }
                CustomAttribute.BorderColor = args;
              }
              break;
            case ColorType.Foreground:
              break;
            case ColorType.Background:
              break;
          }
          switch (type) {
            case ColorType.CellBackground:
              TrackManager.Instance.RecordEvent("皮肤", "节点背景色快速设置");
              break;
            case ColorType.CellBorderColor:
              TrackManager.Instance.RecordEvent("皮肤", "节点边框色快速设置");
              break;
          }
        }
      }
    }




    /// <summary>
    /// Ties the data-source subscription to visibility. Because shows and hides alternate, each +=
    /// in ConnectDataSource is matched by a -= in DisconnectDataSource.
    /// </summary>
    private void NodeSettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
      if (this.IsVisible) {
        ConnectDataSource();
      } else {
        DisconnectDataSource();
      }
    }

    public void ConnectDataSource() {
      this.CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
      CustomAttributeManager.ShareInstance().DataSourceChanged += SettingPage_DataSourceChanged;
    }

    public void DisconnectDataSource() {
      this.CustomAttribute = null;
      CustomAttributeManager.ShareInstance().DataSourceChanged -= SettingPage_DataSourceChanged;
    }

    void SyncBorderType() {
    }

    /// <summary>
    /// Ignores the event arguments and reads the manager's current attribute again, so the update
    /// goes through the CustomAttribute setter's UpdateData path.
    /// </summary>
    private void SettingPage_DataSourceChanged(CustomAttribute customAttribute, AttributeChangeType changeType) {
      this.CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
    }

    private void FontStylePage_Loaded(object sender, RoutedEventArgs e) {
      fontSizeBox.ItemsSource = FontSizes;
    }

    private static string MouseEnterColor = "#EEEEEEFF";
    /// <summary>
    /// The brush is parsed from MouseEnterColor again on every enter. On leave the panel is set to
    /// transparent rather than back to any earlier background.
    /// </summary>
    private void StackPanel_MouseEnter(object sender, MouseEventArgs e) {
      var brush = MouseEnterColor.BrushFromRgbaStr();
      ((StackPanel)sender).Background = brush;
    }

    private void StackPanel_MouseLeave(object sender, MouseEventArgs e) {
      var brush = new SolidColorBrush(Colors.Transparent);
      ((StackPanel)sender).Background = brush;
    }

    private void fontBackColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      // Reapplies the last text background picked in the popup. Until one has been picked, or while
      // no attribute is shared, a click does nothing and records no event.
      if (CustomAttribute != null && !string.IsNullOrEmpty(CustomAttribute.SelectedBackground)) {
        CustomAttributeManager.ShareInstance().SendBackgroundColor();
        TrackManager.Instance.RecordEvent("皮肤", "节点文本背景色快速设置");
      }
    }

    /// <summary>
    /// Same guard as the background handler, but keyed on SelectedForeground, which is set only by
    /// the Foreground branch of the popup.
    /// </summary>
    private void fontForeColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      if (CustomAttribute != null && !string.IsNullOrEmpty(CustomAttribute.SelectedForeground)) {
        CustomAttributeManager.ShareInstance().SendForegroundColor();
        TrackManager.Instance.RecordEvent("皮肤", "节点文本前景色快速设置");
      }

    }
    private void Button_Clicked(ELLEDEX.MapLibrary.Other.Customize.PathButton pathButton) {
      if (pathButton == bgColorPickerBtn) {
        popColorPickWindow(ColorType.Background);
      } else if (pathButton == foreColorPickerBtn) {
        popColorPickWindow(ColorType.Foreground);
      }
    }

    HandyControl.Controls.PopupWindow colorPickerWindow;
    private bool colorPickerIsClosed = true;

    /// <summary>
    /// Any popup already open from this page is closed first, so at most one exists at a time. The
    /// lambdas capture colorType, so each popup writes to the slot it was opened for.
    /// </summary>
    void popColorPickWindow(ColorType colorType) {
      if (colorPickerWindow != null) {
        colorPickerWindow.Close();
        colorPickerWindow = null;
      }
      var picker = HandyControl.Tools.SingleOpenHelper.CreateControl<HandyControl.Controls.ColorPicker>();
      colorPickerWindow = new HandyControl.Controls.PopupWindow {
        PopupElement = picker,
        AllowsTransparency = true,
        WindowStyle = WindowStyle.None,
        MinWidth = 0,
        MinHeight = 0,
        Title = "颜色选板"
      };
      colorPickerWindow.Closed += (c, d) => {
        colorPickerIsClosed = true;
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
      };
      colorPickerWindow.Activated += (c, d) => {
        colorPickerIsClosed = false;
      };
      // For text colours, the preview swatch is updated along with both the Selected* value, which
      // the quick-apply click handlers check, and the applied colour. For cell colours, the chosen
      // brush is also pushed into the matching ColorCacheManager list.
      picker.SelectedColorChanged += (c, d) => {
        SolidColorBrush color = picker.SelectedBrush;
        var colorRgba = color.BrushToArgbStr();
        switch (colorType) {
          case ColorType.Foreground:
            this.foreColorPreview.Background = color;
            CustomAttribute.SelectedForeground = colorRgba;
            CustomAttribute.ForegroundColor = colorRgba;
            break;
          case ColorType.Background:
            this.bgColorPreview.Background = color;
            CustomAttribute.SelectedBackground = colorRgba;
            CustomAttribute.BackgroundColor = colorRgba;
            break;
          case ColorType.CellBackground:
            CustomAttribute.ContentColor = colorRgba;
            ColorCacheManager.GetInstance().UpdateBGItem(color);
            break;
          case ColorType.CellBorderColor:
            CustomAttribute.BorderColor = colorRgba;
            ColorCacheManager.GetInstance().UpdateBDItem(color);
            break;
        }
        // The window is closed and cleared before tracking runs, so a later popColorPickWindow
        // call starts with no window to close.
        colorPickerWindow.Close();
        colorPickerWindow = null;
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        switch (colorType) {
          case ColorType.Foreground:
            TrackManager.Instance.RecordChargeableEvent("节点文本前景色调色板设置");
            TrackManager.Instance.RecordEvent("皮肤", "节点文本前景色调色板设置");
            break;
          case ColorType.Background:
            TrackManager.Instance.RecordChargeableEvent("节点文本背景色调色板设置");
            TrackManager.Instance.RecordEvent("皮肤", "节点文本背景色调色板设置");
            break;
          case ColorType.CellBackground:
            TrackManager.Instance.RecordChargeableEvent("节点背景色调色板设置");
            TrackManager.Instance.RecordEvent("皮肤", "节点背景色调色板设置");
            break;
          case ColorType.CellBorderColor:
            TrackManager.Instance.RecordChargeableEvent("节点边框色调色板设置");
            TrackManager.Instance.RecordEvent("皮肤", "节点边框色调色板设置");
            break;
        }
      };
      picker.Canceled += (c, d) => {
        colorPickerWindow.Close();
        colorPickerWindow = null;
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
      };

      // The cursor position is relative to the window, so it is shifted into screen coordinates
      // for clamping and then shifted back for Show. Example: with a screen width of 1920 and a
      // cursor at screen x 1800, 1800 + 250 > 1920, so x becomes 1650. With a screen height of
      // 1080 and y 700, 700 + 600 > 1080, so y becomes 480.
      var curWin = Window.GetWindow(this);
      var pointTemp = Mouse.GetPosition(curWin);
      double xTemp = pointTemp.X;
      double yTemp = pointTemp.Y;

      double x = pointTemp.X + curWin.Left;
      double y = pointTemp.Y + curWin.Top;
      if (x + 250 > SystemParameters.PrimaryScreenWidth) {
        x = SystemParameters.PrimaryScreenWidth - 270;
      }
      if (y + 600 > SystemParameters.PrimaryScreenHeight) {
        y = SystemParameters.PrimaryScreenHeight - 600;
      }
      xTemp = x - curWin.Left;
      yTemp = y - curWin.Top;

      Point position = new Point(xTemp, yTemp);
      colorPickerWindow.Show(curWin, position);
    }

    /// <summary>
    /// The current brush is passed as the default selection. With no PopColorPick subscriber, the
    /// click does nothing.
    /// </summary>
    private void backColorBtn_Click(object sender, RoutedEventArgs e) {
      FrameworkElement source = sender as FrameworkElement;
      PopColorPick?.Invoke(source, ColorPickType.Back, BackColor);
    }

    private void borderColorBtn_Click(object sender, RoutedEventArgs e) {
      FrameworkElement source = sender as FrameworkElement;
      PopColorPick?.Invoke(source, ColorPickType.Border, BorderColor);
    }

    /// <summary>
    /// Writes the backing field directly rather than the BorderType setter, then passes the page to
    /// BorderTypeChanged so handlers can read BorderType. The five shape buttons below follow the
    /// same pattern.
    /// </summary>
    private void roundRectangleBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderDefault;
      BorderTypeChanged?.Invoke(this);
    }

    private void ellipseBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderEllipse;
      BorderTypeChanged?.Invoke(this);
    }

    private void circleBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderCircle;
      BorderTypeChanged?.Invoke(this);
    }

    private void CircleRectBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderCircleRect;
      BorderTypeChanged?.Invoke(this);
    }

    private void docBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderDoc;
      BorderTypeChanged?.Invoke(this);
    }

    private void DiamondBtn_Click(object sender, RoutedEventArgs e) {
      _borderType = MMBorderType.MMBorderDiamond;
      BorderTypeChanged?.Invoke(this);
    }

    /// <summary>
    /// lineSetting follows bVisibleLine, and every other child of panelSetting follows
    /// bVisibleNode. For example, (true, false) shows the node sections and hides the line section.
    /// </summary>
    public void showLineSetting(bool bVisibleNode, bool bVisibleLine) {
      foreach (UIElement ui in panelSetting.Children) {
        if (ui == lineSetting) {
          ui.Visibility = bVisibleLine ? Visibility.Visible : Visibility.Collapsed;
        } else {
          ui.Visibility = bVisibleNode ? Visibility.Visible : Visibility.Collapsed;
        }
      }
    }

    /// <summary>
    /// Publishes the same SetFocusEvent that the colour popup sends when it closes or is cancelled.
    /// </summary>
    private void ComboBox_DropDownClosed(object sender, EventArgs e) {
      EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
    }

    private void fontItalicBtn_Unchecked(object sender, RoutedEventArgs e) {

    }
  }
}
