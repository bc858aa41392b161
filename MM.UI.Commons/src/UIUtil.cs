using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Imaging;
using ELLEDEX.Constant;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using GoogleAnalysis.Shared;
using Newtonsoft.Json;
using QRCoder;

namespace MM.UI.Commons
{
    /// <summary>
    /// Helpers shared by the windows: the main window, owners, resources, QR codes and the cached
    /// user.
    /// </summary>
    public static partial class UIUtil
    {
        /// <summary>
        /// The app's main window, set by the app before its data loads.
        /// </summary>
        public static Window MainWindow { get; set; }

        /// <summary>
        /// MainWindow once shown, else the application's main window; null while neither is shown.
        /// </summary>
        private static Window ShownMainWindow()
        {
            var owner = MainWindow ?? Application.Current?.MainWindow;
            return owner != null && owner.IsVisible ? owner : null;
        }

        /// <summary>
        /// The window message boxes and notices belong to: the active window, else the main window.
        /// Call on the UI thread.
        /// </summary>
        internal static Window ActiveOwner()
        {
            return Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? ShownMainWindow();
        }

        /// <summary>
        /// Runs action on the UI thread, at once when already there, otherwise queued.
        /// </summary>
        internal static void OnUIThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                return;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }

        public static void SetOwnerToMainWindow(Window window)
        {
            var owner = ShownMainWindow();
            if (owner != null && owner != window)
                window.Owner = owner;
        }

        /// <summary>
        /// The embedded resource of assembly (the caller's when null) whose name ends with name,
        /// e.g. "roundrect.cur"; null when there is none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream LoadCursorResource(Assembly assembly, string name)
        {
            assembly = assembly ?? Assembly.GetCallingAssembly();
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("." + name, StringComparison.OrdinalIgnoreCase));
            return resource == null ? null : assembly.GetManifestResourceStream(resource);
        }

        /// <summary>
        /// A QR code image of text, or null when it cannot be made.
        /// </summary>
        public static BitmapImage GeneratorQRCode(string text)
        {
            try
            {
                using (var generator = new QRCodeGenerator())
                using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = new MemoryStream(new PngByteQRCode(data).GetGraphic(10));
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("生成二维码失败", ex);
                return null;
            }
        }

        /// <summary>
        /// Opens the questionnaire page named by the QuestionnaireUrl setting of App.config, if any.
        /// </summary>
        public static void GotoQuestionare()
        {
            string url = ConfigurationManager.AppSettings["QuestionnaireUrl"];
            if (!string.IsNullOrEmpty(url))
                Process.Start(url);
        }

        /// <summary>
        /// Restores User.Instance from the cached user log (see ConfigHelper.UpdateUserLog) and
        /// returns it. Membership is not cached, so it stays as it is. The cache is the same for
        /// every platform.
        /// </summary>
        public static User GetUserInfo(DataServicesPlatform platform = DataServicesPlatform.Default)
        {
            try
            {
                string log = ConfigHelper.GetUserLog();
                if (!string.IsNullOrEmpty(log))
                    User.Instance.GetUserFromFile(JsonConvert.DeserializeObject<User>(log));
            }
            catch (Exception ex)
            {
                Logger.LogException("读取用户缓存失败", ex);
            }
            return User.Instance;
        }

        public static bool IsVipForUser(User user)
        {
            return user != null && user.GetUserLevel() != UserLevel.Try;
        }
    }
}
