/*
 * Right-side panel for styling mind-map nodes. It lets the user pick node fill and border colors
 * from cached swatch lists or a pop-up color picker, set text foreground and background colors,
 * choose a node shape and choose a rainbow branch palette. While the panel is visible it follows
 * the shared CustomAttribute held by CustomAttributeManager: it connects when shown and
 * disconnects when hidden, and it writes chosen colors into that attribute as ARGB strings. Shape
 * choices and the back/border color buttons are not applied here; they are raised as
 * BorderTypeChanged and PopColorPick events for the host to act on. Most color changes also record
 * tracking and analytics events, and closing a picker or dropdown publishes SetFocusEvent to hand
 * focus back.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using RensaTro.Data.Setting;
using NetPowAnalysisUnite;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// 用于节点布局样式页面的逻辑
    /// </summary>
    public partial class NodeSettingPage : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// Passes the page itself, so a listener reads BorderType, BackColor or BorderColor from it
        /// instead of receiving the value.
        /// </summary>
        public delegate void AppearanceAttributeChange(NodeSettingPage stylePage);

        private SolidColorBrush _backColor;
        private SolidColorBrush _borderColor;

        private static string MouseEnterColor = "#EEEEEEFF";
        private MMBorderType _borderType;
        /// <summary>
        /// Eighteen sizes, from 8 to 96, returned by FontSizes while no custom list has been
        /// assigned.
        /// </summary>
        private int[] _defaultFontSizes = new int[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 36, 48, 72, 96 };
        /// <summary>
        /// Custom size list. It stays null until FontSizes is set, and while it is null the default
        /// list is used.
        /// </summary>
        private int[] _fontSizes;

        /// <summary>
        /// Backing field for CustomAttribute. It is null while the page is hidden and holds the
        /// manager's attribute while the page is shown.
        /// </summary>
        private CustomAttribute m_customAttribute;

        public event AppearanceAttributeChange BorderTypeChanged;

        /// <summary>
        /// Its signature matches CustomAttributeManager.DataSourceChanged, which
        /// SettingPage_DataSourceChanged handles.
        /// </summary>
        public delegate void AttributeChanged(CustomAttribute customAttribute, AttributeChangeType changeType);

        public AttributeChanged OnAttributeChanged;

        /// <summary>
        /// The host receives the clicked element to anchor its picker, which color is being picked,
        /// and the current brush to preselect.
        /// </summary>
        public delegate void PopColorPickHandler(FrameworkElement element, ColorPickType pickType, SolidColorBrush defaultSelectedBrush);

        /// <summary>
        /// 弹出取色面板的委托
        /// </summary>
        public event PopColorPickHandler PopColorPick;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a different model is assigned. Assigning the same
        /// instance again does nothing.
        /// </summary>
        public RainbowModel SelectedRainbowModel
        {
            get
            {
                return _selectedRainbowModel;
            }
            set
            {
                if (_selectedRainbowModel != value)
                {
                    _selectedRainbowModel = value;
                    OnPropertyChanged("SelectedRainbowModel");
                }
            }
        }



        /// <summary>
        /// 自定义属性数据源
        /// </summary>
        public CustomAttribute CustomAttribute
        {
            get
            {
                return m_customAttribute;
            }
            set
            {
                // Reference equality. Re-reading the same attribute from the manager returns here,
                // with no update and no notification.
                if (m_customAttribute == value)
                {
                    return;
                }

                // With an attribute already held and a new one arriving, the values are handed to
                // UpdateData on the held object instead of swapping references. That path raises
                // no PropertyChanged, so bindings keep pointing at the same instance.
                if (m_customAttribute != null && value != null)
                {
                    //直接更新数据
                    m_customAttribute.UpdateData(value);
                }
                else
                {
                    // Reached when either side is null, meaning on connect after a disconnect, or
                    // on disconnect. Only in this case is the reference replaced and a change
                    // notification raised.
                    m_customAttribute = value;

                    OnPropertyChanged("CustomAttribute");
                }
            }
        }

        /// <summary>
        /// 边框颜色
        /// </summary>
        public SolidColorBrush BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                // A null brush is stored as gray instead of null, so the getter never returns null
                // after any assignment. Unlike BackColor, this setter does not touch any visual
                // element.
                if (value == null)
                {
                    _borderColor = new SolidColorBrush(Colors.Gray);
                    return;
                }

                _borderColor = value;
            }
        }

        /// <summary>
        /// 背景色
        /// </summary>
        public SolidColorBrush BackColor
        {
            get
            {
                return _backColor;
            }
            set
            {
                if (value == null)
                {
                    // Null falls back to white. Either way the preview border is repainted with
                    // the stored brush.
                    _backColor = new SolidColorBrush(Colors.White);
                }
                else
                {
                    _backColor = value;
                }
                backColorBorder.Background = _backColor;
            }
        }

        /// <summary>
        /// 主题的边框样式
        /// </summary>
        public MMBorderType BorderType
        {
            get
            {
                return _borderType;
            }
            set
            {
                _borderType = value;
                SyncBorderType();
            }
        }

        /// <summary>
        /// 控件是否有效,无效时不响应事件通知
        /// </summary>
        public bool Enable { get; set; }

        /// <summary>
        /// 字体大小
        /// </summary>
        public int[] FontSizes
        {
            get
            {
                // Returning the default array when nothing is set keeps the font-size box filled.
                // The box reads this property only in the Loaded handler.
                if (_fontSizes == null)
                {
                    return _defaultFontSizes;
                }

                return _fontSizes;
            }
            set
            {
                _fontSizes = value;
            }
        }


        private PopupWindow colorPickerWindow;
        private List<RainbowModel> _rainbowModels = new List<RainbowModel>();
        /// <summary>
        /// Raises PropertyChanged on the UI thread for the bindings in this page. If nothing has
        /// subscribed, the call is a no-op.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        public NodeSettingPage()
        {
            InitializeComponent();
            // Font sizes are bound on Loaded rather than here. Any FontSizes assignment made
            // before the page loads is therefore picked up.
            Loaded += FontStylePage_Loaded;
            // Visibility drives data binding: becoming visible connects to the shared attribute,
            // and becoming hidden disconnects from it.
            IsVisibleChanged += NodeSettingPage_IsVisibleChanged;

            // Both text-color buttons share one handler, which tells them apart by reference.
            bgColorPickerBtn.Clicked += Button_Clicked;
            foreColorPickerBtn.Clicked += Button_Clicked;

            // Both swatch lists take their items from the shared ColorCacheManager. Colors
            // confirmed in the picker are pushed back into that cache, so the lists reflect recent
            // choices.
            ContentColorPickerList.DataContext = Data.Setting.ColorCacheManager.GetInstance().NodeContentItems;
            BorderColorPickerList.DataContext = Data.Setting.ColorCacheManager.GetInstance().BDItems;

            // One handler serves both swatch lists. It tells them apart by comparing the sender
            // against each list.
            BorderColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            ContentColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
            // Must run after InitializeComponent, because it fills rainbowCombox and hooks its
            // selection event.
            InitRainbowBranchs();
        }

        /// <summary>
        /// Builds six palettes of six brushes each and offers them in rainbowCombox. Only the third
        /// palette is constructed with true as its second argument.
        /// </summary>
        private void InitRainbowBranchs()
        {
            List<Brush> brushes1 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#fd6d5a")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#feb40b")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#6dc354")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#518cd8")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#443295")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#994487")),
            };


            List<Brush> brushes2 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#c1c976")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#c8a9a1")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#fec2e4")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#77cce0")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#ffd372")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#f88078")),
            };


            List<Brush> brushes3 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#ffe577")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#fec051")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#ff7f59")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#4a3838")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#a56c43")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#e3c498")),
            };


            List<Brush> brushes4 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#88857e")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#d0ccc3")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#abc0b7")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#da8157")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#a99d8f")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#444c57")),
            };


            List<Brush> brushes5 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#5bd4ff")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#38b2ff")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#2589e5")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#005fa2")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#253777")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#14235a")),
            };


            List<Brush> brushes6 = new List<Brush>()
            {
               new SolidColorBrush( ColorUtil.RGBAHexToColor("#c1e194")),
               new SolidColorBrush(ColorUtil.RGBAHexToColor("#a5c669")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#70ae7d")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#2d9594")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#2d8495")),
                new SolidColorBrush(ColorUtil.RGBAHexToColor("#1e7080")),
      };
            RainbowModel rainbow1 = new RainbowModel(brushes1, false);
            RainbowModel rainbow2 = new RainbowModel(brushes2, false);
            RainbowModel rainbow3 = new RainbowModel(brushes3, true);
            RainbowModel rainbow4 = new RainbowModel(brushes4, false);
            RainbowModel rainbow5 = new RainbowModel(brushes5, false);
            RainbowModel rainbow6 = new RainbowModel(brushes6, false);
            _rainbowModels.Add(rainbow1);
            _rainbowModels.Add(rainbow2);
            _rainbowModels.Add(rainbow3);
            _rainbowModels.Add(rainbow4);
            _rainbowModels.Add(rainbow5);
            _rainbowModels.Add(rainbow6);
            // ItemsSource is assigned before the SelectionChanged handler is attached, so filling
            // the box does not run the handler.
            rainbowCombox.ItemsSource = _rainbowModels;
            // Writes the backing field directly, so the first palette becomes the initial
            // selection without raising PropertyChanged. The combo box's own SelectedItem is not
            // set here.
            _selectedRainbowModel = _rainbowModels[0];
            rainbowCombox.SelectionChanged += RainbowCombox_SelectionChanged;
        }

        private void RainbowCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item goes through the property, which notifies bindings, and is then
            // drawn on the preview canvas.
            SelectedRainbowModel = rainbowCombox.SelectedItem as RainbowModel;
            currRainbowCanvas.Render(SelectedRainbowModel);
        }

        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RensaTro.Data.Setting.ColorPickerItem curSelectedItem = null;
            // Defaults to node background. Only a click on the border list switches it to border
            // color, so any other sender is treated as a background pick.
            ColorType type = ColorType.CellBackground;
            if (sender.Equals(BorderColorPickerList))
            {
                type = ColorType.CellBorderColor;
                curSelectedItem = BorderColorPickerList.SelectedItem as ColorPickerItem;
            }
            else if (sender.Equals(ContentColorPickerList))
            {
                curSelectedItem = ContentColorPickerList.SelectedItem as ColorPickerItem;
            }


            if (curSelectedItem != null)
            {
                // The "more" swatch opens the full picker for the same target. In that case the
                // choice is applied later, in the picker's Confirmed handler.
                if (curSelectedItem.IsMoreItem)
                {
                    popColorPickWindow(type);
                }
                else
                {
                    // While the page is hidden there is no attribute to write to, so a swatch
                    // click does nothing.
                    if (CustomAttribute == null)
                    {
                        return;
                    }

                    string data = null;
                    switch (type)
                    {
                        case ColorType.Foreground:
                            break;

                        case ColorType.Background:
                            break;

                        case ColorType.CellBackground:

                            // Each swatch leads to one of three results. A clear swatch stores the
                            // transparent brush's text form. A default-skin swatch sets
                            // IsDefaultSkinColor and leaves data null. Any other swatch stores its
                            // ContentBrush as an ARGB string.
                            if (curSelectedItem.IsClearItem == true)
                            {
                                data = Brushes.Transparent.ToString();
                            }
                            else if (curSelectedItem.IsDefaultSkinColor == true)
                            {
                                CustomAttribute.IsDefaultSkinColor = true;
                            }
                            else
                            {
                                data = Utils.BrushToArgbStr(curSelectedItem.ContentBrush);
                            }

                            // This runs for all three swatch kinds. After a default-skin pick,
                            // ContentColor is therefore set to null.
                            CustomAttribute.ContentColor = data;
                            TrackManager.Instance.RecordEvent("其他", "节点背景色快速设置", null);
                            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-背景颜色");
                            NetPowAnalysisManager.ReportPageLoad("节点-背景颜色");

                            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("节点背景色", "右侧装扮列表");
                            break;

                        // Same three-way choice as the background case, but it takes the swatch's
                        // BorderBrush and writes BorderColor.
                        case ColorType.CellBorderColor:
                            if (curSelectedItem.IsClearItem == true)
                            {
                                data = Brushes.Transparent.ToString();
                            }
                            else if (curSelectedItem.IsDefaultSkinColor == true)
                            {
                                CustomAttribute.IsDefaultSkinColor = true;
                            }
                            else
                            {
                                data = Utils.BrushToArgbStr(curSelectedItem.BorderBrush);
                            }

                            CustomAttribute.BorderColor = data;
                            TrackManager.Instance.RecordEvent("其他", "节点边框色快速设置", null);
                            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-边框颜色");
                            NetPowAnalysisManager.ReportPageLoad("节点-边框颜色");
                            SelfBuiltWarehouseDataUpload.AppearanceDataUpload("节点边框色", "右侧装扮列表");
                            break;
                    }
                }
            }
        }

        #region 自定义属性绑定的动作

        /// <summary>
        /// Visibility is the only trigger for connecting and disconnecting in this page, so the
        /// DataSourceChanged subscription exists only while the page is shown.
        /// </summary>
        private void NodeSettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                ConnectDataSource();
            }
            else
            {
                DisconnectDataSource();
            }
        }

        /// <summary>
        /// 绑定节点属性
        /// </summary>
        public void ConnectDataSource()
        {
            // The attribute is taken first and the change handler is attached after it. Because
            // the page is disconnected at that point, the assignment replaces the reference and
            // raises PropertyChanged.
            CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
            CustomAttributeManager.ShareInstance().DataSourceChanged += SettingPage_DataSourceChanged;
        }

        /// <summary>
        /// 去除节点属性绑定
        /// </summary>
        public void DisconnectDataSource()
        {
            // Clearing the reference raises PropertyChanged, and the handler is then detached so a
            // hidden page ignores changes to the data source.
            CustomAttribute = null;
            CustomAttributeManager.ShareInstance().DataSourceChanged -= SettingPage_DataSourceChanged;
        }

        private RainbowModel _selectedRainbowModel;

        private void SyncBorderType()
        {
        }

        #endregion 自定义属性绑定的动作

        /// <summary>
        /// Ignores both arguments and re-reads the manager's current attribute. If that is the same
        /// object the setter returns early; if it is a different object, its data is copied into
        /// the held one.
        /// </summary>
        private void SettingPage_DataSourceChanged(CustomAttribute customAttribute, AttributeChangeType changeType)
        {
            CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
        }

        private void FontStylePage_Loaded(object sender, RoutedEventArgs e)
        {
            // FontSizes is read once per Loaded event. A later assignment to FontSizes shows only
            // after the page loads again.
            fontSizeBox.ItemsSource = FontSizes;
        }

        #region 颜色操作

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight built from the fixed MouseEnterColor string. The sender is expected
            // to be a StackPanel.
            Brush brush = Utils.BrushFromRgbaStr(MouseEnterColor);
            (sender as StackPanel).Background = brush;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel clears the highlight to transparent, not to whatever background it
            // had before.
            SolidColorBrush brush = new SolidColorBrush(Colors.Transparent);
            (sender as StackPanel).Background = brush;
        }

        private void fontBackColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Re-applies the last text background chosen in the picker. It does nothing until
            // SelectedBackground has been set by a Confirmed pick.
            if (CustomAttribute == null || string.IsNullOrEmpty(CustomAttribute.SelectedBackground))
            {
                return;
            }
            CustomAttributeManager.ShareInstance().SendBackgroundColor();
            TrackManager.Instance.RecordEvent("其他", "节点文本背景色快速设置", null);
        }

        private void fontForeColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Same rule for the text foreground: a color must have been picked before with the
            // picker.
            if (CustomAttribute == null || string.IsNullOrEmpty(CustomAttribute.SelectedForeground))
            {
                return;
            }
            CustomAttributeManager.ShareInstance().SendForegroundColor();
            TrackManager.Instance.RecordEvent("其他", "节点文本前景色快速设置", null);
        }

        private void Button_Clicked(ELLEDEX.MapLibrary.Other.Customize.PathButton pathButton)
        {
            // The two text-color buttons are matched by reference to pick Background or Foreground
            // for the picker.
            if (pathButton == bgColorPickerBtn)
            {
                popColorPickWindow(ColorType.Background);
            }
            else if (pathButton == foreColorPickerBtn)
            {
                popColorPickWindow(ColorType.Foreground);
            }
        }
        private void popColorPickWindow(ColorType colorType)
        {
            // Only one picker window exists at a time. An open one is closed and dropped before a
            // new one is built.
            if (colorPickerWindow != null)
            {
                colorPickerWindow.Close();
                colorPickerWindow = null;
            }

            var picker = SingleOpenHelper.CreateControl<ColorPicker>();
            colorPickerWindow = new PopupWindow
            {
                ShowInTaskbar = false,
                Topmost = true,
                PopupElement = picker,
                 AllowsTransparency= true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Title = LanguageHelper.GetValue("ColorPalette"),
            };

            // When the popup loses activation, focus is handed back to it asynchronously. The null
            // check covers the case where the window was closed in the meantime.
            colorPickerWindow.Deactivated += (a, b) => { Dispatcher.InvokeAsync(() => { if (colorPickerWindow != null) colorPickerWindow.Focus(); }); };
            // Any close of the window, by confirm, cancel or replacement, asks the rest of the UI
            // to restore keyboard focus.
            colorPickerWindow.Closed += (a, b) =>
            {
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };
            // Applies the confirmed brush to the target chosen when the window opened. colorType
            // is captured, so each window writes only to its own target.
            picker.Confirmed += (a, b) =>
            {
                if (CustomAttribute == null)
                {
                    return;
                }

                var color = picker.SelectedBrush;

                var colorStr = Utils.BrushToArgbStr(color);

                switch (colorType)
                {
                    // Text colors update the preview swatch and also set SelectedForeground or
                    // SelectedBackground. The quick-apply handlers above later re-send that stored
                    // value.
                    case ColorType.Foreground:
                        foreColorPreview.Background = color;
                        CustomAttribute.SelectedForeground = colorStr;
                        CustomAttribute.ForegroundColor = colorStr;
                        TrackManager.Instance.RecordEvent("其他", "节点文本前景色调色板设置", null);
                        break;

                    case ColorType.Background:
                        bgColorPreview.Background = color;
                        CustomAttribute.SelectedBackground = colorStr;
                        CustomAttribute.BackgroundColor = colorStr;
                        TrackManager.Instance.RecordEvent("其他", "节点文本背景色调色板设置", null);
                        break;

                    // Node fill and border picks are also pushed into ColorCacheManager through
                    // UpdateBGItem or UpdateBDItem, which feeds the swatch lists bound in the
                    // constructor.
                    case ColorType.CellBackground:
                        CustomAttribute.ContentColor = colorStr;

                        RensaTro.Data.Setting.ColorCacheManager.GetInstance().UpdateBGItem(color);
                        TrackManager.Instance.RecordEvent("其他", "节点背景色调色板设置", null);
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("样式-背景颜色");
                        NetPowAnalysisManager.ReportPageLoad("样式-背景颜色");
                        break;

                    case ColorType.CellBorderColor:
                        CustomAttribute.BorderColor = colorStr;

                        RensaTro.Data.Setting.ColorCacheManager.GetInstance().UpdateBDItem(color);
                        TrackManager.Instance.RecordEvent("其他", "节点边框色调色板设置", null);
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("样式-边框颜色");
                        NetPowAnalysisManager.ReportPageLoad("样式-边框颜色");
                        break;
                }
                // The window is closed and the field cleared here, so the next popColorPickWindow
                // call finds no stale window to close.
                colorPickerWindow.Close();
                colorPickerWindow = null;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };
            picker.Canceled += (a, b) =>
            {
                colorPickerWindow.Close();
                colorPickerWindow = null;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };

            // The popup is placed near the mouse pointer. The position is first turned into screen
            // coordinates by adding the host window's Left and Top, then clamped against the
            // primary screen.
            System.Windows.Window window = System.Windows.Window.GetWindow(this);

            Point location = Mouse.GetPosition(window);
            double relativeX = location.X;
            double relativeY = location.Y;
            //调整位置 保证窗体在window范围内
            double screenX = location.X + window.Left;
            double screenY = location.Y + window.Top;

            // Keeps the picker within the primary screen. Example: screen width 1920, window.Left
            // 100, mouse X 1700 gives screenX 1800; 1800 + 250 exceeds 1920, so screenX becomes
            // 1650 and relativeX becomes 1550.
            if (screenX + 250 > SystemParameters.PrimaryScreenWidth)
            {
                screenX = SystemParameters.PrimaryScreenWidth - 270;
            }
            // Vertical clamp. If the point plus 600 passes the screen height, it moves to height
            // minus 600. Example: height 1080 and screenY 700 gives screenY 480.
            if (screenY + 600 > SystemParameters.PrimaryScreenHeight)
            {
                screenY = SystemParameters.PrimaryScreenHeight - 600;
            }
            // The clamped screen point is turned back into an offset from the host window, and
            // that offset is what the popup's Left and Top receive.
            relativeX = screenX - window.Left;
            relativeY = screenY - window.Top;

            colorPickerWindow.Left = relativeX;
            colorPickerWindow.Top = relativeY;

            // Modal. The call blocks until Confirmed, Canceled or some other close ends the
            // window.
            colorPickerWindow.ShowDialog();

        }

        private void backColorBtn_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // The page shows no picker itself. It raises PopColorPick with the clicked element and
            // the current BackColor so the host can preselect that color.
            PopColorPick?.Invoke(element, ColorPickType.Back, BackColor);
        }

        #endregion 颜色操作

        #region 图形布局样式操作

        private void borderColorBtn_Click(object sender, RoutedEventArgs e)
        {
            var element = sender as FrameworkElement;
            // Same hand-off as for the back color, using the Border pick type and the current
            // BorderColor.
            PopColorPick?.Invoke(element, ColorPickType.Border, BorderColor);
        }

        private void roundRectangleBtn_Click(object sender, RoutedEventArgs e)
        {
            // Writes the backing field, skipping the BorderType setter, and then notifies
            // listeners. The other shape buttons below follow the same pattern with their own
            // MMBorderType value.
            _borderType = MMBorderType.RoundRect;
            BorderTypeChanged?.Invoke(this);
        }

        private void ellipseBtn_Click(object sender, RoutedEventArgs e)
        {
            _borderType = MMBorderType.Ellipse;
            BorderTypeChanged?.Invoke(this);
        }

        private void circleBtn_Click(object sender, RoutedEventArgs e)
        {
            _borderType = MMBorderType.Circle;
            BorderTypeChanged?.Invoke(this);
        }

        private void CircleRectBtn_Click(object sender, RoutedEventArgs e)
        {
            _borderType = MMBorderType.SDtreo;
            BorderTypeChanged?.Invoke(this);
        }

        private void docBtn_Click(object sender, RoutedEventArgs e)
        {
            _borderType = MMBorderType.Doc;
            BorderTypeChanged?.Invoke(this);
        }

        private void DiamondBtn_Click(object sender, RoutedEventArgs e)
        {
            _borderType = MMBorderType.Diamond;
            BorderTypeChanged?.Invoke(this);
        }

        /// <summary>
        /// Each child of panelSetting is shown or hidden by one of three flags. lineSetting follows
        /// bVisibleLine, bracketSetting follows bVisibleBracket, and every other child follows
        /// bVisibleNode.
        /// </summary>
        public void showLineSetting(bool bVisibleNode, bool bVisibleLine, bool bVisibleBracket)
        {
            foreach (UIElement element in panelSetting.Children)
            {
                if (element == lineSetting)
                {
                    element.Visibility = bVisibleLine ? Visibility.Visible : Visibility.Collapsed;
                }
                else if (element == bracketSetting)
                {
                    element.Visibility = bVisibleBracket ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    element.Visibility = bVisibleNode ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        #endregion 图形布局样式操作

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // After a dropdown closes, focus is handed back through SetFocusEvent, the same way
            // the picker window does.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        private void fontItalicBtn_Unchecked(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// A null map leaves nodeBorder as it is. Otherwise the border section is hidden when the
        /// map reports a custom node border and shown when it does not.
        /// </summary>
        public void onMapSkinChange(MindMap mindMap)
        {
            if(mindMap == null)
            {
                return;
            }

            if(mindMap.isCustomNodeBorder())
            {
                nodeBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                nodeBorder.Visibility = Visibility.Visible;
            }
        }
    }
}
