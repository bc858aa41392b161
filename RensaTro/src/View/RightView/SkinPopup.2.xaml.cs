/*
 * Shows one shared popup listing the skins from SkinManager, placed to the left of a given point.
 * Picking a skin forwards its index to the parent MapSettingPage, which applies it.
 */
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Mind.FormulaLib.Commons;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ELLEDEX.Constant.Enums;
using RensaTro.Data;
using System.Windows.Controls.Primitives;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// SkinPopup.xaml 的交互逻辑
    /// </summary>
    public partial class SkinPopup : Popup
    {

        /// <summary>
        /// Holds the single live popup; each ShowInPosition call replaces it.
        /// </summary>
        public static SkinPopup popIstance;

        public MapSettingPage ParentPage;

        private List<SkinInfo> _currentSkinList;
        
        public SkinPopup()
        {
            InitializeComponent();
        }

        public void Close()
        {
            this.IsOpen = false;
        }

        public static void ShowInPosition(MapSettingPage parent,Point position)
        {
            // An already open popup is closed before a new one takes its place, so only one is
            // visible.
            if (popIstance != null && popIstance.IsOpen) {
                popIstance.Close();
            }

            popIstance = new SkinPopup();
            popIstance.ParentPage = parent;

            var skinManager = SkinManager.GetInstance();
            popIstance.SetCurrentItem(skinManager.SkinInfos);

            var width = 239.0;
            // Scales the 239 px offset by the DPI ratio; at 144 DPI the factor is 1.5, shifting
            // the popup 358.5 px left.
            var mult = SystemHandler.DpiX / 96.0;
            var height = SystemHandler.DpiY / 96.0;
            
            position =new Point((position.X -width*mult), position.Y);
            
            popIstance.PlacementRectangle = new Rect(position, default(Size));
            popIstance.IsOpen = true;
            // With StaysOpen false, a click outside the popup closes it.
            popIstance.StaysOpen = false;
        }

        public void SetCurrentItem(List<SkinInfo> skinInfos)
        {
            _currentSkinList = skinInfos;
            this.SkinsListBox.ItemsSource = skinInfos;
        }

        private void SkinsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = SkinsListBox.SelectedIndex;
            // The selected index is forwarded with the fixed arguments true and 1; the parent page
            // decides what they do.
            ParentPage.SetMapSkin(index, true, 1);
        }

    }
}
