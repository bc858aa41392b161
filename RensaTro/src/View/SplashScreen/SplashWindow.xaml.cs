using ELLEDEX.Infrastructure;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.SplashScreen
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            // InitializeComponent must run first so that versonTb and rightsTb exist before their
            // Text is assigned.
            InitializeComponent();
            string edition = Utils.GetEdition();
            this.versonTb.Text = string.Format("Version {0}",edition);
            this.rightsTb.Text = "Copyright © 2017-2021 Sample Vendor Ltd. All rights reserved."; 

        }
    }
}
