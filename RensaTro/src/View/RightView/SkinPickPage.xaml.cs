/*
 * A WPF panel that lists the skins for one map layout, lets the user pick one, and reports the
 * pick through the SkinChanged event. The public SetCurrentSkinLayout binds the panel to a map,
 * checks the matching layout button, loads that layout's skins from the SkinManager singleton and
 * selects the given index. The layout button handlers reload the list through the private
 * overload, which reselects a skin only when the tab matches the map's layout. The selection
 * handler logs the pick and chooses a change mode, asking the user when child nodes carry custom
 * styling. A stack of indices lets a cancelled change restore the prior selection.
 */
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Other;
using ELLEDEX.Tracker;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons.Tip;
using RensaTro.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    public partial class SkinPickPage : Grid
    {
        public delegate void SkinChangeFun(SkinPickPage skinPage, SkinChangeMode skinChange);
        /// <summary>
        /// Raised with Global, Child or Preview so the listener knows how far the chosen skin
        /// should reach.
        /// </summary>
        public event SkinChangeFun SkinChanged;

        protected MindMap mindMap;
        /// <summary>
        /// Selection history: each SetCurrentSelectedIndex call and each saved pick pushes an
        /// index, and SkinChangeCancel pops one to step back. It is cleared whenever a layout's
        /// list is reloaded.
        /// </summary>
        protected Stack<int> LatMapSkinIndex = new Stack<int>();
        public int CurrentMapSkinIndex;
        public int CurrentMapLayoutIndex;
        /// <summary>
        /// Read by the selection handler to tell a saving pick from a preview. The handler sets it
        /// to true after every run, so a false value lasts for one selection event at most.
        /// </summary>
        private bool bSaveSkinData = false;
        private int _currentSelectedIndex;
        private int _currentTabIndex;
        private List<SkinInfo> _currentSkinList;

        public List<SkinInfo> CurrentSkinList
        {
            get
            {
                if (_currentSkinList == null)
                {
                    _currentSkinList = new List<SkinInfo>();
                }
                return _currentSkinList;
            }
            set { _currentSkinList = value; }
        }

        public int CurrentTabIndex
        {
            get { return _currentTabIndex; }
        }

        public SkinPickPage()
        {
            InitializeComponent();
            _currentTabIndex = (int)MapLayoutType.VERTIAL_1;
        }

        /// <summary>
        /// Switches the list to another layout without changing the bound map.
        /// CurrentMapLayoutIndex and CurrentMapSkinIndex are kept unless the map's layout equals
        /// the new tab, so a tab that differs from the map shows nothing selected.
        /// </summary>
        private void SetCurrentSkinLayout(MapLayoutType layoutType, bool bSaveSkinData)
        {
            LatMapSkinIndex.Clear();
            SkinManager skinManager = SkinManager.GetInstance();
            // ConfigLayoutType must run before SkinInfos is read, because SkinInfos is taken as
            // the list for the layout just configured.
            skinManager.ConfigLayoutType(layoutType);
            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            // Clearing the selection first means the SelectedIndex set below counts as a change
            // and raises SelectionChanged, even when it is the same index as on the previous tab.
            this.SkinsListBox.UnselectAll();

            //如果主题确实是同一类型的皮肤
            if (null != mindMap && SkinManager.GetInstance().GetMapLayoutType(mindMap.MapModel) == layoutType)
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
                // Passing -1 leaves the list unselected and leaves bSaveSkinData as it was,
                // because SetCurrentSelectedIndex only stores the flag for real indices.
                SetCurrentSelectedIndex(-1, bSaveSkinData);
            }
        }
        
        /// <summary>
        /// 根据主题类型将界面左侧按钮状态更新
        /// </summary>
        /// <param name="layoutType"></param>
        private void setLayoutType(MapLayoutType layoutType)
        {
            switch (layoutType)
            {
                case MapLayoutType.VERTIAL_1:
                    Vertial1SkinBtn.IsChecked = true;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = false;
                    TreeSkinBtn.IsChecked = false;
                    break;
                case MapLayoutType.MIND:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = true;
                    TreeSkinBtn.IsChecked = false;
                    break;
                case MapLayoutType.HORIZENTAL:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = true;
                    MindSkinBtn.IsChecked = false;
                    TreeSkinBtn.IsChecked = false;
                    break;
                case MapLayoutType.TREE:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = false;
                    TreeSkinBtn.IsChecked = true;
                    break;
            }
        }
        /// <summary>
        /// Binds the page to a map and its current layout and skin, for example when a map is
        /// loaded. It repeats the list reload of the private overload but always selects skinIndex,
        /// with bSaveSkinData deciding whether that selection is applied or only previewed.
        /// </summary>
        public void SetCurrentSkinLayout(MindMap minMap, MapLayoutType layoutType, int skinIndex, bool bSaveSkinData)
        {
            LatMapSkinIndex.Clear();
            mindMap = minMap;
            CurrentMapLayoutIndex = (int)layoutType;
            CurrentMapSkinIndex = skinIndex;
            setLayoutType(layoutType);
            SkinManager skinManager = SkinManager.GetInstance();
            skinManager.ConfigLayoutType(layoutType);
            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            this.SkinsListBox.UnselectAll();
            SetCurrentSelectedIndex(skinIndex, bSaveSkinData);
        }

        /// <summary>
        /// The flag is stored before SelectedIndex is assigned because that assignment raises
        /// SelectionChanged, which reads it. Every index, -1 included, is pushed onto the history.
        /// </summary>
        public void SetCurrentSelectedIndex(int index, bool bSaveSkinData)
        {
            if (index != -1)
            {
                this.bSaveSkinData = bSaveSkinData;
            }
            LatMapSkinIndex.Push(index);
            SkinsListBox.SelectedIndex = index;
        }


        /// <summary>
        /// 纵向结构1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Vertial1SkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.VERTIAL_1, false);
        }
       
        /// <summary>
        /// 纵向结构2 该类型先隐藏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Vertial2SkinBtn_Click(object sender, RoutedEventArgs e)
        {
        }
        private void MindSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.MIND, false);
        }
        private void HorizentalSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.HORIZENTAL, false);
        }
        private void TreeSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.TREE, false);
        }
        /// <summary>
        /// Handles the reply to a skin change. A cancel steps back through the history; otherwise
        /// it passes the mode on to SkinChanged listeners.
        /// </summary>
        private void SkinChangeViewBack(bool bCancel, SkinChangeMode skinChange)
        {
            if (bCancel)
            {
                SkinChangeCancel();
            }
            else
            {
                if (null != SkinChanged)
                {
                    SkinChanged(this, skinChange);
                }
            }
        }

        /// <summary>
        /// The stack needs at least one entry here. The top entry is the rejected pick, so after
        /// the pop the new top is the selection to restore. Setting SelectedIndex raises
        /// SelectionChanged again, but _currentSelectedIndex already matches, so the handler
        /// ignores it unless the tab differs from the map's layout.
        /// </summary>
        private void SkinChangeCancel()
        {
            LatMapSkinIndex.Pop();
            if (LatMapSkinIndex.Count > 0)
            {
                _currentSelectedIndex = LatMapSkinIndex.Peek();
                CurrentMapSkinIndex = _currentSelectedIndex;
                SkinsListBox.SelectedIndex = _currentSelectedIndex;
            }
        }

        private void SkinsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SkinsListBox.SelectedIndex >= 0)
            {
                // A pick on a tab other than the map's layout counts as a change even at the same
                // index, because the skin belongs to another layout.
                if (SkinsListBox.SelectedIndex != _currentSelectedIndex || _currentTabIndex != CurrentMapLayoutIndex)
                {
                    _currentSelectedIndex = SkinsListBox.SelectedIndex;
                    CurrentMapSkinIndex = _currentSelectedIndex;
                    CurrentMapLayoutIndex = _currentTabIndex;
                    // With CurrentMapLayoutIndex 2 and CurrentMapSkinIndex 5 this logs "2/5".
                    var logStr = string.Format("{0}/{1}", CurrentMapLayoutIndex, CurrentMapSkinIndex);
                    TrackManager.Instance.RecordSelectSkinColor(logStr);

                    if (bSaveSkinData) //如果不是启动加载导图的场景
                    {
                        // The pick is pushed before the listeners run, so a cancel through
                        // SkinChangeCancel can pop it off again.
                        LatMapSkinIndex.Push(CurrentMapSkinIndex);
                        if (null == mindMap)
                        {
                            if (null != SkinChanged)
                            {
                                SkinChanged(this, SkinChangeMode.Global);
                            }
                        }
                        else if (mindMap.MapModel.ItemType != MMItemType.RootTopic && mindMap.ChildHasCustomSkinInfo())
                        {
                            string selectStr = "取消";
                            var resultStr = MindMessageBox.ShowQuestion("更改主题风格", "您之前自定义设置过节点外观样式，更改主题风格后，是否保留自定义外观样式？",
                                                    "保留", "清除自定义样式", "取消");
                            switch (resultStr)
                            {
                                case MindMessageResult.No:
                                    selectStr = "清除自定义样式";
                                    if (null != SkinChanged)
                                    {
                                        SkinChanged(this, SkinChangeMode.Global);
                                    }
                                    break;
                                case MindMessageResult.Yes:
                                    selectStr = "使用皮肤自带的设置";
                                    if (null != SkinChanged)
                                    {
                                        SkinChanged(this, SkinChangeMode.Child);
                                    }
                                    break;
                                // Cancel and Close restore the earlier pick but still fall through
                                // to the tracking below, logging the unchanged default cancel
                                // text.
                                case MindMessageResult.Cancel:
                                case MindMessageResult.Close:
                                    SkinChangeCancel();
                                    break;
                                default:
                                    SkinChangeCancel();
                                    // Any other result restores the earlier pick and returns
                                    // before the change is logged.
                                    return;
                            }

                            //字典---修改样式数据
                            var styleString = string.Format("{0}/{1}{2}", CurrentMapLayoutIndex, CurrentMapSkinIndex, selectStr);
                            TrackManager.Instance.RecordChangeSkinColor(styleString);
                        }
                        else
                        {
                            if (null != SkinChanged)
                            {
                                SkinChanged(this, SkinChangeMode.Global);
                            }
                        }
                    }
                    else
                    {
                        if (null != SkinChanged)
                        {
                            // In this branch bSaveSkinData is false, so the mode sent is Preview.
                            SkinChanged(this, bSaveSkinData ? SkinChangeMode.Child : SkinChangeMode.Preview);
                        }
                    }
                }
            }
            // Every later selection saves unless SetCurrentSelectedIndex stores false again before
            // it.
            bSaveSkinData = true;
        }
    }
}
