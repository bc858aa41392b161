/*
 * Hosts a VisualTextEditor visual for formula text, passes mouse, key, text and IME input to it,
 * and redraws it whenever its content changes. When the control gets a window source, a
 * WpfKeyboardHandler hooks that window's messages and calls the IKeyboardOwner overrides here,
 * which forward composition events to TextEditor. Rectangles given to UpdateCompositionBounds are
 * stored on the handler, which uses them to place the IME windows. The control takes focus on
 * mouse down, and on render when nothing else has it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    public class MMFormulaTextEditor : IKeyboardOwner
    {
        private HwndSource source;
        public Window sourceWindow;
        private WpfKeyboardHandler KeyboardHandler;
        public bool IMEActived = false;

        static MMFormulaTextEditor()
        {
            // Points the default style lookup at this type, so a theme style keyed by
            // MMFormulaTextEditor applies to it.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MMFormulaTextEditor),
                   new FrameworkPropertyMetadata(typeof(MMFormulaTextEditor)));
        }
        /// <summary>
        /// TextEditor must exist before LoadVisualElement adds it to the host and before
        /// ContentChanged is subscribed below.
        /// </summary>
        public MMFormulaTextEditor()
        {
            Focusable = true;
            TextEditor = new Visuals.VisualTextEditor(this);
            KeyboardHandler = new WpfKeyboardHandler(this);
            // The HwndSource needed for the IME hook exists only once the control is connected to
            // a window, so hooking waits for this callback.
            PresentationSource.AddSourceChangedHandler(this, PresentationSourceChangedHandler);
            UseLayoutRounding = true;
            LoadVisualElement();
            Background = Brushes.Orange;
            TextEditor.ContentChanged += TextEditor_ContentChanged;
        }

        /// <summary>
        /// Every content change redraws the editor visual at once instead of waiting for WPF to
        /// render the control again.
        /// </summary>
        private void TextEditor_ContentChanged()
        {
            TextEditor.Render(new System.Windows.Size());
        }

        private VisualHost _visualHost;

        /// <summary>
        /// The editor is a plain Visual rather than a UIElement, so it is shown through a
        /// VisualHost child and not put straight into Children.
        /// </summary>
        private void LoadVisualElement()
        {
            _visualHost = new VisualHost();
            _visualHost.Visuals = new List<Visual>();
            _visualHost.AddVisual(TextEditor);
            this.Children.Add(_visualHost);
        }

        public Visuals.VisualTextEditor TextEditor;
        private string originalText;

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            TextEditor.Render(new System.Windows.Size());
            // Focus is taken on render only when no other element holds it.
            if (Keyboard.FocusedElement == null)
                SetFocus();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Focus is taken before the editor sees the click, so the key and IME input that
            // follows reaches this control.
            SetFocus();
            TextEditor.OnMouseDown(e);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            TextEditor.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // AllowMouseOutside is turned on only for this one call, so any other caller of
            // TextEditor.OnMouseMove sees it false.
            TextEditor.AllowMouseOutside = true;
            TextEditor.OnMouseMove(e, true);
            TextEditor.AllowMouseOutside = false;
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            TextEditor.OnMouseLeftButtonUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            TextEditor.OnKeyDown(e);
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            TextEditor.OnKeyUp(e);
            base.OnKeyUp(e);
        }

        public override void OnIMEInput()
        {
            TextEditor.OnIMEInput();
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            TextEditor.OnTextInput(e);
        }

        public void SetFocus()
        {
            Focus();
            FocusManager.SetFocusedElement(this, this);
            Keyboard.Focus(this);
        }

        private void PresentationSourceChangedHandler(object sender, SourceChangedEventArgs args)
        {
            if (args.NewSource != null)
            {
                // The cast assumes a window-backed source; any other PresentationSource type
                // throws InvalidCastException here.
                source = (HwndSource)args.NewSource;
                var pxInDevice = source.CompositionTarget.TransformToDevice;
                // RegisterRouteEvent ignores every call after the first, so a later source change
                // does not hook the new window.
                KeyboardHandler.RegisterRouteEvent(source);
                TextEditor.SetFocus(source);
            }
        }

        public override void OnIMEStartComposition()
        {
            TextEditor.OnIMEStartComposition();
        }

        public override void OnIMEComposition(string text)
        {
            TextEditor.OnIMEComposition(text);
        }

        public override void OnIMEEndComposition()
        {
            TextEditor.OnIMEEndComposition();
        }

        
        /// <summary>
        /// The handler reads only the first rectangle, and an empty list leaves the IME windows
        /// where they are.
        /// </summary>
        public override void UpdateCompositionBounds(List<Rect> bounds)
        {
            KeyboardHandler.compositionBounds = bounds;
        }
    }
}
