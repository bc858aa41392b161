using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using ELLEDEX.Infrastructure;
using MM.UI.Commons;
using RensaTro.Data;

namespace RensaTro.View.Other
{
    /// <summary>
    /// Offers the downloaded new version: install it now (runs the installer, then finishAction
    /// ends the program), ignore this version, or later. A forced update (policy 1) can't be
    /// ignored or put off.
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private readonly UpdateContent _content;
        private readonly Action _finishAction;

        public UpdateWindow(Dictionary<string, UpdateContent> contents, Action finishAction)
        {
            InitializeComponent();
            UIUtil.SetOwnerToMainWindow(this);
            _content = contents["windows"];
            _finishAction = finishAction;
            titleTB.Text = "发现新版本 " + _content.version_code;
            logsList.ItemsSource = _content.update_logs;
            if (_content.update_policy == 1)
            {
                ignoreBtn.Visibility = laterBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void UpdateBtn_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_content.filePath);
            Close();
            _finishAction?.Invoke();
        }

        private void IgnoreBtn_Click(object sender, RoutedEventArgs e)
        {
            ConfigHelper.SetIgnoreVersion(_content.version_code);
            Close();
        }

        private void LaterBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
