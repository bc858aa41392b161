/*
 * Routes mouse, keyboard, text and IME input for an editor whose content mixes text with embedded
 * formulas and tables, and builds its context menu and clipboard actions. A left press records the
 * drag anchor (MoveStartPoint, moveStartBlock, moveStartLineNum). A pressed mouse move then
 * extends the selection through MixedSelectionWithPoint, and the release places the caret and
 * raises the selection callbacks. Key, text and IME events go to ActiveVisual whenever one is set;
 * otherwise the editor handles them itself. The IME handlers share IMEStart,
 * m_insertLocationBeforeIME, m_currentEditorInfo and imeInputText, so start, composition and end
 * calls must arrive in that order.
 */
using ELLEDEX.Business;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Tracker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;
using Separator = System.Windows.Controls.Separator;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 思维导图使用的文本编辑器
    /// </summary>
    public partial class VisualTextEditor : EditorInnerVisual
    {
        #region 要改

        /// <summary>
        /// Block under the point where the current mouse or Shift selection began.
        /// MixedSelectionWithPoint compares it with the block under the pointer to tell whether the
        /// drag is still inside the formula it started in.
        /// </summary>
        private BlockBase moveStartBlock
        {
            get
            {
                return _moveStartBlock;
            }
            set
            {
                if (_moveStartBlock != value)
                {
                    _moveStartBlock = value;
                }
            }
        }

        /// <summary>
        /// While true, OnMouseMove returns before any selection work, so a drag in progress never
        /// changes the text selection.
        /// </summary>
        public bool Isdragging { get; set; } = false;

        #endregion

        #region 代码
        /// <summary>
        /// 思维导图上编辑组件的鼠标事件
        /// </summary>
        public void OnMouseDown(MouseButtonEventArgs e)
        {

        }
        
        /// <summary>
        /// Extends the selection from MoveStartPoint to pt. It also keeps formula activation in
        /// step with the pointer: it deactivates a formula the pointer has left, activates one it
        /// has entered, and selects a whole table when the table reports full coverage.
        /// </summary>
        private void MixedSelectionWithPoint(Point pt)
        {
            // The plain text selection between the anchor and pt is computed first; the steps
            // below only adjust formula and table state on top of it.
            GetSelection(MoveStartPoint, pt);
            int blockAtLine;
            int indexAtBlock;
            BlockBase tempBase = FindBlockBaseByLocation(pt, out blockAtLine, out indexAtBlock);
            
            // The direction is derived from the anchor line, the current line and the point. It is
            // used both to close the formula that was left and to choose the edge from which a
            // newly entered formula starts its selection.
            Direction selectDirection = GetSelectDirection(moveStartLineNum,blockAtLine,pt);
            if (tempBase is FormulaBlock)
            {
                // 如果真正的活动区域不是当前公式
                if (ActiveVisual is Formula && ActiveVisual != (tempBase as FormulaBlock).Formula)
                {
                    //如果原始公式处于编辑状态,那么将原始公式设置为非编辑状态
                    InactiveFormula(pt, selectDirection);
                }

                //将鼠标按下的活动区域设置为鼠标的活动区域
                if (ActiveVisual == null)
                {
                    // The hit uses X relative to the content and must lie strictly inside the
                    // formula. Example: formula X=100, Width=40, contentOffset.X=10; pt.X=120
                    // gives hitX=110, which activates it, while pt.X=150 gives 140, which does
                    // not.
                    double hitX = pt.X - contentOffset.X;
                    //公式的命中,x坐标会有根据原始坐标系统有固定偏移量
                    if (hitX < (tempBase as FormulaBlock).X + (tempBase as FormulaBlock).Width && hitX > (tempBase as FormulaBlock).X)
                    {
                        //设置为非编辑状态,获得一个无光标选中状态,方便后续进行处理
                        (tempBase as FormulaBlock).Formula.Active(isEdting: false, isCursorLocationZero : false);
                        ActiveVisual = (tempBase as FormulaBlock).Formula;
                    }
                }

                Formula curActiveFormula = ActiveVisual as Formula;

                
                if (curActiveFormula != null)
                {

                    // Keeps the caret flag on, so the active formula draws its inner selection.
                    curActiveFormula.HasCaret = true;

                    //如果鼠标没有执行公式移动,那么在公式内部同步选中
                    if (tempBase != moveStartBlock)
                    {
                        // The pointer entered this formula from another block, so its inner
                        // selection is built from the edge given by selectDirection up to pt. The
                        // else branch covers a drag that began in this same formula, which then
                        // handles the move on its own.
                        Point point = GetFormulaBlockStartLocation(tempBase as FormulaBlock, selectDirection);
                        curActiveFormula.OnMouseMoveWithDirection(selectDirection, point, pt);
                        curActiveFormula.Render();
                    }
                    else
                    {
                        (tempBase as FormulaBlock).Formula.OnMouseMove(pt);
                        ActiveVisual = (tempBase as FormulaBlock).Formula;
                        ActiveVisual.Render();
                    }

                }
            }
            else
            {             
                if (ActiveVisual is Formula)
                {
                    //如果原始公式处于编辑状态,那么将原始公式设置为非编辑状态
                    InactiveFormula(pt, selectDirection);
                }
                // Outside any formula, the edit point is refreshed only when the pointer is over
                // plain text.
                if (tempBase is TextBlock)
                {
                    UpdateEditPoint("MixedSelectionWithPoint");
                }
            }

            // Once a table reports that the selection covers all of it, block activation is
            // cleared and every cell is selected, so the table is treated as one unit of the text
            // selection.
            VisualTable vt = ActiveVisual as VisualTable;
            if (vt != null)
            {
                if (vt.SelectCoverType == SelectCoverType.All)
                {
                    ChangeActiveBlock(null, Direction.None, true);
                    vt.SelectAll();
                }
            }

            RenderSelection();

            // With no active visual, the caret position is recalculated from the selection
            // rectangles just rendered.
            if (ActiveVisual == null)
            {
                Point p;
                GetSelectionEditPosition(pt, _SelectionRects, out p);
            }
        }

        /// <summary>
        /// 双击选中单词
        /// </summary> 
        private void SelectCharacter()
        {
            //确定选中区域
            int textLine = _EditPlace.LineNum;
            // Returns when no lines have been laid out yet, because indexing a line below would
            // fail.
            if (_formulaText.TextLayout.GlyphRunLines == null || _formulaText.TextLayout.GlyphRunLines.Count == 0)
            {
                return;
            }

            // The caret's line number indexes the laid-out lines directly.
            GlyphRunLine glyphLine = _formulaText.TextLayout.GlyphRunLines[textLine];

            //按字符选
            var atomRange = GetWordRangeAtCaret(glyphLine);
            // The word range is relative to its line, so the line's start is added. Example: a
            // line starting at 20 with a word at 3 of length 4 gives Range(23, 4).
            Range finalRange = new Range((int)(glyphLine.Location + atomRange.Location), atomRange.Length);
            // A word range that touches a formula or a table selects nothing, so a double-click
            // never splits an embedded block.
            if (IsContainFormula(finalRange))
            {
                return;
            }
            if (IsContainTable(finalRange))
            {
                return;
            }

            SelectByRange(finalRange);
        }

        /// <summary>
        /// 清理能进选中位置计算的公式对象中的选中内容
        /// </summary>
        private void ClearFormulaCaretSelectionInfo()
        {
            // Called on a click without Shift, so that no formula keeps a selection start from an
            // earlier drag that a later selection could extend.
            if (Formulas != null && Formulas.Count > 0)
            {
                foreach (FormulaBlock fb in Formulas)
                {
                    fb.Formula.ClearSelectionStartInfo();
                }
            }
        }


        /// <summary>
        /// 此处作用的对象是键盘输入和IME输入，如果平台不支持数字字母对应的中文全角输入，那么就可以使用ToDBCOperator对字母和数字进行转换
        /// </summary>
        /// <param name="inputText"></param>
        private void FormateInputText(string inputText)
        {
            //插入文本时将指数前数字或者字母转换成全角
            if (!FormulaConfiger.GetInstance().FormulaMode || !FormulaProgressEnable || string.IsNullOrEmpty(inputText))
            {
                // The result is written to imeInputText rather than returned; callers read that
                // field after the call. Here the text is passed through unchanged.
                imeInputText = inputText;
                return;
            }
            
            // Defaults to 0 when there is no edit place, so the check looks at the start of the
            // content.
            int insertLocation = 0;
            if (_EditPlace != null)
            {
                insertLocation = _EditPlace.LocationCount();
            }      
            // Conversion to full width applies only when digits or letters precede the insertion
            // point.
            var inputChars= GetNumOrLetterRangeBeforeInsertLocation(insertLocation);
            if(inputChars.Length>0)
            {
                inputText = CharacterUtil.ToDBCOperator(inputText);
            }
            imeInputText = inputText;
        }

        public void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (Container == null)
            {
                return;
            }
            // Re-enables caret placement on mouse up; GetContextMenu can turn it off.
            m_SetEditAllow = true;
            ClearSelectionState();
            bool shiftPress = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            if (!shiftPress)
            {
                ClearFormulaCaretSelectionInfo();
            }

            Point point = e.GetPosition(Container);

            // A single click hit-tests for a table or an owned formula and activates it, or
            // activates nothing. A double click selects a word. Higher click counts do no hit
            // test.
            switch (e.ClickCount)
            {
                case 1:

                    // Reset so that a click on neither a table nor a formula passes null and
                    // deactivates the current block.
                    m_hitTestVisual = null;
                    VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(singleClickCallback), new PointHitTestParameters(point));
                    ChangeActiveBlock(m_hitTestVisual);
                    break;
                case 2:
                    VisualTreeHelper.HitTest(this, null, new HitTestResultCallback(doubleClickCallback), new PointHitTestParameters(point));
                    break;
            }
            if (ActiveVisual != null)
            {
                ActiveVisual.OnMouseLeftButtonDown(Container, e);
            }

            /*ActiveVisual处理完成之后开始执行*/
            bool isShiftPress = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            // Shift is read again after the active visual has handled the press. With Shift held,
            // the selection grows from the existing anchor; otherwise this point becomes the new
            // anchor for a later drag.
            if (isShiftPress)
            {
                MixedSelectionWithPoint(MoveStartPoint, point);
            }
            else
            {
                MoveStartPoint = point;
                int indexAtLine;
                BlockBase tempBase = FindBlockBaseByLocation(point, out moveStartLineNum, out indexAtLine);
                moveStartBlock = tempBase;
            }
        }

        /// <summary>
        /// 鼠标移动事件
        /// </summary>
        public void OnMouseMove(MouseEventArgs e, bool editing)
        {
            if (Container == null)
            {
                return;
            }
            Point point = e.GetPosition(Container);
            bool tableOnEdting = false;
            // Each table gets the move until one contains the point; tables after it get no event.
            // Only the tables visited can set tableOnEdting.
            foreach (TableBlock table in Tables)
            {
                table.Table.OnMouseMove(e);
                if (!tableOnEdting && table.Table.ActiveCell != null && table.Table.ActiveCell.OnEditing)
                {
                    tableOnEdting = true;
                }
                var tableRect = new Rect(table.Table.Location, table.Table.Size);
                if (tableRect.Contains(point))
                {
                    break;
                }
            }

            //鼠标移出范围处理
            if (!AllowMouseOutside)
            {
                // The valid area is the editor shrunk on both sides by the content inset. Example:
                // contentOffset (15,10), Location (10,5), Size 200x100 gives a rect at (15,10) of
                // size 190x90.
                double offsetX = this.contentOffset.X - this.Location.X;
                double offsetY = this.contentOffset.Y - this.Location.Y;
                var validRect = new Rect(this.contentOffset.X, this.contentOffset.Y,
                    Math.Max(this.Size.Width - offsetX * 2, 0),
                    Math.Max(this.Size.Height - offsetY * 2, 0));
                if (!validRect.Contains(point))
                {
                    return;
                }
            }

            // While a table cell is being edited or a drag is active, the text selection is left
            // alone.
            if (Isdragging || tableOnEdting)
            {
                return;
            }

            if (editing)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // (-1,-1) means no anchor, the value OnKeyDown sets when Shift is not held.
                    // The first pressed move then only records the anchor.
                    if (MoveStartPoint.Equals(new Point(-1, -1)))
                    {
                        int lineAtBlock;
                        int indexAtBlock;
                        BlockBase tempBase = FindBlockBaseByLocation(point, out lineAtBlock, out indexAtBlock);
                        MoveStartPoint = point;
                        moveStartBlock = tempBase;
                        moveStartLineNum = lineAtBlock;
                    }
                    else
                    {
                        Rect moveRect = new Rect(MoveStartPoint, point);
                        Vector movement = point - MoveStartPoint;
                        // Moves under 5 units on both axes are ignored to avoid jitter selections.
                        // Example: a move of (3,4) is ignored; (6,0) selects.
                        const double MIN_MOVEMENT_SZIE = 5;
                        if (Math.Abs(movement.X) < MIN_MOVEMENT_SZIE && Math.Abs(movement.Y) < MIN_MOVEMENT_SZIE)
                        {
                            return;
                        }
                        if (moveRect.Width > 0 || moveRect.Height > 0)
                        {
                            MixedSelectionWithPoint(point);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 鼠标没有按下时鼠标移动所做的处理
        /// </summary>
        public LinkInfo OnMouseMoveWithoutPress(Point pt, out Rect editorRect)
        {
            // Link rectangles are checked first. The first link containing the point is returned
            // with the editor's bounds in editorRect. Otherwise a table under the point decides,
            // and if neither applies the result is null with Rect.Empty.
            editorRect = Rect.Empty;
            if(LinkInfos!=null)
            {
                Point point = new Point(pt.X, pt.Y);
                foreach (LinkInfo linkInfo in LinkInfos)
                {
                    foreach (Rect rc in linkInfo.LinkRects)
                    {
                        if(rc.Contains(point))
                        {
                            editorRect = new Rect(Location, Size);
                            return linkInfo;
                        }
                    }
                }
            }     
            if(Tables!=null)
            {
                foreach(TableBlock table in Tables)
                {
                    Rect rc = new Rect(table.Table.Location, table.Table.Size);
                    if (rc.Contains(pt))
                    {
                        return table.Table.IdentityLinkInfoAtPoint(pt, out editorRect);
                    }
                }
            }

            return null;
        }

        public void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (DebugEvent)
            {
                System.Diagnostics.Debug.WriteLine(this.GetType() + ": onMouseLeftButtonUp");
                System.Diagnostics.Debug.WriteLine("e.handle: " + e.Handled);
            }
            // An active table gets the release first, so it can finish its own cell selection.
            VisualTable table = ActiveVisual as VisualTable;
            if (table != null)
            {
                table.OnMouseLeftButtonUp(e);
            }
            // Restores a collapsed caret to its configured size before it is positioned.
            if (Caret.Height == 0)
            {
                SetCaretHeight(CaretSize);
            }
            // When a context menu was opened with no active visual, the release leaves the caret
            // where it is.
            if (!m_SetEditAllow)
            {
                return;
            }
            Point pt = e.GetPosition(Container);
            // Releases at negative coordinates skip caret placement. With a selection, the caret
            // is placed relative to the selection rectangles; without one, directly at the point.
            if (pt.X >= 0 && pt.Y >= 0)
            {
                if (_SelectionRects != null && _SelectionRects.Count > 0)
                {
                    Point resultPoint;
                    GetSelectionEditPosition(pt, _SelectionRects, out resultPoint);
                }
                else if (_SelectionRects == null || _SelectionRects.Count == 0)
                {
                    SetEditPosition(pt);
                }
            }
            // These locals hide the Location and Size properties; they describe the caret as a
            // zero-width rectangle with the caret's height.
            Point Location = GetCaretPosition();
            Size Size = new Size(0, GetCaretHeight());
            // With an active table, only the active cell's editor callback is raised, and the
            // editor's own callbacks are skipped.
            VisualTable visualTable = ActiveVisual as VisualTable;
            if(visualTable!=null)
            {
                VisualTableCell cell = visualTable.ActiveCell;
                if(cell != null)
                {
                    if (cell.Editor.OnCellContentSelectChanged != null)
                    {
                        cell.Editor.OnCellContentSelectChanged(this, Location, Size, _SelectedRange);
                    }
                }
                return;
            }
            if (OnContentSelected != null)
            {
                OnContentSelected(this, Location, Size, _SelectedRange);
            }
            if (OnCellContentSelectChanged != null)
            {
                OnCellContentSelectChanged(this, Location, Size, _SelectedRange);
            }
        }

        private HitTestResultBehavior singleClickCallback(HitTestResult result)
        {
            DependencyObject visualHit = result.VisualHit;
            // Any table stops the hit test. A formula stops it only if this editor contains it;
            // anything else lets the test continue, leaving m_hitTestVisual null.
            if ((visualHit as VisualTable) != null)
            {
                m_hitTestVisual = (visualHit as VisualTable);
                return HitTestResultBehavior.Stop;
            }
            Formula visualFormula = visualHit as Formula;
            if ((visualFormula != null) && ContainFormula(visualFormula))
            {
                m_hitTestVisual = visualFormula;
                return HitTestResultBehavior.Stop;
            }
            return HitTestResultBehavior.Continue;
        }

        private HitTestResultBehavior doubleClickCallback(HitTestResult result)
        {
            DependencyObject visualHit = result.VisualHit;
            Formula formula = visualHit as Formula;
            if (formula == null)
            {
                // The caret is skipped so that the visual under it is examined. Any other
                // non-formula hit places the caret at the mouse and selects the word there. A
                // formula hit stops without action, leaving it to the active visual.
                if ((visualHit as VisualCaret) != null)
                {
                    return HitTestResultBehavior.Continue;
                }
                Point pt = Mouse.GetPosition(Container);
                SetEditPosition(pt);
                //确定单词
                SelectCharacter();
            }
            return HitTestResultBehavior.Stop;
        }

        public void OnKeyUp(KeyEventArgs e)
        {
            if (DebugEvent)
            {
                System.Diagnostics.Debug.WriteLine(this.GetType() + ": OnKeyUp");
                System.Diagnostics.Debug.WriteLine("e.handle: " + e.Handled);
            }
        }

        public void OnKeyDown(KeyEventArgs e)
        {
            // Already handled keys are ignored completely, including the anchor reset below.
            if(e.Handled)
            {
                //如果已经被处理,那么就跳过
                return;
            }
            if (DebugEvent)
            {
                System.Diagnostics.Debug.WriteLine(this.GetType() + ": OnKeyDown");
                System.Diagnostics.Debug.WriteLine("e.handle: " + e.Handled);
            }


            // Without Shift the anchor is reset to the (-1,-1) sentinel, so the next Shift key
            // press starts a fresh anchor at the caret.
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
            }
            else
            {
                MoveStartPoint = new Point(-1, -1);
            }
            

            // Enter always returns from this block. Ctrl+Enter breaks the line unless the node is
            // MultiLine. Plain Enter in a Title node goes to the active visual with true. In other
            // non-MultiLine nodes it goes to the active visual with false, or ends editing when
            // none is active.
            if ((e.Key == Key.Enter) || (e.Key == Key.Return))
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (AssociateNodeType != MMNodeType.MultiLine)
                    {
                        BreakLine();
                    }
                }
                else
                {
                    // 标题节点编辑时不使用Formula通用回车功能
                    if(AssociateNodeType == MMNodeType.Title)
                    {
                        if(ActiveVisual != null)
                        {
                            ActiveVisual.BreakLine(true);
                            e.Handled = true;
                            return;
                        }
                    }
                    else if (AssociateNodeType != MMNodeType.MultiLine)
                    {
                        if (ActiveVisual != null)
                        {
                            e.Handled = true;
                            ActiveVisual.BreakLine(false);
                            return;
                        }
                        else
                        {
                            e.Handled = true;
                            TrackManager.Instance.RecordEnterToExit(this.GetType().Name);
                            EndEditing?.Invoke();
                            ELLEDEX.IncidentReporting.SelfBuiltWarehouseDataUpload.NodeEditDataUpload("结束编辑", "回车键");
                        }
                    }
                }
                return;
            }
            
            // With Shift held, the anchor comes from the active visual's caret, and for a formula
            // the start block is its atom. Formulas pass Ctrl+C, Ctrl+X and Backspace on to the
            // editor-level handling below. Every other key goes to the active visual, and so does
            // every key for a non-formula visual.
            if (ActiveVisual != null)
            {
                //公式内部关于鼠标选中部分的控制，以MoveStartPoint赋值来控制，如果赋值则必然进行公式内部选中梳理
                //在公式外部使用VisualCaret的作为选中处理，不用公式内部的控制
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    //如果鼠标拖动初始化，那么设置拖动的点
                    if (MoveStartPoint.Equals(new Point(-1, -1)))
                    {
                        MoveStartPoint = ActiveVisual.GetCaretPoint();

                        Formula formulaActiveVisual = ActiveVisual as Formula;

                        if (formulaActiveVisual != null)
                        {
                            moveStartBlock = GetFormulaAtom(formulaActiveVisual);
                        }
                    }
                }

                if (ActiveVisual is Formula)
                {
                    if (((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
                        (e.Key == Key.C || e.Key == Key.X)) || e.Key == Key.Back)
                    {
                        // should be processed with editor level's procedure
                    }
                    else
                    {
                        ActiveVisual.PreviewKeyDownAction(e);
                        return;// after true means should be not continue executing
                    }
                }
                else
                {
                    ActiveVisual.PreviewKeyDownAction(e);
                    return;// after true means should be not continue executing
                }
            }

            // Hotkeys taken by the associate form win over the editor's own shortcuts.
            if (SendHotKeyToAssociateForm(e))
            {
                e.Handled = true;
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                switch (e.Key)
                {

                    case Key.D1:
                        // Ctrl+1 switches to formula mode, then inserts an empty formula as one
                        // undoable step.
                        ChangeFormulaMode(true);
                        LatexInfo fi = new LatexInfo();
                        InsertFormulaWithUndo(fi);
                        break;
                    case Key.C:
                        Copy();
                        break;
                    case Key.V:
                        Paste();
                        // After pasting, the associate text is refreshed from the new content.
                        SendAssociate(GetAssosiateText());
                        break;
                    case Key.X:
                        Cut();
                        break;
                    case Key.Y:
                        Redo();
                        // Only undo and redo mark the event handled; the other shortcuts let it
                        // keep routing.
                        e.Handled = true;
                        break;
                    case Key.Z:
                        Undo();
                        e.Handled = true;
                        break;
                    case Key.A:
                        SelectAll(false);
                        break;
                    case Key.Enter:
                        {
                            if (AssociateNodeType != MMNodeType.Title)
                            {
                                BreakLine();

                                TrackManager.Instance.RecordEnterToExit(this.GetType().Name);

                            }
                        }
                        break;
                    case Key.Tab:
                        if (AllowInsertTableData)
                        {
                            InsertTableWithRevert();
                        }
                        break;
                }

            }
            else
            {
                // Keys without Ctrl are handled only while editing.
                if (!IsEdting)
                {
                    return;
                }
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    //如果鼠标拖动初始化，那么设置拖动的点
                    if (MoveStartPoint.Equals(new Point(-1, -1)))
                    {
                        // The Shift anchor starts at the caret, the same role MoveStartPoint plays
                        // for mouse drags.
                        MoveStartPoint = Caret.Position;
                        int index;
                        int countAtLine;
                        BlockBase tempBase = FindBlockBaseByLocation(MoveStartPoint, out index, out countAtLine);
                        moveStartBlock = tempBase;
                    }
                }
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    MoveCaretWithDirection(Direction.Up);
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    MoveCaretWithDirection(Direction.Down);
                }
                else if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    MoveCaretWithDirection(Direction.Left);
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    MoveCaretWithDirection(Direction.Right);
                }
                else if (e.Key == Key.Back)
                {
                    e.Handled = true;
                    Backward();
                }
                else if (e.Key == Key.Home)
                {
                    e.Handled = true;
                    // Home and End also refresh the associate text after the caret moves.
                    MoveCaretToLineStart();
                    SendAssociate(GetAssosiateText());
                }
                else if (e.Key == Key.End)
                {
                    e.Handled = true;
                    MoveCaretToLineEnd();
                    SendAssociate(GetAssosiateText());
                }
                else if (e.Key == Key.Enter || e.Key == Key.Return)
                {
                    EndEditing?.Invoke();
                    Container.CreateNode();
                }
                else if (e.Key == Key.Tab)
                {
                    EndEditing?.Invoke();
                    Container.CreateNode();
                }
                //退出公式模式
                else if (e.Key == Key.Escape)
                {
                    // Escape leaves formula mode and marks the key handled.
                    ChangeFormulaMode(false);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 响应OnTextInput事件
        /// </summary>
        /// <param name="e"></param>
        public void OnTextInput(TextCompositionEventArgs e)
        {
            // An active formula or table takes the text. Otherwise the text is inserted at the
            // caret unless Escape or Backspace is held.
            if (ActiveVisual != null)
            {
                ActiveVisual.OnTextInput(e);
                return;
            }

            if (!Keyboard.IsKeyDown(Key.Escape) && !Keyboard.IsKeyDown(Key.Back))
            {
                if (!string.IsNullOrEmpty(e.Text))
                {
                    string input = e.Text;
                    // FormateInputText leaves the possibly converted text in imeInputText. It is
                    // inserted from there and then cleared, so no stale text reaches the IME path.
                    FormateInputText(input);
                    InsertTextWithRevert(imeInputText);
                    imeInputText = null;
                }
            }
        }

        public void OnIMEInput()
        {
            if (ActiveVisual != null)
            {
                ActiveVisual.OnIMEInput();
                return;
            }
            // for begin input method editor
            if (_SelectedRange.Length != 0)
            {
                if (!IMEStart)
                {
                    m_currentEditorInfo = GetCurrentEditorContentInfo();
                }
                ClearSelectionContent();
                if (!IMEStart)
                {
                    m_insertLocationBeforeIME = _EditPlace.LocationCount();
                }
                IMEStart = true;
            }
        }

        public void OnIMEStartComposition()
        {
            if (ActiveVisual != null)
            {
                ActiveVisual.OnIMEStartComposition();
                return;
            }
        }

        public void OnIMEComposition(String text)
        {
            if (ActiveVisual != null)
            {
                ActiveVisual.OnIMEComposition(text);
                return;
            }
            // The first composition update snapshots the content and records where the composition
            // begins (0 without an edit place). Later updates move the edit place back there, so
            // each preview is rendered from the same start.
            if (!IMEStart)
            {
                m_currentEditorInfo = GetCurrentEditorContentInfo();
            }
            ClearSelectionContent();
            if (!IMEStart)
            {
                m_insertLocationBeforeIME = 0;
                if (_EditPlace != null)
                {
                    m_insertLocationBeforeIME = _EditPlace.LocationCount();
                }
            }
            else
            {
                if (_EditPlace != null)
                {
                    _EditPlace.UpdateByTotalIndex(m_insertLocationBeforeIME);
                }
            }
            imeInputText = text;
            UpdateContentRender(imeInputText);
            IMEStart = true;
        }

        public void OnIMEEndComposition()
        {
            if (ActiveVisual != null)
            {
                ActiveVisual.OnIMEEndComposition();
                return;
            }
            // The edit place returns to the composition start before the final text goes in; -1
            // marks that no composition is pending.
            if (IMEStart && m_insertLocationBeforeIME >= 0)
            {
                _EditPlace.UpdateByTotalIndex(m_insertLocationBeforeIME);
            }
            m_insertLocationBeforeIME = -1;
            if (m_currentEditorInfo == null)
            {
                m_currentEditorInfo = GetCurrentEditorContentInfo();
            }
            IMEStart = false;
            // A null composition is treated as empty. FormateInputText may convert it, and the
            // result is inserted with the pre-composition snapshot.
            string value = imeInputText == null ? "" : imeInputText;
            FormateInputText(value);
            //insertText只是字符，在ime中与原字符的替换关系被破坏，所以需要额外处理
            InsertTextWithRevert(imeInputText, false, m_currentEditorInfo);
            imeInputText = null;
        }
        #endregion

        #region 菜单处理操作
        /// <summary>
        /// 获取菜单列表,根据需要选择是否增加表格菜单
        /// </summary>
        /// <returns></returns>
        public ContextMenu GetContextMenu(VisualTable table = null)
        {
            // Stored so the cut, copy and paste handlers can act on this table's selected cells.
            m_ContextVisual = table;
            ContextMenu cm = new ContextMenu();
            cm.MaxHeight = 600;

            bool onEditing = false;
            if(table != null)
            {
                onEditing = table.ActiveCell != null && table.ActiveCell.OnEditing;
            }
            // With no active visual, table items come first. Formula, table and link items follow
            // only outside a table or while a cell is edited; a separator is added only when items
            // exist; tables cannot be nested. Caret placement on the next mouse up is also
            // disabled.
            if (ActiveVisual == null)
            {
                AddTableContextMenu(cm,table);
                if (table == null || onEditing)
                {
                    if (cm.HasItems)
                    {
                        cm.Items.Add(new Separator());
                    }
                    MenuItem mi = CreateMenuItem("插入公式", insertFormulaHandler);
                    cm.Items.Add(mi);
                    if (table == null)
                    {
                        mi = CreateMenuItem("插入表格", insertTableHandler);
                        cm.Items.Add(mi);
                    }
                    AddLinkContextMenu(cm,table);
                }
                m_SetEditAllow = false;
            }
            // Attribute items and cut, copy and paste are added in every case.
            AddAttributeContextMenu(cm, table);
            MenuItem item = CreateMenuItem("剪切", contentCut);
            cm.Items.Add(item);
            item = CreateMenuItem("复制", contentCopy);
            cm.Items.Add(item);
            item = CreateMenuItem("粘贴", contentPaste);
            cm.Items.Add(item);
            return cm;
        }

        /// <summary>
        /// 插入公式菜单消息处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void insertFormulaHandler(object sender, RoutedEventArgs e)
        {
            // Inserts an empty formula without switching formula mode, unlike Ctrl+1.
            LatexInfo fi = new LatexInfo();
            InsertFormulaWithUndo(fi);
        }

        /// <summary>
        /// 插入表格消息处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void insertTableHandler(object sender, RoutedEventArgs e)
        {
            InsertTableWithRevert();
        }

        /// <summary>
        /// 下文菜单剪切
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contentCut(object sender, RoutedEventArgs e)
        {
            // A table with selected cells handles the cut itself; otherwise the text selection is
            // cut.
            VisualTable vt = m_ContextVisual;
            if (vt != null && vt.CurrentSelectedCells.Any())
            {
                vt.Cut();
                return;
            }
            Cut();
        }

        /// <summary>
        /// 下文菜单拷贝
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contentCopy(object sender, RoutedEventArgs e)
        {
            // Same dispatch as contentCut: selected table cells first, then the text selection.
            VisualTable vt = m_ContextVisual;
            if (vt != null && vt.CurrentSelectedCells.Any())
            {
                vt.Copy();
                return;
            }
            else
            {
                Copy();
            }
        }

        /// <summary>
        /// 下文菜单粘贴
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void contentPaste(object sender, RoutedEventArgs e)
        {
            // Same dispatch as contentCut, for paste.
            VisualTable vt = m_ContextVisual;
            if (vt != null && vt.CurrentSelectedCells.Any())
            {
                vt.Paste();
                return;
            }
            Paste();
        }

        /// <summary>
        /// 复制操作
        /// </summary>
        public void Copy()
        {
            // Copies only a non-empty selection with a non-negative start. Text, links, formulas,
            // tables, colors, attributes and mark lines all go to the custom clipboard, with
            // positions made relative to the selection start.
            if (_SelectedRange.Length != 0 && _SelectedRange.Location >= 0)//record foramt info in clipboard
            {
                int rangeLoc = _SelectedRange.Location;
                string strTojCopy = m_originalText.Substring(rangeLoc, _SelectedRange.Length);
                try
                {
                    // If writing to the system clipboard throws, the text is written through
                    // Utils.SetText instead.
                    Clipboard.SetText(strTojCopy);
                }
                catch(Exception)
                {
                    ELLEDEX.Infrastructure.Utils.SetText(strTojCopy);
                }

                // Each link is cut to the selection, then shifted to selection-relative offsets.
                // Example: selection (10,5); link (8,4) becomes (10,2), then (0,2); link (13,6)
                // becomes (13,2), then (3,2).
                List<LinkInfo> selLinks = GetSelectionLink();

                List<LinkInfo> clipLinks = new List<LinkInfo>();
                if (selLinks != null && selLinks.Count > 0)
                {
                    foreach (LinkInfo link in selLinks)
                    {
                        LinkInfo resultLink = link.Clone();
                        if (resultLink.LinkRange.Location < rangeLoc)//复制部分包含部分关联内容
                        {
                            resultLink.LinkRange = new Range(rangeLoc, resultLink.LinkRange.End - rangeLoc);
                        }
                        if (resultLink.LinkRange.End > _SelectedRange.End)
                        {
                            resultLink.LinkRange = new Range(resultLink.LinkRange.Location, _SelectedRange.End - resultLink.LinkRange.Location);
                        }
                        resultLink.LinkRange = new Range(resultLink.LinkRange.Location - rangeLoc, resultLink.LinkRange.Length);
                        clipLinks.Add(resultLink);
                    }
                }
                //公式
                List<FormulaContentInfo> clipFormula = new List<FormulaContentInfo>();
                if (_SelectedFormulas != null)
                {
                    foreach (FormulaBlock block in _SelectedFormulas)
                    {
                        // Formula positions are made relative to rangeLoc; only entries with a
                        // non-negative index and non-empty LaTeX are kept.
                        FormulaContentInfo formulaInfo = block.ConvertToContentInfo(rangeLoc);
                        if (formulaInfo.Index >= 0 && formulaInfo.Latex.Length > 0)
                        {
                            clipFormula.Add(formulaInfo);
                        }
                    }
                }
                //表格
                List<TableInfo> tables = new List<TableInfo>();
                if (_SelectedTables != null)
                {
                    foreach (TableBlock tableBlock in _SelectedTables)
                    {
                        TableInfo ti = tableBlock.ConvertToTableInfo();
                        // Table locations are shifted the same way, and a table starting before
                        // the selection is dropped.
                        ti.loc -= rangeLoc;
                        if (ti.loc >= 0)
                        {
                            tables.Add(ti);
                        }
                    }
                }
                List<FgColorInfo> fgColorInfoList = getFgColorInfosForCopyedText();
                List<BgColorInfo> bgColorInfoList = getBgColorInfosForCopyedText();
                List<TextAttributeInfo> textAttributeInfosForCopyedText = getTextAttributeInfoForCopyedText();
                List<MarkLineInfo> markLineInfosForCopyedText = getMarkLineInfosForCopyedText();
                TextClipBoard clipBoard = TextClipBoard.DefaultClipBoard();
                clipBoard.CopyTextAndFormulas(rangeLoc, strTojCopy, clipFormula, tables, clipLinks, textAttributeInfosForCopyedText,fgColorInfoList,bgColorInfoList, markLineInfosForCopyedText);
            }
        }

        /// <summary>
        /// 剪切操作
        /// </summary>
        public void Cut()
        {
            // The text is copied first; removal follows only for a non-empty selection, registered
            // as an undo action.
            Copy();
            if (_SelectedRange.Length != 0)
            {
                RunAndRegisterUndoAction(() =>
                {
                    ClearSelectionContent();
                });
            }
        }

        /// <summary>
        /// 粘贴操作
        /// </summary>
        public void Paste()
        {
            // Clearing the selection and inserting the pasted content form one undo action. The
            // custom clipboard's paste type chooses the system source or the custom one.
            RunAndRegisterUndoAction(() =>
            {
                ClearSelectionContent();

                /* 粘贴时根据剪贴板剪贴操作处的文档编辑器类型判断得到具体的剪切粘贴类型*/
                if (TextClipBoard.DefaultClipBoard().VaildPasteType == CurrentVaildPasteType.PasteSystem)
                {
                    PasteFromSystemClipboard();
                }
                else
                {
                    PasteFromCustomClipboard();
                }
            });
        }

        private void PasteFromSystemClipboard()
        {
            string text = Clipboard.GetText();
            // With tables allowed, HTML clipboard content recognized as a table is inserted as a
            // table when it parses to at least one row. Otherwise the plain text is used.
            if (AllowInsertTableData)
            {
                string htmlText = Clipboard.GetText(TextDataFormat.Html);
                if (isTableData(htmlText))
                {
                    List<List<object>> tableData = TextClipBoard.GetSystemClipboardTableData();
                    if (tableData != null && tableData.Count > 0)
                    {
                        InsertTableWithData(tableData);
                        return;
                    }
                }
            }
            // The insert location is taken at the caret before formatting; text that formats to
            // empty inserts nothing and does not refresh the associate text.
            int insertLocation = _EditPlace.LocationCount();
            text = FormateText(text);
            if (!string.IsNullOrEmpty(text))
            {
                int loc = insertLocation;
                InsertText(text, loc);
                SendAssociate(GetAssosiateText());
            }
        }

        #endregion
    }
}
