using MM.UI.Commons.Tip;

namespace MM.UI.Commons
{
    /// <summary>
    /// A short message that closes by itself.
    /// </summary>
    public static class MMMessageBox
    {
        /// <summary>
        /// Shows message over the main window for the given milliseconds. Any thread may call it.
        /// </summary>
        public static void Show(string message, int milliseconds = 1500)
        {
            UIUtil.OnUIThread(() => MindMessageNotice.CloseAfter(MindMessageNotice.CreateWindow(null, message, null), milliseconds));
        }
    }
}
