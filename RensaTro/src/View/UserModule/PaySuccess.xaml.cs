/*
 * Hosts the payment-success view; its code only loads the XAML-defined content through
 * InitializeComponent and adds no behavior of its own.
 */
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Service;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using System.Windows;
using System.Windows.Controls;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// PaySuccess.xaml 的交互逻辑
    /// </summary>
    public partial class PaySuccess : UserControl
    {
        public PaySuccess()
        {
            InitializeComponent(); 
        }
    }
}
