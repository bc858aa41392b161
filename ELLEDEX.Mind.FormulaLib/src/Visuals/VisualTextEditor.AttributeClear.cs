/*
 * Moves editor state in and out of an EditorContentInfo snapshot and clears text attributes over a
 * range. ReadEditorContentInfo rebuilds the text, formula and table blocks, attribute lists,
 * selection and active block from a snapshot, then renders. GetCurrentEditorContentInfo builds the
 * reverse snapshot from the same fields. The Clear methods each pass a closure over
 * _SelectedRange, or over the whole of m_originalText, to RunAndRegisterUndoAction.
 * AddAttributeContextMenu wires those clears into menu items, offering only the attribute kinds
 * the selection contains. Small helpers test formula and table membership, and InactiveFormula
 * releases the active visual according to its select cover type.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 文本编辑器的渲染器
    /// </summary>
    public partial class VisualTextEditor : EditorInnerVisual
    {
        /// <summary>
        /// 读取编辑器配置信息
        /// </summary>
        /// <param name="contentInfo"></param>
        public void ReadEditorContentInfo(EditorContentInfo contentInfo, bool onEditing = true)
        {
            // Any exception is logged and swallowed. Fields assigned before the failing step keep
            // their new values, so the editor can hold a mix of old and new state.
            try
            {
                // The insert location is kept only while this call runs. It is reset to -1 right
                // after UpdateContentRender below.
                if (onEditing)
                {
                    m_insertLocationBeforeIME = contentInfo.InsertLocation;
                }
                // A null or empty snapshot text becomes "". The clear-all paths rely on this,
                // because they read m_originalText.Length.
                if (!string.IsNullOrEmpty(contentInfo.Text))
                {
                    m_originalText = contentInfo.Text;
                }
                else
                {
                    m_originalText = "";
                }

                // UpdateFormulaVisual is called in both branches. When the snapshot has no formula
                // atoms it gets an empty list, and formulaBlocks stays empty for the Formulas
                // rebuild further down.
                var formulaBlocks = new List<FormulaBlock>();
                if (contentInfo.FormulaAtoms != null)
                {
                    formulaBlocks = contentInfo.FormulaAtoms.Select(f => f.GetFormulaAtom()).ToList();
                    UpdateFormulaVisual(formulaBlocks);
                }
                else
                {
                    UpdateFormulaVisual(new List<FormulaBlock>());
                }

                // Follows the same pattern as formulas: UpdateTableVisual always runs, with an
                // empty list when TableAtoms is null.
                var tableBlocks = new List<TableBlock>();
                if (contentInfo.TableAtoms != null)
                {
                    tableBlocks = contentInfo.TableAtoms.Select(t => t.GetTableBlock()).ToList();
                    UpdateTableVisual(tableBlocks);
                }
                else
                {
                    UpdateTableVisual(new List<TableBlock>());
                }

                // Tables is reset here and filled at the end, together with Formulas, from the
                // blocks converted above.
                this.Tables = new List<TableBlock>();
                this.LinkInfos = new List<LinkInfo>();
                // Each attribute list is rebuilt from the Clone() results of the snapshot entries.
                // A null or empty source leaves an empty list, never null. The 'as' casts yield
                // null for a clone of another type, and GetCurrentEditorContentInfo skips null
                // entries when it copies back.
                if (contentInfo.LinkInfos != null && contentInfo.LinkInfos.Count > 0)
                {
                    this.LinkInfos = contentInfo.LinkInfos.Select(l => l.Clone()).ToList();
                }
                this.FgColorInfos = new List<FgColorInfo>();
                if (contentInfo.FgColorInfos != null && contentInfo.FgColorInfos.Count > 0)
                {
                    this.FgColorInfos = contentInfo.FgColorInfos.Select(i => (i.Clone() as FgColorInfo)).ToList();
                }
                this.BgColorInfos = new List<BgColorInfo>();
                if (contentInfo.BgColorInfos != null && contentInfo.BgColorInfos.Count > 0)
                {
                    this.BgColorInfos = contentInfo.BgColorInfos.Select(i => (i.Clone() as BgColorInfo)).ToList();
                }
                this.TextAttributeInfos = new List<TextAttributeInfo>();
                if (contentInfo.TextAttributeInfos != null && contentInfo.TextAttributeInfos.Count > 0)
                {
                    this.TextAttributeInfos = contentInfo.TextAttributeInfos.Select(i => (i.Clone() as TextAttributeInfo)).ToList();
                }
                this.MarkLineInfos = new List<MarkLineInfo>();
                if (contentInfo.MarkLineInfos != null && contentInfo.MarkLineInfos.Count > 0)
                {
                    this.MarkLineInfos = contentInfo.MarkLineInfos.Select(i => (i.Clone() as MarkLineInfo)).ToList();
                }

                this.Formulas = new List<FormulaBlock>();
                this.Formulas.AddRange(formulaBlocks);
                this.Tables.AddRange(tableBlocks);

                // Selection and the active block are restored only when onEditing is true. Without
                // it, only content and rendering change.
                if (onEditing)
                {
                    bool isActiveOnBlock = false;
                    // When the editor is not editing, the selection falls back to default(Range)
                    // and the snapshot's range is ignored.
                    if (this.IsEdting)
                    {
                        _SelectedRange = new Range(contentInfo.SelectedRange.Location, contentInfo.SelectedRange.Length);
                    }
                    else
                    {
                        _SelectedRange = default(Range);
                    }
                    // The snapshot's active visual is searched only while editing, and only if it
                    // differs from the current one. Formulas are checked first, then Tables,
                    // comparing each block's Formula or Table with Equals.
                    var activeVisual = contentInfo.ActiveVisual;
                    if (activeVisual != null && this.IsEdting && activeVisual != this.ActiveVisual)
                    {
                        foreach (var formulaBlock in this.Formulas)
                        {
                            if (formulaBlock.Formula.Equals(activeVisual))
                            {
                                isActiveOnBlock = true;
                                break;
                            }
                        }
                        if (!isActiveOnBlock)
                        {
                            foreach (var tableBlock in this.Tables)
                            {
                                if (tableBlock.Table.Equals(activeVisual))
                                {
                                    isActiveOnBlock = true;
                                    break;
                                }
                            }
                        }
                    }
                    // There are three outcomes. If a matching block is found, ChangeActiveBlock
                    // activates it with Direction.NONE. Otherwise a current active visual that
                    // differs from the snapshot's is deactivated with Inactive(true) and cleared.
                    // If the current one equals the snapshot's, it is re-activated with
                    // Active(true, false).
                    if (isActiveOnBlock)
                    {
                        this.ChangeActiveBlock(activeVisual, Direction.NONE, true);
                    }
                    else if (this.ActiveVisual != null && this.ActiveVisual != activeVisual)
                    {
                        this.ActiveVisual.Inactive(true);
                        this.ActiveVisual = null;
                    }
                    else if (this.ActiveVisual != null)
                    {
                        this.ActiveVisual.Active(true, false);
                    }
                }
                // Rendering happens after the lists and the active block are settled, but before
                // the selected blocks and range are applied below.
                this.UpdateContentRender("");
                m_insertLocationBeforeIME = -1;
                if (onEditing)
                {
                    // Each selected formula is rebuilt from its atom and flagged IsSelected. It
                    // copies the cover type stored in the atom's formula, then
                    // ConfigSelection(false) runs.
                    if (contentInfo.SelectedFormulaAtoms != null && this.IsEdting)
                    {
                        var selectedFormulas = contentInfo.SelectedFormulaAtoms.Select(f =>
                        {
                            var formulaBlock = f.GetFormulaAtom();
                            formulaBlock.Formula.IsSelected = true;
                            formulaBlock.Formula.SelectCoverType = f.FormulaAtom.Formula.SelectCoverType;
                            formulaBlock.Formula.ConfigSelection(false);
                            return formulaBlock;
                        }).ToList();
                        _SelectedFormulas = selectedFormulas;
                    }
                    // Selected tables always get SELECTED_COVER_TYPE_FONT, whatever cover type
                    // they had when the snapshot was taken.
                    if (contentInfo.SelectedTableAtoms != null && this.IsEdting)
                    {
                        var selectedTables = contentInfo.SelectedTableAtoms.Select(t =>
                        {
                            var tableBlock = t.GetTableBlock();
                            tableBlock.Table.IsSelected = true;
                            tableBlock.Table.SelectCoverType = SelectCoverType.SELECTED_COVER_TYPE_FONT;
                            return tableBlock;
                        }).ToList();
                        _SelectedTables = selectedTables;
                    }
                    // SelectByRange uses _SelectedRange, set above to the snapshot range or to
                    // default. UpdateUndoInfo is invoked only when something is attached.
                    SelectByRange(_SelectedRange);
                    this.UpdateUndoInfo?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("读取编辑器信息失败", ex);
            }
        }

        /// <summary>
        /// 获取当前EditorBoard的状态信息
        /// </summary>
        public EditorContentInfo GetCurrentEditorContentInfo()
        {
            // Builds the snapshot that ReadEditorContentInfo consumes.
            EditorContentInfo contentInfo = new EditorContentInfo();
            contentInfo.SelectedRange = new Range(_SelectedRange.Location, _SelectedRange.Length);
            // With no edit place, the insert location is reported as 0.
            var insertLocation = 0;
            if (_EditPlace != null)
            {
                insertLocation = _EditPlace.LocationCount();
            }
            contentInfo.InsertLocation = insertLocation;
            // Text is left unset when the editor text is empty. ReadEditorContentInfo maps that
            // back to "".
            if (!string.IsNullOrEmpty(m_originalText))
            {
                contentInfo.Text = m_originalText;
            }
            // FormulaAtoms and TableAtoms are set only when at least one block exists. The reader
            // treats an unset (null) list as empty.
            var formulaAtoms = this.Formulas.Select(f => f.CloneToOrderAtom());
            if (formulaAtoms != null && formulaAtoms.Any())
            {
                contentInfo.FormulaAtoms = formulaAtoms.ToList();
            }
            if (_SelectedFormulas != null)
            {
                var selectedFormulaAtoms = _SelectedFormulas.Select(f => f.CloneToOrderAtom());
                if (selectedFormulaAtoms != null && selectedFormulaAtoms.Any())
                {
                    contentInfo.SelectedFormulaAtoms = selectedFormulaAtoms.ToList();
                }
            }

            var tableAtoms = this.Tables.Select(t => t.CloneToOrderAtom());
            if (tableAtoms != null && tableAtoms.Any())
            {
                contentInfo.TableAtoms = tableAtoms.ToList();
            }
            if (_SelectedTables != null)
            {
                var selectedTableAtoms = _SelectedTables.Select(t => t.CloneToOrderAtom());
                if (selectedTableAtoms != null && selectedTableAtoms.Any())
                {
                    contentInfo.SelectedTableAtoms = selectedTableAtoms.ToList();
                }
            }
            // The active visual is stored as the same reference, not cloned. ReadEditorContentInfo
            // compares it against block formulas and tables with Equals.
            contentInfo.ActiveVisual = this.ActiveVisual;

            // Attribute lists are always non-null in the snapshot. Each holds the Clone() results
            // of the non-null entries.
            contentInfo.LinkInfos = new List<LinkInfo>();
            if (this.LinkInfos != null && this.LinkInfos.Count > 0)
            {
                foreach (var linkInfo in this.LinkInfos)
                {
                    contentInfo.LinkInfos.Add(linkInfo.Clone());
                }
            }
            contentInfo.FgColorInfos = new List<FgColorInfo>();
            if (this.FgColorInfos != null && this.FgColorInfos.Count > 0)
            {
                foreach (var fgColorInfo in this.FgColorInfos)
                {
                    if (fgColorInfo != null)
                    {
                        contentInfo.FgColorInfos.Add(fgColorInfo.Clone() as FgColorInfo);
                    }
                }
            }
            contentInfo.BgColorInfos = new List<BgColorInfo>();
            if (this.BgColorInfos != null && this.BgColorInfos.Count > 0)
            {
                foreach (var bgColorInfo in this.BgColorInfos)
                {
                    if (bgColorInfo != null)
                    {
                        contentInfo.BgColorInfos.Add(bgColorInfo.Clone() as BgColorInfo);
                    }
                }
            }
            contentInfo.TextAttributeInfos = new List<TextAttributeInfo>();
            if (this.TextAttributeInfos != null && this.TextAttributeInfos.Count > 0)
            {
                foreach (var textAttributeInfo in this.TextAttributeInfos)
                {
                    if (textAttributeInfo != null)
                    {
                        contentInfo.TextAttributeInfos.Add(textAttributeInfo.Clone() as TextAttributeInfo);
                    }
                }
            }
            contentInfo.MarkLineInfos = new List<MarkLineInfo>();
            if (this.MarkLineInfos != null && this.MarkLineInfos.Count > 0)
            {
                foreach (var markLineInfo in this.MarkLineInfos)
                {
                    if (markLineInfo != null)
                    {
                        contentInfo.MarkLineInfos.Add(markLineInfo.Clone() as MarkLineInfo);
                    }
                }
            }
            return contentInfo;
        }

        /// <summary>
        /// 清除选中文本的所有自定义属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedAttributeInfos(object sender, RoutedEventArgs e)
        {
            // Context-menu handler; it clears only the current selection.
            this.ClearAllAttributeInfos(false);
        }

        /// <summary>
        /// 清除选中文本的所有自定义属性
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearAllAttributeInfos(bool clearAll)
        {
            // The range is fixed before the action is registered, unlike the single-attribute
            // clears, which read _SelectedRange inside the closure. With clearAll and text "abc",
            // the range is Range(0, 3).
            var selectedRange = _SelectedRange;
            if (clearAll)
            {
                selectedRange = new Range(0, m_originalText.Length);
            }
            // All four attribute kinds are cleared inside one RunAndRegisterUndoAction call, in
            // the order foreground, background, text attribute, mark line.
            this.RunAndRegisterUndoAction(() =>
            {
                clearFgColorInfoWithSeletedRange(selectedRange);
                clearBgColorInfoWithSeletedRange(selectedRange);
                clearTextAttributeInfoWithSelectedRange(selectedRange);
                clearMarklineInfoWithSelectedRange(selectedRange);
            });
        }

        /// <summary>
        /// 清除文本前景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedFgColorInfo(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedFgColorInfo(false);
        }

        /// <summary>
        /// 清除文本前景色
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedFgColorInfo(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                // The range is read when the closure runs, so it reflects _SelectedRange at that
                // moment.
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                clearFgColorInfoWithSeletedRange(selectedRange);
            });
        }

        /// <summary>
        /// 清除文本背景色
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedBgColorInfos(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedBgColorInfos(false);
        }

        /// <summary>
        /// 清除文本背景色
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedBgColorInfos(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                clearBgColorInfoWithSeletedRange(selectedRange);
            });
        }

        /// <summary>
        /// 清除文本字体属性
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedTextAttributeInfos(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedTextAttributeInfos(false);
        }

        /// <summary>
        /// 清除文本字体属性
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedTextAttributeInfos(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                clearTextAttributeInfoWithSelectedRange(selectedRange);
            });
        }

        /// <summary>
        /// 清除文本下划线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedUnderLineInfos(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedUnderLineInfos(false);
        }

        /// <summary>
        /// 清除文本下划线
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedUnderLineInfos(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                // Only UNDERLINE mark lines are targeted, so strikethrough lines in the range are
                // left alone.
                clearMarklineInfoWithSelectedRange(selectedRange, MarklineType.UNDERLINE);
            });
        }

        /// <summary>
        /// 清除文本删除线
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void clearSelectedStrikeThroughInfos(object sender, RoutedEventArgs e)
        {
            this.ClearSelectedStrikeThroughInfos(false);
        }

        /// <summary>
        /// 清除文本删除线
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedStrikeThroughInfos(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                // Only STRIKETHROUGH mark lines are targeted.
                clearMarklineInfoWithSelectedRange(selectedRange, MarklineType.STRIKETHROUGH);
            });
        }

        /// <summary>
        /// 清除文本的全部标记线
        /// </summary>
        /// <param name="clearAll">是否清除全部，false表示清除选中部分，true表示清除全部</param>
        public void ClearSelectedMarklineInfos(bool clearAll)
        {
            this.RunAndRegisterUndoAction(() =>
            {
                Range selectedRange = _SelectedRange;
                if (clearAll)
                {
                    selectedRange = new Range(0, m_originalText.Length);
                }
                //缺省值是MarklineType.NONE，把这个类型作为判断条件，来判断全部清除
                clearMarklineInfoWithSelectedRange(selectedRange, MarklineType.NONE);
            });
        }

        /// <summary>
        /// 根据选中的范围添加清除文本属性相关的菜单项
        /// </summary>
        /// <param name="contentMenu"></param>
        /// <param name="table"></param>
        private void AddAttributeContextMenu(ContextMenu contentMenu, VisualTable table)
        {
            // The six selection queries run first, before the Contain checks below. Their return
            // values are not used here.
            this.GetSelectionFgColorInfos(false);
            this.GetSelectionBgColorInfos(false);
            this.GetSelectionTextAttributeInfos(false);
            this.GetSelectionTextMarkLineInfos(false);
            this.GetSelectionUnderlineInfos(false);
            this.GetSelectionStrikeThroughInfos(false);
            var containBgColor = ContainBgColorInSelectionRange(false);
            var containFgColor = ContainFgColorInSelectionRange(false);
            var containTextAttribute = ContainTextAttributeInfosInSelectionRange(false);
            var containUnderline = ContainUnderlineInfoInSelectionRange(false);
            var containStrikethroughInfos = ContainStrikeThroughInfoInSelectionRange(false);
            // The menu grows only if the selection holds at least one attribute kind. A submenu
            // gets one item per kind that is present, followed by a clear-everything item and a
            // separator. Every item acts on the current selection only, passing false.
            if (containBgColor || containFgColor || containTextAttribute || containUnderline || containStrikethroughInfos)
            {
                var clearAttributesItem = this.CreateMenuItem("清除选中文本单个自定义属性", null);
                contentMenu.Items.Add(clearAttributesItem);
                if (containBgColor)
                {
                    var clearBgColorItem = this.CreateMenuItem("背景色", clearSelectedBgColorInfos);
                    clearAttributesItem.Items.Add(clearBgColorItem);
                }
                if (containFgColor)
                {
                    var clearFgColorItem = this.CreateMenuItem("前景色", clearSelectedFgColorInfo);
                    clearAttributesItem.Items.Add(clearFgColorItem);
                }
                if (containTextAttribute)
                {
                    var clearTextAttributeItem = this.CreateMenuItem("字体字号字体样式", clearSelectedTextAttributeInfos);
                    clearAttributesItem.Items.Add(clearTextAttributeItem);
                }
                if (containUnderline)
                {
                    var clearUnderlineItem = this.CreateMenuItem("下划线", clearSelectedUnderLineInfos);
                    clearAttributesItem.Items.Add(clearUnderlineItem);
                }
                if (containStrikethroughInfos)
                {
                    var clearStrikethroughItem = this.CreateMenuItem("删除线", clearSelectedStrikeThroughInfos);
                    clearAttributesItem.Items.Add(clearStrikethroughItem);
                }
                var clearAllAttributesItem = this.CreateMenuItem("清除选中文本所有自定义属性", clearSelectedAttributeInfos);
                contentMenu.Items.Add(clearAllAttributesItem);
                contentMenu.Items.Add(new Separator());
            }
        }

        /// <summary>
        /// 判断指定的公式是否在公式列表中
        /// </summary>
        /// <param name="formula"></param>
        /// <returns></returns>
        private bool ContainFormula(Formula formula)
        {
            // Matches by Formula.Equals against each block. A null Formulas list gives false.
            if (this.Formulas != null)
            {
                var result = this.Formulas.Find(f => { return f.Formula.Equals(formula); });
                if (result != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 判断指定的范围内有无公式
        /// </summary>
        /// <param name="wordRange"></param>
        /// <returns></returns>
        private bool IsContainFormula(Range wordRange)
        {
            // Each formula block is treated as a one-character Range at its Location, so a block
            // at 7 is tested as Range(7, 1) with wordRange.ContainsRange. The first hit returns
            // true.
            if (this.Formulas.Any())
            {
                foreach (var formulaBlock in this.Formulas)
                {
                    Range formulaRange = new Range(formulaBlock.Location, 1);
                    if (wordRange.ContainsRange(formulaRange))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 判断指定的范围内有无表格
        /// </summary>
        /// <param name="wordRange"></param>
        /// <returns></returns>
        private bool IsContainTable(Range wordRange)
        {
            // Works the same way as IsContainFormula: each table block occupies one character at
            // its Location.
            if (this.Tables.Any())
            {
                foreach (var tableBlock in this.Tables)
                {
                    Range tableRange = new Range(tableBlock.Location, 1);
                    if (wordRange.ContainsRange(tableRange))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 取消激活在FormulaBlock域上的点击，同时在该坐标更新新的位置，若是双击，则全选中公式，取消激活
        /// </summary>
        /// <param name="pt">放置闪亮光标的坐标</param>
        private void InactiveFormula(Point pt, Direction direction)
        {
            // Cover info is first updated from MoveStartPoint to pt, then the visual is released
            // by its resulting cover type. NONE calls Inactive(true), SELECTED_COVER_TYPE_FONT
            // calls Inactive(false), and SELECTED_COVER_TYPE calls
            // InactiveWithoutClear(direction). Any other type makes no call. ActiveVisual is
            // cleared in every case.
            if (this.ActiveVisual != null)
            {
                var formula = this.ActiveVisual;
                if (formula != null)
                {
                    UpdateFormulasAndTablesSelectCoverInfo(MoveStartPoint, pt, formula);
                    if (formula.SelectCoverType == SelectCoverType.NONE_COVER_TYPE)
                    {
                        formula.Inactive(true);
                    }
                    else if (formula.SelectCoverType == SelectCoverType.SELECTED_COVER_TYPE_FONT)
                    {
                        formula.Inactive(false);
                    }
                    else if (formula.SelectCoverType == SelectCoverType.SELECTED_COVER_TYPE)
                    {
                        formula.InactiveWithoutClear(direction);
                    }
                }
                this.ActiveVisual = null;
            }
        }
    }
}
