/*
 * A skin picker panel. Four toggle buttons pick a map layout, and each loads that layout's skins
 * from the shared SkinManager into a list box. Choosing an entry raises SkinChanged with a mode
 * that tells listeners how to treat custom node styles. The public SetCurrentSkinLayout binds the
 * panel to a map and selects its skin, and every pick then passes through
 * SkinsListBox_SelectionChanged. A stack of selected indices lets a cancelled change restore the
 * earlier selection, and bSaveSkinData decides whether a pick is recorded and may prompt the user.
 */
using RensaTro.Data;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Skin;
using ELLEDEX.MapLibrary.TaskManager;
using ELLEDEX.Tracker.Manager;
using MM.UI.Commons.Tip;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SkinPickPage.xaml 的交互逻辑
    /// </summary>
    public partial class SkinPickPage : Grid
    {
        public delegate void SkinChangeFun(SkinPickPage skinPage, SkinChangeMode skinChange);

        public event SkinChangeFun SkinChanged;

        protected MindMap mindMap = null;

        /// <summary>
        /// These two indices hold the skin and layout last applied to the map. They differ from
        /// _currentTabIndex, which is the layout tab being shown.
        /// </summary>
        public int CurrentMapSkinIndex;

        public int CurrentMapLayoutIndex;

        /// <summary>
        /// A history of selected indices. Explicit selections and saved changes push onto it, and
        /// SkinChangeCancel pops the latest entry to go back one step. Reloading a layout's list
        /// clears it.
        /// </summary>
        protected Stack<int> LatMapSkinIndex = new Stack<int>();

        /// <summary>
        /// While this is false, the next pick raises SkinChanged with NoCustomer and neither
        /// records history nor prompts.
        /// </summary>
        private bool bSaveSkinData = false;


        private int _currentSelectedIndex = 0;

        private int _currentTabIndex = 0;

        private List<SkinInfo> _currentSkinList = null;

        public SkinPickPage()
        {
            InitializeComponent();
            _currentTabIndex = 0;
            SetCurrentSkinLayout(MapLayoutType.Vertical1, false);
        }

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
            set
            {
                _currentSkinList = value;
            }
        }

        public int CurrentTabIndex => _currentTabIndex;

        /// <summary>
        /// Reloads the list for a layout tab and clears the history. If the bound map uses this
        /// layout, the map's skin is selected; otherwise -1 leaves the list unselected. The tab
        /// buttons and the constructor call this with the flag at its default of false.
        /// </summary>
        private void SetCurrentSkinLayout(MapLayoutType layoutType, bool bSaveSkinData = false)
        {
            LatMapSkinIndex.Clear();
            RensaTro.Data.SkinManager skinManager = RensaTro.Data.SkinManager.GetInstance();
            skinManager.ConfigLayoutType(layoutType);
            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            this.SkinsListBox.UnselectAll();

            if (mindMap != null && RensaTro.Data.SkinManager.GetInstance().GetMapLayoutType(mindMap.MapModel) == layoutType)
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

        /// <summary>
        /// Checks only the button for the given layout. A value outside these four cases leaves the
        /// buttons unchanged.
        /// </summary>
        private void setLayoutType(MapLayoutType layoutType)
        {
            switch (layoutType)
            {
                case MapLayoutType.Vertical1:
                    Vertial1SkinBtn.IsChecked = true;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = false;
                    break;
                case MapLayoutType.Vertical2:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = true;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = false;
                    break;
                case MapLayoutType.Classical:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = false;
                    MindSkinBtn.IsChecked = true;
                    break;
                case MapLayoutType.Horizental:
                    Vertial1SkinBtn.IsChecked = false;
                    Vertial2SkinBtn.IsChecked = false;
                    HorizentalSkinBtn.IsChecked = true;
                    MindSkinBtn.IsChecked = false;
                    break;
            }
        }


        /// <summary>
        /// 专门来设置当前地图的风格布局
        /// </summary>
        /// <param name="skinIndex"></param>
        public void SetCurrentSkinLayout(MindMap minMap, MapLayoutType layoutType, int skinIndex, bool bSaveSkinData)
        {
            LatMapSkinIndex.Clear();
            this.mindMap = minMap;
            CurrentMapLayoutIndex = (int)layoutType;
            CurrentMapSkinIndex = skinIndex;
            setLayoutType(layoutType);
            RensaTro.Data.SkinManager skinManager = RensaTro.Data.SkinManager.GetInstance();
            skinManager.ConfigLayoutType(layoutType);
            _currentTabIndex = (int)layoutType;
            _currentSkinList = skinManager.SkinInfos;
            this.SkinsListBox.ItemsSource = _currentSkinList;
            this.SkinsListBox.UnselectAll();
            SetCurrentSelectedIndex(skinIndex, bSaveSkinData);
        }

        /// <summary>
        /// Only a real index sets the flag. The index is pushed even when it is -1, so cancelling a
        /// later pick can return the list to no selection.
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

        private void Vertial1SkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Vertical1);
        }

        private void Vertial2SkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Vertical2);
        }

        private void MindSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Classical);
        }

        private void HorizentalSkinBtn_Click(object sender, RoutedEventArgs e)
        {
            SetCurrentSkinLayout(MapLayoutType.Horizental);
        }

        /// <summary>
        /// Handles a pending skin change: a cancelled change restores the earlier selection, and
        /// any other change goes to listeners.
        /// </summary>
        private void SkinChangeViewBack(bool bCancel, SkinChangeMode skinChange)
        {
            if (bCancel)
            {
                SkinChangeCancel();
            }
            else
            {
                SkinChanged?.Invoke(this, skinChange);
            }
        }

        private void SkinChangeCancel()
        {
            // Drops the entry for the rejected pick and reselects the one beneath it. For example,
            // history [-1, 3] becomes [-1], so the list is deselected and CurrentMapSkinIndex
            // becomes -1. Setting _currentSelectedIndex first stops the handler from treating the
            // restore as a new pick while the tab matches the map's layout. Pop throws
            // InvalidOperationException on an empty stack.
            LatMapSkinIndex.Pop();
            if(LatMapSkinIndex.Count > 0)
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
                // A pick counts as a change when its index differs, or when the same index is
                // chosen while another layout tab is shown.
                if (SkinsListBox.SelectedIndex != _currentSelectedIndex ||
                     _currentTabIndex != this.CurrentMapLayoutIndex)
                {
                    _currentSelectedIndex = SkinsListBox.SelectedIndex;
                    this.CurrentMapSkinIndex = _currentSelectedIndex;
                    this.CurrentMapLayoutIndex = _currentTabIndex;
                    string discription;
                    if (bSaveSkinData)
                    {
                        LatMapSkinIndex.Push(CurrentMapSkinIndex);
                        if (mindMap == null)
                        {
                            SkinChanged?.Invoke(this, SkinChangeMode.ClearCustomer);
                        }
                        else
                        {
                            SkinInfo outinfo = RensaTro.Data.SkinManager.GetSkinInfo(mindMap.MapModel);
                            // The prompt appears only for a non-root map whose children carry
                            // custom skin info; every other case clears custom styles without
                            // asking.
                            if (mindMap.MapModel.ItemType == MMItemType.RootNode || !mindMap.ChildHasCustomSkinInfo(outinfo))
                            {
                                SkinChanged?.Invoke(this, SkinChangeMode.ClearCustomer);
                            }
                            else
                            {
                                string opiniton = "取消";
                                MindMessageResult result = MindMessageBox.ShowQuestion("更改主题风格", $"您之前自定义设置过节点外观样式，更改主题风格后，是否保留自定义外观样式？", "保留", "清除自定义样式", "取消");
                                // OK clears custom styles and Cancel applies the skin as it is. No
                                // and Close restore the earlier selection. Any other result also
                                // restores it, but returns before tracking and before the flag is
                                // reset.
                                switch (result)
                                {
                                    case MindMessageResult.OK:
                                        opiniton = "清除自定义样式";
                                        SkinChanged?.Invoke(this, SkinChangeMode.ClearCustomer);
                                        break;
                                    case MindMessageResult.Cancel:
                                        opiniton = "使用皮肤自带的设置";
                                        SkinChanged?.Invoke(this, SkinChangeMode.DirectlyApply);
                                        break;
                                    case MindMessageResult.No:
                                    case MindMessageResult.Close:
                                        SkinChangeCancel();
                                        break;
                                    default:
                                        SkinChangeCancel();
                                        return;
                                }

                                TrackManager.Instance.RecordEvent("皮肤", "导图皮肤套装切换", "皮肤套装更换弹窗选择:" + opiniton);
                            }
                        }

                    }
                    else
                    {
                        // The flag is false on this branch, so listeners always get NoCustomer
                        // here.
                        SkinChanged?.Invoke(this, bSaveSkinData ? SkinChangeMode.DirectlyApply : SkinChangeMode.NoCustomer);
                    }
                    discription = $"{CurrentMapLayoutIndex}/{CurrentMapSkinIndex}";
                    TrackManager.Instance.RecordChargeableEvent("导图皮肤套装切换", discription);
                }
            }
            // The flag is reset after every pick that is not ended by the early return. So only
            // the first pick after a non-saving set skips history and the prompt.
            bSaveSkinData = true;
        }
    }
}
