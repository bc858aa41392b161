/*
 * This part of VisualTextEditor lays out and draws the editor's text, moves editing focus between
 * embedded formula and table visuals, and records undo snapshots. UpdateContentRender rebuilds a
 * GlyphFormulaText from the original text and the formula, table, link and style lists. It
 * measures that text, derives Size and ContentSize from node-type margins, and stores the new edit
 * place. RenderInContext later draws that stored _formulaText at an offset taken from Alignment
 * and the margins. ChangeActiveBlock deactivates the previous visual, removes a formula left
 * empty, and places the text caret beside the block it left through SetEditPlaceToEditorBlock.
 * RunAndRegisterUndoAction surrounds an action with two undo registrations that restore the
 * snapshots taken before and after it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {

        private static readonly string m_tableReplaceText = " ";

        private static bool DebugLog = false;

        private static char[] OperatorChars = new char[] { '+', '-', '×', '÷', '=', '{', '>', '<', '|', '*', '·', '!', '！', '\'' };

        #region EditorInnerVisual

        //渲染内容
        public void RenderInContext(DrawingContext context, Size size, bool usingOutContext = true)
        {
            try
            {
                // Nothing can be drawn until UpdateContentRender has built _formulaText, so the
                // call only logs and returns.
                if (_formulaText == null)
                {
                    Logger.LogInfo("节点内容为空");
                    return;
                }


                Size formulaTextsize = new Size(_formulaText.TotalWidth, _formulaText.TotalHeight);


                // A zero width or height leaves sizing to the editor: the laid-out text size plus
                // the node-type margin on each side, e.g. text 100×20 with margin (10,5) gives
                // 120×30.
                if (size.Width == 0 || size.Height == 0)
                {
                    switch (AssociateNodeType)
                    {
                        case MMNodeType.Root:
                            size = new Size(formulaTextsize.Width + RootNodeMargin.X * 2, formulaTextsize.Height + RootNodeMargin.Y * 2);
                            break;
                        case MMNodeType.Main:
                            size = new Size(formulaTextsize.Width + MainNodeMargin.X * 2, formulaTextsize.Height + MainNodeMargin.Y * 2);
                            break;
                        default:
                            size = new Size(formulaTextsize.Width + CommonNodeMargin.X * 2, formulaTextsize.Height + CommonNodeMargin.Y * 2);
                            break;
                    }
                }

                // Refreshing _lines keeps caret and block lookups, such as
                // SetEditPlaceToEditorBlock, on the lines of the text being drawn.
                _lines = _formulaText.TextLayout.GlyphRunLines;





                Size = new Size(size.Width, size.Height);//计算后的大小

                //重新计算内容偏移
                switch (Alignment)
                {
                    // Left starts content after the common margin, and Right ends it one margin
                    // from the right edge. Center, Justify and any other value centre it, rounded
                    // to whole units, e.g. width 120 and text 100 give an X offset of 10 from
                    // Location.
                    case TextAlignment.Left:
                        contentOffset = new Point(Location.X + CommonNodeMargin.X, CommonNodeMargin.Y + Location.Y);
                        break;
                    case TextAlignment.Right:
                        contentOffset = new Point(Location.X + (Size.Width - formulaTextsize.Width - CommonNodeMargin.X), CommonNodeMargin.Y + Location.Y);
                        break;
                    case TextAlignment.Center:
                        contentOffset = new Point(Location.X + Math.Round((Size.Width - formulaTextsize.Width) / 2), CommonNodeMargin.Y + Location.Y);
                        break;
                    case TextAlignment.Justify:
                        contentOffset = new Point(Location.X + Math.Round((Size.Width - formulaTextsize.Width) / 2), CommonNodeMargin.Y + Location.Y);
                        break;
                    default:
                        contentOffset = new Point(Location.X + Math.Round((Size.Width - formulaTextsize.Width) / 2), CommonNodeMargin.Y + Location.Y);
                        break;
                }

                // X keeps the alignment result, but root and main nodes replace the common
                // vertical margin with their own.
                if (AssociateNodeType == MMNodeType.Root)
                {
                    contentOffset.Y = RootNodeMargin.Y + Location.Y;
                }
                else if (AssociateNodeType == MMNodeType.Main)
                {
                    contentOffset.Y = MainNodeMargin.Y + Location.Y;
                }

                // When usingOutContext is true the drawer gets an empty range and a null domain
                // brush, so no selection is passed. Otherwise it gets the current selection and
                // Foreground.
                Range selectedRange = new Range();
                Brush domainForeground = null;

                if (!usingOutContext)
                {
                    selectedRange = _SelectedRange;
                    domainForeground = Foreground;
                }


                // Links are blue and hovered links red; new brushes are created on every call.
                Brush linkBrush = new SolidColorBrush(Colors.Blue);
                Brush linkHoverBrush = new SolidColorBrush(Colors.Red);

                _textDrawer.DrawFormulaText(_formulaText, selectedRange, domainForeground, contentOffset, Foreground, Background, linkBrush, linkHoverBrush, context, usingOutContext);
            }
            catch (Exception ex)
            {
                throw ex;
            }




        }


        /// <summary>
        /// 更新渲染的内容，根据_originalText和公式以及表格位置
        /// </summary>
        /// <param name="imeText">输入法预览的内容</param>
        public void UpdateContentRender(string imeText = "")
        {

            // The caret offset for the layout comes from the offset saved before IME composition
            // when that offset is non-negative, else from the current edit place, else from the
            // end of the text. It is then clamped to at least 0.
            int insertLocation = 0;

            if (m_insertLocationBeforeIME >= 0)
            {
                insertLocation = m_insertLocationBeforeIME;
            }
            else if (_EditPlace != null)
            {
                insertLocation = _EditPlace.LocationCount();
            }
            else
            {
                insertLocation = m_originalText.Length;
            }


            // A new layout object is built on every call. Style ranges and IME preview text are
            // attached before the MeasureSize call below, so measurement sees them.
            GlyphFormulaText formulaText = new GlyphFormulaText(this.m_originalText, this.FontSize, this.Formulas, this.Tables, this.LinkInfos, this.Alignment);
            formulaText.SetTextAttributes(this.TextAttributeInfos, this.FgColorInfos, this.BgColorInfos, this.MarkLineInfos);
            formulaText.IMEText = imeText;
            if (insertLocation < 0)
            {
                insertLocation = 0;
            }
            formulaText.InsertLocation = insertLocation;

            _formulaText = formulaText;


            Size drawSize = _textDrawer.MeasureSize(formulaText, MaxWidth);


            // Empty text still reserves m_minSize per dimension, e.g. a minimum of 20×16 and a
            // measured 0×16 give 20×16.
            if (string.IsNullOrEmpty(this.m_originalText))
            {
                drawSize = new Size(
                    Math.Max(this.m_minSize.Width, drawSize.Width),
                    Math.Max(this.m_minSize.Height, drawSize.Height)
                    );
            }


            _lines = _formulaText.TextLayout.GlyphRunLines;

            // Unlike RenderInContext, this always recomputes Size as the measured size plus twice
            // the node-type margin, and ContentSize copies it.
            switch (AssociateNodeType)
            {
                case MMNodeType.Root:
                    Size = new Size(drawSize.Width + RootNodeMargin.X * 2, drawSize.Height + RootNodeMargin.Y * 2);
                    break;
                case MMNodeType.Main:
                    Size = new Size(drawSize.Width + MainNodeMargin.X * 2, drawSize.Height + MainNodeMargin.Y * 2);
                    break;
                default:
                    Size = new Size(drawSize.Width + CommonNodeMargin.X * 2, drawSize.Height + CommonNodeMargin.Y * 2);
                    break;
            }
            ContentSize = Size;

            // The layout's edit place replaces the old one, so caret state refers to the new lines
            // before listeners are notified.
            _EditPlace = formulaText.EditPlace;
            ContentChanged?.Invoke();


        }


        /// <summary>
        /// A linear search comparing with == that returns the block's character Location, or -1
        /// when the formula is absent. verifyFormulaValiable uses -1 to detach the visual without
        /// touching the text.
        /// </summary>
        private int GetFormulaIndex(Formula formula)
        {
            foreach (var item in Formulas)
            {
                if (item.Formula == formula)
                {
                    return item.Location;
                }
            }
            return -1;
        }


        /// <summary>
        /// The same search returns the block itself, or null, which makes SetEditPlaceToEditorBlock
        /// return at once.
        /// </summary>
        private FormulaBlock GetFormulaAtom(Formula formula)
        {
            foreach (var item in Formulas)
            {
                if (item.Formula == formula)
                {
                    return item;
                }
            }
            return null;
        }



        /// <summary>
        /// With formula mode off, handlers receive null instead of the text info. The result is
        /// whatever OnAssociate returns, or null when no handler is attached.
        /// </summary>
        public LatexInfo SendAssociate(AssociateTextInfo associateTextInfo)
        {
            var gzColorHelper = FormulaConfiger.GetInstance().FormulaMode;
            if (gzColorHelper)
            {
                return OnAssociate?.Invoke(associateTextInfo);
            }
            else
            {
                return OnAssociate?.Invoke(null);
            }



        }

        /// <summary>
        /// With a null block the old visual is still deactivated and ActiveVisual stays null,
        /// unless the vertical caret move below hands focus to another formula or table.
        /// </summary>
        private void ChangeActiveBlock(EditorVisual block, Direction moveOutDirection = Direction.Unknow, bool bCaretSize = true)
        {
            if (ActiveVisual != null && ActiveVisual != block)
            {
                // The caret point is read before deactivation so the text caret can be placed near
                // its spot inside the block.
                Point caretPoint = ActiveVisual.GetCaretPoint();
                EditorVisual oldActiveVisual = ActiveVisual;
                // ActiveVisual is cleared before the formula check, so verifyFormulaValiable does
                // not treat the leaving formula as active and can remove it.
                ActiveVisual = null;
                oldActiveVisual.Inactive(true);



                Formula formula = oldActiveVisual as Formula;
                if (formula != null)
                {
                    //检查是否可以删除该公式
                    verifyFormulaValiable(formula);
                    FormulaBlock formulaBlock = GetFormulaAtom(formula);
                    SetEditPlaceToEditorBlock(formulaBlock, caretPoint, moveOutDirection);//动态设置ActiveBlock的位置

                    var associateTextInfo = GetAssosiateText();
                    OnAssociate?.Invoke(associateTextInfo);
                }
                else
                {
                    var oldTable = oldActiveVisual as VisualTable;
                    if (oldTable != null)
                    {
                        var tableBlock = GetTableBlock(oldTable);
                        tableBlock.Table.IsActived = false;
                        SetEditPlaceToEditorBlock(tableBlock, caretPoint, moveOutDirection);
                    }

                }
            }

            // A null block keeps whatever ActiveVisual holds at this point.
            if (block != null)
            {
                ActiveVisual = block;
            }

            var hasFocus = ActiveVisual != null;//是否有焦点

            // For anything other than a table, the editing-state event fires, and with table data
            // allowed the table settings panel is hidden. A table is marked active and the panel
            // shown instead. In both cases the caret position, a zero-width caret size and the
            // selection are reported.
            if (!(block is VisualTable))
            {
                FormulaEditingStateChanged?.Invoke(hasFocus);
                if (AllowInsertTableData)
                {
                    Container.ShowTabelSetting(false);
                    var caretLocation = GetCaretPosition();
                    var caretSize = new Size(0, GetCaretHeight());
                    OnCellContentSelectChanged?.Invoke(this, caretLocation, caretSize, _SelectedRange);
                }

            }
            else
            {
                (block as VisualTable).IsActived = true;
                Container.ShowTabelSetting(true);
                var caretLocation = GetCaretPosition();
                var caretSize = new Size(0, GetCaretHeight());
                OnCellContentSelectChanged?.Invoke(this, caretLocation, caretSize, _SelectedRange);

            }





            // The new active visual is activated and put into editing last, after focus and
            // notifications are settled.
            if (hasFocus)
            {
                ActiveVisual.Active(false, false);
                ActiveVisual.SetEditing();
            }



        }

        /// <summary>
        /// 自动设置编辑位置
        /// </summary>
        /// <param name="editorBlock">公式或表格block</param>
        /// <param name="formulaCaretPoint">退出前在formula中的编辑位置</param>
        /// <param name="moveOutDirection">移办方向</param>
        private void SetEditPlaceToEditorBlock(EditorBlock editorBlock, Point formulaCaretPoint, Direction moveOutDirection)
        {
            if (editorBlock == null)
            {
                return;
            }
            // Finds the line whose [Location, Location+Length) holds the block and points
            // _EditPlace there, creating one if needed. E.g. a block at 12 on a line starting at
            // 10 gives IndexAtLine 2, just before the block.
            var location = editorBlock.Location;

            //遍历lines
            foreach (var glineItem in _lines)
            {
                if (location >= glineItem.Location && location < (glineItem.Location + glineItem.Length))
                {
                    if (_EditPlace == null)
                    {
                        _EditPlace = new TextPlace(_lines, _formulaText.TextLayout);
                    }
                    _EditPlace.LineNum = _lines.IndexOf(glineItem);
                    _EditPlace.IndexAtLine = location - glineItem.Location;
                }
            }

            //↑↓
            var editPoint = GetAbsoluteEditPoint(CaretSize, this);

            // Used for vertical moves, it shifts the line by offset (-1 up, +1 down) and the
            // column to indexAtLine. Text only gets a new point; a formula or table takes focus
            // and receives the old caret point so its caret lands at a matching spot.
            void MoveToBlock(BlockBase block, int indexAtLine, int offset)
            {

                //重置_EditPlace

                _EditPlace.LineNum = _EditPlace.LineNum + offset;
                _EditPlace.IndexAtLine = indexAtLine;

                if (block is TextBlock)
                {
                    editPoint = GetAbsoluteEditPoint(CaretSize, this);
                }
                else if (block is FormulaBlock fb)
                {
                    ActiveVisual = fb.Formula;
                    fb.Formula.BeginEditWithLocation(formulaCaretPoint);
                }
                else if (block is TableBlock tb)
                {

                    ActiveVisual = tb.Table;
                    if (offset > 0) //↓
                        tb.Table.MoveCaretToTable(Direction.Down, formulaCaretPoint);
                    else  //↑
                        tb.Table.MoveCaretToTable(Direction.Up, formulaCaretPoint);
                }
            }

            // Unknown leaves the caret before the block without calling SetEditPoint. Right steps
            // one index past the block and advances the point by its width. Down with nothing
            // below acts like Right, while Up with nothing above returns without SetEditPoint.
            switch (moveOutDirection)
            {
                case Direction.Unknow:
                    return;

                case Direction.Right:
                    editPoint.X += editorBlock.Width;
                    _EditPlace.IndexAtLine += 1;
                    break;

                case Direction.Up:
                    var beforeBlock = FindSuggestedBlockWhenDirectionUpOrDown(moveOutDirection, formulaCaretPoint.X, out int beforeIndexAtLine);
                    if (beforeBlock == null)
                        return;
                    MoveToBlock(beforeBlock, beforeIndexAtLine, -1);
                    break;

                case Direction.Down:
                    var afterBlock = FindSuggestedBlockWhenDirectionUpOrDown(moveOutDirection, formulaCaretPoint.X, out int afterIndexAtLine);
                    if (afterBlock == null)
                    {
                        editPoint.X += editorBlock.Width;
                        _EditPlace.IndexAtLine += 1;
                        SetEditPoint(editPoint);
                        return;
                    }
                    MoveToBlock(afterBlock, afterIndexAtLine, 1);
                    break;

                default:
                    break;
            }
            SetEditPoint(editPoint);
        }


        /// <summary>
        /// Removes a formula left with no valid box, unless it is a space char or still active. A
        /// formula found in Formulas is deleted as one character at its location through
        /// RemoveText; otherwise it is only detached from TextVisual.Children. The return value is
        /// RemoveText's result, else an empty list.
        /// </summary>
        private List<BlockBase> verifyFormulaValiable(Formula formula)
        {
            List<BlockBase> formulas = new List<BlockBase>();
            if (formula.ContainValidBox())
            {
                return formulas;
            }


            if (formula.isSpaceChar())
            {
                return formulas;
            }

            if (formula == ActiveVisual)
            {
                return formulas;
            }

            var location = GetFormulaIndex(formula);
            if (location >= 0)
            {
                ActiveVisual = null;
                formulas = RemoveText("verifyFormulaValiable", new Range(location, 1), true, true);
            }
            else
            {
                TextVisual.Children.Remove(formula);
            }

            return formulas;
        }



        #endregion EditorInnerVisual

        /// <summary>
        /// Redraws SelectionVisual with one rectangle per rect, shifted by contentOffset and
        /// snapped to whole units: x is rounded, y moves up by one, width grows by 1 and height by
        /// 2. E.g. (3.4,2,10.2,14) at offset (0,0) becomes (3,1,11,16).
        /// </summary>
        public void RenderSelection(List<Rect> rects)
        {
            using (DrawingContext context = SelectionVisual.RenderOpen())
            {

                if (rects != null && rects.Count > 0)
                {
                    foreach (Rect rect in rects)
                    {
                        Rect r = new Rect(
                            new Point((int)(contentOffset.X + rect.X + 0.5d), (int)(contentOffset.Y + rect.Y) - 1),
                            new Size((int)(rect.Width + 1), (int)(rect.Height + 2)));
                        context.PushGuidelineSet(GenerateGuidelines(r.Location, r.Size));
                        context.DrawRectangle(SelectionColor, null, r);

                    }

                }
                else
                {
                    // With no rects, a 1×1 transparent rectangle replaces the previous selection
                    // drawing.
                    context.DrawRectangle(new SolidColorBrush(Colors.Transparent), null, new Rect(0, 0, 1, 1));
                }
            }

            Render(Size);
        }


        /// <summary> 
        /// Generates a new GuidelineSet for the specified shape. 
        /// </summary> 
        protected GuidelineSet GenerateGuidelines(Point location, Size size)
        {
            double left = location.X;     // e.g. 5.5 
            double right = left + size.Width; // e.g. 15.8 
            double top = location.Y;
            double bottom = top + size.Height;
            // Each guideline sits half a unit outside an edge, e.g. left 5 and width 10 give X
            // guidelines 4.5 and 15.5.
            return new GuidelineSet
            {
                GuidelinesX = { left - 0.5, right + 0.5 },
                GuidelinesY = { top - 0.5, bottom + 0.5 }
            };
        }

        /// <summary>
        /// Takes the before-snapshot and delegates; any exception reaching this level is discarded
        /// without logging.
        /// </summary>
        public void RunAndRegisterUndoAction(Action action)
        {

            try
            {


                EditorContentInfo originInfo = GetCurrentEditorContentInfo();

                RunAndRegisterUndoAction(action, originInfo);


            }
            catch (Exception)
            {

            }



        }


        /// <summary>
        /// Joins an open undo transaction or opens and closes its own, so both registrations in
        /// RunUndoAction fall inside one transaction.
        /// </summary>
        public void RunAndRegisterUndoAction(Action action, EditorContentInfo originInfo)
        {
            try
            {
                if (UndoMG.isInTransection)
                {
                    RunUndoAction();
                }
                else
                {
                    UndoMG.beginTransaction();
                    RunUndoAction();
                    UndoMG.endTransaction();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("VisualTextEditor--->RunAndRegisterUndoAction--->An exception occurs !", ex);
            }

            void RunUndoAction()
            {
                try
                {
                    // The first registration's reverse part restores originInfo and its forward
                    // part does nothing. After the action runs, the second registration's forward
                    // part restores currentInfo. The first argument is the forward part, as the
                    // init flag in RunUndoActionOutOfEditing implies.
                    UndoMG.RunAndRegisterUndoAction(() => { }, () =>
                    {
                        ReadEditorContentInfo(originInfo, true);
                    });

                    action.Invoke();

                    EditorContentInfo currentInfo = GetCurrentEditorContentInfo();

                    // Selection is cleared only after the snapshot, so currentInfo keeps the
                    // selection the action produced.
                    ClearSelectionState(false);

                    UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        ReadEditorContentInfo(currentInfo, true);
                    }, () =>
                    {
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogException("未知错误", ex);
                }
            }
        }

        /// <summary>
        /// Uses the same before/after pairing on a caller-given manager, without a transaction and
        /// passing false to ReadEditorContentInfo.
        /// </summary>
        public void RunUndoActionOutOfEditing(MMUndoManager undoMG, Action action)
        {
            try
            {
                EditorContentInfo info = GetCurrentEditorContentInfo();
                // init makes the forward lambda skip its first run, so registering it does not
                // re-read the state just produced. Later runs restore currentInfo.
                bool init = true;



                undoMG.RunAndRegisterUndoAction(()=> { }, ()=> { ReadEditorContentInfo(info, false); });

                action.Invoke();

                EditorContentInfo currentInfo = GetCurrentEditorContentInfo();

                undoMG.RunAndRegisterUndoAction(() =>
                {
                    if (!init)
                    {
                        ReadEditorContentInfo(currentInfo, false);
                    }
                    init = false;

                }, () => { ; });


            }
            catch (Exception ex)
            {
                Logger.LogException("任务执行失败", ex);
            }
        }



        /// <summary>
        /// 获取输入法需要补充的内容
        /// </summary>
        /// <returns></returns>
        public Rect GetCompositionRect()
        {

            // An active table supplies its own IME rect. Otherwise the rect is a strip 5 high
            // below the caret line, starting at the left content margin, with width equal to the
            // caret's distance from Location.X but at least 5, e.g. 2 gives 5.
            VisualTable tableBlock = ActiveVisual as VisualTable;
            if (tableBlock !=null)
            {
                return tableBlock.GetCompositionRect();
            }
            else
            {
                return new Rect(Location.X + CommonNodeMargin.X, EditPosition.Y + Caret.Height, Math.Max(EditPosition.X - Location.X, 5), 5);

            }
        }

        /// <summary>
        /// 获取节点内编辑器的Rect
        /// </summary>
        /// <returns></returns>
        public Rect GetEditorRect()
        {
            // Only a table cell that is editing supplies its inner editor's rect; anything else
            // yields the whole editor bounds.
            VisualTable tableBlock = ActiveVisual as VisualTable;
            if (tableBlock!=null)
            {
                if (tableBlock.ActiveCell != null && tableBlock.ActiveCell.OnEditing)
                {
                    Rect rect = tableBlock.ActiveCell.Editor.GetEditorRect();
                    return rect;
                }
            }

            return new Rect(Location, Size);
        }


        private bool SendHotKeyToAssociateForm(KeyEventArgs e)
        {
            // A null result, meaning no handler, counts as not handled.
            var result = AssociateFormProgressEvent?.Invoke(e);
            if (result == true)
                return true;
            return false;

        }


        /// <summary>
        /// 对formual的显示做了补充
        /// </summary>
        /// <param name="formulas"></param>
        private void UpdateFormulaVisual(List<FormulaBlock> formulas)
        {
            // Syncs TextVisual.Children from the Formulas list to the new list using Equals. It
            // first adds formulas missing from Formulas, then removes Formulas entries absent from
            // the new list. Formulas itself is left unchanged.
            foreach (var item in formulas)
            {
                //判断TextVisual.Children是否包含
                bool isContain = false;
                foreach (var orderItem in Formulas)
                {
                    if (item.Formula.Equals(orderItem.Formula))
                        isContain = true;
                }
                if (!isContain)
                    TextVisual.Children.Add(item.Formula);
            }


            foreach (var orderItem in Formulas)
            {
                //判断公式是否消失
                bool isAlive = false;
                foreach (var item in formulas)
                {
                    if (item.Formula.Equals(orderItem.Formula))
                        isAlive = true;
                }

                if (!isAlive)
                    TextVisual.Children.Remove(orderItem.Formula);
            }

        }

        private void ChangeFormulaMode(bool open)
        {
            var gzColorHelper = FormulaConfiger.GetInstance();
            // Nothing happens when the mode already matches. Otherwise the setting on the
            // GetInstance object changes, association handlers get null, and FormulaModeChanged
            // fires last.
            if (open == gzColorHelper.FormulaMode)
                return;
            FormulaConfiger.GetInstance().FormulaMode = open;
            OnAssociate?.Invoke(null);

            FormulaModeChanged?.Invoke();

        }

        #region 显示处理内容

        public delegate void DeleWork();

        public delegate void NoArgsDeleWork();

        public delegate void DirectionDeleWork(Direction moveDirection);

        public delegate void BoolArgDeleWork(bool boolean);

        public delegate void StringArgDeleWork(string text);

        public delegate LatexInfo TextInfoArgDeleWork(AssociateTextInfo text);

        /// <summary>
        /// Matches the OnCellContentSelectChanged calls above, which pass the editor, the caret
        /// position, a zero-width caret size and the current selection.
        /// </summary>
        public delegate void ContentSelected(VisualTextEditor editor, Point caretLocation, Size caretSize, Range range);

        public delegate bool SendEventHandle(KeyEventArgs e);

        private enum OperateType
        {
            Delete = 0,
            Input = 1,
        }

        #endregion 显示处理内容
    }
}
