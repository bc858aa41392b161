/*
 * Keeps a vertical bar of tab buttons on the right side in step with one current page type. A
 * click flips that button's flag. SetDisplayType then stores the matching type, raises
 * DisplayTypeChanged and rewrites all four flags, and configBtnState copies the flags onto the
 * buttons. Clicking the button whose page is already shown therefore falls back to HideAll.
 */
using HandyControl.Controls;
using HandyControl.Data;
using HandyControl.Tools;
using RensaTro.View.Skin;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Other;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// 右侧竖栏按钮盒子
    /// </summary>
    public partial class RightTabBar : Grid
    {
        /// <summary>
        /// 当前右侧页面显示类型
        /// </summary>
        public RightContentPageDisplayType currentDisplayType;
        /// <summary>
        /// Raised by SetDisplayType before it rewrites the flags and before the caller runs
        /// configBtnState.
        /// </summary>
        public event DisplayTypeChange DisplayTypeChanged;

        /// <summary>
        /// These flags are what the click handlers toggle and what configBtnState copies onto the
        /// buttons. The buttons' own checked states are not read back.
        /// </summary>
        private bool fontBtnChecked;
        private bool skinBtnChecked;
        private bool searchBtnChecked;
        private bool cloudBtnChecked;

        public RightTabBar()
        {
            this.InitializeComponent();
            // CornerRadius runs top-left, top-right, bottom-right, bottom-left, so only the search
            // button's right-hand corners are rounded, by 3 each.
            this.searchBtn.CornerRadius = new CornerRadius(0, 3,3, 0);
            // No handler can be attached yet inside the constructor, so this only sets the Font
            // type and flags. configBtnState then shows the font button as checked.
            SetDisplayType((RightContentPageDisplayType)RightContentPageDisplayType.Font);
            configBtnState();

        }

        /// <summary>
        /// 统一配置按钮状态
        /// </summary>
        public void configBtnState()
        {
            // Copies the font, skin and search flags onto their buttons, so it must run after
            // SetDisplayType for the buttons to match the current type.
            this.fontBtn.IsChecked = fontBtnChecked;
            this.skinBtn.IsChecked = skinBtnChecked;
            this.searchBtn.IsChecked = searchBtnChecked;
        }

        public void SetDisplayType(RightContentPageDisplayType displayType)
        {
            // The type is stored and announced even when it equals the current one.
            currentDisplayType = displayType;
            DisplayTypeChanged?.Invoke(currentDisplayType);

            switch (displayType)
            {
                // Each handled case writes all four flags, so moving to another page clears the
                // previous button's flag. Values not listed reach default and leave the flags as
                // they were.
                case RightContentPageDisplayType.HideAll:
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
                case RightContentPageDisplayType.Skin:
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
                default:
                    break;
            }
        }

        private void fontBtn_Click(object sender, RoutedEventArgs e)
        {
            // Example: with Font shown, the flip makes the flag false and HideAll clears every
            // flag. With Skin shown, it makes the flag true, and the Font case then clears
            // skinBtnChecked.
            fontBtnChecked = !fontBtnChecked;
            if (fontBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Font);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.HideAll);
            }

            configBtnState();
        }


        /// <summary>
        /// Same toggle pattern as fontBtn_Click, for the skin page.
        /// </summary>
        private void skinBtn_Click(object sender, RoutedEventArgs e)
        {
            skinBtnChecked = !skinBtnChecked;
            if (skinBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Skin);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.HideAll);
            }

            configBtnState();
        }



        private void searchBtn_Click(object sender, RoutedEventArgs e)
        {
            searchBtnChecked = !searchBtnChecked;
            if (searchBtnChecked)
            {
                SetDisplayType(RightContentPageDisplayType.Search);
            }
            else
            {
                SetDisplayType(RightContentPageDisplayType.HideAll);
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
                SetDisplayType(RightContentPageDisplayType.HideAll);
            }

            configBtnState();
        }



        /// <summary>
        /// 显示类型更改
        /// </summary>
        public delegate void DisplayTypeChange(RightContentPageDisplayType type);
    }
}
