/*
 * Shows a modal dialog that offers three image export qualities and reports the chosen one through
 * a callback supplied by the caller. The static Show builds a new window each time, sets the trial
 * or VIP badges for the middle and high tiers from VIPFunctionManager, stores the callback and
 * then blocks in ShowDialog. A quality button closes the window and invokes the callback with
 * Normal, Middle or High. Cancel closes the window without invoking it.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.Tracker;
using ELLEDEX.Tracker.Model;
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
        public delegate void ExportPopHandle(ImageExportQuality quality);

        public ExportPopHandle PopHandle;
        /// <summary>
        /// Holds the window most recently created by Show; cancel clears it, while a quality click
        /// leaves it set.
        /// </summary>
        static PNGExportWindow instance;
        public PNGExportWindow()
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
        }
        public static void Show(ExportPopHandle exportPopHandle)
        {
            instance = new PNGExportWindow();
            // The badges are set before ShowDialog, so the window opens already showing the right
            // one.
            instance.LoadVipTrailInfo();
            instance.PopHandle = exportPopHandle;
            instance.ShowDialog();
        }

        /// <summary>
        /// 加载试用的信息
        /// </summary>
        private void LoadVipTrailInfo()
        {
            // Each paid tier shows exactly one badge: the trial badge while a trial is still
            // allowed, otherwise the VIP badge.
            if (VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageMidQualityID))
            {
                MidTrialBD.Visibility = Visibility.Visible;
                MidVipBD.Visibility = Visibility.Collapsed;
            }else
            {
                MidTrialBD.Visibility = Visibility.Collapsed;
                MidVipBD.Visibility = Visibility.Visible;
            }

            if (VIPFunctionManager.GetInstance().CanTrialVIPFunction(VIPFunctionIDs.ImageHighQualityID))
            {
                HighTrialBD.Visibility = Visibility.Visible;
                HighVipBD.Visibility = Visibility.Collapsed;
            }else
            {
                HighTrialBD.Visibility = Visibility.Collapsed;
                HighVipBD.Visibility = Visibility.Visible;
            }
        }

        private void qualityBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // The window is closed before the callback runs; a sender that is none of the three
            // buttons only closes it.
            if (sender.Equals(normalBtn))
            {
                PopHandle?.Invoke(ImageExportQuality.Normal);
            }
            else if(sender.Equals(midBtn))
            {
                PopHandle?.Invoke(ImageExportQuality.Middle);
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
    }
    
}
