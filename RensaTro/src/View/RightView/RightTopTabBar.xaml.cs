/*
 * Top variant of the tab bar, with six page types including Icon and Clip. Clicks follow the same
 * toggle path: flip the button's flag, then call SetDisplayType with its page or None, which
 * stores the type, raises DisplayTypeChanged and rewrites all six flags. configBtnState then
 * pushes the flags to the buttons. The icon and clip clicks first set MindMap.PaymentSource and
 * send the same label to two analytics services, on every click, whether the tab opens or closes.
 */
using System.Windows;
using ELLEDEX.Constant.Enums;
using GoogleAnalysis.Shared;
using NetPowAnalysisUnite;
using ELLEDEX.Tracker;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// RightTopTabBar.xaml 的交互逻辑
    /// </summary>
    public partial class RightTopTabBar
    {
        /// <summary>
        /// Public field holding the last type passed to SetDisplayType; it is already updated when
        /// DisplayTypeChanged fires.
        /// </summary>
        public RightContentPageDisplayType currentDisplayType;

        private bool fontBtnChecked;
        private bool skinBtnChecked;
        private bool searchBtnChecked;
        private bool cloudBtnChecked;
        /// <summary>
        /// Like the other flags, true only for the active tab; SetDisplayType sets it and its click
        /// handler toggles it.
        /// </summary>
        private  bool iconBtnChecked;
        private  bool clipBtnChecked;

        public RightTopTabBar()
        {
            InitializeComponent();
            // CornerRadius(0, 3, 3, 0) rounds only the right-hand corners of the search button.
            searchBtn.CornerRadius = new CornerRadius(0, 3, 3, 0);
            // No handler is attached yet, so the starting Font selection notifies nobody.
            SetDisplayType(RightContentPageDisplayType.Font);
            configBtnState();
        }

        /// <summary>
        /// Only fontBtn, searchBtn, iconBtn and clipBtn are updated; the skin and cloud flags drive
        /// their handlers' toggles but are never shown on a button.
        /// </summary>
        public void configBtnState()
        {
            fontBtn.IsChecked = fontBtnChecked;
            searchBtn.IsChecked = searchBtnChecked;
            iconBtn.IsChecked = iconBtnChecked;
            clipBtn.IsChecked = clipBtnChecked;
        }

        public delegate void DisplayTypeChange(RightContentPageDisplayType type);

        public event DisplayTypeChange DisplayTypeChanged;

        /// <summary>
        /// Every one of the seven handled types, Icon and Clip included, writes all six flags, so
        /// after such a call at most one flag is true. The event fires before the flags change.
        /// </summary>
        public void SetDisplayType(RightContentPageDisplayType displayType)
        {
            currentDisplayType = displayType;

            if (DisplayTypeChanged != null)
            {
                DisplayTypeChanged(currentDisplayType);
            }
            switch (displayType)
            {
                // None clears every flag, so no button is shown checked.
                case RightContentPageDisplayType.None:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    clipBtnChecked = false;
                    iconBtnChecked = false;

                    break;
                case RightContentPageDisplayType.Font:
                    fontBtnChecked = true;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    clipBtnChecked = false;
                    iconBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Theme:
                    fontBtnChecked = false;
                    skinBtnChecked = true;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    clipBtnChecked = false;
                    iconBtnChecked = false;


                    break;
                case RightContentPageDisplayType.Search:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = true;
                    cloudBtnChecked = false;
                    clipBtnChecked = false;
                    iconBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Cloud:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = true;
                    clipBtnChecked = false;
                    iconBtnChecked = false;

                    break;

                case RightContentPageDisplayType.Clip:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    clipBtnChecked = true;
                    iconBtnChecked = false;


                    break;

                case RightContentPageDisplayType.Icon:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    clipBtnChecked = false;
                    iconBtnChecked = true;

                    break;

            }
        }

        private void fontBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "工具栏-装扮");

            // Example: opening Icon first clears fontBtnChecked, so the next font click flips it
            // to true and opens Font rather than closing anything.
            fontBtnChecked = !fontBtnChecked;
            if (fontBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Font);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            configBtnState();
        }

        private void skinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the font and search handlers, this one records no tracking event.
            skinBtnChecked = !skinBtnChecked;
            if (skinBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Theme);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            configBtnState();
        }

        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "工具栏-搜索");

            searchBtnChecked = !searchBtnChecked;
            if (searchBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Search);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            configBtnState();
        }

        private void cloudBtn_Click(object sender, RoutedEventArgs e)
        {
            cloudBtnChecked = !cloudBtnChecked;
            if (cloudBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Cloud);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            configBtnState();
        }

        private void iconBtn_Click(object sender, RoutedEventArgs e)
        {
            // PaymentSource is set to the click label before the toggle, so it is overwritten even
            // when this click closes the icon tab.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "点击图标";
            AnalysisServices.SendDataBuriedPoint("点击图标");
            NetPowAnalysisManager.ReportPageLoad("点击图标");

            iconBtnChecked = !iconBtnChecked;
            if (iconBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Icon);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            // Runs after SetDisplayType so the buttons reflect the reset flags rather than the
            // pre-click ones.
            configBtnState();
        }

        private void clipBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same order as the icon handler: record the source and send analytics first, then
            // toggle Clip.
            ELLEDEX.MapLibrary.Map.MindMap.PaymentSource = "点击剪贴画";
            AnalysisServices.SendDataBuriedPoint("点击剪贴画");
            NetPowAnalysisManager.ReportPageLoad("点击剪贴画");

            clipBtnChecked = !clipBtnChecked;
            if (clipBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Clip);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            configBtnState();
        }
    }
}
