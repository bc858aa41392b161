/*
 * Payment-success view whose code only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace RensaTro.View.UserModule
{
    public partial class PaySuccess : UserControl
    {
        public PaySuccess()
        {
            InitializeComponent();
        }
    }
}
