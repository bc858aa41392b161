/*
 * A page for the subscription panel. Its code only loads the markup through InitializeComponent,
 * so all of its behaviour comes from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.Business.Service.Session;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;

namespace RensaTro.View.UserModule
{
    /// <summary>
    /// 订阅面板
    /// </summary>
    public partial class SubscribePanel : Page
    {
        #region 构造函数

        public SubscribePanel()
        {
            InitializeComponent();
        }

        #endregion
    }
}
