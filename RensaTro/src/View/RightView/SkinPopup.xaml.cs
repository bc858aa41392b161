/*
 * A popup that lists skins for the map shown by a MapSettingPage. Only one instance is kept, in a
 * static field, and opening a new one closes any open one. Hovering an item previews that skin
 * through ParentPage.SetMapSkin, and leaving the list returns to the stored index unless a click
 * has applied a skin. Clicking applies the skin and moves the stored index to it, and closing
 * restores the stored index if the map has drifted from it. ParentPage must be set before
 * SetCurrentItem or any close, since both read its map.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ELLEDEX.MapLibrary.Data;
using NetPowAnalysisUnite;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Tracker;
using RensaTro.Data;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SkinPopup.xaml 的交互逻辑
    /// </summary>
    public partial class SkinPopup : Popup
    {
        public static SkinPopup popIstance = null;
        /// <summary>
        /// The skin index to fall back to after a preview. It starts as the map's skin and moves to
        /// each skin applied by a click.
        /// </summary>
        private int _originalSkinListIndex = -1;
        private List<SkinInfo> _currentSkinList;
        public MapSettingPage ParentPage = null;
        /// <summary>
        /// Set by a click that applies a skin and cleared by hovering an item, so it tells
        /// MouseLeave whether a preview needs undoing.
        /// </summary>
        private bool _isReplaceSkin;

        public SkinPopup()
        {
            InitializeComponent();
        }

        public void Close()
        {
            IsOpen = false;
            ParentPage.toggleSkin.IsChecked = false;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (ParentPage.mindMap.Skin.ListIndex != popIstance._originalSkinListIndex)
            {
                ParentPage.SetMapSkin(popIstance._originalSkinListIndex, false, 1, false, false);
            }
            base.OnClosed(e);
            IsOpen = false;
            ParentPage.toggleSkin.IsChecked = false;
        }

        public static void ShowInPosition(MapSettingPage parent, Point position)
        {
            if (popIstance != null && popIstance.IsOpen)
            {
                popIstance.Close();
            }
            popIstance = new SkinPopup();
            popIstance.ParentPage = parent;
            SkinManager skinManager = SkinManager.GetInstance();
            // Saved before SetCurrentItem, because setting SelectedIndex there raises
            // SelectionChanged. That handler compares against this value, so matching the current
            // skin avoids reapplying it.
            popIstance._originalSkinListIndex = popIstance.ParentPage.mindMap.Skin.ListIndex;
            popIstance.SetCurrentItem(skinManager.SkinInfos);

            double factorX = SystemHandler.DpiX / 96d;
            double factorY = SystemHandler.DpiY / 96d;

            // The popup is shifted left by 239 units scaled to screen DPI. At 144 DPI the factor
            // is 1.5, so the shift is 358.5.
            position = new Point(position.X - 239.0 * factorX, position.Y);
            popIstance.PlacementRectangle = new Rect(position, new Size());
            popIstance.IsOpen = true;

            // StaysOpen is set only after opening. From then on, a click outside the popup closes
            // it, which runs OnClosed.
            popIstance.StaysOpen = false;
        }


        public void SetCurrentItem(List<SkinInfo> skinInfos)
        {
            _currentSkinList = skinInfos;
            this.SkinsListBox.ItemsSource = skinInfos;
            // IndexOf gives -1 when the map's skin is not in the list, which leaves nothing
            // selected.
            int index = skinInfos.IndexOf(ParentPage.mindMap.Skin);
            this.SkinsListBox.SelectedIndex = index;
        }

        private void SkinsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //添加点出装扮
            MindMap.PaymentSource = "点击皮肤";
            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("点击皮肤");
            NetPowAnalysisManager.ReportPageLoad("点击皮肤");
            int selectInex = this.SkinsListBox.SelectedIndex;
            List<SkinInfo> skinInfoInList = (List<SkinInfo>)this.SkinsListBox.ItemsSource;
            if (popIstance._originalSkinListIndex != skinInfoInList[selectInex].ListIndex)
            {
                _isReplaceSkin = true;
                popIstance._originalSkinListIndex = skinInfoInList[selectInex].ListIndex;
                ParentPage.SetMapSkin(skinInfoInList[selectInex].ListIndex, true, 1, false, true);
            }

            //装扮自建埋点
            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.AppearanceDataUpload("皮肤", "右侧装扮列表");
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {

            bool bToggle = IsOpen;
            base.OnPreviewMouseLeftButtonDown(e);
            // If this click closed an open popup, marking it handled stops it from reaching other
            // handlers.
            if (bToggle)
            {
                if (!IsOpen)
                {
                    e.Handled = true;
                }
            }
        }

        private void SkinsListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                // The event is re-raised as MouseWheel on the parent, so wheel scrolling reaches
                // the outer container instead of stopping at the list box.
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = UIElement.MouseWheelEvent,
                    Source = sender
                };
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }

        private void NoSuitableSkinBtn_Click(object sender, RoutedEventArgs e)
        {
        }


        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.NoSuitableSkinBtn.Visibility = Visibility.Collapsed;
            FeedbackSuccessfulBd.Visibility = Visibility.Visible;

            GoogleAnalysis.Shared.AnalysisServices.SendDataBuriedPoint("没有找到合适的皮肤");
            NetPowAnalysisManager.ReportPageLoad("没有找到合适的皮肤");
        }

        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            _isReplaceSkin = false;
            SkinInfo info = (SkinInfo)((ListBoxItem)sender).Content;
            // A preview call that uses different SetMapSkin arguments from the click at
            // SelectionChanged.
            ParentPage.SetMapSkin(info.ListIndex, false, 0, true, false);
        }

        private void SkinsListBox_MouseLeave(object sender, MouseEventArgs e)
        {
            //鼠标是否滑出列表框
            if (!_isReplaceSkin)
            {
                ParentPage.SetMapSkin(popIstance._originalSkinListIndex, false, 0, false, false);
            }
        }
    }
}
