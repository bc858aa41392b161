/*
 * Tab bar whose buttons toggle the right-hand page. A click flips that button's flag, then calls
 * SetDisplayType with the button's page, or with None if the flag is now false. SetDisplayType
 * stores the type, raises DisplayTypeChanged and rewrites the flags so at most one is true.
 * configBtnState then copies the flags onto the buttons, so it must run after SetDisplayType, or
 * the buttons would show the flags from before the reset.
 */
using System.Windows;
using ELLEDEX.Constant.Enums;
using System.Windows.Input;
using ELLEDEX.Tracker;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// RightTabBar.xaml 的交互逻辑
    /// </summary>
    public partial class RightTabBar
    {
        /// <summary>
        /// Public field, set only by SetDisplayType; it is already updated when DisplayTypeChanged
        /// fires.
        /// </summary>
        public RightContentPageDisplayType currentDisplayType;

        private bool fontBtnChecked;
        private bool skinBtnChecked;
        private bool searchBtnChecked;
        private bool cloudBtnChecked;

        public RightTabBar()
        {
            InitializeComponent();
            // Rounds only the right-hand corners, top-right and bottom-right.
            searchBtn.CornerRadius = new CornerRadius(0, 3, 3, 0);
            // No handler can be attached yet, so this initial Font selection sets the flags
            // without notifying anyone.
            SetDisplayType(RightContentPageDisplayType.Font);
            configBtnState();
        }

        /// <summary>
        /// Only fontBtn, skinBtn and searchBtn exist in this bar. The cloud flag drives its
        /// handler's toggle but is never displayed.
        /// </summary>
        public void configBtnState()
        {
            fontBtn.IsChecked = fontBtnChecked;
            skinBtn.IsChecked = skinBtnChecked;
            searchBtn.IsChecked = searchBtnChecked;
        }

        public delegate void DisplayTypeChange(RightContentPageDisplayType type);

        public event DisplayTypeChange DisplayTypeChanged;

        /// <summary>
        /// The event fires before the flags are rewritten. Icon and Clip have no case here, so
        /// passing them leaves every flag as it was.
        /// </summary>
        public void SetDisplayType(RightContentPageDisplayType displayType)
        {
            currentDisplayType = displayType;

            // Checked for null so that a call with no subscribers does not throw.
            if (DisplayTypeChanged != null)
            {
                DisplayTypeChanged(currentDisplayType);
            }
            switch (displayType)
            {
                case RightContentPageDisplayType.None:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Font:
                    fontBtnChecked = true;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Theme:
                    fontBtnChecked = false;
                    skinBtnChecked = true;
                    searchBtnChecked = false;
                    cloudBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Search:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = true;
                    cloudBtnChecked = false;
                    break;
                case RightContentPageDisplayType.Cloud:
                    fontBtnChecked = false;
                    skinBtnChecked = false;
                    searchBtnChecked = false;
                    cloudBtnChecked = true;
                    break;
            }
        }

        private void fontBtn_Click(object sender, RoutedEventArgs e)
        {
            TrackManager.Instance.RecordEvent("其他", "工具栏-装扮");

            // Example: with the font tab open the flag is true, so a click makes it false and the
            // page becomes None; a second click makes it true and reopens Font. Clicking while
            // another tab is open finds this flag false, so it opens Font, and SetDisplayType
            // clears the other flag.
            fontBtnChecked = !fontBtnChecked;
            if (fontBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Font);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.None);
            }
            // Overrides whatever check state the button took on its own click with the flag
            // values.
            configBtnState();
        }

        private void skinBtn_Click(object sender, RoutedEventArgs e)
        {
             
             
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

        private void fontBtn_Click(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
