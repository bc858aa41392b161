/*
 * Offers two ways out of the window: picking a layout and skin, or signing in and syncing maps in
 * homeUserPanel. Whichever finishes first runs its callback, given in ShowWithComplete, and then
 * closes the window. A checked layout button stores the matching page layout and refills the skin
 * list for that layout; picking a skin passes on the layout, curved lines and the skin's index.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using RensaTro.Data;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.Other
{
    /// <summary>
    /// 启动界面：按模板新建导图，或登录后从云端同步导图
    /// </summary>
    public partial class StartupWindow : Window
    {
        public delegate void MapStyleSelected(PageLayoutType layoutType, MMLineType lineType, int skinIndex);
        public delegate void SyncComplete();

        private MapStyleSelected _mapStyleSelected;
        private SyncComplete _syncComplete;
        private PageLayoutType _layoutType;

        public StartupWindow()
        {
            InitializeComponent();
            homeUserPanel.DataSyncCompleteEvent += HomeUserPanel_DataSyncCompleteEvent;
            // The templates stay disabled while the panel downloads the user's maps.
            homeUserPanel.ControlStateChangedEvent += enabled => templatePanel.IsEnabled = enabled;
            // Starts with the logic layout chosen.
            logicBtn.IsChecked = true;
        }

        /// <summary>
        /// Either callback may be null; the window still closes when its path finishes.
        /// </summary>
        public void ShowWithComplete(MapStyleSelected mapStyleSelected, SyncComplete syncComplete)
        {
            _mapStyleSelected = mapStyleSelected;
            _syncComplete = syncComplete;
            Show();
        }

        private void LayoutBtn_Checked(object sender, RoutedEventArgs e)
        {
            // Each layout button's Tag must hold a MapLayoutType, or this cast throws.
            MapLayoutType layoutType = (MapLayoutType)((FrameworkElement)sender).Tag;
            switch (layoutType)
            {
                case MapLayoutType.LeftLogic:
                    _layoutType = PageLayoutType.LeftLogic;
                    break;
                case MapLayoutType.Classical:
                    _layoutType = PageLayoutType.Classical;
                    break;
                case MapLayoutType.FishBone:
                    _layoutType = PageLayoutType.FishBone;
                    break;
                // Any other layout type, Logic included, maps to the logic page layout.
                default:
                    _layoutType = PageLayoutType.Logic;
                    break;
            }
            SkinManager skinManager = SkinManager.GetInstance();
            // The skin manager is set to the layout before SkinInfos is read, so the list offered
            // matches the chosen layout.
            skinManager.ConfigProjectLayoutType(layoutType);
            skinListBox.ItemsSource = skinManager.SkinInfos;
        }

        /// <summary>
        /// The callback runs before the window closes, so the next window exists before this one
        /// goes and the application does not shut down.
        /// </summary>
        private void SkinListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (skinListBox.SelectedItem is SkinInfo skinInfo)
            {
                // The line type is always Curved; only layout and skin come from the user.
                _mapStyleSelected?.Invoke(_layoutType, MMLineType.Curved, skinInfo.ListIndex);
                Close();
            }
        }

        private void HomeUserPanel_DataSyncCompleteEvent()
        {
            // Dispatcher.Invoke runs the callback and Close on the window's own thread, whatever
            // thread raised the event. The callback again comes before Close.
            Dispatcher.Invoke(() =>
            {
                _syncComplete?.Invoke();
                Close();
            });
        }
    }
}
