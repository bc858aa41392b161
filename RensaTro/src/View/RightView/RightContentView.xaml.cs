/*
 * Hosts the right-hand pages and shows one of six of them according to DisplayType, collapsing the
 * rest. Every assignment through the DisplayType property, and every SetEventEnable call, reruns
 * DisplyContentView, so visibility is recomputed at once. The eventEnable flag only affects the
 * Font and Theme pages: when it is false, that page is disabled and coverBorder is shown over it,
 * while the other pages always hide the cover. ActiveSearchView switches to the search page and
 * moves keyboard focus to its search bar.
 */
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// RightContentView.xaml 的交互逻辑
    /// </summary>
    public partial class RightContentView : Grid
    {
        /// <summary>
        /// Registered without metadata, so there is no change callback. Only assignments made
        /// through the DisplayType property below refresh the pages; a value set with SetValue
        /// directly, as bindings do, changes no visibility.
        /// </summary>
        public static readonly DependencyProperty DisplayTypeProperty = DependencyProperty.Register("DisplayType", typeof(RightContentPageDisplayType), typeof(RightContentView));
        //事件是否可以触发
        private bool eventEnable;

        /// <summary>
        /// InitializeComponent must come first because the DisplayType setter touches the named
        /// pages. The setter already renders once, and the explicit call after setting eventEnable
        /// renders again with the flag false, so the Font page starts disabled under the cover.
        /// </summary>
        public RightContentView()
        {
            InitializeComponent();
            DisplayType = RightContentPageDisplayType.Font;
            eventEnable = false;

            DisplyContentView();
        }

        /// <summary>
        /// Rerenders immediately so the current Font or Theme page is enabled or covered to match
        /// the new flag; other pages are unaffected.
        /// </summary>
        public void SetEventEnable(bool enable)
        {
            eventEnable = enable;
            DisplyContentView();
        }

        /// <summary>
        /// Reports the flag last set by the constructor or SetEventEnable.
        /// </summary>
        public bool EvenEnable()
        {
            return eventEnable;
        }

        /// <summary>
        /// These flags are computed from DisplayType on each read and raise no change notification.
        /// </summary>
        public bool ShouldDisplaySkinPage
        {
            get { return DisplayType == RightContentPageDisplayType.Theme; }
        }

        public bool ShouldDisplayFontPage
        {
            get { return DisplayType == RightContentPageDisplayType.Font; }
        }

        public bool ShouldDisplaySearchPage
        {
            get { return DisplayType == RightContentPageDisplayType.Search; }
        }

        public bool ShouldDisplayCloudPage
        {
            get { return DisplayType == RightContentPageDisplayType.Cloud; }
        }

        public RightContentPageDisplayType DisplayType
        {
            get { return (RightContentPageDisplayType)GetValue(DisplayTypeProperty); }
            set
            {
                SetValue(DisplayTypeProperty, value);
                DisplyContentView();
            }
        }

        /// <summary>
        /// The type is set before focusing because a collapsed search page cannot take focus.
        /// </summary>
        public void ActiveSearchView()
        {
            DisplayType = RightContentPageDisplayType.Search;
            SearchContentPage.SearchBar.Focus();
        }

        private void DisplyContentView()
        {
            switch (DisplayType)
            {
                // None changes nothing, so whichever page was shown last stays visible.
                case RightContentPageDisplayType.None:
                    break;
                case RightContentPageDisplayType.Font:
                    SettingTabPage.Visibility = Visibility.Visible;
                    SkinPickPage.Visibility = Visibility.Collapsed;
                    SearchContentPage.Visibility = Visibility.Collapsed;
                    CloudSplitView.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Collapsed;
                    ClipContentPage.Visibility = Visibility.Collapsed;
         
                    // coverBorder and IsEnabled are set together so the page is unusable while
                    // events are disabled; the Theme case repeats this for SkinPickPage.
                    if (eventEnable)
                    {
                        SettingTabPage.IsEnabled = true;
                        this.coverBorder.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SettingTabPage.IsEnabled = false;
                        this.coverBorder.Visibility = Visibility.Visible;
                    }
                    break;
                case RightContentPageDisplayType.Theme:
                    SettingTabPage.Visibility = Visibility.Collapsed;
                    SkinPickPage.Visibility = Visibility.Visible;
                    SearchContentPage.Visibility = Visibility.Collapsed;
                    CloudSplitView.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Collapsed;
                    ClipContentPage.Visibility = Visibility.Collapsed;
          
                    if (eventEnable)
                    {
                        SkinPickPage.IsEnabled = true;
                        this.coverBorder.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        SkinPickPage.IsEnabled = false;
                        this.coverBorder.Visibility = Visibility.Visible;
                    }
                    break;
                case RightContentPageDisplayType.Search:
                    SettingTabPage.Visibility = Visibility.Collapsed;
                    SkinPickPage.Visibility = Visibility.Collapsed;
                    SearchContentPage.Visibility = Visibility.Visible;
                    CloudSplitView.Visibility = Visibility.Collapsed;
                    // Search, Cloud, Icon and Clip always hide the cover, whatever eventEnable is.
                    this.coverBorder.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Collapsed;
                    ClipContentPage.Visibility = Visibility.Collapsed;
        
                    break;
                case RightContentPageDisplayType.Cloud:
                    SettingTabPage.Visibility = Visibility.Collapsed;
                    SkinPickPage.Visibility = Visibility.Collapsed;
                    SearchContentPage.Visibility = Visibility.Collapsed;
                    CloudSplitView.Visibility = Visibility.Visible;
                    this.coverBorder.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Collapsed;
                    ClipContentPage.Visibility = Visibility.Collapsed;

      
                    break;
                case RightContentPageDisplayType.Icon:
                    SettingTabPage.Visibility = Visibility.Collapsed;
                    SkinPickPage.Visibility = Visibility.Collapsed;
                    SearchContentPage.Visibility = Visibility.Collapsed;
                    CloudSplitView.Visibility = Visibility.Collapsed;
                    this.coverBorder.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Visible;
                    ClipContentPage.Visibility = Visibility.Collapsed;
        
                    break;
                case RightContentPageDisplayType.Clip:
                    SettingTabPage.Visibility = Visibility.Collapsed;
                    SkinPickPage.Visibility = Visibility.Collapsed;
                    SearchContentPage.Visibility = Visibility.Collapsed;
                    CloudSplitView.Visibility = Visibility.Collapsed;
                    this.coverBorder.Visibility = Visibility.Collapsed;
                    IconContentPage.Visibility = Visibility.Collapsed;
                    ClipContentPage.Visibility = Visibility.Visible;
         
                    break;
                // Any value without a case also leaves visibility unchanged.
                default:
                    break;
            }
        }
    }
}
