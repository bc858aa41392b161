/*
 * Places and moves the text editor's caret, converting between absolute points and
 * content-relative points through contentOffset. It also decides when an arrow key should move the
 * caret into an embedded formula or table instead of through the text. For an arrow key,
 * MoveCaretWithDirection asks FindSuggestedBlock for a neighbouring block. If it finds one, that
 * block becomes active and positions its own caret. If not, MoveEditLocationTo updates the shared
 * _EditPlace (line number plus index within the line), and SetEditPoint pushes the new point,
 * italic flag and height to Caret. Whenever ActiveVisual is set, its caret point, height and
 * italic state override the text-based values. The caret colour and italic flag come from the
 * link, colour and attribute ranges that surround the current location.
 */
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Tracker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        #region
        /// <summary>
        /// 用默认方式 或 反序拖拽 选择 formula 或 表格
        /// </summary>
        /// <param name="editorBlock"></param>
        /// <param name="pt"></param>
        /// <param name="rect"></param>
        /// <param name="isMoveStartBlock"></param>
        private void SelectFormulaOrTable(EditorBlock editorBlock, Point pt, Rect rect, bool isMoveStartBlock)
        {
            //移出选择范围的快速处理 
            if (!(editorBlock.Location <= _SelectedRange.End)
                || !(editorBlock.Location >= _SelectedRange.Location)
                || editorBlock.Editor.SelectCoverType == SelectCoverType.None)
            {
                //需要按新的选择范围 
                if (editorBlock is FormulaBlock formulaBlock)
                {
                    // When the block falls outside _SelectedRange or its editor reports no cover,
                    // a formula block drops its selection boxes and a table block has its cover
                    // reset to None, and nothing more is done for that block.
                    formulaBlock.Formula.ClearSelectionBoxes();
                    return;
                }
                if (editorBlock is TableBlock tableBlock)
                {
                    tableBlock.Table.SelectCoverType = SelectCoverType.None;
                }
                return;
            }

            double imgX = GetRelativePoint(pt).X;
            // For a half-covered formula, the direction depends on isMoveStartBlock: Right for the
            // block where the drag started, Left otherwise. The last argument is true only when
            // that formula is not the current ActiveVisual. A half-covered table switches to Cell
            // cover in both branches.
            if (isMoveStartBlock)
            {
                // Only the Half cover type changes anything here; any other cover type leaves the
                // block as it is.
                if (editorBlock.Editor.SelectCoverType == SelectCoverType.Half)
                {
                    if (editorBlock is FormulaBlock formulaBlock)
                    {
                        formulaBlock.Formula.SelectFormulaWithState(SelectCoverType.Half, Direction.Right, formulaBlock.Formula != ActiveVisual);
                        return;
                    }
                    if (editorBlock is TableBlock tableBlock)
                    {
                        tableBlock.Table.SelectCoverType = SelectCoverType.Cell;
                        return;
                    }
                }
            }
            else
            {
                if (editorBlock.Editor.SelectCoverType == SelectCoverType.Half)
                {
                    if (editorBlock is FormulaBlock formulaBlock)
                    {
                        formulaBlock.Formula.SelectFormulaWithState(SelectCoverType.Half, Direction.Left, formulaBlock.Formula != ActiveVisual);
                        return;
                    }
                    if (editorBlock is TableBlock tableBlock)
                    {
                        tableBlock.Table.SelectCoverType = SelectCoverType.Cell;
                    }
                }
            }
        }

        private void OnEdtingChanged()
        {
            if (_isEdting)
            {
                Caret.Show();
            }
            else
            {
                // Leaving edit mode deactivates the embedded active visual before the editor's
                // selection is cleared and the caret hidden, so nothing stays active after editing
                // ends. Entering edit mode only shows the caret.
                if (ActiveVisual != null)
                {
                    ActiveVisual.Inactive(true);
                }
                ClearSelectionState(true);
                Caret.Hide();
            }
        }

        /// <summary>
        /// 根绝选区计算 编辑点
        /// </summary>
        /// <param name="mousePoint"></param>
        /// <param name="rects"></param>
        /// <returns></returns>
        private void GetSelectionEditPosition(Point mousePoint, List<Rect> rects, out Point editPoint)
        {
            // (-1,-1) serves as the "no point" value, and SetEditPosition ignores negative
            // coordinates. When _SelectionRects is empty, the raw mouse point is used instead.
            editPoint = new Point(-1, -1);
            // 选区为1行时，选择反向则编辑点在首部，选择正向则编辑点在尾部。
            // 选区为多行时，鼠标位置与首尾2字符位置做个比较
            if (_SelectionRects != null && _SelectionRects.Count > 0)
            {
                Rect firstRect = _SelectionRects.First();
                Rect lastRect = _SelectionRects.Last();
                double firstValue = 0, lastValue = 0;// 左右距离
                // A selection on a single row is detected by the first and last rects sharing the
                // same Y, and then horizontal distances decide. Example with contentOffset.X 0:
                // first.Left 10, last.Right 90, mouse X 30 gives firstValue 20 and lastValue 60,
                // so the caret goes to the selection start.
                if (firstRect.Y == lastRect.Y) // 首尾1行的情况
                {
                    double firstLeft = firstRect.Left + contentOffset.X;
                    double lastRight = lastRect.Right + contentOffset.X;
                    firstValue = Math.Abs(firstLeft - mousePoint.X);
                    lastValue = Math.Abs(lastRight - mousePoint.X);
                }
                else // 不是1行
                {
                    // On multi-row selections the mouse Y is compared with the vertical centres of
                    // the first and last rows, so the caret goes to the nearer row's end of the
                    // selection.
                    double firstCenterY = (firstRect.Top + firstRect.Bottom) / 2 + contentOffset.Y;
                    double lastCenterY = (lastRect.Top + lastRect.Bottom) / 2 + contentOffset.Y;
                    firstValue = Math.Abs(firstCenterY - mousePoint.Y);
                    lastValue = Math.Abs(lastCenterY - mousePoint.Y);
                }
                // A tie (equal distances) sends the caret to the end of the selection.
                if (firstValue < lastValue)
                {
                    // The point uses the vertical centre of the chosen rect so the later layout
                    // hit test resolves inside that row rather than on a row boundary.
                    editPoint = new Point(firstRect.Left + contentOffset.X, (firstRect.Top + firstRect.Bottom) / 2 + contentOffset.Y);
                }
                else
                {
                    editPoint = new Point(lastRect.Right + contentOffset.X, (lastRect.Top + lastRect.Bottom) / 2 + contentOffset.Y);
                }

                SetEditPosition(editPoint);
            }
            else
            {
                SetEditPosition(mousePoint);
            }
        }

        /// <summary>
        /// Returns false when the caret stayed put at a boundary, which MoveCaretWithDirection
        /// reports through CaretDontChangedWhileMove. Up and Down apply the new point inside
        /// getUpDownStartPoint, while Left and Right return the point, and it is applied here.
        /// </summary>
        internal bool MoveEditLocationTo(Direction direction)
        {
            bool canMove = true;
            if (direction == Direction.Up || direction == Direction.Down)
            {
                getUpDownStartPoint(direction, out canMove);
            }
            else
            {
                Point editPoint = getLeftRightStartPoint(direction, ref canMove);
                SetEditPoint(editPoint);
            }
            return canMove;
        }

        internal void SetEditPosition(Point startPoint)
        {
            Point opt = startPoint;
            // Negative coordinates, such as the (-1,-1) value from GetSelectionEditPosition, leave
            // the caret where it is.
            if (opt.X >= 0 && opt.Y >= 0)
            {
                // The absolute point is made content-relative before the layout hit test, and the
                // resulting place replaces _EditPlace entirely.
                _EditPlace = _formulaText.TextLayout.GetEditPlace(new Point(opt.X - contentOffset.X, opt.Y - contentOffset.Y));
                _EditPlace.LocationCount();
                UpdateEditPoint("SetEditPosition");
            }
        }

        /// <summary>
        /// 获取上下移动时光标的起始点
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        private void getUpDownStartPoint(Direction direction, out bool moved)
        {
            // moved stays false when there is no text, no line, or the caret is already on the
            // first line (Up) or the last line (Down).
            moved = false;
            if (_formulaText == null)
                return;
            if (_lines.Count == 0)
                return;

            int currentLineNum = _EditPlace.LineNum;
            if (direction == Direction.Up)
            {
                if (currentLineNum > 0)
                {
                    _EditPlace.LineNum--;
                    moved = true;
                }
            }
            else
            {
                if (currentLineNum < _lines.Count - 1)
                {
                    _EditPlace.LineNum++;
                    moved = true;
                }
            }
            if (moved)
            {
                // At this point _EditPlace.LineNum already names the target line. The old caret X,
                // made relative, lets GetOtherLineNearestPlace pick the place on that line closest
                // horizontally, and it returns a relative point that is then made absolute.
                Point point = GetRelativePoint(EditPosition);
                _formulaText.TextLayout.GetOtherLineNearestPlace(_EditPlace, CaretSize, point, out var newPoint);
                newPoint = GetAbsolutePoint(newPoint);
                SetEditPoint(newPoint);
            }
        }

        /// <summary>
        /// 绝对坐标转为相对编辑区左上角的坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private Point GetRelativePoint(Point point)
        {
            // Inverse of GetAbsolutePoint. With contentOffset (5,8), absolute (15,20) becomes
            // relative (10,12).
            return new Point(point.X - contentOffset.X, point.Y - contentOffset.Y);
        }
        /// <summary>
        /// 相对坐标转为绝对坐标
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private Point GetAbsolutePoint(Point point)
        {
            return new Point(point.X + contentOffset.X, point.Y + contentOffset.Y);
        }


        /// <summary>
        /// 移动光标    按方向键的时候
        /// </summary>
        /// <param name="direction"></param>
        private void MoveCaretWithDirection(Direction direction)
        {
            // Arrow keys are ignored until an edit place exists.
            if (_EditPlace == null)
            {
                return;
            }

            // With Shift held, ClearSelectionState receives false so the existing selection
            // survives and can be extended after the move. Without Shift, the selection is
            // cleared.
            bool isPressShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            ClearSelectionState(!isPressShift);

            // An embedded formula or table next to the caret in the move direction takes the
            // caret, instead of the caret moving through the text.
            if (FindSuggestedBlock(direction) is EditorBlock commonBlock)
            {
                ChangeActiveBlock(commonBlock.Editor);

                switch (direction)
                {
                    // Moving left enters a formula at its end and moving right enters at its
                    // start, so the caret appears on the side it came from. Tables choose their
                    // entry point from the direction themselves.
                    case Direction.Left:
                        if (commonBlock is FormulaBlock formulaBlock)
                        {
                            formulaBlock.Formula.MoveCaretToFormulaEndLocation();
                        }
                        else if (commonBlock is TableBlock tableBlock)
                        {
                            tableBlock.Table.MoveCaretToTable(direction);
                        }
                        break;
                    case Direction.Right:
                        if (commonBlock is FormulaBlock formulaBlock1)
                        {
                            formulaBlock1.Formula.MoveCaretToFormulaStartLocation();
                        }
                        else if (commonBlock is TableBlock tableBlock)
                        {
                            tableBlock.Table.MoveCaretToTable(direction);
                        }
                        break;
                    case Direction.Up:
                    case Direction.Down:
                        if (commonBlock is FormulaBlock formulaBlock2)
                        {
                            Point currentCaretPoint = Caret.Position;

                            ActiveVisual = formulaBlock2.Formula;
                            // Up or down into a formula keeps the caret's X where possible. Left
                            // of the formula goes to its start, and past Location.X + FormulaWidth
                            // goes to its end. Otherwise the X is kept and Y is set to the
                            // formula's vertical centre. Example: Location.X 100, width 50, caret
                            // X 170 moves the caret to the end.
                            if (currentCaretPoint.X < formulaBlock2.Formula.Location.X)
                            {
                                formulaBlock2.Formula.MoveCaretToFormulaStartLocation();
                            }
                            else if (currentCaretPoint.X > formulaBlock2.Formula.Location.X + formulaBlock2.Formula.FormulaWidth)
                            {
                                formulaBlock2.Formula.MoveCaretToFormulaEndLocation();
                            }
                            else
                            {
                                currentCaretPoint = new Point(currentCaretPoint.X, formulaBlock2.Formula.Location.Y + formulaBlock2.Formula.FormulaHeight / 2);
                                //只传start点
                                formulaBlock2.Formula.BeginEditWithLocation(currentCaretPoint);
                            }
                        }
                        else if (commonBlock is TableBlock tableBlock)
                        {
                            Point currentCaretPoint = Caret.Position;
                            tableBlock.Table.MoveCaretToTable(direction, currentCaretPoint);
                        }
                        break;
                }

                // Any entry into a formula, whatever the direction, refreshes that formula's caret
                // start index.
                if (commonBlock is FormulaBlock formulaBlock3)
                {
                    formulaBlock3.Formula.UpdateCaretStartIndex();
                }
            }
            else
            {
                //越边界模式处理 
                if (!MoveEditLocationTo(direction))
                {
                    CaretDontChangedWhileMove?.Invoke(direction);
                }
            }

            // Shift is checked again after the move. The selection is extended from MoveStartPoint
            // to the new caret point, which is the caret's vertical middle unless an active visual
            // supplies its own caret point. This happens only while editing.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                Point caretStartPoint = Caret.Position;
                Point caretEndPoint = new Point(caretStartPoint.X, caretStartPoint.Y + Caret.Height / 2);
                if (ActiveVisual != null)
                {
                    caretEndPoint = ActiveVisual.GetCaretPoint();
                }
                if (IsEdting)
                {
                    MixedSelectionWithPoint(MoveStartPoint, caretEndPoint);
                }
            }
            else
            {
                // Without Shift, the selection anchor is reset to the "no point" value and
                // association text is sent for the new position.
                MoveStartPoint = new Point(-1, -1);
                SendAssociate(GetAssosiateText());
            }

        }


        /// <summary>
        /// 光标向左
        /// </summary>
        /// <returns>光标左侧编辑区域是否有移动</returns>
        private bool MoveLeft()
        {
            // canMove turns false only when getLeftRightStartPoint hits a boundary. The point is
            // applied either way, and at a boundary it is just the current EditPosition.
            bool canMove = true;

            Point editPoint = getLeftRightStartPoint(Direction.Left, ref canMove);
            SetEditPoint(editPoint);
            return canMove;
        }

        /// <summary>
        /// 光标向右
        /// </summary>
        /// <returns>光标右侧编辑区域是否有移动</returns>
        private bool MoveRight()
        {
            bool canMove = true;

            Point editPoint = getLeftRightStartPoint(Direction.Right, ref canMove);
            SetEditPoint(editPoint);
            return canMove;
        }

        /// <summary>
        /// 获取左右方向光标的起始点
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        private Point getLeftRightStartPoint(Direction direction, ref bool moved)
        {
            // Without an edit place, the result is the content origin in absolute coordinates, and
            // the move is reported as not done.
            if (_EditPlace == null)
            {
                moved = false;
                return GetAbsolutePoint(new Point());
            }
            int lineNum = _EditPlace.LineNum;
            int indexAtLine = _EditPlace.IndexAtLine;
            if (direction == Direction.Left)
            {
                if (lineNum == 0 && indexAtLine == 0)
                {
                    moved = false;
                    return EditPosition;
                }
                // At the start of a line the caret goes to the end of the previous line. After an
                // explicit end-of-line mark, it lands at index Length. On a line without the mark,
                // it lands at Length-1; for example, a previous line of Length 5 gives index 4. If
                // that line's Length is 1 or less and it has no mark, the index stays 0.
                if (indexAtLine == 0)
                {
                    if (lineNum > 0)
                    {
                        if (_lines[lineNum - 1].EndofLineMark != null)
                            _EditPlace.IndexAtLine = _lines[lineNum - 1].Length;
                        else if (_lines[lineNum - 1].Length > 1)
                            _EditPlace.IndexAtLine = _lines[lineNum - 1].Length - 1;
                        _EditPlace.LineNum--;
                    }
                }
                else
                {
                    _EditPlace.IndexAtLine--;
                }
            }
            else
            {
                // Moving right is refused once the linear location of the edit place reaches the
                // length of m_originalText.
                if (_EditPlace.LocationCount() >= this.m_originalText.Length)
                {
                    moved = false;
                    return EditPosition;
                }

                // At the end of a line, a line ending in a mark continues at index 0 of the next
                // line. A line without a mark that is not the last continues at index 1 of the
                // next line. On the last line without a mark, nothing changes.
                if (indexAtLine == _lines[lineNum].Length)
                {
                    if (_lines[lineNum].EndofLineMark != null)
                    {
                        _EditPlace.LineNum++;
                        _EditPlace.IndexAtLine = 0;
                    }
                    else if (lineNum < _lines.Count - 1)
                    {
                        _EditPlace.LineNum++;
                        _EditPlace.IndexAtLine = 1;
                    }
                }
                else if (indexAtLine == _lines[lineNum].Length - 1)
                {
                    if (_lines[lineNum].EndofLineMark != null)
                    {
                        _EditPlace.IndexAtLine++;
                    }
                    else if (lineNum < _lines.Count - 1)
                    {
                        _EditPlace.LineNum++;
                        _EditPlace.IndexAtLine = 0;
                    }
                    else
                    {
                        _EditPlace.IndexAtLine++;
                    }
                }
                else
                {
                    _EditPlace.IndexAtLine++;
                }
            }

            // The point is computed from the already-updated _EditPlace and shifted by
            // contentOffset.
            return GetAbsoluteEditPoint(CaretSize, this);
        }


        /// <summary>
        /// 根据caret的位置获取caret的前景颜色
        /// </summary>
        /// <returns></returns>
        internal Color GetCaretForeground()
        {
            if (_EditPlace != null)
            {
                // Checks follow a fixed order (links first, then colour ranges, then CaretColor)
                // and use the first match in each list.
                int currentLocation = _EditPlace.LocationCount();
                //链接 
                if (LinkInfos != null && LinkInfos.FirstOrDefault(p => currentLocation > p.LinkRange.Location && currentLocation < p.LinkRange.End) != null)
                {
                    return Colors.Blue;
                }
                else if (FgColorInfos != null)
                {
                    // The colour range test is Location < location ≤ End, so the character just
                    // left of the caret decides the colour. With Range 10..15, locations 11 to 15
                    // take its colour. Links use strict bounds on both sides, so with a link
                    // 10..15 only locations 11 to 14 turn the caret blue.
                    FgColorInfo info = FgColorInfos.FirstOrDefault(p => currentLocation > p.Range.Location && !(currentLocation > p.Range.End));
                    if (info != null)
                    {
                        return info.FColor.BrushFromArgbStr().Color;
                    }
                }
            }
            return CaretColor;
        }
        /// <summary>
        /// 根据指定的背景颜色设置光标颜色。
        /// </summary>
        /// <param name="backgroundColor">指定的背景颜色值。</param>
        public void SetCaretByBackground(Color backgroundColor)
        {
            // Storing the resulting foreground as CaretColor makes it the fallback colour that
            // GetCaretForeground returns outside links and colour ranges.
            Caret.SetForeColorbyBackground(backgroundColor);
            CaretColor = Caret.ForeColor;
        }
        /// <summary>
        /// 判断光标右侧的文字是否是斜体
        /// </summary>
        /// <returns></returns>
        internal bool GetCaretItalic()
        {
            bool result = false;
            if (_EditPlace != null)
            {
                // Uses the same Location < location ≤ End test as the colour lookup, so the caret
                // leans when the character to its left lies in an Italic or Bold_Italic range.
                int currentLocation = _EditPlace.LocationCount();
                TextAttributeInfo info = TextAttributeInfos.FirstOrDefault(p => currentLocation > p.Range.Location && !(currentLocation > p.Range.End));
                if (info != null)
                {
                    CustomFontStyle style = info.FStyle;
                    result = style == CustomFontStyle.Italic || style == CustomFontStyle.Bold_Italic;
                }
            }
            return result;
        }

        public bool IsBlockInLocationExcludeFormula()
        {
            // Returns false only when the active visual is a Formula; it returns true with no
            // active visual or with another kind such as a table.
            bool result = true;

            if (ActiveVisual != null && ActiveVisual is Formula)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// 绝对位置的光标位置
        /// </summary>
        /// <returns></returns>
        private Point GetAbsoluteEditPoint(double caretSize, VisualTextEditor editor)
        {
            // The layout-relative caret point from the edit place is shifted by contentOffset to
            // give the absolute point.
            Point point = this._EditPlace.GetEditPoint(this.CaretSize, editor);
            return new Point(point.X + contentOffset.X, point.Y + contentOffset.Y);
        }

        public Point EditPosition
        {
            // Reads and writes Caret.Position directly, in absolute coordinates, so moving the
            // caret and changing EditPosition are the same thing.
            get { return Caret.Position; }
            protected set { Caret.Position = value; }
        }

        protected void UpdateEditPoint(string strFrom)
        {
            // When an active visual exists, the default point is left as is, because SetEditPoint
            // replaces it with the visual's own caret point.
            Point editPoint = new Point();
            if (ActiveVisual == null)
            {
                if (_EditPlace != null)
                    this.CaretSize = (int)_EditPlace.GetCaretHeight(this);
                Point rpoint = _EditPlace.GetEditPoint(this.CaretSize, this);
                editPoint = GetAbsolutePoint(rpoint);
            }
            SetEditPoint(editPoint);
        }
        private void SetEditPoint(Point editPoint)
        {
            // An active visual overrides both the passed point and the italic flag. Otherwise
            // italic comes from the text attributes and CaretSize from the edit place's caret
            // height, truncated to an int.
            if (ActiveVisual != null)
            {
                editPoint = ActiveVisual.GetCaretPoint();
                Caret.Italic = ActiveVisual.GetCaretItalic();
            }
            else
            {
                Caret.Italic = GetCaretItalic();
                if (_EditPlace != null)
                    this.CaretSize = (int)_EditPlace.GetCaretHeight(this);
            }
            // The position is set before the height, which SetCaretHeight may again take from the
            // active visual.
            EditPosition = editPoint;
            SetCaretHeight(this.CaretSize);
            // CaretPositionChanged is raised only while editing; outside edit mode the caret is
            // hidden even though its position and height were updated.
            if (IsEdting)
            {
                CaretPositionChanged?.Invoke();
            }
            else
            {
                Caret?.Hide();
            }
        }

        private void SetCaretHeight(double height)
        {
            // The active visual's caret height takes precedence over the text caret size passed
            // in.
            if (ActiveVisual != null)
            {
                height = ActiveVisual.GetCaretHeight();
            }
            Caret.Height = height;
        }

        /// <summary>
        /// 将光标移动到行首
        /// </summary>
        private void MoveCaretToLineStart()
        {
            bool isPressShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            ClearSelectionState(!isPressShift);

            // Only the index within the line changes; the caret stays on the same line, and a held
            // Shift keeps the current selection.
            _EditPlace.IndexAtLine = 0;
            UpdateEditPoint("MoveCaretToLineStart");
        }
        /// <summary>
        /// 将光标移动到行尾
        /// </summary>
        private void MoveCaretToLineEnd()
        {
            bool isPressShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            ClearSelectionState(!isPressShift);

            // The line number is range-checked before indexing _lines; if it is out of range the
            // index is left alone, and the point is still recomputed.
            if (_EditPlace.LineNum < _lines.Count)
            {
                _EditPlace.IndexAtLine = _lines[_EditPlace.LineNum].Length;
            }
            UpdateEditPoint("MoveCaretToLineEnd");
        }

        private BlockBase FindSuggestedBlock(Direction moveDirection)
        {
            int lineNum = _EditPlace.LineNum;
            int indexAtLine = _EditPlace.IndexAtLine;
            BlockBase result = null;
            // Returns null when there are no lines, the caret's line is outside the line list, or
            // the index is negative; the caller then moves within the text instead.
            if (_EditPlace.Lines.Count == 0)
            {
                return result;
            }
            if (lineNum < 0 || lineNum >= _EditPlace.Lines.Count)
            {
                return result;
            }
            if (indexAtLine < 0)
            {
                return result;
            }

            switch (moveDirection)
            {
                case Direction.Left:
                    result = FindSuggestedBlockWhenDirectionLeft();
                    break;
                case Direction.Right:
                    result = FindSuggestedBlockWhenDirectionRight();
                    break;
                case Direction.Up:
                case Direction.Down:
                    // Up and down search the adjacent line at the caret's X. Only EditorBlock
                    // results are kept, so a text block found there leaves the move to the plain
                    // text path.
                    BlockBase block = null;
                    Point point = this.Caret.Position;
                    block = FindSuggestedBlockWhenDirectionUpOrDown(moveDirection, point.X, out int indexAtLine1);

                    if (block is EditorBlock)
                    {
                        result = block;
                    }
                    break;
                default:
                    break;
            }

            return result;
        }

        private BlockBase FindSuggestedBlockWhenDirectionLeft()
        {
            BlockBase result = null;
            int lineNum = _EditPlace.LineNum;
            int indexAtLine = _EditPlace.IndexAtLine;
            // Builds a linear location by adding the Length of every earlier line plus its
            // end-of-line mark length, then the index minus one, which is the character just left
            // of the caret. Example: a previous line of Length 4 with a mark of length 1 and caret
            // index 2 gives 4 + 1 + 1 = 6.
            int location = 0;
            for (int i = 0; i < lineNum; i++)
            {
                GlyphRunLine line = _EditPlace.Lines[i];
                location += line.Length;
                if (line.EndofLineMark != null)
                {
                    location += line.EndofLineMark.Length;
                }
            }
            location += indexAtLine - 1;
            for (int i = 0; i < _EditPlace.Lines.Count; i++)//分行处理 
            {
                // The match uses the half-open span [Location, Location+Length). Every line's
                // blocks are searched, and the first hit wins.
                BlockBase rst = _EditPlace.Lines[i].Blocks.FirstOrDefault(p => location >= p.Location && location < p.Location + p.Length);
                if (rst != null)
                {
                    result = rst;
                    break;
                }
            }
            return result;
        }

        private BlockBase FindSuggestedBlockWhenDirectionRight()
        {
            if (_EditPlace == null)
            {
                return null;
            }
            BlockBase result = null;
            int lineNum = _EditPlace.LineNum;
            int indexAtLine = _EditPlace.IndexAtLine;
            int location = 0;
            for (int i = 0; i < lineNum; i++)
            {
                GlyphRunLine line = _EditPlace.Lines[i];
                location += line.Length;
                if (line.EndofLineMark != null)
                {
                    location += line.EndofLineMark.Length;
                }
            }
            // Here the location is index plus one and the span is (Location, Location+Length].
            // Example: a one-character block at 6 is found moving right from caret location 6
            // (test location 7), and moving left from location 7 (test location 6).
            location += indexAtLine + 1;

            for (int i = 0; i < _EditPlace.Lines.Count; i++)//分行处理 
            {
                BlockBase rst = _EditPlace.Lines[i].Blocks.FirstOrDefault(p => location > p.Location && location <= p.Location + p.Length);
                if (rst != null)
                {
                    result = rst;
                    break;
                }
            }
            return result;
        }

        private BlockBase FindSuggestedBlockWhenDirectionUpOrDown(Direction moveDirection, double pointX, out int indexAtLine)
        {
            BlockBase result = null;
            indexAtLine = 0;
            // Only X matters; it is made content-relative, and the Y of 0 is ignored.
            Point point = GetRelativePoint(new Point(pointX, 0));
            if (_EditPlace == null)
            {
                return result;
            }

            int lineNum = _EditPlace.LineNum;
            if (moveDirection == Direction.Up)
            {
                lineNum--;
            }
            else if (moveDirection == Direction.Down)
            {
                lineNum++;
            }
            // The adjacent line must exist; there is no block above the first line or below the
            // last.
            if (lineNum < 0 || lineNum >= _EditPlace.Lines.Count)
            {
                return result;
            }

            result = FindBlockBaseByLineNumAndLocationX(lineNum, point.X, out indexAtLine);
            return result;
        }

        /// <summary>
        /// 根据行数，判断该行所有的block中最接近x位置的block
        /// 在该block向前或者向后移动indexAtLine次
        /// </summary>
        /// <param name="lineNum"></param>
        /// <param name="pointX"></param>
        /// <param name="indexAtLine"></param>
        /// <returns></returns>
        public BlockBase FindBlockBaseByLineNumAndLocationX(int lineNum, double pointX, out int indexAtLine)
        {
            // Returns null without a place or lines, for negative X or line number, for a line
            // with no blocks, or for X exactly 0.
            BlockBase result = null;
            indexAtLine = 0;
            if (_EditPlace == null)
            {
                return null;
            }
            if (_EditPlace.Lines.Count == 0)
            {
                return null;
            }
            if (pointX < 0)
            {
                return null;
            }
            if (lineNum < 0)
            {
                return null;
            }
            GlyphRunLine line = _EditPlace.Lines[lineNum];
            List<BlockBase> blocks = line.Blocks;
            if (blocks.Count == 0 || pointX == 0)
            {
                return result;
            }
            // indexLoan is the line's starting location in the text, and curX starts at the line's
            // left X. Both are walked forward block by block.
            int indexLoan = line.Location;
            double curX = line.X;//当前块左边X的相对坐标
            // An X at or left of the line start gives the first block with index 0. An X at or
            // past the line's right edge gives the last block with index equal to the line Length.
            if (pointX <= curX)
            {
                BlockBase block = blocks[0];
                return block;

            }
            if (pointX >= curX + line.Width)
            {
                indexAtLine = line.Length;
                return blocks.Last();

            }

            // Blocks are walked left to right, adding up widths: text blocks one character at a
            // time via m_advanceWidths, formulas and tables as one unit each using Width.
            // indexAtLine counts units passed, including the hit one. Bounds are inclusive, so an
            // X on a shared edge picks the earlier unit. Example: line.X 0, characters of width
            // 10, X 25 hits the third character with indexAtLine 3. If nothing is hit, the last
            // visited block is returned.
            for (int j = 0; j < blocks.Count; j++)
            {
                BlockBase block = blocks[j];
                if (block is TextBlock textBlock)
                {
                    int begLoc = textBlock.Range.Location;
                    int endLoc = textBlock.Range.End;
                    //按每个字符进行处理 
                    for (int k = 0; k < textBlock.Length; k++)
                    {
                        if (indexAtLine + indexLoan >= begLoc && indexAtLine <= endLoc)
                        {
                            int charIndex = indexAtLine + indexLoan - begLoc;
                            double tempWidth = textBlock.m_advanceWidths[charIndex];
                            double midLeftX = curX;
                            double midRightX = curX + tempWidth;
                            indexAtLine++;
                            if (pointX >= midLeftX && pointX <= midRightX)
                            {
                                return textBlock;
                            }
                            result = textBlock;
                            curX += tempWidth;
                        }
                    }
                }
                else if (block is FormulaBlock formulaBlock)
                {
                    double midLeftX = curX;
                    double midRightX = curX + formulaBlock.Width;
                    indexAtLine++;
                    if (pointX >= midLeftX && pointX <= midRightX)
                    {
                        return formulaBlock;
                    }
                    result = formulaBlock;
                    curX += formulaBlock.Width;
                }
                else if (block is TableBlock tableBlock)
                {
                    double midLeftX = curX;
                    double midRightX = curX + tableBlock.Width;
                    indexAtLine++;
                    if (pointX >= midLeftX && pointX <= midRightX)
                    {
                        return tableBlock;
                    }
                    result = tableBlock;
                    curX += tableBlock.Width;
                }
            }

            return result;
        }

        public int FindLineNumOfLocation(Point pt)
        {
            int result = 0;

            if (pt.Y == contentOffset.Y)
            {
                return result;
            }

            double lastY = contentOffset.Y;
            double curY = contentOffset.Y;
            for (int i = 0; i < _EditPlace.Lines.Count; i++)
            {
                GlyphRunLine line = _EditPlace.Lines[i];
                curY += line.Height;
                if (pt.Y > lastY && pt.Y <= curY)
                {
                    result = i;
                    break;
                }
                lastY += line.Height;
            }

            return result;
        }

        public BlockBase FindBlockBaseByLocation(Point pt, out int lineNum, out int indexAtLine)
        {
            indexAtLine = 0;
            // The line comes from the absolute Y, and the X is made relative before the per-line
            // search.
            lineNum = FindLineNumOfLocation(pt);
            Point relativeLocation = GetRelativePoint(pt);
            return FindBlockBaseByLineNumAndLocationX(lineNum, relativeLocation.X, out indexAtLine);
        }

        public Direction GetSelectDirection(int startMoveLineNum, int currentMoveLineNum, Point pt)
        {
            // Earlier lines mean Left and later lines mean Right. On the same line the X is
            // compared with MoveStartPoint, and an equal X counts as Right.
            Direction result = Direction.Right;
            if (currentMoveLineNum < startMoveLineNum)
            {
                result = Direction.Left;
            }
            else if (currentMoveLineNum == startMoveLineNum)
            {
                if (pt.X >= MoveStartPoint.X)
                {
                    result = Direction.Right;
                }
                else
                {
                    result = Direction.Left;
                }
            }
            return result;
        }

        public Point GetFormulaBlockStartLocation(FormulaBlock formulaBlock, Direction direction)
        {
            Point result = new Point();
            if (_EditPlace == null)
            {
                return result;
            }

            // lineTop adds up the heights of the lines before the formula's line. If that line is
            // not found, lineTop ends as the total height of all lines.
            double lineTop = 0;
            double x = formulaBlock.X;
            for (int i = 0; i < _EditPlace.Lines.Count; i++)
            {
                GlyphRunLine line = _EditPlace.Lines[i];
                if (formulaBlock.Line == line)
                {
                    break;
                }
                lineTop += line.Height;
            }
            // For Left the point is the formula's right edge (X plus Width), otherwise its left
            // edge. Y is the top of the line, not its centre.
            if (direction == Direction.Left)
            {
                x += formulaBlock.Width;
            }
            result = new Point(x, lineTop);
            result = GetAbsolutePoint(result);
            return result;
        }

        private void SetAllFormulasAndTablesToNoneCoverType()
        {
            // The selected-formula and selected-table lists are replaced with empty ones, and
            // every cover is set to None. Each list is reset only when at least one formula or
            // table exists.
            if (this.Formulas.Count > 0)
            {
                this._SelectedFormulas = new List<FormulaBlock>();
                this.Formulas.ForEach(delegate (FormulaBlock formulaBlock)
                {
                    formulaBlock.Formula.SelectCoverType = SelectCoverType.None;
                });
            }
            if (this.Tables.Count > 0)
            {
                this._SelectedTables = new List<TableBlock>();
                this.Tables.ForEach(delegate (TableBlock table)
                {
                    table.Table.SelectCoverType = SelectCoverType.None;
                });
            }
        }
        #endregion
    }
}
