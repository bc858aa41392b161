/*
 * Passes Win32 IME messages from the window's HwndSource to an IKeyboardOwner and places the IME
 * candidate and composition windows. RegisterRouteEvent adds a message hook and attaches focus and
 * mouse handlers to the owner. Focus and clicks make the handler active, which suspends WPF's own
 * IME processing so that SourceHook handles the IME messages itself. Composition text goes to the
 * owner's callbacks. Window placement uses the first rectangle in compositionBounds, which the
 * owner fills through UpdateCompositionBounds. For some input languages a system caret is created,
 * and it is destroyed when the composition ends or is cancelled.
 */
using ELLEDEX.Mind.FormulaLib.Commons;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    public class WpfKeyboardHandler
    {
        /// <summary>
        /// Only MoveImeWindow reads this list, and only its first rectangle, whose top-left corner
        /// becomes the IME window position.
        /// </summary>
        public List<Rect> compositionBounds { get; set; } = new List<Rect>();

        /// <summary>
        /// True from RegisterRouteEvent until UnRegisterRouteEvent or Dispose; it blocks a second
        /// registration and makes SourceHook ignore messages after teardown.
        /// </summary>
        protected bool isSetup;
        /// <summary>
        /// The primary language id of the current keyboard layout; CreateImeWindow refreshes it and
        /// MoveImeWindow reads it.
        /// </summary>
        protected int languageCodeId;
        /// <summary>
        /// True while a Win32 caret created by CreateImeWindow exists, so a caret is created at
        /// most once and destroyed only once.
        /// </summary>
        protected bool systemCaret;
        protected HwndSource source;
        protected HwndSourceHook sourceHook;
        /// <summary>
        /// True between WM_IME_STARTCOMPOSITION and WM_IME_ENDCOMPOSITION; CloseImeComposition acts
        /// only while it is set.
        /// </summary>
        protected bool hasImeComposition;
        protected MouseButtonEventHandler mouseDownEventHandler;
        /// <summary>
        /// Follows owner focus; while it is false, SourceHook lets every message pass through
        /// untouched.
        /// </summary>
        protected bool isActive;
        protected readonly IKeyboardOwner owner;
        
        public readonly bool DumpDebug = true;

        public WpfKeyboardHandler(IKeyboardOwner owner)
        {
            this.owner = owner;
        }

        public void SetFocus()
        {
            SetActive();
        }

        public virtual void RegisterRouteEvent(HwndSource source)
        {
            // Later calls return here, so only the first source is hooked until
            // UnRegisterRouteEvent or Dispose runs.
            if (isSetup)
            {
                return;
            }
            isSetup = true;
            this.source = source;
            sourceHook = new HwndSourceHook(SourceHook);
            source.AddHook(new HwndSourceHook(SourceHook));
            owner.GotFocus += OwnerGotFocus;
            owner.LostFocus += OwnerLostFocus;
            mouseDownEventHandler = OwnerMouseDown;
            // handledEventsToo is true, so a click that a child element already marked handled
            // still refocuses the owner and resets the IME.
            owner.AddHandler(UIElement.MouseDownEvent, mouseDownEventHandler, true);

            // GotFocus may have fired before these handlers were attached, so an owner that
            // already has focus is activated right away.
            if (owner.IsFocused)
            {
                SetActive();
            }
        }

        public virtual void UnRegisterRouteEvent(FrameworkElement cancas)
        {
            if (!isSetup)
            {
                return;
            }
            isSetup = false;
            owner.GotFocus -= OwnerGotFocus;
            owner.LostFocus -= OwnerLostFocus;
            owner.RemoveHandler(UIElement.MouseDownEvent, mouseDownEventHandler);
            if (source != null && sourceHook != null)
            {
                source.RemoveHook(sourceHook);
                source = null;
            }
        }

        /// <summary>
        /// Turns the IME settings off and back on, so SetActive runs again from a cleared state.
        /// </summary>
        public void TempCancelConnect()
        {
            SetInactive();
            SetActive();
        }

        private void OwnerMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Focus is set on the element, in its focus scope and for the keyboard before the IME
            // state is reset for the click.
            owner.Focus();
            FocusManager.SetFocusedElement(owner, owner);
            Keyboard.Focus(owner);
            CloseImeComposition();
            SetActive();
        }

        private void OwnerGotFocus(object sender, RoutedEventArgs e)
        {
            SetActive();
        }

        private void OwnerLostFocus(object sender, RoutedEventArgs e)
        {
            SetInactive();
        }

        /// <summary>
        /// An IME that is already enabled or suspended is cleared first, so the last two sets
        /// always move both properties from false to true. The IME is left enabled but suspended,
        /// which stops WPF from handling its messages and leaves them to SourceHook.
        /// </summary>
        private void SetActive()
        {
            if (InputMethod.GetIsInputMethodEnabled(owner))
            {
                InputMethod.SetIsInputMethodEnabled(owner, false);
            }
            if (InputMethod.GetIsInputMethodSuspended(owner))
            {
                InputMethod.SetIsInputMethodSuspended(owner, false);
            }
            InputMethod.SetIsInputMethodEnabled(owner, true);
            InputMethod.SetIsInputMethodSuspended(owner, true);
            isActive = true;
        }

        private void SetInactive()
        {
            isActive = false;
            InputMethod.SetIsInputMethodEnabled(owner, false);
            InputMethod.SetIsInputMethodSuspended(owner, false);
        }

        /// <summary>
        /// Runs for every message sent to the window. WM_KEYDOWN is left unhandled, so WPF still
        /// raises its key events, while the four IME messages are marked handled and get no further
        /// WPF processing.
        /// </summary>
        private IntPtr SourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            handled = false;
            // A handler that is inactive, torn down or without an owner lets all messages through.
            if (!isActive || !isSetup || owner == null)
            {
                return IntPtr.Zero;
            }
            switch ((WM)msg)
            {
                case WM.WM_KEYDOWN:
                    OnWMKeyDown(hwnd);
                    break;
                case WM.WM_IME_SETCONTEXT:
                    OnImeSetContext(hwnd, (uint)msg, wParam, lParam);
                    handled = true;
                    break;
                case WM.WM_IME_STARTCOMPOSITION:
                    OnIMEStartComposition(hwnd);
                    hasImeComposition = true;
                    handled = true;
                    break;
                case WM.WM_IME_COMPOSITION:
                    OnImeComposition(hwnd, lParam.ToInt32());
                    handled = true;
                    break;
                case WM.WM_IME_ENDCOMPOSITION:
                    OnImeEndComposition(hwnd);
                    hasImeComposition = false;
                    handled = true;
                    break;
            }
            return handled ? IntPtr.Zero : new IntPtr(1);
        }

        /// <summary>
        /// Needs source from RegisterRouteEvent; the input context taken from the window is
        /// released before the method returns.
        /// </summary>
        public bool GetImeOpenState()
        {
            IntPtr ime = source.Handle;
            IntPtr himc = APINative.ImmGetContext(ime);
            bool Open = APINative.ImmGetOpenStatus(himc);
            APINative.ImmReleaseContext(ime, himc);
            return Open;
        }

        private void OnWMKeyDown(IntPtr hwnd)
        {
            // A keystroke made while a candidate list is open places the IME windows again and
            // tells the owner through OnIMEInput.
            if ((ImeHandler.GetCandidateListCount(hwnd) != 0))
            {
                CreateImeWindow(hwnd);
                MoveImeWindow(hwnd);
                owner.OnIMEInput();
                
            }
        }

        private void CloseImeComposition()
        {
            if (hasImeComposition)
            {
                // Win32 focus is moved off the window and back while a composition is open, to
                // break that composition off before the click is handled.
                APINative.SetFocus(IntPtr.Zero);
                APINative.SetFocus(source.Handle);
            }
        }

        private void OnImeComposition(IntPtr hwnd, int lParam)
        {
            string text = string.Empty;
            // A committed result string is tried first; if there is none, the composition string
            // still being typed and its cursor position are read. If neither can be read, the
            // owner receives an empty string and the system caret is removed.
            if (ImeHandler.GetResult(hwnd, (uint)lParam, out text))
            {
                owner.OnIMEComposition(text);
            }
            else {
                List<CompositionUnderline> underlines = new List<CompositionUnderline>();
                int cursorpos = 0;
                if (ImeHandler.GetComposition(hwnd, (uint)lParam, underlines, ref cursorpos, out text))
                {
                    owner.OnIMEComposition(text);
                    UpdateCaretPosition(cursorpos - 1);
                }
                else
                {
                    owner.OnIMEComposition("");
                    CancelComposition(hwnd);
                }
            }
        }

        public void CancelComposition(IntPtr hwnd)
        {
            DestroyImeWindow(hwnd);
        }

        private void OnImeEndComposition(IntPtr hwnd)
        {
            DestroyImeWindow(hwnd);
            owner.OnIMEEndComposition();
        }

        private void OnImeSetContext(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam)
        {
            // Default processing runs with the top bit of lParam cleared; for example, 0xC000000F
            // becomes 0x4000000F.
            APINative.DefWindowProc(hwnd, msg, wParam, (IntPtr)(lParam.ToInt64() & 0x7fffffffL));
            CreateImeWindow(hwnd);
            MoveImeWindow(hwnd);
        }

        private void OnIMEStartComposition(IntPtr hwnd)
        {
            CreateImeWindow(hwnd);
            MoveImeWindow(hwnd);
            owner.OnIMEStartComposition();
        }

        private void CreateImeWindow(IntPtr hwnd)
        {
            // The keyboard layout id is reduced to its primary language id. For ids 0x11 and 0x04,
            // a 1x1 system caret is created once and kept until DestroyImeWindow runs.
            languageCodeId = PrimaryLangId(InputLanguageManager.Current.CurrentInputLanguage.KeyboardLayoutId);

            if (languageCodeId == 0x11 || languageCodeId == 0x0004)
            {
                if (!systemCaret)
                {
                    if (APINative.CreateCaret(hwnd, IntPtr.Zero, 1, 1))
                    {
                        systemCaret = true;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the low ten bits, so 0x0411 &amp; 0x3ff gives 0x011.
        /// </summary>
        private int PrimaryLangId(int lgid)
        {
            return lgid & 0x3ff;
        }

        private void MoveImeWindow(IntPtr hwnd)
        {
            if (compositionBounds.Count == 0)
                return;
            IntPtr hIMC = APINative.ImmGetContext(hwnd);

            // For a rectangle at (10.7, 20.2) the casts give x=10 and y=20, so the candidate
            // window is placed at (10,20), and so is the caret when one exists.
            Rect areaCompStr = compositionBounds[0];
            int x = (int)areaCompStr.X;
            int y = (int)areaCompStr.Y;

            APINative.CANDIDATEFORM form1 = new APINative.CANDIDATEFORM
            {
                dwIndex = 0,
                dwStyle = (uint)CFS.CFS_CANDIDATEPOS,
                ptCurrentPos = new APINative.POINT(x, y),
                rcArea = new APINative.RECT(0, 0, 0, 0)
            };
            APINative.ImmSetCandidateWindow(hIMC, ref form1);
            if (systemCaret)
            {
                APINative.SetCaretPos(x, y);
            }
            // For id 0x12, y becomes 21, so the exclusion form below gets the point (10,21) and
            // the rectangle (10,20,10,22) instead of (10,20,10,21).
            if (languageCodeId == 0x12)
            {
                y = y + 1;
            }
            APINative.CANDIDATEFORM form2 = new APINative.CANDIDATEFORM
            {
                dwIndex = 0,
                dwStyle = (uint)CFS.CFS_EXCLUDE,
                ptCurrentPos = new APINative.POINT(x, y),
                rcArea = new APINative.RECT((int)areaCompStr.X, (int)areaCompStr.Y, x, y + 1)
            };
            APINative.ImmSetCandidateWindow(hIMC, ref form2);

            APINative.LPPOINT plpPoint;
            APINative.ImmGetStatusWindowPos(hIMC, out plpPoint);

            APINative.COMPOSITIONFORM COMPFORM = new APINative.COMPOSITIONFORM();
            COMPFORM.dwStyle = 2;
            COMPFORM.ptCurrentPos = new APINative.POINT(x, y);
            APINative.ImmSetCompositionWindow(hIMC, ref COMPFORM);
            // Releases the context taken at the start of the method, pairing the ImmGetContext
            // call.
            APINative.ImmReleaseContext(hwnd, hIMC);
        }

        private void DestroyImeWindow(IntPtr hwnd)
        {
            if (systemCaret)
            {
                APINative.DestroyCaret();
                systemCaret = false;
            }
        }

        /// <summary>
        /// Places the IME windows again from compositionBounds on the hooked window.
        /// </summary>
        private void UpdateCaretPosition(int index)
        {
            MoveImeWindow(source.Handle);
        }

        /// <summary>
        /// Removes the message hook as UnRegisterRouteEvent does, but leaves the focus and mouse
        /// handlers attached to the owner.
        /// </summary>
        public virtual void Dispose()
        {
            if (!isSetup)
            {
                return;
            }
            isSetup = false;
            if (source != null && sourceHook != null)
            {
                source.RemoveHook(sourceHook);
                source = null;
            }
        }
    }
}
