/*
 * Shows the skin list for one map layout type, loaded from the SkinManager singleton. It raises
 * SkinChanged when the user picks a skin. Programmatic selection goes through
 * SetCurrentSelectedIndex, which sets a flag telling the selection handler whether to treat the
 * change as a saved, possibly confirmed, skin switch. A stack of previously selected indices lets
 * a cancelled switch restore the prior selection.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Map;
using MM.UI.Commons.Tip;
using RensaTro.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SkinPickPage.xaml 的交互逻辑
    /// </summary>
    public partial class SkinPickPage : Grid
    {
        public delegate void SkinChangeFun(SkinPickPage skinPage, SkinChangeMode skinChange);
        public event SkinChangeFun SkinChanged;

        protected MindMap mindMap;
        /// <summary>
        /// History of selected indices. Programmatic selections and saved user selections are
        /// pushed; SkinChangeCancel pops the top and reselects the one beneath it.
        /// </summary>
        protected Stack<int> LatMapSkinIndex = new Stack<int>();
        
        /// <summary>
        /// Skin and layout of the map itself, as opposed to _currentTabIndex, which is the layout
        /// whose list is being displayed.
        /// </summary>
        public int CurrentMapSkinIndex;
        public int CurrentMapLayoutIndex;
        private int _currentSelectedIndex;
        private int _currentTabIndex;
        private List<SkinInfo> _currentSkinList;
        private bool bSaveSkinData = false;
        
        public List<ELLEDEX.MapLibrary.Data.SkinInfo> CurrentSkinList
        {
            set
            {
                _currentSkinList = value;
            }
            get
            {
                // Never returns null; an empty list is created on first read.
                if (_currentSkinList == null)
                {
                    _currentSkinList = new List<ELLEDEX.MapLibrary.Data.SkinInfo>();
                }
                return _currentSkinList;
            }
        }
        
        public int CurrentTabIndex
        {
            get
            {
                return _currentTabIndex;
            }
        }

        /// <summary>
        /// Switches the displayed list to another layout. The map's skin is selected only if that
        /// layout is the map's own; otherwise the list shows no selection (-1).
        /// </summary>
        private void SetCurrentSkinLayout(MapLayoutType layoutType,bool bSaveSkinData)
        {
            LatMapSkinIndex.Clear();
            
            var skinManager = SkinManager.GetInstance();
            // Must run before SkinInfos is read, since the manager's list depends on the
            // configured layout.
            skinManager.ConfigLayoutType(layoutType);

            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            SkinsListBox.UnselectAll();
            // Resyncs the current indices from the map when the map actually uses this layout, so
            // the selection reflects the map and not a stale value.
            if (mindMap != null && SkinManager.GetInstance().GetMapLayoutType(mindMap.MapModel) == layoutType)
            {
                CurrentMapLayoutIndex = _currentTabIndex;
                CurrentMapSkinIndex = mindMap.Skin.ListIndex;
            }

            if (CurrentMapLayoutIndex == _currentTabIndex)
            {
                SetCurrentSelectedIndex(CurrentMapSkinIndex, bSaveSkinData);
            }
            else
            {
                SetCurrentSelectedIndex(-1, bSaveSkinData);
            }
        }

        private void setLayoutType(ELLEDEX.Constant.Enums.MapLayoutType layoutType)
        {
            // Checks only the toggle button for the given layout; VerticalTree and unknown values
            // leave the buttons as they are.
            switch (layoutType)
            {
                case ELLEDEX.Constant.Enums.MapLayoutType.VerticalItem:
                    this.Vertial1SkinBtn.IsChecked = true;
                    this.Vertial2SkinBtn.IsChecked = false;
                    this.HorizentalSkinBtn.IsChecked = false;
                    this.MindSkinBtn.IsChecked = false;
                    break;
                case ELLEDEX.Constant.Enums.MapLayoutType.Mind:
                    this.Vertial1SkinBtn.IsChecked = false;
                    this.Vertial2SkinBtn.IsChecked = false;
                    this.HorizentalSkinBtn.IsChecked = false;
                    this.MindSkinBtn.IsChecked = true;
                    break;
                case ELLEDEX.Constant.Enums.MapLayoutType.Horizental:
                    this.Vertial1SkinBtn.IsChecked = false;
                    this.Vertial2SkinBtn.IsChecked = false;
                    this.HorizentalSkinBtn.IsChecked = true;
                    this.MindSkinBtn.IsChecked = false;
                    break;
                case ELLEDEX.Constant.Enums.MapLayoutType.VerticalTree:
                default:
                    break;

            }
        }

        /// <summary>
        /// Entry point from outside: records the map and its layout and skin, then shows that
        /// layout's list with skinIndex selected.
        /// </summary>
        public void SetCurrentSkinLayout(ELLEDEX.MapLibrary.Map.MindMap minMap,MapLayoutType layoutType,int skinIndex, bool bSaveSkinData)
        {
            LatMapSkinIndex.Clear();
            this.mindMap = minMap;
            this.CurrentMapLayoutIndex = (int)layoutType;
            this.CurrentMapSkinIndex = skinIndex;
            setLayoutType(layoutType);
            
            var skinManager = SkinManager.GetInstance();
            skinManager.ConfigLayoutType(layoutType);

            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            SkinsListBox.UnselectAll();
            SetCurrentSelectedIndex(skinIndex,bSaveSkinData);
        }

        public void SetCurrentSelectedIndex(int index, bool bSaveSkinData)
        {
            // Clearing the selection (-1) leaves the save flag unchanged; any real index sets it
            // for the SelectionChanged this assignment raises.
            if (index != -1)
            {
                this.bSaveSkinData = bSaveSkinData;
            }
            
            // Every call pushes, including -1, so the history grows with each programmatic
            // selection.
            LatMapSkinIndex.Push(index);
            this.SkinsListBox.SelectedIndex = index;
        }
        
        public SkinPickPage()
        {
            InitializeComponent();
            _currentTabIndex = 0;
        }

        private void Vertial1SkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.VerticalItem, false);
        }

        private void Vertial2SkinBtn_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void MindSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Mind, false);

        }

        private void HorizentalSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Horizental, false);

        }

        /// <summary>
        /// A cancel rolls the selection back; otherwise listeners are notified with the given mode.
        /// </summary>
        private void SkinChangeViewBack(bool bCancel, SkinChangeMode skinChange)
        {
            if (bCancel)
            {
                SkinChangeCancel();
            } else
            {
                SkinChanged?.Invoke(this, skinChange);
            }
        }

        private void SkinChangeCancel()
        {
            LatMapSkinIndex.Pop();
            if (LatMapSkinIndex.Count > 0)
            {
                // _currentSelectedIndex is updated before SelectedIndex, so the SelectionChanged
                // raised here sees no change and does not re-raise SkinChanged when the tab is the
                // map's layout.
                _currentSelectedIndex = LatMapSkinIndex.Peek();
                CurrentMapSkinIndex = _currentSelectedIndex;
                SkinsListBox.SelectedIndex = _currentSelectedIndex;
            }
        }

        private void SkinsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index (e.g. after UnselectAll) is ignored but still resets the save flag
            // below.
            if (SkinsListBox.SelectedIndex >= 0)
            {
                // Also proceeds on the same index if the displayed layout differs from the map's,
                // since that is a different skin.
                if (SkinsListBox.SelectedIndex != _currentSelectedIndex || _currentTabIndex != CurrentMapLayoutIndex)
                {
                    _currentSelectedIndex = SkinsListBox.SelectedIndex;
                    CurrentMapSkinIndex = _currentSelectedIndex;
                    CurrentMapLayoutIndex = _currentTabIndex;

                    if (bSaveSkinData)
                    {
                        LatMapSkinIndex.Push(CurrentMapSkinIndex);

                        // With no map, a Frame-type map, or no child custom skin data, the switch
                        // clears directly without asking.
                        if (mindMap == null || mindMap.MapModel.ItemType == MMItemType.Frame || !mindMap.ChildHasCustomSkinInfo())
                        {
                            SkinChanged?.Invoke(this, SkinChangeMode.clear);
                        }
                        else
                        {
                            string msg = "取消";
                            // Asks whether to keep custom node styles. The first option clears
                            // them and the third resets to the skin's settings; cancelling rolls
                            // the list selection back.
                            switch (MindMessageBox.ShowQuestion("更改主题风格", "您之前自定义设置过节点外观样式，更改主题风格后，是否保留自定义外观样式？", "保留", "清除自定义样式", "取消"))
                            {
                                case MindMessageResult.OptionOne:
                                    msg = "清除自定义样式";
                                    SkinChanged?.Invoke(this, SkinChangeMode.clear);
                                    break;
                                case MindMessageResult.OptionThird:
                                    msg = "使用皮肤自带的设置";
                                    SkinChanged?.Invoke(this, SkinChangeMode.reset);
                                    break;
                                case MindMessageResult.Cancel:
                                case MindMessageResult.No:
                                    SkinChangeCancel();
                                    break;
                                default:
                                    SkinChangeCancel();
                                    // Any other dialog result rolls back and returns without
                                    // tracking.
                                    return;
                            }
                            GoogleTrackManager.Instance.RecordEvent("其他", "导图皮肤套装切换", $"皮肤套装更换弹窗选择:{msg}");
                        }
                    }
                    else
                    {
                        // Here bSaveSkinData is false, so listeners receive the current mode
                        // without confirmation or history.
                        SkinChanged?.Invoke(this, bSaveSkinData ? SkinChangeMode.reset : SkinChangeMode.current);
                    }

                    // Tracking key is "layout/skin", e.g. layout 2 with skin 5 gives "2/5".
                    var trackKey = $"{CurrentMapLayoutIndex}/{CurrentMapSkinIndex}";
                    GoogleTrackManager.Instance.RecordEnterChangeSkin(trackKey);
                }
            }
            //切换默认为true
            bSaveSkinData = true;
        }
    }
}
