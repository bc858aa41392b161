/*
 * Puts a transparent canvas into the adorner layer of an element and turns mouse drags on it into
 * a crop rectangle. CropTool draws the rectangle on that shared canvas, and ButtonTool places the
 * confirm and cancel buttons from the tool's bounds. A press records the start and captures the
 * mouse. Each move redraws from the start to the clamped pointer, and release ends the drag and
 * shows the buttons. Callers toggle IsVisible, read GetCroppedArea and clear the selection with
 * ResetCropLayer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CroppingImageLibrary.Services.Tools;
using RensaTro.View.Print.CutImage.Services.Tools;

namespace CroppingImageLibrary.Services
{
    /// <summary>
    /// A crop layer over an element: dragging selects a rectangle, with confirm and cancel buttons
    /// under it. Hidden until shown.
    /// </summary>
    public class CropService
    {
        /// <summary>
        /// A transparent brush, unlike a null background, makes the whole canvas hit-testable, so
        /// presses on its empty parts reach the handlers below.
        /// </summary>
        private readonly Canvas _canvas = new Canvas { Background = Brushes.Transparent, Cursor = Cursors.Cross };
        private readonly CropAdorner _adorner;
        private readonly CropTool _cropTool;
        private readonly ButtonTool _buttonTool;
        /// <summary>
        /// Non-null only between press and release; MouseMove uses it to tell a drag from a hover.
        /// </summary>
        private Point? _start;

        public CropService(FrameworkElement adornedElement)
        {
            // CropTool adds its rectangle to the canvas before the buttons are added, so the
            // buttons render above the selection.
            _cropTool = new CropTool(_canvas);
            _buttonTool = new ButtonTool(_canvas, _cropTool);
            _canvas.Children.Add(_buttonTool.CancelBtn);
            _canvas.Children.Add(_buttonTool.ConfirmBtn);
            _adorner = new CropAdorner(adornedElement, _canvas);
            // The adorner is added at construction, so the element must already have an adorner
            // layer above it.
            AdornerLayer.GetAdornerLayer(adornedElement).Add(_adorner);

            _canvas.MouseLeftButtonDown += (s, e) =>
            {
                _start = e.GetPosition(_canvas);
                // Capture keeps move and release events coming when the pointer leaves the canvas,
                // so a drag that ends outside still finishes.
                _canvas.CaptureMouse();
                _buttonTool.DisplayButton(false);
                // Selecting at the press point draws an empty rectangle, which wipes the previous
                // selection.
                Select(_start.Value);
            };
            _canvas.MouseMove += (s, e) =>
            {
                if (_start != null)
                    Select(e.GetPosition(_canvas));
            };
            _canvas.MouseLeftButtonUp += (s, e) =>
            {
                _start = null;
                _canvas.ReleaseMouseCapture();
                _buttonTool.DisplayButton(true);
                _buttonTool.Redraw();
            };
            IsVisible = false;
        }

        public bool IsVisible
        {
            get => _adorner.Visibility == Visibility.Visible;
            set => _adorner.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public CropArea GetCroppedArea()
        {
            // The values are in canvas units, which match the adorned element because the adorner
            // arranges the canvas at the element's render size.
            return new CropArea(new Rect(_cropTool.TopLeftX, _cropTool.TopLeftY, _cropTool.Width, _cropTool.Height));
        }

        /// <summary>
        /// Clears the selection; a finished crop also hides the layer.
        /// </summary>
        public void ResetCropLayer(bool isFinish)
        {
            _cropTool.Redraw(new Rect(0, 0, 0, 0));
            _buttonTool.Redraw();
            if (isFinish)
                IsVisible = false;
        }

        private void Select(Point point)
        {
            // Clamping keeps the corner on the canvas: on a 200 by 100 canvas, the point (250,
            // -10) becomes (200, 0). Rect normalises two points, so with start (50, 50) and end
            // (10, 20) the result is X 10, Y 20, width 40, height 30.
            var end = new Point(Math.Max(0, Math.Min(point.X, _canvas.ActualWidth)), Math.Max(0, Math.Min(point.Y, _canvas.ActualHeight)));
            _cropTool.Redraw(new Rect(_start.Value, end));
            _buttonTool.Redraw();
        }

        /// <summary>
        /// Lays the crop canvas over the adorned element, at its size.
        /// </summary>
        private class CropAdorner : Adorner
        {
            private readonly Canvas _canvas;

            public CropAdorner(UIElement adornedElement, Canvas canvas) : base(adornedElement)
            {
                _canvas = canvas;
                AddVisualChild(canvas);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _canvas;

            protected override Size ArrangeOverride(Size finalSize)
            {
                // The canvas is placed at the element's origin and render size, whatever finalSize
                // the layout passes in.
                _canvas.Arrange(new Rect(AdornedElement.RenderSize));
                return finalSize;
            }
        }
    }
}
