/*
 * Modal picker for image export quality. Show builds a fresh window, marks the mid and high
 * options as trial or VIP-only through VIPFunctionManager, stores the caller's callback and blocks
 * in ShowDialog. A quality button closes the window and then passes the chosen ImageExportQuality
 * to the callback. Cancel closes without calling it.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Manager;
using MM.UI.Commons;
using System;
using System.Windows;
using System.Windows.Controls;


namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PNGExportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PNGExportWindow : Window
    {
        /// <summary>
        /// Replaced on every Show call; cancel resets it to null.
        /// </summary>
        private static PNGExportWindow instance;

        public ExportPopHandle PopHandle;

        public PNGExportWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
        }

        public static void Show(ExportPopHandle exportPopHandle)
        {
            instance = new PNGExportWindow();
            // Badges and PopHandle are both set before ShowDialog, which blocks, so button clicks
            // already see the callback.
            instance.LoadVipTrailInfo();
            instance.PopHandle = exportPopHandle;
            instance.ShowDialog();
        }

        /// <summary>
        /// Each of the mid and high tiers shows exactly one badge: the trial badge when a trial is
        /// available for that feature ID, otherwise the VIP badge.
        /// </summary>
        private void LoadVipTrailInfo()
        {
            if (VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageMidQualityID))
            {
                MidTrialBD.Visibility = Visibility.Visible;
                MidVipBD.Visibility = Visibility.Collapsed;
            }
            else
            {
                MidTrialBD.Visibility = Visibility.Collapsed;
                MidVipBD.Visibility = Visibility.Visible;
            }

            if (VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageHighQualityID))
            {
                HighTrialBD.Visibility = Visibility.Visible;
                HighVipBD.Visibility = Visibility.Collapsed;
            }
            else
            {
                HighTrialBD.Visibility = Visibility.Collapsed;
                HighVipBD.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shared by the three quality buttons. The sender is compared with each button, and a
        /// sender matching none only closes the window.
        /// </summary>
        private void qualityBtn_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed before the callback runs, so the callback executes with the
            // picker already closed.
            this.Close();
            if (sender.Equals(normalBtn))
            {
                PopHandle?.Invoke(ImageExportQuality.Normal);
            }
            else if (sender.Equals(midBtn))
            {
                PopHandle?.Invoke(ImageExportQuality.Mid);
            }
            else if (sender.Equals(highBtn))
            {
                PopHandle?.Invoke(ImageExportQuality.High);
            }
        }


        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            instance = null;
        }

        public delegate void ExportPopHandle(ImageExportQuality quality);
    }
}
