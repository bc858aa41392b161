/*
 * Shows a scaled preview of a mind-map node's drawing, or of the root node when none is given, on
 * a page sized to fit an 800 by 1200 area. The constructor stores the map and node, reads the DPI
 * factors and then builds the preview, so the factors are set before initPreview uses them.
 * GetViewRect, RenderInCenter and ScrollToPoint work on the scroll viewer once the page is built.
 */
using ELLEDEX.Business.Undo;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Visuals;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Map;

namespace RensaTro.View.Other
{
    /// <summary>
    /// PDFPreviewerWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PDFPreviewerWindow : Window
    {
        private MindMap _mindMap;
        private MindBaseNode _tragetNode;
        public PDFPreviewerWindow(MindMap mindMap, MindBaseNode mindBaseNode)
        {
            InitializeComponent();
            _mindMap = mindMap;
            _tragetNode = mindBaseNode;
            
            // Factors relative to the 96 DPI baseline; at 144 DPI both are 1.5.
            m_scaleX = SystemHandler.DpiX / 96.0;
            m_scaleY = SystemHandler.DpiY / 96.0;
            bgPage.MouseWheel += BgPage_MouseWheel;

            initPreview();
        }
        public Rect GetViewRect()
        {
            // Divides scroll offsets and viewport size by the DPI factors; at 1.5 a horizontal
            // offset of 300 gives X 200.
            double vWidth = scroll.HorizontalOffset / m_scaleX;
            double vHeight = scroll.VerticalOffset / m_scaleY;
            double vNewWidth = scroll.ViewportWidth / m_scaleX;
            double vNewHeight = scroll.ViewportHeight / m_scaleY;

            return new Rect(vWidth, vHeight, vNewWidth, vNewHeight);
        }

        private void BgPage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (sender != scroll) return;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                e.Handled = true;
            }
        }
        private void MindMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        public void RenderInCenter()
        {
            double width = bgPage.Width;
            double height = bgPage.Height;
            // Uses half the page width and height as scroll offsets.
            double newX = width / 2;
            double newY = height / 2;
            Point point = new Point(newX , newY);
            ScrollToPoint(point);
        }
        public void ScrollToPoint(Point point)
        {
            scroll?.ScrollToHorizontalOffset(point.X);
            scroll?.ScrollToVerticalOffset(point.Y);
        }

        private double m_scaleX = 1;
        private double m_scaleY = 1;

        /// <summary>
        /// Box the drawing is fitted into before DPI adjustment.
        /// </summary>
        private double windowWidth = 800;
        private double windowHeigth = 1200;
        private void initPreview()
        {
            if (_mindMap == null)
            {
                return;
            }

            bgPage.Background = Brushes.Orange;
            if(_tragetNode == null)
            {
                _tragetNode = _mindMap.RootNode;
            }

            DrawingVisual drawingVisual = _mindMap.GetNodeDrawingVisual(_tragetNode, false);
            Rect rect = drawingVisual.ContentBounds;

            // The smaller ratio makes the drawing fit both limits: bounds of 2000 by 1000 give 0.4
            // and 1.2, so 0.4, and at scale 1.5 the page becomes about 533 by 267.
            double ratioWidth = windowWidth / rect.Width;
            double ratioHeight = windowHeigth / rect.Height;

            double ratio = Math.Min(ratioWidth, ratioHeight);

            double targetWidth = ratio * rect.Width / m_scaleX;
            double targetHeight = ratio * rect.Height / m_scaleY;
            bgPage.Width = targetWidth;
            bgPage.Height = targetHeight;

            scroll.Width = targetWidth;
            scroll.Height = targetHeight;

            drawingCanvas.AddVisual(drawingVisual);

            // The layout transform applies the same ratio and DPI factors to the drawing, so it fills
            // the resized page.
            scaleTransform.ScaleX = ratio / m_scaleX;
            scaleTransform.ScaleY = ratio / m_scaleY;
        }

        private void NoWaterMark_Checked(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
