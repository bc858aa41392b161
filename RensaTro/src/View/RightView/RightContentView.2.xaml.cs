/*
 * Hosts the font, skin, search and cloud pages and shows exactly one of them according to
 * DisplayType. For the Font and Skin pages, eventEnable decides whether the visible page is
 * enabled or disabled and covered by coverBorder. Both the DisplayType setter and SetEventEnable
 * re-run DisplyContentView, so either change takes effect immediately.
 */
using RensaTro.ViewModel;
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
      /// Starts false, so the Font and Skin pages are disabled and covered until
      /// SetEventEnable(true) is called.
      /// </summary>
      private bool eventEnable;

      /// <summary>
      /// Registered without a change callback, so only assignments through the DisplayType CLR
      /// setter refresh the pages; a direct SetValue on the property does not.
      /// </summary>
      public static readonly DependencyProperty DisplayTypeProperty =
          DependencyProperty.Register("DisplayType", typeof(RightContentPageDisplayType), typeof(RightContentView));

      public RightContentView()
      {
        InitializeComponent();
        DisplayType = RightContentPageDisplayType.Font;
        eventEnable = false;
        DisplyContentView();
      }

      public void SetEventEnable(bool enable) {
        eventEnable = enable;
        DisplyContentView();
      }

      public bool EvenEnable() {
        return eventEnable;
      }
      /// <summary>
      /// These are plain computed values from DisplayType and raise no change notification of their
      /// own.
      /// </summary>
      public bool ShouldDisplaySkinPage { get => DisplayType == RightContentPageDisplayType.Skin; }
      public bool ShouldDisplayFontPage { get => DisplayType == RightContentPageDisplayType.Font; }
      public bool ShouldDisplaySearchPage { get => DisplayType == RightContentPageDisplayType.Search; }
      public bool ShouldDisplayCloudPage { get => DisplayType == RightContentPageDisplayType.Cloud; }

      public RightContentPageDisplayType DisplayType {
        get { return (RightContentPageDisplayType)GetValue(DisplayTypeProperty); }
        set {
          SetValue(DisplayTypeProperty, value);
          DisplyContentView();
        }
      }

      /// <summary>
      /// Switches to the search page, which is never covered, and then moves keyboard focus to its
      /// search bar.
      /// </summary>
      public void ActiveSearchView() {
        DisplayType = RightContentPageDisplayType.Search;
        SearchContentPage.SearchBar.Focus();
      }

      /// <summary>
      /// IsEnabled is changed only for the page being shown, so a hidden page keeps its last state.
      /// Example: with eventEnable false, Font disables FontStylePage and shows the cover.
      /// Switching to Search then hides the cover, while FontStylePage stays disabled and
      /// collapsed.
      /// </summary>
      private void DisplyContentView() {
        switch (DisplayType) {
          case RightContentPageDisplayType.Font:
            FontStylePage.Visibility = Visibility.Visible;
            SkinPickPage.Visibility = Visibility.Collapsed;
            SearchContentPage.Visibility = Visibility.Collapsed;
            CloudSplitView.Visibility = Visibility.Collapsed;
            if (eventEnable) {
              FontStylePage.IsEnabled = true;
              coverBorder.Visibility = Visibility.Collapsed;
            } else {
              FontStylePage.IsEnabled = false;
              coverBorder.Visibility = Visibility.Visible;
            }
            break;
          case RightContentPageDisplayType.Skin:
            FontStylePage.Visibility = Visibility.Collapsed;
            SkinPickPage.Visibility = Visibility.Visible;
            SearchContentPage.Visibility = Visibility.Collapsed;
            CloudSplitView.Visibility = Visibility.Collapsed;
            if (eventEnable) {
              SkinPickPage.IsEnabled = true;
              coverBorder.Visibility = Visibility.Collapsed;
            } else {
              SkinPickPage.IsEnabled = false;
              coverBorder.Visibility = Visibility.Visible;
            }
            break;
          // Search and Cloud always hide coverBorder, whatever the value of eventEnable.
          case RightContentPageDisplayType.Search:
            FontStylePage.Visibility = Visibility.Collapsed;
            SkinPickPage.Visibility = Visibility.Collapsed;
            SearchContentPage.Visibility = Visibility.Visible;
            CloudSplitView.Visibility = Visibility.Collapsed;
            coverBorder.Visibility = Visibility.Collapsed;
            break;
          case RightContentPageDisplayType.Cloud:
            FontStylePage.Visibility = Visibility.Collapsed;
            SkinPickPage.Visibility = Visibility.Collapsed;
            SearchContentPage.Visibility = Visibility.Collapsed;
            CloudSplitView.Visibility = Visibility.Visible;
            coverBorder.Visibility = Visibility.Collapsed;
            break;
        }
      }

    }

}
