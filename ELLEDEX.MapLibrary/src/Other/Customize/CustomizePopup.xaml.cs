/*
 * A single shared formatting toolbar popup. ShowInPosition lazily creates the one instance, binds
 * it to the shared CustomAttribute, registers the caller's change handler and opens it at a point.
 * Customize_MouseMove fades it as the mouse moves away, unless a drop-down or the color picker has
 * turned AutoClose off. Buttons and color panels send font size and color changes through
 * CustomAttributeManager. Closing the popup, or closing a font drop-down, publishes SetFocusEvent.
 */
using HandyControl.Tools;
using HandyControl.Tools.Extension;
using ELLEDEX.Business.Model;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Mind.FormulaLib.Commons;
using MM.UI.Commons;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Other.Customize
{
    /// <summary>
    /// CustomizePopup.xaml 的交互逻辑
    /// </summary>
    public partial class CustomizePopup : Popup, INotifyPropertyChanged
    {
        private static String TAG = "CustomizePopup";
        private static Boolean DebugLog = false;

        private static String MouseEnterColor = "#EEEEEEFF";
        private static String BtnCheckColor = "#C5C5C5FF";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When false, Customize_MouseMove stops fading the popup. Opening a drop-down or the color
        /// picker clears it, and only ShowInPosition sets it back to true.
        /// </summary>
        private Boolean AutoClose { get; set; } = true;

        private CustomAttribute m_customAttribute;
        public CustomAttribute CustomAttribute
        {
            get
            {
                return m_customAttribute;
            }
            // If an attribute is already bound and the new one is non-null, its data is copied
            // into the existing object with UpdateData. DataContext then keeps pointing at the
            // same object and no PropertyChanged is raised. Only when either side is null is the
            // reference swapped and rebound.
            set
            {
                if (m_customAttribute == value)
                {
                    return;
                }

                if (m_customAttribute != null && value != null)
                {
                    m_customAttribute.UpdateData(value);
                }
                else
                {
                    m_customAttribute = value;
                    this.DataContext = m_customAttribute;
                    OnPropertyChanged("CustomAttribute");
                }
            }
        }
        private ELLEDEX.MapLibrary.Map.MindMap Map;

        /// <summary>
        /// Kept up to date by the picker window's Activated and Closed handlers. While the picker
        /// exists and this is false, mouse-move fading is skipped.
        /// </summary>
        private Boolean colorPickerIsClosed = true;
        private static CustomizePopup sharedInstance;

        /// <summary>
        /// The last mouse-down point from Customize_MouseDown. (-1,-1) means none is recorded;
        /// ShowInPosition uses it once and then resets it.
        /// </summary>
        private static Point mPtStart = new Point(-1, -1);

        private HandyControl.Controls.PopupWindow colorPickerWindow;

        public CustomizePopup()
        {
            InitializeComponent();

            fontSizeBox.Loaded += FontSizeBox_Loaded;
            fontNameBox.DropDownOpened += Combox_DropDownOpened;
            fontSizeBox.DropDownOpened += Combox_DropDownOpened;

            new PopUpBehavior().Attach(this);
            // With StaysOpen true, WPF does not close the popup on clicks outside it; it closes
            // through Close, CloseBtn or the caller.
            this.StaysOpen = true;
            this.Closed += CustomizePopup_Closed;

            bgColorPickerBtn.Clicked += Button_Clicked;
            foreColorPickerBtn.Clicked += Button_Clicked;
            fontBiggerBtn.Clicked += Button_Clicked;
            fontSmallerBtn.Clicked += Button_Clicked;

            // These handlers run on left button down on the color panels, despite their names.
            bgColorPanel.MouseLeftButtonDown += FontBgColorBtn_MouseLeftButtonUp;
            fgColorPanel.MouseLeftButtonDown += FontForeColorBtn_MouseLeftButtonUp;

            this.MouseEnter += CustomizePopup_MouseEnter;

            fontBiggerBtn.MouseLeave += Element_MouseLeave;
            fontBiggerBtn.MouseEnter += Element_MouseEnter;
            fontSmallerBtn.MouseLeave += Element_MouseLeave;
            fontSmallerBtn.MouseEnter += Element_MouseEnter;

            foreColorPickerBtn.MouseLeave += Element_MouseLeave;
            foreColorPickerBtn.MouseEnter += Element_MouseEnter;
            bgColorPickerBtn.MouseLeave += Element_MouseLeave;
            bgColorPickerBtn.MouseEnter += Element_MouseEnter;

            fgColorPanel.MouseLeave += StackPanel_MouseLeave;
            fgColorPanel.MouseEnter += StackPanel_MouseEnter;
            bgColorPanel.MouseLeave += StackPanel_MouseLeave;
            bgColorPanel.MouseEnter += StackPanel_MouseEnter;
        }

        /// <summary>
        /// Entering the popup undoes any fade that Customize_MouseMove has applied.
        /// </summary>
        private void CustomizePopup_MouseEnter(object sender, MouseEventArgs e)
        {
            Root.Opacity = 1;
        }

        private void Combox_DropDownOpened(object sender, EventArgs e)
        {
            AutoClose = false;
        }

        private void Button_Clicked(PathButton pathButton)
        {
            if (pathButton == bgColorPickerBtn)
            {
                popColorPickWindow(ColorType.Backgroud);
            }
            else if (pathButton == foreColorPickerBtn)
            {
                popColorPickWindow(ColorType.Foreground);
            }
            else if (pathButton == fontBiggerBtn)
            {
                CustomAttributeManager.ShareInstance().SendLargerFontSize();
            }
            else if (pathButton == fontSmallerBtn)
            {
                CustomAttributeManager.ShareInstance().SendSmallerFontSize();
            }
        }

        private void FontForeColorBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sends the foreground only after a color has been picked; an empty or null
            // SelectedForeground does nothing.
            if (!String.IsNullOrEmpty(CustomAttribute.SelectedForeground))
            {
                CustomAttributeManager.ShareInstance().SendForegroundColor();
            }
        }

        private void FontBgColorBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!String.IsNullOrEmpty(CustomAttribute.SelectedBackground))
            {
                CustomAttributeManager.ShareInstance().SendBackgroundColor();
            }
        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            Brush mouseEnterBrush = Utils.BrushFromRgbaStr(MouseEnterColor);
            (sender as StackPanel).Background = mouseEnterBrush;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            Brush transparent = new SolidColorBrush(Colors.Transparent);
            (sender as StackPanel).Background = transparent;
        }

        private void Element_MouseEnter(object sender, MouseEventArgs e)
        {
            Brush mouseEnterBrush = Utils.BrushFromRgbaStr(MouseEnterColor);
            PathButton btn = sender as PathButton;
            // A checked button keeps its own background, so hover does not hide the checked state.
            if (!btn.IsChecked)
            {
                btn.Background = mouseEnterBrush;
            }
        }

        private void Element_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the hover color, then puts back the check color for bold, italic, underline
            // and strike-through when the shared attribute has that style on. Other buttons stay
            // transparent.
            CustomAttribute customAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
            Brush transparent = new SolidColorBrush(Colors.Transparent);
            Brush checkBrush = Utils.BrushFromRgbaStr(BtnCheckColor);
            PathButton btn = sender as PathButton;
            btn.Background = transparent;

            if (btn == fontBoldBtn)
            {
                if (customAttribute.IsBold)
                {
                    btn.Background = checkBrush;
                }
            }
            else if (btn == fontItalicBtn)
            {
                if (customAttribute.IsItalic)
                {
                    btn.Background = checkBrush;
                }
            }
            else if (btn == fontUnderlineBtn)
            {
                if (customAttribute.IsUnderline)
                {
                    btn.Background = checkBrush;
                }
            }
            else if (btn == strikeThroughBtn)
            {
                if (customAttribute.IsStrikeThrough)
                {
                    btn.Background = checkBrush;
                }
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void ForeColorPickerBtn_Click(object sender, RoutedEventArgs e)
        {
            popColorPickWindow(ColorType.Foreground);
        }

        private void BgColorPickerBtn_Click(object sender, RoutedEventArgs e)
        {
            popColorPickWindow(ColorType.Backgroud);
        }

        private void FontSizeBox_Loaded(object sender, RoutedEventArgs e)
        {
            fontSizeBox.ItemsSource = Macros.FontSizes;
        }
        private void CustomizePopup_Closed(object sender, EventArgs e)
        {
            // Reads the picker from the static instance, which is the only one ShowInPosition
            // creates.
            if (sharedInstance.colorPickerWindow != null)
            {
                sharedInstance.colorPickerWindow.Close();
                sharedInstance.colorPickerWindow = null;
            }
            // Tells listeners to restore focus once the toolbar goes away.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }
        public static void ShowInPosition(ELLEDEX.MapLibrary.Map.MindMap map, Point position, Size caret, CustomAttribute.AttributeChangedEventHandler attributeChanged)
        {
            // Created once and reused, so every call shares the same bindings and picker state.
            if (sharedInstance == null)
            {
                sharedInstance = new CustomizePopup();
            }

            sharedInstance.AutoClose = true;
            sharedInstance.Root.Opacity = 1;
            sharedInstance.CustomAttribute = CustomAttributeManager.ShareInstance().CustomAttribute;
            // Replaces any handler registered by an earlier call, so only the latest caller is
            // notified.
            CustomAttributeManager.ShareInstance().AttributeChanged = attributeChanged;

            // For example, at 144 this gives 1.5, and the offsets below are scaled by it.
            Double ratioY = SystemHandler.DpiY / 96;

            // A recorded press with a show point above it (a selection dragged upward) moves the
            // popup up, clear of the caret. With caret height 20 the offset is 25, so at ratio 1.5
            // Y drops by (25 + 90) * 1.5 = 172.5. A caret over 30, such as 40, gives only 16.
            if (mPtStart.Y > 0)
            {
                if (position.Y < mPtStart.Y)
                {
                    Double yOffset = caret.Height > 30 ? caret.Height * 0.4 : caret.Height + 5;
                    position.Y = position.Y - yOffset * ratioY;
                    position.Y = position.Y - 90 * ratioY;
                }

                mPtStart = new Point(-1, -1);
            }

            // A zero-size placement rectangle anchors the popup at exactly this point.
            sharedInstance.PlacementRectangle = new Rect(position, new Size());
            sharedInstance.Map = map;
            sharedInstance.IsOpen = true;
        }

        public static bool Close()
        {
            if (sharedInstance != null)
            {
                sharedInstance.IsOpen = false;
                // Returns IsOpen as read back after the request to close.
                return sharedInstance.IsOpen;
            }
            else
            {
                return false;
            }
        }

        public static void Customize_MouseDown(Point mousePosition)
        {
            mPtStart = mousePosition;
        }

        /// <summary>
        /// Fades the popup by the mouse's distance from its assumed 350x140 frame. The fade is
        /// skipped when the popup is closed, AutoClose is off, or the color picker is active.
        /// </summary>
        public static void Customize_MouseMove(Point mousePosition)
        {
            if (sharedInstance == null || !sharedInstance.IsOpen)
            {
                return;
            }

            if (!sharedInstance.AutoClose)
            {
                return;
            }

            if (sharedInstance.colorPickerWindow != null && !sharedInstance.colorPickerIsClosed)
            {
                return;
            }

            // The frame origin is the placement point plus the popup's offsets, so it must be
            // compared with mouse points in the same coordinate space as PlacementRectangle.
            Point offPoint = new Point(sharedInstance.PlacementRectangle.Location.X + sharedInstance.HorizontalOffset
                , sharedInstance.PlacementRectangle.Location.Y + sharedInstance.VerticalOffset);

            Rect frame = new Rect(offPoint, new Size(350, 140));

            if (frame.Contains(mousePosition))
            {
                sharedInstance.Root.Opacity = 1;
                return;
            }

            Double unitLen = 100;

            // The gap on each axis is zero while the mouse is within the frame's span on that
            // axis, otherwise the distance to the nearer edge. With the frame spanning X 100..450
            // and the mouse at X 500, x = 50.
            Double x = Math.Max(Math.Max(frame.X - mousePosition.X, 0), mousePosition.X - frame.Right);
            Double y = Math.Max(Math.Max(frame.Y - mousePosition.Y, 0), mousePosition.Y - frame.Bottom);

            Double distance = Math.Sqrt(x * x + y * y);

            Double opacity = 1;

            // Fading is linear across 100 units: a distance of 50 gives opacity 0.5, and 100 or
            // more hides it fully.
            if (distance >= unitLen)
            {
                opacity = 0;
            }
            else
            {
                opacity = Math.Abs(unitLen - distance) / 100;
            }

            sharedInstance.Root.Opacity = opacity;
        }

        private void popColorPickWindow(ColorType colorType)
        {
            // Turns off mouse-move fading so the toolbar stays visible while a color is picked.
            this.AutoClose = false;
            // Closes any earlier picker first, so at most one is open.
            if (colorPickerWindow != null)
            {
                colorPickerWindow.Close();
                colorPickerWindow = null;
            }

            HandyControl.Controls.ColorPicker colorPicker = SingleOpenHelper.CreateControl<HandyControl.Controls.ColorPicker>();
            this.colorPickerWindow = new HandyControl.Controls.PopupWindow
            {
                PopupElement = colorPicker,
                AllowsTransparency = true,
                WindowStyle = WindowStyle.None,
                MinWidth = 0,
                MinHeight = 0,
                Title = LanguageHelper.GetValue("ColorPalette")
            };
            colorPickerWindow.Closed += (a, b) => { colorPickerIsClosed = true; };
            colorPickerWindow.Activated += (a, b) => { colorPickerIsClosed = false; };
            colorPicker.Confirmed += (a, b) =>
            {
                var brsuh = colorPicker.SelectedBrush;
                string colorStr = Utils.BrushToArgbStr(brsuh);
                // The foreground is set both as the selection, which later panel clicks resend,
                // and as the applied color; the preview shows the chosen brush.
                if (colorType == ColorType.Foreground)
                {
                    foreColorPreview.Background = brsuh;
                    CustomAttribute.SelectedForeground = colorStr;
                    this.CustomAttribute.ForegroundColor = colorStr;
                }
                else
                {
                    bgColorPreview.Background = brsuh;
                    CustomAttribute.SelectedBackground = colorStr;
                    this.CustomAttribute.BackgroundColor = colorStr;
                }
                // Both confirm and cancel close the picker and clear the field, which lets
                // mouse-move fading resume.
                colorPickerWindow.Close();
                this.colorPickerWindow = null;
            };
            colorPicker.Canceled += (a, b) =>
            {
                colorPickerWindow.Close();
                this.colorPickerWindow = null;
            };
            // The picker is placed at the mouse in screen terms, then clamped to the primary
            // screen. With width 1920 and x = 1800, x becomes 1650. The point is then turned back
            // into coordinates relative to the map's window for Show.
            var window = Window.GetWindow(this.Map);
            var mousePosition = Mouse.GetPosition(window);
            double offsetX = mousePosition.X;
            double offsetY = mousePosition.Y;
            double x = mousePosition.X + window.Left;
            double y = mousePosition.Y + window.Top;

            if (x + 250 > SystemParameters.PrimaryScreenWidth)
                x = SystemParameters.PrimaryScreenWidth - 270;
            if (y + 600 > SystemParameters.PrimaryScreenHeight)
                y = SystemParameters.PrimaryScreenHeight - 600;

            offsetX = x - window.Left;
            offsetY = y - window.Top;

            Point popPoint = new Point(offsetX, offsetY);

            colorPickerWindow.Show(window, popPoint);
        }

        private void FontNameBox_DropDownClosed(object sender, EventArgs e)
        {
            // Hands focus back after a font choice, as closing the popup does.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        private void FontSizeBox_DropDownClosed(object sender, EventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
