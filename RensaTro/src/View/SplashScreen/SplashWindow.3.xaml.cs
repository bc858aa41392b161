using ELLEDEX.Infrastructure;
using ELLEDEX.Tracker.Manager;
using System;
using System.Windows;

namespace RensaTro.View.SplashScreen
{
	/// <summary>
	/// SplashWindow.xaml 的交互逻辑
	/// </summary>
	public partial class SplashWindow : Window
	{
		public SplashWindow()
		{
			InitializeComponent();
			// The edition string is shown as "Version {ver}" on the splash screen.
			var ver = Utils.GetEdition();
			this.versonTb.Text = $"Version {ver}";
			this.rightsTb.Text = $"Copyright © 2017-2021 Example Studio. All rights reserved.";
		}
	}
}
