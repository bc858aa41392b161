/*
 * Pastes clipboard content into the text editor, embeds formula blocks whose events are routed
 * back to the editor, and handles those events, link binding and the text used for association
 * lookup. A paste first tries table data when tables are allowed: cell infos from the custom
 * clipboard, or else HTML table data from the system clipboard. Otherwise it inserts text-based
 * CopyData at the caret, then re-creates its formulas, tables and links at offsets shifted by the
 * insertion point, and applies text attributes over the pasted range. Formula handlers share the
 * editor's _SelectedRange, MoveStartPoint, ActiveVisual and UndoMG, so selection, caret and undo
 * state stay consistent across formula and plain text.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        /// <summary>
        /// A non-empty table always wins and returns early, so any text CopyData on the clipboard
        /// is ignored in that case. Cell infos from the custom clipboard take priority over the
        /// system clipboard's HTML.
        /// </summary>
        private void PasteFromCustomClipboard()
        {
            var clipBoard = TextClipBoard.DefaultClipBoard();

            var copyData = clipBoard.CopyData;
            int locationCount = _EditPlace.LocationCount();

            // When tables are not allowed, this block is skipped entirely, but clipboard cell
            // infos can still be pasted as text through the fallback below.
            if (AllowInsertTableData)
            {
                List<List<object>> tableData = null;

                var clipBoardCellInfos = clipBoard.CellInfos;
                if (clipBoardCellInfos != null && clipBoardCellInfos.Count > 0)
                {
                    // New outer and row lists are built, so the inserted table never shares list
                    // objects with the clipboard; the cell objects themselves are the same
                    // references.
                    tableData = new List<List<object>>();
                    foreach (var row in clipBoardCellInfos)
                    {
                        var rowData = new List<object>();
                        rowData.AddRange(row);
                        tableData.Add(rowData);
                    }
                }
                else
                {
                    // The system clipboard is consulted only when the custom clipboard holds no
                    // cells, and only its HTML text is checked for a table.
                    var isTable = isTableData(Clipboard.GetText(TextDataFormat.Html));
                    if (isTable)
                    {
                        tableData = TextClipBoard.GetSystemClipboardTableData();
                    }
                }

                // An empty result from either source falls through to the text path instead of
                // inserting an empty table.
                if (tableData != null && tableData.Count > 0)
                {
                    InsertTableWithData(tableData);
                    return;
                }
            }

            // Text fallback: when there is no CopyData, the clipboard's cell infos are turned into
            // CopyData. This also covers pasting cells while table insertion is disallowed.
            if (copyData == null)
            {
                var cellInfos = clipBoard.CellInfos;
                if (cellInfos != null && cellInfos.Count > 0)
                {
                    copyData = clipBoard.GetCopyDataFromCellInfos();
                }
            }

            // Nothing is pasted when TextData is null or empty, even if the CopyData carries
            // formulas or links.
            if (copyData != null && !string.IsNullOrEmpty(copyData.TextData))
            {
                PasteWithCopyData(copyData);
            }
        }

        /// <summary>
        /// Every offset inside CopyData is relative to the start of the copied text. The caret
        /// location is read before the text is added, and each formula, table and link is shifted
        /// by it. For example, pasting at 10 a formula stored at 3 places it at 13. _EditPlace must
        /// be non-null here, because it is used before the null check on copyData.
        /// </summary>
        private void PasteWithCopyData(CopyData copyData)
        {
            int textLocation = _EditPlace.LocationCount();
            string clipBoardData = null;

            if (copyData == null) return;

            clipBoardData = copyData.TextData;
            // The attribute range is built from the formatted text, so its length follows whatever
            // FormateText returns rather than the raw clipboard text.
            clipBoardData = FormateText(clipBoardData);

            if (string.IsNullOrEmpty(clipBoardData))
            {
                clipBoardData = "";
            }

            int length = clipBoardData.Length;
            // For example, pasting "abcde" at location 10 gives Range(10, 5), which all four
            // attribute updates at the end share.
            Range range = new Range(textLocation, length);

            addTextToLines(clipBoardData);

            #region 公式成员抄进来
            // Each formula is rebuilt as a new FormulaBlock from its stored info after the text is
            // in place, and then registered through AddFormulaAtom so its events are wired.
            List<FormulaBlock> formulaAtoms = new List<FormulaBlock>();
            foreach (var ele in copyData.Formulas)
            {
                FormulaBlock formulaAtom = new FormulaBlock(ele);
                formulaAtom.Location += textLocation;
                formulaAtoms.Add(formulaAtom);
            }
            AddFormulaAtoms(formulaAtoms);
            #endregion

            #region 表格
            // Tables in the copied data are dropped silently when table insertion is disallowed.
            // Each one gets the editor's undo manager.
            if (AllowInsertTableData)
            {
                foreach (var tableInfo in copyData.Tables)
                {
                    TableBlock tableBlock = new TableBlock(tableInfo, UndoMG);
                    tableBlock.Location += textLocation;
                    AddTableBlock(tableBlock);
                }
            }
            #endregion

            #region links
            // Links are cloned so the clipboard's own LinkInfo objects keep their original ranges.
            // A link at 2..5 pasted at 10 becomes Range(12, 3). It is kept only if its end, 15,
            // fits inside m_originalText. Its Link text is then re-read from the document at that
            // range.
            if (copyData?.LinkInfos != null)
            {
                if (this.LinkInfos == null)
                {
                    this.LinkInfos = new List<LinkInfo>();
                }
                foreach (var tLinkInfo in copyData.LinkInfos)
                {
                    LinkInfo linkInfo = tLinkInfo.Clone();
                    linkInfo.LinkRange = new Range(textLocation + linkInfo.LinkRange.Location, linkInfo.LinkRange.Length);
                    if (linkInfo.LinkRange.End <= m_originalText.Length)
                    {
                        linkInfo.Link = m_originalText.Substring(linkInfo.LinkRange.Location, linkInfo.LinkRange.Length);
                        this.LinkInfos.Add(linkInfo);
                    }
                }
            }
            #endregion

            // Attribute infos are applied last, over the same pasted range, after all content that
            // they may cover exists.
            updateTextAttributeInfoByPaste(range, copyData.TextAttributeInfos);
            updateFgColorInfoByPaste(range, copyData.FgColorInfos);
            updateBgColorInfoByPaste(range, copyData.BgColorInfos);
            updateMarkLineInfosByPaste(range, copyData.MarkLineInfos);
        }

        private void AddFormulaAtoms(List<FormulaBlock> formulaAtoms)
        {
            foreach (FormulaBlock atom in formulaAtoms)
            {
                AddFormulaAtom(atom);
            }
        }

        /// <summary>
        /// Builds a block from LaTeX, a location index and a font size, bound to this editor's undo
        /// manager, then registers it like any other formula.
        /// </summary>
        private Formula AddFormulaAtom(string latex, int index, double fontSize)
        {
            FormulaBlock atom = new FormulaBlock(latex, index, fontSize, UndoMG);
            return AddFormulaAtom(atom);
        }

        /// <summary>
        /// Adds the block to Formulas, gives its Formula this editor's undo manager and selection
        /// colour, builds its box, wires its events and adds it to TextVisual. The same Formula is
        /// returned.
        /// </summary>
        private Formula AddFormulaAtom(FormulaBlock formulaAtom)
        {
            Formulas.Add(formulaAtom);
            formulaAtom.Formula.UndoMG = this.UndoMG;
            formulaAtom.Formula.SelectedBackground = this.SelectionColor;
            formulaAtom.Formula.GenerateFormulaBox();

            #region unbind event
            // Each handler is removed before it is added again. Delegate removal matches on method
            // and target, and removing one that is not subscribed does nothing. So calling this
            // twice for the same formula still leaves exactly one subscription per event, and each
            // event is not handled twice.
            formulaAtom.Formula.CaretHeightChanged -= new Formula.FormulaDeleWork(Formula_CaretHeightChanged);
            formulaAtom.Formula.CaretLocationChanged -= new Formula.FormulaDeleWork(Formula_CaretLocationChanged);
            formulaAtom.Formula.FormulaChanged -= new Formula.FormulaBoolDeleWork(Formula_FormulaChanged);
            formulaAtom.Formula.SelectionChanged -= new Formula.FormulaDeleWork(Formula_SelectionChanged);
            formulaAtom.Formula.SelectionShouldClear -= new Formula.FormulaDeleWork(Formula_SelectionShouldClear);
            formulaAtom.Formula.SelectionRenderEvent -= new Formula.FormulaDeleWork(Formula_SelectionRenderEvent);
            formulaAtom.Formula.OnAssociate -= new Formula.TextInfoArgDeleWork(Formula_OnAssociate);
            formulaAtom.Formula.NewLineEvent -= new Formula.StringArgDeleWork(Formula_NewLineEvent);
            formulaAtom.Formula.AssociateFormProgressEvent -= new Formula.SendEventHandle(Formula_AssociateFormProgressEvent);
            formulaAtom.Formula.MoveOutFeasibilityCheckEvent -= new Formula.DirectionSendEventHandler(Formula_MoveOutFeasibilityCheckEvent);
            formulaAtom.Formula.EndEditing -= new Formula.EndEdit(Formula_EndEditing);
            formulaAtom.Formula.ChangeFormulaModeEvent -= new Formula.FormulaBoolDeleWork(Formula_ChangeFormulaModeEvent);
            formulaAtom.Formula.ExitEditorEvent -= new Formula.FormulaDeleWork(Formula_ExitEditorEvent);
            formulaAtom.Formula.ActiveEvent -= new Formula.FormulaDeleWork(Formula_ActiveEvent);
            formulaAtom.Formula.BackwardToEndEvent -= new Formula.FormulaDeleWork(Formula_BackwardToEndEvent);
            formulaAtom.Formula.SwitchToNormalEdit -= new Formula.StringBooleanArgDeleWork(Formula_SwitchToNormalEdit);
            formulaAtom.Formula.ShowErrorMessage -= new Formula.StringArgDeleWork(Formula_ShowErrorMessage);
            formulaAtom.Formula.OnSelectAllEvent -= new Formula.FormulaDeleWork(Formula_SelectAllEvent);
            formulaAtom.Formula.ClearSelecttionContentEvent -= new Formula.TextSendEventHandler(Formula_ClearSelecttionContentEvent);


            formulaAtom.Formula.NeedBeginUndoTransectionEvent -= new Formula.FormulaDeleWork(Formula_NeedBeginUndoTransectionEvent);
            formulaAtom.Formula.NeedEndUndoTransectionEvent -= new Formula.FormulaDeleWork(Formula_NeedEndUndoTransectionEvent);

            #endregion

            #region bind event
            // The same handlers that were removed above are subscribed here, so the two lists must
            // be kept in step when an event is added or dropped.
            formulaAtom.Formula.CaretHeightChanged += new Formula.FormulaDeleWork(Formula_CaretHeightChanged);
            formulaAtom.Formula.SelectionChanged += new Formula.FormulaDeleWork(Formula_SelectionChanged);
            formulaAtom.Formula.ClearSelecttionContentEvent += new Formula.TextSendEventHandler(Formula_ClearSelecttionContentEvent);
            formulaAtom.Formula.SelectionShouldClear += new Formula.FormulaDeleWork(Formula_SelectionShouldClear);
            formulaAtom.Formula.SelectionRenderEvent += new Formula.FormulaDeleWork(Formula_SelectionRenderEvent);
            formulaAtom.Formula.CaretLocationChanged += new Formula.FormulaDeleWork(Formula_CaretLocationChanged);
            formulaAtom.Formula.FormulaChanged += new Formula.FormulaBoolDeleWork(Formula_FormulaChanged);
            formulaAtom.Formula.NewLineEvent += new Formula.StringArgDeleWork(Formula_NewLineEvent);
            formulaAtom.Formula.OnAssociate += new Formula.TextInfoArgDeleWork(Formula_OnAssociate);
            formulaAtom.Formula.AssociateFormProgressEvent += new Formula.SendEventHandle(Formula_AssociateFormProgressEvent);
            formulaAtom.Formula.MoveOutFeasibilityCheckEvent += new Formula.DirectionSendEventHandler(Formula_MoveOutFeasibilityCheckEvent);
            formulaAtom.Formula.EndEditing += new Formula.EndEdit(Formula_EndEditing);
            formulaAtom.Formula.ChangeFormulaModeEvent += new Formula.FormulaBoolDeleWork(Formula_ChangeFormulaModeEvent);
            formulaAtom.Formula.ExitEditorEvent += new Formula.FormulaDeleWork(Formula_ExitEditorEvent);
            formulaAtom.Formula.ActiveEvent += new Formula.FormulaDeleWork(Formula_ActiveEvent);
            formulaAtom.Formula.BackwardToEndEvent += new Formula.FormulaDeleWork(Formula_BackwardToEndEvent);
            formulaAtom.Formula.SwitchToNormalEdit += new Formula.StringBooleanArgDeleWork(Formula_SwitchToNormalEdit);
            formulaAtom.Formula.ShowErrorMessage += new Formula.StringArgDeleWork(Formula_ShowErrorMessage);
            formulaAtom.Formula.OnSelectAllEvent += new Formula.FormulaDeleWork(Formula_SelectAllEvent);

            formulaAtom.Formula.NeedBeginUndoTransectionEvent += new Formula.FormulaDeleWork(Formula_NeedBeginUndoTransectionEvent);
            formulaAtom.Formula.NeedEndUndoTransectionEvent += new Formula.FormulaDeleWork(Formula_NeedEndUndoTransectionEvent);
            #endregion

            // The formula joins the visual tree only after its handlers are attached, so events
            // raised once it is shown are already routed to the editor.
            TextVisual.Children.Add(formulaAtom.Formula);
            return (formulaAtom.Formula);
        }


        /// <summary>
        /// With needUndo the whole reset runs as one registered undo step; with false it runs
        /// directly and leaves no undo entry.
        /// </summary>
        internal void ResetTextAndFormulaWithUndo(string text, List<FormulaInfo> formulas, List<LinkInfo> linkInfos = null, bool needUndo = true)
        {
            if (needUndo)
            {
                RunAndRegisterUndoAction(() =>
                {
                    resetTextAndFormula(text, formulas, linkInfos);
                });
            }
            else { resetTextAndFormula(text, formulas, linkInfos); }
        }

        /// <summary>
        /// 用给定的文本、公式和链接替换编辑器内容（文本属性由调用方先设好），光标移到末尾
        /// </summary>
        private void resetTextAndFormula(string text, List<FormulaInfo> formulas, List<LinkInfo> linkInfos)
        {
            // Steps in order: clear the selection, drop an active formula before the formula
            // visuals are replaced by an empty list, load the new content, reset the edit place
            // and re-render. While _EditPlace is null, GetAssosiateText returns null.
            ClearSelectionState(true);
            if (ActiveVisual is Formula)
            {
                ActiveVisual = null;
            }
            UpdateFormulaVisual(new List<FormulaBlock>());
            LoadContent(text, formulas, null, _textDrawer, linkInfos ?? new List<LinkInfo>());
            _EditPlace = null;
            UpdateContentRender("");
        }


        /// <summary>
        /// Called when a formula receives input while the editor's mixed selection is non-empty.
        /// Inside one undo step, the selected content is cleared and the text is routed to wherever
        /// input now goes: a different active visual gets it as IME composition or inserted string,
        /// and returns false. With no active visual, the text goes into plain text. It returns
        /// true, and inserts nothing, when the selection is empty or the same formula stays active.
        /// </summary>
        private bool Formula_ClearSelecttionContentEvent(Formula formula, string text)
        {
            bool isOnIME = false;
            if (formula.IsOnIME(text)) { isOnIME = true; }

            bool formulaNotRemoved = true;
            if (_SelectedRange.Length > 0)
            {
                RunAndRegisterUndoAction(() =>
                {
                    ClearSelectionContent();
                    if (ActiveVisual != null && ActiveVisual != formula)
                    {
                        if (isOnIME)
                        {
                            ActiveVisual.OnIMEComposition(text);
                        }
                        else
                        {
                            Formula actFormula = ActiveVisual as Formula;
                            if (actFormula != null)
                            {
                                actFormula.InsertString(text, true);
                            }
                        }
                        formulaNotRemoved = false;
                    }
                    else if (ActiveVisual == null)
                    {
                        if (isOnIME)
                        {
                            OnIMEComposition(text);
                        }
                        else
                        {
                            InsertTextWithRevert(text, false);
                        }
                    }
                });
            }
            return formulaNotRemoved;
        }

        /// <summary>
        /// Closes the transaction opened by Formula_NeedBeginUndoTransectionEvent. The content
        /// snapshot taken here is restored by the first delegate and the second is empty. The
        /// registration happens before endTransaction so that it falls inside the transaction.
        /// </summary>
        private void Formula_NeedEndUndoTransectionEvent(Formula formula)
        {
            EditorContentInfo currentInfo = GetCurrentEditorContentInfo();
            UndoMG.RunAndRegisterUndoAction(() =>
            {
                ReadEditorContentInfo(currentInfo, true);
            }, () =>
            {
            });
            UndoMG.endTransaction();
        }

        /// <summary>
        /// Opens an undo transaction that Formula_NeedEndUndoTransectionEvent closes.
        /// beginTransaction comes first so that the registration below is part of it. Here the
        /// first delegate is empty, so nothing changes now, and the snapshot of the content at the
        /// start is restored by the second.
        /// </summary>
        private void Formula_NeedBeginUndoTransectionEvent(Formula formula)
        {
            UndoMG.beginTransaction();
            EditorContentInfo currentInfo = GetCurrentEditorContentInfo();
            UndoMG.RunAndRegisterUndoAction(() =>
            {
            }, () =>
            {
                ReadEditorContentInfo(currentInfo, true);
            });
        }

        private void Formula_SelectionContentClear(Formula formula)
        {
            ClearSelectionContent();
        }

        private void Formula_ChangeFormulaModeEvent(Formula formula, bool open)
        {
            ChangeFormulaMode(open);
        }

        private void Formula_ExitEditorEvent(Formula formula)
        {
            if (EndEditing != null)
            {
                EndEditing();
            }
        }

        /// <summary>
        /// When the formula reports selected rects, its block joins _SelectedFormulas (unless the
        /// list is null or already holds it). The range collapses to the formula's single text
        /// slot: a formula at 7 gives Range(7, 1). RenderSelection runs in every case, so clearing
        /// a formula's selection also refreshes the display.
        /// </summary>
        private void Formula_SelectionRenderEvent(Formula formula)
        {
            if (formula.GetSelectedRects().Count > 0)
            {
                FormulaBlock atom = GetFormulaAtom(formula);
                if (atom != null)
                {
                    if (_SelectedFormulas != null && !_SelectedFormulas.Contains(atom))
                    {
                        _SelectedFormulas.Add(atom);
                    }
                    _SelectedRange = new Range(atom.Location, 1);
                }
            }
            RenderSelection();
        }

        /// <summary>
        /// Leaves the formula going backward, then moves backward once more in plain text.
        /// </summary>
        private void Formula_BackwardToEndEvent(Formula formula)
        {
            ChangeActiveBlock(null, Direction.Backward, true);
            Backward();
        }

        /// <summary>
        /// Re-activating the formula that is already active does nothing, which avoids a redundant
        /// active block change.
        /// </summary>
        private void Formula_ActiveEvent(Formula formula)
        {
            if (ActiveVisual == formula)
            {
                return;
            }
            else
            {
                ChangeActiveBlock(formula, Direction.None, true);
            }
        }

        /// <summary>
        /// Inside one undo step, the caret leaves the formula forward and a line break is inserted.
        /// Non-empty text becomes a new formula on the new line, inserted with 0 as the second
        /// argument.
        /// </summary>
        private void Formula_NewLineEvent(string text)
        {
            RunAndRegisterUndoAction(() =>
            {
                ChangeActiveBlock(null, Direction.Forward, true);
                InsertTextWithRevert("\r\n", false);
                if (!string.IsNullOrEmpty(text))
                {
                    insertFormula(text, 0);
                }
            });
        }



        /// <summary>
        /// Leaves the formula forward and inserts the text. When isEnd is false, MoveLeft runs
        /// first, so the text goes one step left of where the caret lands. Unlike the new-line
        /// handler, this is not wrapped in RunAndRegisterUndoAction.
        /// </summary>
        private void Formula_SwitchToNormalEdit(string text, bool isEnd)
        {
            ChangeActiveBlock(null, Direction.Forward, true);
            if (!String.IsNullOrEmpty(text))
            {
                if (isEnd)
                {
                    InsertTextWithRevert(text, false);
                }
                else
                {
                    MoveLeft();
                    InsertTextWithRevert(text, false);
                }
            }
        }

        private void Formula_ShowErrorMessage(string text)
        {
            if (ShowErrorMessage != null)
            {
                ShowErrorMessage(text);
            }
        }

        private void Formula_SelectAllEvent(Formula formula)
        {
            SelectAll(false);
        }

        /// <summary>
        /// With no subscriber, or with a subscriber that returns false, the key is reported as
        /// unhandled.
        /// </summary>
        private bool Formula_AssociateFormProgressEvent(KeyEventArgs e)
        {
            bool? flag = AssociateFormProgressEvent?.Invoke(e);
            if (flag == true) return true;
            return false;
        }

        private bool Formula_MoveOutFeasibilityCheckEvent(Formula formula, Direction moveOutDirection) => CheckMoveOutFeasibility(formula, moveOutDirection);

        /// <summary>
        /// CurrentStructAssociateText is reset to empty each time and is then filled only from an
        /// active Formula with a non-null value, which is cast to string.
        /// </summary>
        private LatexInfo Formula_OnAssociate(AssociateTextInfo textinfo)
        {
            CurrentStructAssociateText = "";
            if (ActiveVisual != null)
            {
                Formula actFormula = ActiveVisual as Formula;
                if (actFormula != null && actFormula.CurrentStructAssociateText != null)
                {
                    CurrentStructAssociateText = (string)actFormula.CurrentStructAssociateText;
                }
            }
            return SendAssociate(textinfo);
        }

        /// <summary>
        /// The formula is validated on every change, and the whole content is re-rendered only when
        /// the formula asks for it.
        /// </summary>
        private void Formula_FormulaChanged(Formula formula, bool needRender)
        {
            verifyFormulaValiable(formula);
            if (needRender)
            {
                UpdateContentRender("");
            }
        }

        /// <summary>
        /// Caret events from formulas that are not active are ignored, so a background formula
        /// cannot move the editor's caret.
        /// </summary>
        private void Formula_CaretLocationChanged(Formula formula)
        {
            if (formula != null && (formula == ActiveVisual)) { SetEditPoint(EditPosition); }
        }

        private void Formula_CaretHeightChanged(Formula formula)
        {
            if (formula != null && (formula == ActiveVisual)) { SetCaretHeight(CaretSize); }
        }

        /// <summary>
        /// With Shift held, the mixed selection runs from the anchor MoveStartPoint to the vertical
        /// middle of the formula caret. A caret at (40, 100) with height 20 ends at (40, 110).
        /// Without Shift, the selection is cleared and the anchor is reset to (-1, -1), the reset
        /// value every handler here uses.
        /// </summary>
        private void Formula_SelectionChanged(Formula formula)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                var endPoint = formula.GetCaretPoint();
                var endFHprel = (endPoint.Y + formula.GetCaretHeight() / 2);
                var endP = new Point(endPoint.X, endFHprel);
                // The anchor is copied as a new Point from MoveStartPoint.
                var startP = new Point(this.MoveStartPoint.X, this.MoveStartPoint.Y);//按下去的点
                MixedSelectionWithPoint(startP, endP);

            }
            else
            {
                ClearSelectionState(true);
                this.MoveStartPoint = new Point(-1, -1);
            }
        }
        /// <summary>
        /// Clears the selection with false, unlike the non-Shift path of Formula_SelectionChanged,
        /// which passes true.
        /// </summary>
        private void Formula_SelectionShouldClear(Formula formula)
        {
            ClearSelectionState(false);
            this.MoveStartPoint = new Point(-1, -1);
        }

        /// <summary>
        /// Leaves the formula in the given direction. With withSelect, the mixed selection runs
        /// from the anchor to the vertical middle of the editor caret. The point used for the
        /// selection, endP, is computed from the editor caret before the active formula is checked.
        /// Otherwise the formula's caret, the selection and the association (sent as null) are
        /// cleared, and the anchor is reset.
        /// </summary>
        private void Formula_EndEditing(Formula formula, Direction moveOutDirection, bool withSelect)
        {
            ChangeActiveBlock(null, moveOutDirection, true);

            if (withSelect)
            {
                var endPoint = this.Caret.Position;
                var endFHprel = (endPoint.Y + this.Caret.Height / 2);
                var endP = new Point(endPoint.X, endFHprel);

                if (this.ActiveVisual != null)
                {
                    var activeFormula = this.ActiveVisual as Formula;
                    if (activeFormula != null)
                    {
                        endPoint = activeFormula.GetCaretPoint();
                    }
                }
                MixedSelectionWithPoint(this.MoveStartPoint, endP);
            }
            else
            {
                formula.ClearCaretInfo();
                ClearSelectionState(false);
                SendAssociate(null);
                this.MoveStartPoint = new Point(-1, -1);
            }
        }

        /// <summary>
        /// Builds association text from at most the 30 characters before the caret, and only while
        /// no block is active. If a formula lies in that window, the text starts just after the
        /// nearest one, and that formula's own associate text is put in front. With the caret at 50
        /// and a formula at 35, originText is characters 36 to 49. With an active visual, both
        /// strings stay empty and m_lastAssociateFormula is left unchanged.
        /// </summary>
        public AssociateTextInfo GetAssosiateText()
        {
            if (_EditPlace == null) return null;

            string associateText = "";
            string originText = "";
            if (ActiveVisual == null)
            {
                var tLocation = _EditPlace.LocationCount();
                // Clamps the window end to the text length, so a stale caret past the end cannot
                // overrun Substring.
                var searchEnd = Math.Min(m_originalText.Length, tLocation);
                var searchStart = Math.Max(0, searchEnd - 30);
                FormulaBlock nearestFormula = null;
                if (Formulas != null && Formulas.Count > 0)
                {
                    foreach (var ele in Formulas)
                    {
                        if (ele.Location >= searchStart && ele.Location < searchEnd)
                        {
                            // Among formulas in the window, the one with the greatest location is
                            // kept, being the one closest to the caret.
                            if (nearestFormula == null || nearestFormula.Location < ele.Location)
                            {
                                nearestFormula = ele;
                            }
                        }
                    }
                }

                if (nearestFormula != null)
                {
                    // A formula takes one text slot, so the text starts at Location + 1. A formula
                    // just before the caret gives an empty originText.
                    searchStart = nearestFormula.Location + 1;
                }

                // With the caret at 0 the window is empty and both strings stay "".
                if (searchEnd > 0)
                {
                    originText = m_originalText.Substring(searchStart, searchEnd - searchStart);
                    associateText = originText;
                }

                if (nearestFormula != null)
                {
                    associateText = nearestFormula.Formula.GetAssociateText() + originText;
                }
                m_lastAssociateFormula = nearestFormula;
            }
            AssociateTextInfo info = new AssociateTextInfo()
            {
                AssociateText = associateText,
                OriginText = originText,
            };
            return info;
        }
        /// <summary>
        /// 检查相邻公式位置是否需要合并公式
        /// </summary>
        /// <param name="mainFormulaBlock">前面的公式</param>
        /// <param name="secondFormulaBlock">后面的公式</param>
        /// <returns>是否要合并</returns>
        private bool CheckFormulaNeedCombine(FormulaBlock mainFormulaBlock, FormulaBlock secondFormulaBlock)
        {
            // secondFormulaBlock is dereferenced without a check and must be non-null. Each kind
            // of span is compared by reference. True is returned when the first formula lies in a
            // link, text attribute, background, foreground or mark line span that is not the very
            // object covering the second. A kind that has no span at the first location never
            // yields true, even if the second formula has one.
            if (mainFormulaBlock == null) return false;
            int mainLoc = mainFormulaBlock.Location;
            int secondLoc = secondFormulaBlock.Location;
            var mainlink = this.LinkInfos?.Find(p => p.LinkRange.ContainLocation(mainLoc));
            var secondlink = this.LinkInfos?.Find(p => p.LinkRange.ContainLocation(secondLoc));
            if (mainlink != null && mainlink != secondlink)
            {
                return true;
            }

            var mainTextAttr = this.TextAttributeInfos?.Find(p => p.Range.ContainLocation(mainLoc));
            var secondTextAttr = this.TextAttributeInfos?.Find(p => p.Range.ContainLocation(secondLoc));
            if (mainTextAttr != null && mainTextAttr != secondTextAttr)
            {
                return true;
            }

            var mainBgColor = this.BgColorInfos?.Find(p => p.Range.ContainLocation(mainLoc));
            var secondBgColor = this.BgColorInfos?.Find(p => p.Range.ContainLocation(secondLoc));
            if (mainBgColor != null && mainBgColor != secondBgColor)
            {
                return true;
            }

            var mainFgColor = this.FgColorInfos?.Find(p => p.Range.ContainLocation(mainLoc));
            var secondFgColor = this.FgColorInfos?.Find(p => p.Range.ContainLocation(secondLoc));
            if (mainFgColor != null && mainFgColor != secondFgColor)
            {
                return true;
            }
            var mainMarkline = this.MarkLineInfos?.Find(p => p.Range.ContainLocation(mainLoc));
            var secondMarkline = this.MarkLineInfos?.Find(p => p.Range.ContainLocation(secondLoc));
            if (mainMarkline != null && mainMarkline != secondMarkline)
            {
                return true;
            }
            return false;
        }

        private void InitLinkData()
        {
            this.LinkInfos = new List<LinkInfo>();
        }

        /// <summary>
        /// Binds a link in one undo step. With a non-empty selection, the selected text is linked.
        /// An active formula gets nothing, and an active table passes the link to its active cell's
        /// editor. Otherwise, when editing, LinkText is inserted at the caret and linked; when not
        /// editing, the whole text is linked. LinkInfos is created before the undo step, so it
        /// exists even when no link is added.
        /// </summary>
        public void LinkBind(Business.Model.Link.LinkModel linkModel, bool inEdting = true)
        {
            if (linkModel == null)
                return;
            if (LinkInfos == null)
            {
                LinkInfos = new List<LinkInfo>();
            }
            RunAndRegisterUndoAction(() =>
            {
                // An empty selected substring returns from the undo action without adding a link.
                if (this._SelectedRange.Length > 0)
                {
                    string selectedText = m_originalText.Substring(_SelectedRange.Location, _SelectedRange.Length);
                    if (!string.IsNullOrEmpty(selectedText))
                    {
                        linkModel.LinkRange = new Range(_SelectedRange.Location, _SelectedRange.Length);
                        linkModel.LinkText = selectedText;
                    }
                    else
                    {
                        return;
                    }
                    var linkInfo = Convertor.ConvertLinkModelToLinkInfo(linkModel);
                    LinkInfos.Add(linkInfo);
                }
                else if (this.ActiveVisual is Formula)
                {
                    return;
                }
                else
                {
                    var visualTable = this.ActiveVisual as VisualTable;
                    if (visualTable != null)
                    {
                        visualTable.ActiveCell.Editor.LinkBind(linkModel, inEdting);
                    }
                    else
                    {
                        if (inEdting)
                        {
                            // The location is captured before the text is added. With the caret at
                            // 12, "abc" gives Range(12, 3). A null edit place uses 0, and a
                            // location past the end is clamped to the text length.
                            int location = 0;
                            if (this._EditPlace != null)
                            {
                                location = this._EditPlace.LocationCount();
                            }
                            if(location > m_originalText.Length)
                            {
                                location = m_originalText.Length;
                            }

                            // With empty LinkText, nothing is inserted and the model keeps the
                            // LinkRange it came with.
                            if (!string.IsNullOrEmpty(linkModel.LinkText))
                            {
                                addTextToLines(linkModel.LinkText);
                                linkModel.LinkRange = new Range(location, linkModel.LinkText.Length);
                            }
                        }
                        else
                        {
                            linkModel.LinkRange = new Range(0, m_originalText.Length);
                        }
                        var linkInfo = Convertor.ConvertLinkModelToLinkInfo(linkModel);
                        // A null conversion result adds nothing.
                        if (linkInfo != null)
                        {
                            LinkInfos.Add(linkInfo);
                        }
                    }
                }
            });
        }
    }
}
