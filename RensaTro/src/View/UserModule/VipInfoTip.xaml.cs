/*
 * Small dialog that, once loaded, copies the current user's VIP expiry text into runExpireDate
 * when a user instance exists, and closes when the cancel button is clicked.
 */
using ELLEDEX.Constant;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    public partial class VipInfoTip : Window
    {
        public VipInfoTip()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // With no user instance the expiry run is left as it is.
            if (User.Instance != null)
            {
                runExpireDate.Text = User.Instance.VIPExpireTime;
            }

        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
