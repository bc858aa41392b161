/*
 * Declares static brushes, text-drawing settings and counters on MindMap, shared by every instance
 * rather than held per map.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Tracker;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// These brushes are public and settable, so replacing one changes it for every map.
        /// </summary>
        public static Brush VisualButtonBrush = new SolidColorBrush(Color.FromArgb(255, 140, 142, 153));
        public static Brush SubmapBtnBackBrush = new SolidColorBrush(Color.FromArgb(255, 255, 254, 192));
        public static Brush SubmapBtnForeBrush = new SolidColorBrush(Color.FromArgb(255, 234, 172, 68));

        /// <summary>
        /// Fixed text formatting: normal, medium-weight, black text laid out with the en-US culture
        /// and starting at (20, 20).
        /// </summary>
        private static readonly FontStyle fontStyle = FontStyles.Normal;
        private static readonly FontWeight fontWeight = FontWeights.Medium;
        private static readonly CultureInfo TextCultureInfo = CultureInfo.GetCultureInfo("en-us");
        private static readonly Brush TextForegroundBrush = Brushes.Black;
        private static Point TextOrigin = new Point(20, 20);

        public static string PaymentSource { get; set; } = "直接购买";

        /// <summary>
        /// These values are shared across the process; LastRenderRect stays Rect.Empty until
        /// something assigns it.
        /// </summary>
        public static int renderCount = 0;
        public static Rect LastRenderRect = Rect.Empty;

        private static int AdditionalSize = 50;
        private static int nodeCount = 0;
        private static int count = 0;
    }
}
