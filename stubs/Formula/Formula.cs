// Stands in for the maker's math formula visual (LaTeX typeset into boxes, with caret, selection
// and editing), which no package serves. This plain version draws the LaTeX source as one line of
// text and edits it as text: caret, selection, typing, IME, delete and paste work on that text.
// Compiled into ELLEDEX.Mind.FormulaLib through its csproj.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    public class Formula : EditorVisual
    {
        public delegate void FormulaDeleWork(Formula formula);
        public delegate void FormulaBoolDeleWork(Formula formula, bool value);
        public delegate LatexInfo TextInfoArgDeleWork(AssociateTextInfo text);
        public delegate void StringArgDeleWork(string text);
        public delegate bool SendEventHandle(KeyEventArgs e);
        public delegate bool DirectionSendEventHandler(Formula formula, Direction direction);
        public delegate void EndEdit(Formula formula, Direction direction, bool withSelect);
        public delegate void StringBooleanArgDeleWork(string text, bool isEnd);
        public delegate bool TextSendEventHandler(Formula formula, string text);

        public event FormulaDeleWork CaretHeightChanged;
        public event FormulaDeleWork CaretLocationChanged;
        public event FormulaBoolDeleWork FormulaChanged;
        public event FormulaDeleWork SelectionChanged;
        public event FormulaDeleWork SelectionShouldClear;
        public event FormulaDeleWork SelectionRenderEvent;
        public event TextInfoArgDeleWork OnAssociate;
        public event StringArgDeleWork NewLineEvent;
        public event SendEventHandle AssociateFormProgressEvent;
        public event DirectionSendEventHandler MoveOutFeasibilityCheckEvent;
        public event EndEdit EndEditing;
        public event FormulaBoolDeleWork ChangeFormulaModeEvent;
        public event FormulaDeleWork ExitEditorEvent;
        public event FormulaDeleWork ActiveEvent;
        public event FormulaDeleWork BackwardToEndEvent;
        public event StringBooleanArgDeleWork SwitchToNormalEdit;
        public event StringArgDeleWork ShowErrorMessage;
        public event FormulaDeleWork OnSelectAllEvent;
        public event TextSendEventHandler ClearSelecttionContentEvent;
        public event FormulaDeleWork NeedBeginUndoTransectionEvent;
        public event FormulaDeleWork NeedEndUndoTransectionEvent;

        private string _latex;
        private int _caret;
        private int _anchor = -1;
        private int _selStart;
        private int _selEnd;
        private string _imeText = "";
        private bool _imeActive;
        private FormattedText _box;
        private SelectCoverType _coverType;

        public Formula(string latex, double fontSize, MMUndoManager undoManager)
        {
            _latex = latex ?? "";
            Scale = fontSize > 0 ? fontSize : FontUtil.DefaultFontSize;
            UndoMG = undoManager;
        }

        public string FormulaString => _latex;
        public int Index { get; set; }
        public double Scale { get; set; }
        public MMUndoManager UndoMG { get; set; }
        public Point Location { get; set; }
        public Brush Foregournd { get; set; } = Brushes.Black;
        public Brush Background { get; set; }
        public Brush SelectedBackground { get; set; }
        public bool HasCaret { get; set; }
        public string CurrentStructAssociateText { get; set; }
        public double FormulaWidth { get; private set; }
        public double FormulaHeight { get; private set; }
        public override double Width => FormulaWidth;
        public override double Height => FormulaHeight;

        private bool HasSelection => _selEnd > _selStart;
        private string DisplayText => _imeText.Length > 0 ? _latex.Insert(_caret, _imeText) : _latex;

        public override SelectCoverType SelectCoverType
        {
            get { return _coverType; }
            set
            {
                _coverType = value;
                ConfigSelection(false);
            }
        }

        #region box and drawing
        public void GenerateFormulaBox()
        {
            string text = DisplayText.Length > 0 ? DisplayText : " ";
            _box = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontUtil.DefaultFontFamily.Source), Scale, Foregournd ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        public object GetRootBox()
        {
            return _box;
        }

        public void CalculateFormulaSize()
        {
            if (_box == null) GenerateFormulaBox();
            // An empty formula keeps a box of half a character so it can still be clicked into.
            FormulaWidth = DisplayText.Length > 0 ? _box.WidthIncludingTrailingWhitespace : Scale / 2;
            FormulaHeight = _box.Height;
        }

        public double GetBaseline()
        {
            if (_box == null) GenerateFormulaBox();
            return _box.Baseline;
        }

        public override void Render()
        {
            using (DrawingContext dc = RenderOpen())
            {
                RenderInContext(dc);
            }
        }

        public void RenderInContext(DrawingContext dc)
        {
            GenerateFormulaBox();
            CalculateFormulaSize();
            var rect = new Rect(Location, new Size(FormulaWidth, FormulaHeight));
            // The background also makes the whole box hit-testable.
            dc.DrawRectangle(Background ?? Brushes.Transparent, null, rect);
            if (DisplayText.Length == 0)
            {
                dc.DrawRectangle(null, new Pen(Brushes.Gray, 1) { DashStyle = DashStyles.Dash }, rect);
                return;
            }
            _box.SetForegroundBrush(Foregournd ?? Brushes.Black);
            if (_imeText.Length > 0)
            {
                _box.SetTextDecorations(TextDecorations.Underline, _caret, _imeText.Length);
            }
            dc.DrawText(_box, Location);
        }
        #endregion

        #region positions
        private double XAt(int index)
        {
            string text = DisplayText.Substring(0, Math.Min(index, DisplayText.Length));
            if (text.Length == 0) return 0;
            return new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(FontUtil.DefaultFontFamily.Source), Scale, Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip).WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// The character boundary nearest to the point's X.
        /// </summary>
        private int IndexAt(Point point)
        {
            double x = point.X - Location.X;
            int best = 0;
            double bestDistance = double.MaxValue;
            for (int i = 0; i <= _latex.Length; i++)
            {
                double distance = Math.Abs(XAt(i) - x);
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    best = i;
                }
            }
            return best;
        }

        public override Point GetCaretPoint()
        {
            return new Point(Location.X + XAt(_caret + _imeText.Length), Location.Y);
        }

        public override double GetCaretHeight()
        {
            return FormulaHeight;
        }

        public override bool GetCaretItalic()
        {
            return false;
        }

        public int GetCurrentInsertLocation()
        {
            return _caret;
        }

        public void SetCaretLocation(int location)
        {
            _caret = Math.Max(0, Math.Min(location, _latex.Length));
            CaretLocationChanged?.Invoke(this);
        }

        public void MoveCaretToFormulaStartLocation()
        {
            SetCaretLocation(0);
        }

        public void MoveCaretToFormulaEndLocation()
        {
            SetCaretLocation(_latex.Length);
        }

        public void MoveFor(int movefor)
        {
            SetCaretLocation(_caret - movefor);
        }

        public void UpdateCaretStartIndex()
        {
            _anchor = _caret;
        }

        public void BeginEditWithLocation(Point point)
        {
            HasCaret = true;
            ClearSelectionBoxes();
            SetCaretLocation(IndexAt(point));
            _anchor = _caret;
        }
        #endregion

        #region selection
        private void Select(int start, int end)
        {
            _selStart = Math.Max(0, Math.Min(start, end));
            _selEnd = Math.Min(_latex.Length, Math.Max(start, end));
        }

        public List<Rect> GetSelectedRects()
        {
            var rects = new List<Rect>();
            if (HasSelection)
            {
                double left = XAt(_selStart);
                rects.Add(new Rect(Location.X + left, Location.Y, XAt(_selEnd) - left, FormulaHeight));
            }
            return rects;
        }

        public void ClearSelectionBoxes()
        {
            _selStart = _selEnd = 0;
        }

        public void ClearSelectionStartInfo()
        {
            _anchor = -1;
        }

        public void ClearCaretSelectSource()
        {
            _anchor = -1;
            ClearSelectionBoxes();
        }

        public void ClearCaretInfo()
        {
            HasCaret = false;
            ClearCaretSelectSource();
        }

        public void SelectFormula()
        {
            Select(0, _latex.Length);
        }

        public void CheckCaretSourceWhileAllSelected()
        {
            SelectFormula();
        }

        /// <summary>
        /// Makes the inner selection follow the cover type: none clears it, all takes the whole
        /// formula, a partial cover keeps what the mouse or keys selected.
        /// </summary>
        public void ConfigSelection(bool render)
        {
            if (_coverType == SelectCoverType.None)
            {
                ClearSelectionBoxes();
            }
            else if (_coverType == SelectCoverType.All)
            {
                SelectFormula();
            }
            if (render) Render();
        }

        /// <summary>
        /// A half cover entered from the left runs from the press point to the end, one entered
        /// from the right from the start to the caret.
        /// </summary>
        public void SelectFormulaWithState(SelectCoverType coverType, Direction direction, bool notActive)
        {
            _coverType = coverType;
            if (direction == Direction.Right)
            {
                Select(notActive || _anchor < 0 ? 0 : _anchor, _latex.Length);
            }
            else
            {
                Select(0, notActive ? _latex.Length : _caret);
            }
        }

        public void CheckSeletedCoverStatus()
        {
            if (!HasSelection)
            {
                _coverType = SelectCoverType.None;
            }
            else
            {
                _coverType = _selStart == 0 && _selEnd == _latex.Length ? SelectCoverType.All : SelectCoverType.Partial;
            }
        }

        public void OnMouseMove(Point point)
        {
            if (_anchor < 0) _anchor = _caret;
            _caret = IndexAt(point);
            Select(_anchor, _caret);
            CheckSeletedCoverStatus();
            CaretLocationChanged?.Invoke(this);
        }

        public void OnMouseMoveWithDirection(Direction direction, Point startPoint, Point point)
        {
            _anchor = IndexAt(startPoint);
            OnMouseMove(point);
        }

        public string GetSelectedLatex()
        {
            return HasSelection ? _latex.Substring(_selStart, _selEnd - _selStart) : _latex;
        }
        #endregion

        #region editing
        private void Changed()
        {
            GenerateFormulaBox();
            CalculateFormulaSize();
            FormulaChanged?.Invoke(this, true);
            CaretHeightChanged?.Invoke(this);
            CaretLocationChanged?.Invoke(this);
        }

        /// <summary>
        /// An edit the formula starts by itself is one undo step of the editor.
        /// </summary>
        private void Edit(Action change)
        {
            NeedBeginUndoTransectionEvent?.Invoke(this);
            change();
            Changed();
            NeedEndUndoTransectionEvent?.Invoke(this);
        }

        private void InsertAtCaret(string text)
        {
            if (HasSelection)
            {
                RemoveSelection();
            }
            _latex = _latex.Insert(_caret, text);
            _caret += text.Length;
        }

        private void RemoveSelection()
        {
            _latex = _latex.Remove(_selStart, _selEnd - _selStart);
            _caret = _selStart;
            ClearSelectionBoxes();
        }

        /// <summary>
        /// Replaces the replaceRange.Length characters before the caret with latex, then steps the
        /// caret back by movefor.
        /// </summary>
        private void Replace(string latex, Range replaceRange, int movefor)
        {
            int length = Math.Min(replaceRange.Length, _caret);
            _latex = _latex.Remove(_caret - length, length);
            _caret -= length;
            InsertAtCaret(latex ?? "");
            _caret = Math.Max(0, _caret - movefor);
        }

        /// <summary>
        /// Typed text becomes LaTeX source as it stands.
        /// </summary>
        public static string FormateInputText(string text)
        {
            return text;
        }

        public void InsertString(string text, bool clearSelection)
        {
            InsertAtCaret(text ?? "");
            Changed();
        }

        public void InsertString(string latex, bool isAssociate, int movefor, Range replaceRange)
        {
            Replace(latex, replaceRange, movefor);
            Changed();
        }

        public bool InsertStringByAssoicate(string latex, bool isAssociate, Range replaceRange, int movefor)
        {
            Edit(() => Replace(latex, replaceRange, movefor));
            return true;
        }

        public void DeleteSelectionContent()
        {
            if (HasSelection)
            {
                RemoveSelection();
                Changed();
            }
        }

        public bool ContainValidBox()
        {
            return _latex.Trim().Length > 0;
        }

        public bool isSpaceChar()
        {
            return _latex.Length > 0 && _latex.Trim().Length == 0;
        }

        public string GetAssociateText()
        {
            return _latex;
        }

        /// <summary>
        /// Offers the command word before the caret (letters, with a leading backslash) for
        /// completion.
        /// </summary>
        public void StartAssociate()
        {
            int start = _caret;
            while (start > 0 && (char.IsLetter(_latex[start - 1]) || _latex[start - 1] == '\\'))
            {
                start--;
            }
            string word = _latex.Substring(start, _caret - start);
            OnAssociate?.Invoke(new AssociateTextInfo { AssociateText = word, OriginText = word });
        }

        public void ExeReplaceAssociate()
        {
            StartAssociate();
        }

        public override void Backward()
        {
            if (HasSelection)
            {
                RemoveSelection();
            }
            else if (_caret > 0)
            {
                _latex = _latex.Remove(_caret - 1, 1);
                _caret--;
            }
            else
            {
                BackwardToEndEvent?.Invoke(this);
                return;
            }
            Changed();
        }

        public override void BreakLine(bool shouldBreakLine = true)
        {
            if (!shouldBreakLine)
            {
                MoveOut(Direction.Right, false);
                return;
            }
            string tail = _latex.Substring(_caret);
            _latex = _latex.Remove(_caret);
            Changed();
            NewLineEvent?.Invoke(tail);
        }

        private void MoveOut(Direction direction, bool withSelect)
        {
            if (MoveOutFeasibilityCheckEvent?.Invoke(this, direction) == false)
            {
                return;
            }
            EndEditing?.Invoke(this, direction, withSelect);
        }

        private void MoveCaret(int index, bool withSelect)
        {
            if (withSelect)
            {
                if (_anchor < 0) _anchor = _caret;
                SetCaretLocation(index);
                Select(_anchor, _caret);
                CheckSeletedCoverStatus();
                SelectionChanged?.Invoke(this);
            }
            else
            {
                ClearCaretSelectSource();
                SetCaretLocation(index);
                SelectionShouldClear?.Invoke(this);
            }
        }

        public override void PreviewKeyDownAction(KeyEventArgs e)
        {
            if (AssociateFormProgressEvent?.Invoke(e) == true)
            {
                e.Handled = true;
                return;
            }
            bool shift = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
            switch (e.Key)
            {
                case Key.Left:
                    if (_caret == 0) MoveOut(Direction.Left, shift);
                    else MoveCaret(_caret - 1, shift);
                    break;
                case Key.Right:
                    if (_caret == _latex.Length) MoveOut(Direction.Right, shift);
                    else MoveCaret(_caret + 1, shift);
                    break;
                case Key.Up:
                case Key.Down:
                    MoveOut(e.Key == Key.Up ? Direction.Up : Direction.Down, shift);
                    break;
                case Key.Home:
                    MoveCaret(0, shift);
                    break;
                case Key.End:
                    MoveCaret(_latex.Length, shift);
                    break;
                case Key.Delete:
                    if (HasSelection || _caret < _latex.Length)
                    {
                        Edit(() =>
                        {
                            if (HasSelection) RemoveSelection();
                            else _latex = _latex.Remove(_caret, 1);
                        });
                    }
                    break;
                case Key.Escape:
                    ExitEditorEvent?.Invoke(this);
                    break;
                case Key.A when ctrl:
                    OnSelectAllEvent?.Invoke(this);
                    break;
                case Key.V when ctrl:
                    Paste();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        public override void OnTextInput(TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                return;
            }
            e.Handled = true;
            // The editor first clears a selection that reaches outside this formula; when the
            // input went to another place it answers false.
            if (ClearSelecttionContentEvent != null && !ClearSelecttionContentEvent(this, e.Text))
            {
                return;
            }
            Edit(() => InsertAtCaret(e.Text));
            StartAssociate();
        }
        #endregion

        #region IME
        public override bool IsOnIME(string text)
        {
            return _imeActive;
        }

        public override void OnIMEInput()
        {
            if (HasSelection)
            {
                Edit(RemoveSelection);
            }
        }

        public override void OnIMEStartComposition()
        {
            _imeActive = true;
            _imeText = "";
        }

        /// <summary>
        /// The composition is shown at the caret, underlined, until it ends.
        /// </summary>
        public override void OnIMEComposition(string text)
        {
            _imeActive = true;
            _imeText = text ?? "";
            Changed();
        }

        public override void OnIMEEndComposition()
        {
            string text = _imeText;
            _imeText = "";
            _imeActive = false;
            if (text.Length > 0)
            {
                Edit(() => InsertAtCaret(text));
            }
        }
        #endregion

        #region activation
        public override void OnMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e)
        {
            BeginEditWithLocation(e.GetPosition(sender));
        }

        public override void Active(bool isEdting = false, bool isCursorLocationZero = false)
        {
            HasCaret = isEdting;
            if (isCursorLocationZero)
            {
                _caret = 0;
            }
        }

        public override void SetEditing()
        {
            HasCaret = true;
            CaretLocationChanged?.Invoke(this);
        }

        public override void Inactive(bool clear = true)
        {
            HasCaret = false;
            if (clear)
            {
                ClearCaretSelectSource();
                _coverType = SelectCoverType.None;
            }
            Render();
        }

        public override void InactiveWithoutClear(Direction direction)
        {
            HasCaret = false;
            Render();
        }
        #endregion

        #region clipboard
        public override void Copy()
        {
            if (HasSelection)
            {
                Clipboard.SetText(GetSelectedLatex());
            }
        }

        public override void Cut()
        {
            if (HasSelection)
            {
                Copy();
                Edit(RemoveSelection);
            }
        }

        public override void Paste()
        {
            string text = Clipboard.ContainsText() ? Clipboard.GetText() : "";
            if (text.Length > 0)
            {
                Edit(() => InsertAtCaret(text.Replace("\r", "").Replace("\n", " ")));
            }
        }
        #endregion
    }
}
