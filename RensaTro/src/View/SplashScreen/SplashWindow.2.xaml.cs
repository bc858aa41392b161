using System;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Infrastructure;

namespace RensaTro.View.SplashScreen
{
    /// <summary>
    /// SplashWindow.xaml 交互逻辑
    /// </summary>
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            // Must run first, because versonTb and rightsTb are assigned by it and are null
            // before.
            InitializeComponent();
            var version = Utils.GetEdition();
            versonTb.Text = $"Version {version}";
            rightsTb.Text = $"Copyright © 2017-2021 TorlaVex. All rights reserved.";
        }
    }
}
