/*
 * A WPF side panel that edits the cell and text colors, row height and column width of a shared
 * CustomAttribute. When the panel becomes visible it takes the current attribute from
 * CustomAttributeManager and subscribes to its DataSourceChanged event. When the panel is hidden
 * it clears the attribute and unsubscribes. Colors come either from a quick-pick list bound to the
 * color cache or from a ColorPicker popup placed near the mouse, and chosen colors are written
 * onto the attribute as ARGB strings. After most interactions the panel publishes SetFocusEvent so
 * keyboard focus moves back elsewhere.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using RensaTro.Data.Setting;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.Mind.FormulaLib.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// CellSettingPage.xaml 的交互逻辑
    /// </summary>

    public partial class CellSettingPage : Grid, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// CellSettingPage_DataSourceChanged has this same parameter shape, so it can serve as a
        /// handler of this kind.
        /// </summary>
        public delegate void AttributeChanged(CustomAttribute customAttribute, AttributeChangeType changeType);
        public AttributeChanged OnAttributeChanged;
        /// <summary>
        /// Color constants are kept as eight-digit hex strings, and MouseEnterColor is parsed by
        /// BrushFromRgbaStr when the mouse hovers a row.
        /// </summary>
        private static string MouseEnterColor = "#EEEEEEFF";
        private static string BtnCheckColor = "#C5C5C5FF";
        private static string DefaultForeground = "#FFFF0000";
        private static string DefaultBackground = "#FFFFFF00";
        private static string BlackColor = "#FF000000";
        private System.Web.UI.WebControls.FontInfo _selectedFont;
        /// <summary>
        /// These start at the defaults above and change only when the popup picker confirms a
        /// Foreground or Background color.
        /// </summary>
        public string SelectedForeground { get; private set; } = DefaultForeground;
        public string SelectedBackground { get; private set; } = DefaultBackground;
        /// <summary>
        /// Set to false each time a color popup opens.
        /// </summary>
        private bool AutoClose { get; set; } = true;
        private SolidColorBrush _textColor;
        private SolidColorBrush _backColor;
        private TextAlignment _alignment;

        /// <summary>
        /// When both the old and the new value are non-null, the existing instance is kept and
        /// refreshed through UpdateData, so anything bound to it stays attached. PropertyChanged is
        /// raised only when switching to or from null. For example, the page becomes visible and
        /// null changes to the manager's attribute, which notifies. A later DataSourceChanged with
        /// another non-null attribute only copies its data across.
        /// </summary>
        public CustomAttribute CustomAttribute
        {
            get { return m_customAttribute; }
            set
            {
                if (m_customAttribute == value) return;
                if (m_customAttribute != null && value != null)
                {
                    // The data is copied into the current object and no PropertyChanged is raised,
                    // because the reference is unchanged.
                    m_customAttribute.UpdateData(value);
                }
                else
                {
                    // Reached only when one side is null: the first connect or a disconnect.
                    m_customAttribute = value;
                    OnPropertyChanged("CustomAttribute");
                }
            }
        }

        private CustomAttribute m_customAttribute;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds the single open color popup. popColorPickWindow closes and replaces it, and the
        /// Confirmed and Canceled handlers set it back to null.
        /// </summary>
        private PopupWindow colorPickerWindow;

        /// <summary>
        /// This is the list that the FontSizes getter hands to fontSizeBox.
        /// </summary>
        private int[] _defaultFontSizes = {8,9,10,11,12, 14, 16, 18, 20, 22, 24, 26, 28, 30, 36,48,72,96 };
        private int[] _fontSizes;
        /// <summary>
        /// True while no popup is active. Activated sets it to false and Closed sets it back to
        /// true.
        /// </summary>
        private bool colorPickerIsClosed = true;
        #region 构造函数   
        public CellSettingPage()
        {
            InitializeComponent();
            // This must run after InitializeComponent because the TextColor setter writes to
            // bgColorPickerBtn. The Transparent assignment a few lines below then replaces that
            // button background.
            TextColor = new SolidColorBrush(Colors.Black);
            this.Loaded += FontStylePage_Loaded;
            this.IsVisibleChanged += CellSettingPage_IsVisibleChanged;
            // The quick-pick list shows the shared cache's node content items, so colors added to
            // the cache by the picker also appear here.
            ContentColorPickerList.DataContext = ColorCacheManager.GetInstance().NodeContentItems;
            bgColorPickerBtn.Clicked += Button_Clicked;
            foreColorPickerBtn.Clicked += Button_Clicked;
            bgColorPickerBtn.Background = new SolidColorBrush(Colors.Transparent);
            foreColorPickerBtn.Background = new SolidColorBrush(Colors.Transparent);
            ContentColorPickerList.MouseLeftButtonUp += ColorPickerList_MouseLeftButtonUp;
        }

        /// <summary>
        /// colorType starts as CellBackground and is never reassigned, so a click either sets the
        /// cell content color or opens the full picker for it.
        /// </summary>
        private void ColorPickerList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ColorPickerItem item = null;
            ColorType colorType = ColorType.CellBackground;
            // The item is read only when the event comes from ContentColorPickerList. Otherwise it
            // stays null and the click does nothing.
            if (sender.Equals(ContentColorPickerList))
            {
                item = ContentColorPickerList.SelectedItem as ColorPickerItem;
            }

            if (item != null)
            {
                // The "more" entry opens the full picker instead of applying a color.
                if (item.IsMoreItem)
                {
                    popColorPickWindow(colorType);
                }
                else
                {
                    string colorStr;
                    switch (colorType)
                    {
                        case ColorType.Foreground:
                            break;
                        case ColorType.Background:
                            break;
                        case ColorType.CellBackground:
                            colorStr = null;
                            // The clear entry stores the string form of Brushes.Transparent, so no
                            // fill shows.
                            if (item.IsClearItem)
                            {
                                colorStr = Brushes.Transparent.ToString();
                            }
                            else
                            {
                                colorStr = ELLEDEX.Infrastructure.Utils.BrushToArgbStr(item.ContentBrush);
                            }
                            CustomAttribute.ContentColor = colorStr;

                            // Records the action label on MindMap.PaymentSource and sends the same
                            // label to two reporting calls. The picker's Confirmed path repeats
                            // this for cell colors.
                            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "节点-背景颜色";
                            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-背景颜色");
                            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("节点-背景颜色");
                            break;
                        case ColorType.CellBorderColor:
                            var borderColor = default(string);
                            if (item.IsClearItem)
                            {
                                borderColor = Brushes.Transparent.ToString();
                            }
                            else
                            {
                                // Border colors take the item's BorderBrush, while content colors
                                // take its ContentBrush.
                                borderColor = ELLEDEX.Infrastructure.Utils.BrushToArgbStr(item.BorderBrush);
                            }
                            CustomAttribute.BorderColor = borderColor;
                            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "节点-边框颜色";
                            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-边框颜色");
                            NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("节点-边框颜色");

                            break;
                    }
                }
            }
        }
        #endregion 构造函数   

        /// <summary>
        /// Visibility changes alternate, so the += in ConnectDataSource and the -= in
        /// DisconnectDataSource stay paired and the page follows the manager only while shown.
        /// </summary>
        private void CellSettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                ConnectDataSource();
            }
            else
            {
                DisconnectDataSource();
            }
        }

        /// <summary>
        /// The event arguments are ignored. The attribute is re-read from the manager and goes
        /// through the setter's UpdateData path when one is already held.
        /// </summary>
        private void CellSettingPage_DataSourceChanged(CustomAttribute customAttribute, AttributeChangeType changeType)
        {
            CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
        }

        public void ConnectDataSource()
        {
            // The current attribute is taken before subscribing, so the page is filled even if no
            // change event ever fires.
            CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
            CustomAttributeManager.ShareInstance().DataSourceChanged += CellSettingPage_DataSourceChanged;
        }

        public void DisconnectDataSource()
        {
            // Setting null raises PropertyChanged so bindings clear, and the page stops following
            // the manager while hidden.
            CustomAttribute = null;
            CustomAttributeManager.ShareInstance().DataSourceChanged -= CellSettingPage_DataSourceChanged;
        }

        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #region 加载方法
        private void FontStylePage_Loaded(object sender, RoutedEventArgs e)
        {
            // Filled on Loaded rather than in the constructor.
            fontSizeBox.ItemsSource = FontSizes;
        }

        /// <summary>
        /// A null value falls back to black, and the result is shown as the background of
        /// bgColorPickerBtn.
        /// </summary>
        public SolidColorBrush TextColor
        {
            get => _textColor;
            set
            {
                if (value != null)
                    _textColor = value;
                else
                    _textColor = new SolidColorBrush(Colors.Black);

                bgColorPickerBtn.Background = this._textColor;
            }
        }
        #endregion 加载方法

        #region 公共属性

        /// <summary>
        /// The getter always returns the default list, while assigned values go to _fontSizes.
        /// </summary>
        public int[] FontSizes
        {
            get => _defaultFontSizes;

            set => _fontSizes = value;
        }
        #endregion 公共属性

        #region 内部事件

        /// <summary>
        /// The background button opens the picker for text background and the foreground button
        /// opens it for text color. Any other PathButton is ignored.
        /// </summary>
        private void Button_Clicked(PathButton pathButton)
        {
            if (pathButton == bgColorPickerBtn)
            {
                popColorPickWindow(ColorType.Background);
            }
            else if (pathButton == foreColorPickerBtn)
            {
                popColorPickWindow(ColorType.Foreground);
            }
        }

        private void backColorBtn_Click(object sender, RoutedEventArgs e)
        {
            popColorPickWindow(ColorType.CellBackground);
        }

        private void borderColorBtn_click(object sender, RoutedEventArgs e)
        {
            popColorPickWindow(ColorType.CellBorderColor);
        }

        /// <summary>
        /// The colorType is captured by the handlers below, so each popup applies its result only
        /// to the kind it was opened for. Any earlier popup is closed first, so at most one exists
        /// through this field.
        /// </summary>
        private void popColorPickWindow(ColorType colorType)
        {
            AutoClose = false;

            if (colorPickerWindow != null)
            {
                colorPickerWindow.Close();
                colorPickerWindow = null;
            }

            ColorPicker picker = SingleOpenHelper.CreateControl<ColorPicker>();

            colorPickerWindow = new PopupWindow()
            {
                PopupElement = picker,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Title = MM.UI.Commons.LanguageHelper.GetValue("ColorPalette")
            };

            // Closing by any route restores the flag and hands focus back.
            colorPickerWindow.Closed += delegate (object a, EventArgs b)
            {
                colorPickerIsClosed = true;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };

            colorPickerWindow.Activated += delegate (object a, EventArgs b)
            {
                colorPickerIsClosed = false;
            };

            // The picked brush becomes an ARGB string that is written to the attribute according
            // to colorType.
            picker.Confirmed += delegate (object a, FunctionEventArgs<Color> b)
            {
                var brushColor = picker.SelectedBrush;
                var brushColorStr = ELLEDEX.Infrastructure.Utils.BrushToArgbStr(brushColor);
                switch (colorType)
                {
                    // Text colors update the preview swatch, this page's remembered value and both
                    // the attribute's remembered and applied values.
                    case ColorType.Foreground:
                        this.foreColorPreview.Background = brushColor;
                        this.SelectedForeground = brushColorStr;
                        CustomAttribute.SelectedForeground = brushColorStr;
                        CustomAttribute.ForegroundColor = brushColorStr;
                        break;

                    case ColorType.Background:
                        this.bgColorPreview.Background = brushColor;
                        this.SelectedBackground = brushColorStr;
                        CustomAttribute.SelectedBackground = brushColorStr;
                        CustomAttribute.BackgroundColor = brushColorStr;
                        break;

                    case ColorType.CellBackground:
                        this.CustomAttribute.ContentColor = brushColorStr;
                        // Cell colors are also passed to the color cache, which the quick-pick
                        // list is bound to.
                        ColorCacheManager.GetInstance().UpdateBGItem(brushColor);
                        ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "节点-背景颜色";
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-背景颜色");
                        NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("节点-背景颜色");
                        break;
                    case ColorType.CellBorderColor:

                        this.CustomAttribute.BorderColor = brushColorStr;
                        ColorCacheManager.GetInstance().UpdateBDItem(brushColor);
                        ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "节点-边框颜色";
                        GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("节点-边框颜色");
                        NetPowAnalysisUnite.NetPowAnalysisManager.ReportPageLoad("节点-边框颜色");
                        break;
                }

                // The field is cleared after closing, so the next popColorPickWindow does not
                // close it again.
                colorPickerWindow.Close();
                colorPickerWindow = null;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };
            // Cancel closes the popup without touching the attribute.
            picker.Canceled += delegate (object a, EventArgs b)
            {
                colorPickerWindow.Close();
                colorPickerWindow = null;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            };
            // The mouse position relative to the owner is turned into screen coordinates by adding
            // the window's Left and Top, clamped to the primary screen size, then turned back into
            // owner-relative coordinates for Show.
            Window ownerWindow = Window.GetWindow(this);
            Point p = Mouse.GetPosition(ownerWindow);
            var x = p.X;
            var y = p.Y;

            var screenX = p.X + ownerWindow.Left;
            var screenY = p.Y + ownerWindow.Top;

            // Keeps a 250-wide popup on screen with 20 extra pixels. On a 1920-wide screen, a
            // click at screenX = 1800 moves it to 1650.
            if (screenX + 250 > SystemParameters.PrimaryScreenWidth)
            {
                screenX = SystemParameters.PrimaryScreenWidth - 270.0;
            }
            // Same clamp vertically for a 600-high popup. On a 1080-high screen, screenY = 700 becomes
            // 480.
            if (screenY + 600 > SystemParameters.PrimaryScreenHeight)
            {
                screenY = SystemParameters.PrimaryScreenHeight - 600;
            }

            // Converts back to owner-relative coordinates, which is the form Show takes here.
            x = screenX - ownerWindow.Left;
            y = screenY - ownerWindow.Top;

            Point popupPosition = new Point(x, y);
            colorPickerWindow.Show(ownerWindow, popupPosition);
        }

        /// <summary>
        /// Enter pushes the typed text into the bound source at once, marks the key handled and
        /// returns focus.
        /// </summary>
        private void RowHeightBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                rowHeightBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            }
        }

        private void ColumnWidthBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                columnWidthBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();

                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
            }
        }

        /// <summary>
        /// While a size box has focus, a press outside it commits that box's text. If the press is
        /// also outside the other box, it is swallowed and focus is returned. Example: rowHeightBox
        /// is focused and the user clicks columnWidthBox; the row value commits and the press
        /// passes through so the column box takes focus. A click elsewhere commits the value and is
        /// handled.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            if (this.rowHeightBox.IsFocused || this.columnWidthBox.IsFocused)
            {
                if (this.rowHeightBox.IsFocused)
                {
                    if (!this.rowHeightBox.IsMouseOver)
                    {
                        this.rowHeightBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        if (!this.columnWidthBox.IsMouseOver)
                        {
                            e.Handled = true;
                            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
                        }
                    }
                }
                else
                {
                    if (!this.columnWidthBox.IsMouseOver)
                    {
                        this.columnWidthBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                        if (!this.rowHeightBox.IsMouseOver)
                        {
                            e.Handled = true;
                            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
                        }
                    }
                }
            }

            // The base call always runs, even when Handled was set above.
            base.OnPreviewMouseDown(e);
        }

        private void ColumnWidthBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both fit buttons leave the sizing work to the attribute itself.
            this.CustomAttribute.OnFitColumnWidth();
        }

        private void RowHeightBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CustomAttribute.OnFitRowHeight();
        }

        /// <summary>
        /// Choosing a size or font returns focus right away. Closing the drop-down without a choice
        /// does the same through ComboBox_DropDownClosed.
        /// </summary>
        private void FontSizeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        private void FontNameBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        /// <summary>
        /// Hover highlight for row panels. The handler expects its sender to be a StackPanel.
        /// </summary>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            Brush backgroundColor = ELLEDEX.Infrastructure.Utils.BrushFromRgbaStr(MouseEnterColor);
            (sender as StackPanel).Background = backgroundColor;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            // A new transparent brush replaces the hover color on leave.
            SolidColorBrush backgroundColor = new SolidColorBrush(Colors.Transparent);
            (sender as StackPanel).Background = backgroundColor;
        }

        /// <summary>
        /// Re-applies the remembered text background. Nothing is sent while none has been chosen
        /// (null or empty) or no attribute is shared.
        /// </summary>
        private void fontBackColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CustomAttribute != null && !String.IsNullOrEmpty(CustomAttribute.SelectedBackground))
            {
                CustomAttributeManager.ShareInstance().SendBackgroundColor();
            }
        }

        /// <summary>
        /// This is the foreground counterpart of the handler above: it sends only when an attribute
        /// exists and a foreground color has been remembered.
        /// </summary>
        private void fontForeColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CustomAttribute != null && !String.IsNullOrEmpty(CustomAttribute.SelectedForeground))
            {
                CustomAttributeManager.ShareInstance().SendForegroundColor();
            }
        }

        #endregion 内部事件
    }
}
