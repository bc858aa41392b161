using System.Drawing;
using System.Windows.Forms;

namespace MM.UI.Commons.Tip
{
    /// <summary>
    /// The one balloon tip form; a closed one is replaced by a new one on the next request.
    /// </summary>
    public class BalloonTip : Form
    {
        private static BalloonTip _instance;

        private BalloonTip()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.LightYellow;
        }

        public static BalloonTip GetInstace()
        {
            if (_instance == null || _instance.IsDisposed)
                _instance = new BalloonTip();
            return _instance;
        }
    }
}
