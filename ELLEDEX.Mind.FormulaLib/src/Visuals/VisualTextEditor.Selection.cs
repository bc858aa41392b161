/*
 * Tracks and renders the text selection of an editor whose text mixes plain characters with
 * embedded formula and table blocks, each treated as occupying one character position. A selection
 * arrives either as two points (GetSelection) or as a character range (SelectByRange,
 * KeyboardSelection, SelectAll). Points are mapped to a range through the text layout, the blocks
 * inside it are collected, and each block gets a cover type (None, PartCover, CompletelyCover)
 * from its geometry. RegulateSelectRange then trims range ends that sit on uncovered formulas, so
 * cover types must be set before a range is rendered. Text and formula rectangles are merged per
 * line before drawing, and the insert methods hand off to an active table editor or formula, or
 * else run through RunAndRegisterUndoAction.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Tracker;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        /// <summary>
        /// 如果选择文本包含整个公式，设置公式的选择类型为全选中
        /// <para>分别对应公式与表格</para>
        /// </summary>
        private void SetAllFormulasAndTablesToCompletelyCoverType()
        {
            // Marks every formula as completely covered and makes the selected list equal to the
            // full formula list; the list is rebuilt only when formulas exist.
            if (Formulas.Count > 0)
            {
                _SelectedFormulas = new List<FormulaBlock>();
                Formulas.ForEach(formulaBlock =>
                {
                    formulaBlock.Formula.SelectCoverType = SelectCoverType.CompletelyCover;
                });
                _SelectedFormulas.AddRange(Formulas);
            }
            // Same rule for tables: every table becomes CompletelyCover and the selected list
            // holds all of them.
            if (Tables.Count > 0)
            {
                _SelectedTables = new List<TableBlock>();
                Tables.ForEach(tableBlock =>
                {
                    tableBlock.Table.SelectCoverType = SelectCoverType.CompletelyCover;
                });
                _SelectedTables.AddRange(Tables);
            }
        }

        /// <summary>
        /// 更新Formulas 的选择类型，即：CompletelyCover，PartCover，None
        /// </summary>
        private void UpdateFormulasSelectCoverInfo()
        {
            // Each formula is judged against the current _SelectedRange, so that range must
            // already be updated before this runs.
            if (Formulas.Count > 0)
            {
                Formulas.ForEach(formulaBlock =>
                {
                    this.UpdateFormulaSelectCoverStatus(formulaBlock.Formula);
                });

            }

        }
        /// <summary>
        /// 更新公式的选择类型，即：CompletelyCover，PartCover，None
        /// </summary>
        /// <param name="formula"></param>
        private void UpdateFormulaSelectCoverStatus(Formula formula)
        {
            // A formula occupies the single position [Index, Index+1). For example, with a formula
            // at 5 and a selection 3..8, start 3 < 5 and end 8 > 6, so it is CompletelyCover.
            int selectionStartIndex = _SelectedRange.Location;

            int selectionEndIndex = _SelectedRange.End;

            // A caret with no selected length never covers a formula.
            if (Math.Abs(selectionEndIndex - selectionStartIndex) == 0)
            {
                formula.SelectCoverType = SelectCoverType.None;
            }
            else if (selectionEndIndex <= formula.Index || selectionStartIndex >= formula.Index + 1)
            {
                // The selection ends at or before the formula character or starts after it. For
                // example, a formula at 5 and a selection 6..9 give start 6 >= 6, so the cover
                // type is None.
                formula.SelectCoverType = SelectCoverType.None;
            }
            else
            {
                // The selection strictly encloses the formula with at least one character on each
                // side.
                if (selectionStartIndex < formula.Index && selectionEndIndex > formula.Index + 1)
                {
                    formula.SelectCoverType = SelectCoverType.CompletelyCover;
                }
                else if ((selectionStartIndex <= formula.Index && selectionEndIndex >= formula.Index + 1) && this.ActiveVisual != formula)
                {
                    //格式刷选择时会执行后续的代码，导致剪贴式公式整体的格式刷判断选择的是部分选中，因此这里对格式刷做一个特殊处理
                    if (formula.GetCurrentInsertLocation() == formula.FormulaString.Length &&
                        selectionEndIndex == formula.Index + 1)
                    {
                        // The selection meets the formula exactly at an edge while the formula is
                        // not being edited. If the formula's own insert point is at the end of its
                        // string and the selection ends right after it, the whole formula counts
                        // as covered. For example, a formula at 5, a selection 2..6 and the inner
                        // caret at FormulaString.Length give CompletelyCover.
                        formula.SelectCoverType = SelectCoverType.CompletelyCover;
                    }
                    else if (formula.GetCurrentInsertLocation() == 0 && selectionStartIndex == formula.Index)
                    {
                        // This mirrors the case above: the inner caret is at 0 and the selection
                        // starts exactly at the formula character.
                        formula.SelectCoverType = SelectCoverType.CompletelyCover;
                    }
                    else
                    {
                        // Otherwise the formula decides its cover type from its own inner
                        // selection.
                        formula.CheckSeletedCoverStatus();
                    }

                }
                else
                {
                    // With integer indices and the checks above, the overlap test always holds
                    // here. This branch is therefore reached when the formula is the active
                    // visual, and its inner selection decides the cover type.
                    formula.CheckSeletedCoverStatus();
                }
            }
        }
		/// <summary>
		/// 更新选择区域包含的行和区块的相关信息，包括：行中对象的选择类型
		/// </summary>
		/// <param name="pt1">起始点（点在选择方向的前侧），即将要选择的内容相对于TextPlace左上角的位置坐标</param>
		/// <param name="pt2">结束点（点在选择方向的后侧），即将要选择的内容相对于TextPlace左上角的位置坐标</param>
		private void UpdateFormulasAndTablesSelectCoverInfo(Point pt1, Point pt2, EditorVisual editor = null)
		{
			// If there are no lines or the drag has zero length, every block, or only the given
			// editor, is reset to None.
			if (_EditPlace == null || _EditPlace.Lines.Count == 0 || pt1.Equals(pt2))
			{
                if (editor == null)
                {
                    SetAllFormulasAndTablesToNoneCoverType();
                }
                else
                {
                    editor.SelectCoverType = SelectCoverType.None;
                }
				return;
			}
            //记录原始的点，表格更新选择区状态需要
            Point startPoint = pt1;
            Point endPoint = pt2;
			// These are converted with GetRelativePoint for the line lookup and for the
			// comparisons against block X positions.
			pt1 = this.GetRelativePoint(pt1);
			pt2 = this.GetRelativePoint(pt2);
			//获取起始点、结束点按照选择时坐标排序后的行号信息
			int startLineNum;
			this.GetLineNumOfPoint(pt1, out startLineNum);
			int endLineNum;
			this.GetLineNumOfPoint(pt2, out endLineNum);
			//获取pt1、pt2按照选择时坐标排序后的坐标
			Point selectStartPoint = pt1;
			Point selectEndPoint = pt2;
			// The points are ordered in reading order, by line first and then by X within a line.
			// Swapping equal line numbers in the same-line branch changes nothing.
			if (startLineNum > endLineNum)
			{
				selectStartPoint = pt2;
				selectEndPoint = pt1;
				int temp = startLineNum;
				startLineNum = endLineNum;
				endLineNum = temp;
			}
			else if (startLineNum == endLineNum)
			{
				if (pt1.X > pt2.X)
				{
					selectStartPoint = pt2;
					selectEndPoint = pt1;
					int temp = startLineNum;
					startLineNum = endLineNum;
					endLineNum = temp;
				}
				else if (pt1.X == pt2.X)
				{
					// On the same line at the same X the method returns without touching any cover
					// type, unlike the reset at the top.
					return;
				}
			}
			//依次遍历所有的_lines，状态赋值
			for (int i = 0; i < _EditPlace.Lines.Count; i++)
			{
				GlyphRunLine glyphRunLine = _EditPlace.Lines[i];
				// In a single-line selection, each block's horizontal span is compared with both
				// endpoints.
				if (i == startLineNum && i == endLineNum)
				{
					glyphRunLine.Blocks.ForEach(block =>
					{
						if (block is EditorBlock)
						{
							var editorBlock = block as EditorBlock;

                            // When an editor is given, only that editor's block is updated and the
                            // other blocks keep their state.
                            if (editor == null || editor == editorBlock.Editor)
                            {

                                // Block edges are floored before comparison. For example, X 40.7
                                // with width 20 spans 40..60; a selection 30..70 covers it
                                // completely, and a selection 50..55 overlaps it in part.
                                double blockStartLocationX = Math.Floor(editorBlock.X);

                                double blockEndLocationX = Math.Floor(editorBlock.X + editorBlock.Editor.Width);

                                if (blockStartLocationX >= selectStartPoint.X && blockEndLocationX <= selectEndPoint.X)
                                {
                                    editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                                    return;
                                }
                                // There is no horizontal overlap with the selection.
                                if (blockStartLocationX >= selectEndPoint.X || blockEndLocationX <= selectStartPoint.X)
                                {
                                    editorBlock.Editor.SelectCoverType = SelectCoverType.None;
                                    return;
                                }
                                // On a partial overlap with a table, both raw points inside the
                                // table mean a drag within cells, which gives PartCover. A drag
                                // that starts or ends outside the table counts as complete cover.
                                var tableBlock = block as TableBlock;
                                if (tableBlock != null)
                                {
                                    //判断是基本全选还是否
                                    if (tableBlock.Table.ContainPoint(startPoint) && tableBlock.Table.ContainPoint(endPoint))
                                    {
                                        editorBlock.Editor.SelectCoverType = SelectCoverType.PartCover;
                                        return;
                                    }
                                    else
                                    {
                                        editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                                        return;
                                    }
                                }
                                else
                                {
                                    // Non-table editor blocks that overlap in part get PartCover.
                                    editorBlock.Editor.SelectCoverType = SelectCoverType.PartCover;
                                }

                            }
						}
					});
				}
				else if (i == startLineNum)
				{
                    // On the first line of a multi-line selection, blocks from the start point to
                    // the line end are selected.
                    this.SelectFormulaOrTableAtLine(glyphRunLine, editor, selectStartPoint, false);
				}
				else if (i == endLineNum)
				{
                    // On the last line, blocks before the end point are selected.
                    this.SelectFormulaOrTableAtLine(glyphRunLine, editor, selectEndPoint, true);
				}
				else if (i > startLineNum && i < endLineNum)
				{
					// Lines strictly between the first and last are fully covered.
					glyphRunLine.Blocks.ForEach(block =>
					{
						if (block is EditorBlock)
						{
							var editorBlock = block as EditorBlock;

                            if (editor == null || editor == editorBlock.Editor)
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                            }
						}
					});
				}
				else
				{
					// Lines outside the selection are reset to None.
					glyphRunLine.Blocks.ForEach(block =>
					{
						if (block is EditorBlock)
						{
							var editorBlock = block as EditorBlock;

                            if (editor == null || editor == editorBlock.Editor)
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.None;
                            }
						}
					});
				}
			}
		}

        /// <param name="glyphRunLine">行</param>
        /// <param name="editor">要设置选择类型的EditorVisual，为null代表设置文档中该行的所有公式</param>
        /// <param name="selectPoint">选择的点</param>
        /// <param name="isEndPoint">非起点（即：终点）</param>
        public void SelectFormulaOrTableAtLine(GlyphRunLine glyphRunLine, EditorVisual editor, Point selectPoint, Boolean isEndPoint)
        {
            // Each block is classified against one X boundary, and isEndPoint decides which side
            // is selected: the right side for a start point, the left side for an end point. For
            // example, with block 40..60 and point X 30, a start point gives CompletelyCover and
            // an end point gives None.
            glyphRunLine.Blocks.ForEach(block =>
            {
                if (block is EditorBlock)
                {
                    var editorBlock = block as EditorBlock;

                    if (editor == null || editor == editorBlock.Editor)
                    {
                        double blockStartLocationX = Math.Floor(editorBlock.X);

                        double blockEndLocationX = Math.Floor(editorBlock.X + editorBlock.Editor.Width);

                        //  Start位置是Formula左边开始，则整个右侧全选中
                        if (blockStartLocationX >= selectPoint.X)
                        {
                            if (isEndPoint)
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.None;
                            }
                            else
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                            }
                            return;
                        }

                        // Start位置是Formula右侧,则右侧全没选中
                        if (blockEndLocationX <= selectPoint.X)
                        {
                            if (isEndPoint)//选择结束位置是公式右侧，整个都选中
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                            }
                            else
                            {
                                editorBlock.Editor.SelectCoverType = SelectCoverType.None;
                            }
                            return;
                        }
                        //其他情况,针对表格进行特殊处理
                        if (block is TableBlock)
                        {
                            editorBlock.Editor.SelectCoverType = SelectCoverType.CompletelyCover;
                            return;
                        }
                        {
                            editorBlock.Editor.SelectCoverType = SelectCoverType.PartCover;
                        }
                    }
                }
            });
        }
		/// <summary>
		/// 获取Point所在的行号信息
		/// </summary>
		/// <param name="pt"></param>
		/// <param name="lineNum"></param>
		private void GetLineNumOfPoint(Point pt, out int lineNum)
		{
			// lineNum defaults to 0 when there are no lines, and also when Y is at or above the
			// top, because the first test is strict.
			lineNum = 0;
			if (_EditPlace == null || _EditPlace.Lines.Count == 0)
			{
				return;
			}
			double ptY = Math.Floor(pt.Y);
			double locationY = 0;
			for (int i = 0; i < _EditPlace.Lines.Count; i++)
			{
				GlyphRunLine line = _EditPlace.Lines[i];
				if (ptY > locationY && ptY <= (line.Height + locationY))
				{
					lineNum = i;
					break;
				}
				locationY += line.Height;
				//最后一行的选择特殊处理
				if (i == (_EditPlace.Lines.Count - 1) && ptY > locationY)
				{
					lineNum = i;
				}
			}
		}
		/// <summary>
		/// 按照选择的时间前后顺序重新排好Point
		/// </summary>
		/// <param name="pt1"></param>
		/// <param name="pt2"></param>
		private void ReSortPoint(ref Point pt1, ref Point pt2)
		{
			// Uses the same ordering rule as the cover update: line number first, then X on the
			// same line. Equal points are left unchanged.
			if (pt1.Equals(pt2))
			{
				return;
			}
			int line1;
			this.GetLineNumOfPoint(pt1, out line1);
			int line2;
			this.GetLineNumOfPoint(pt2, out line2);
			Point startPoint = pt1;
			Point endPoint = pt2;
			if (line1 > line2)
			{
				startPoint = pt2;
				endPoint = pt1;
			}
			else if (line1 == line2)
			{
				if (pt1.X > pt2.X)
				{
					startPoint = pt2;
					endPoint = pt1;
				}
			}
			pt1 = startPoint;
			pt2 = endPoint;
		}
		/// <summary>
		/// 选择所有
		/// </summary>
		/// <param name="needShowPop">是否显示右键菜单</param>
		public void SelectAll(Boolean needShowPop = false)
		{
			// For empty text, the caret is only placed at the origin and nothing is selected.
			if (string.IsNullOrEmpty(m_originalText))
			{
				this.SetEditPoint(GetAbsolutePoint(new Point(0, 0)));
				return;
			}
			// Cover types are set first because RegulateSelectRange would otherwise trim a leading
			// or trailing formula still marked None.
			this.SetAllFormulasAndTablesToCompletelyCoverType();
			SelectByRange(new Business.Model.Basic.Range(0, m_originalText.Length));
			// The edit place is rebuilt and the caret is put at the end of the last line, after
			// the selection.
			this._EditPlace = new TextPlace(_lines, this._formulaText.TextLayout);
			
			this._EditPlace.LineNum = _lines.Count - 1;
			var lastLine = _lines.Last();
			this._EditPlace.IndexAtLine = lastLine.Length;
			this.UpdateEditPoint("SelectAll");
			if (needShowPop)
			{
				// The popup is anchored at the mouse position shifted 150 left and 50 up.
				Point location = Mouse.GetPosition(this.Container);
				location.X -= 150;
				location.Y -= 50;
				var size = new Size(0, this.GetCaretHeight());
				this.OnContentSelected?.Invoke(this, location, size, _SelectedRange);
			}
		}

		//获取当前光标下的选词范围
		private Business.Model.Basic.Range GetWordRangeAtCaret(GlyphRunLine line)
		{
			//根据换行获取x,y ,w
			int lineOffset = line.Location;
			// Scans ASCII letters on both sides of the caret within the line; the offsets are
			// line-relative. For example, with line "ab cd" at Location 0 and the caret at 4, the
			// backward scan stops at the space with start 3, the forward scan ends at 5, and the
			// result is Range(3,2), which is "cd".
			int length = line.Length;
			int indexAtLine = _EditPlace.IndexAtLine;
			bool founded = false;
			int startOffset = 0;
			int endOffset = 0;
			// With the caret at the line start, the backward scan is skipped and the forward scan
			// always runs.
			if (indexAtLine != 0)
			{
				startOffset = indexAtLine - 1;
				endOffset = indexAtLine;
				// If the character just before the caret is not a letter, founded stays false and
				// the initial one-character range just before the caret is returned.
				for (int i = indexAtLine - 1; i >= 0; i--)
				{
					if (!IsCharAtTextIndex(m_originalText, i + lineOffset))
					{
						break;
					}
					startOffset = i;
					founded = true;
				}
			}
			else
			{
				founded = true;
			}
			if (founded)
			{
				// The forward scan stops at the first non-letter. If that happens at offset 0, the
				// end is widened to 1 so the range is never empty.
				for (int i = indexAtLine; i <= length; i++)
				{
					endOffset = i;
					if (!IsCharAtTextIndex(m_originalText, i + lineOffset))
					{
						if (endOffset != 0)
						{
							break;
						}
						else
						{
							endOffset += 1;
							break;
						}
					}
				}
			}

			// The result is relative to the line, not to the whole text.
			return new Business.Model.Basic.Range(startOffset, endOffset - startOffset);
		}

		private bool IsCharAtTextIndex(string originalText, int index)
		{
			// Indices past the text end count as non-letters, which ends the scans at the end of
			// the text.
			if (index < originalText.Length)
			{
				char newChar = originalText.Substring(index, 1).ToCharArray()[0];
				if ((newChar >= 'a' && newChar <= 'z') || (newChar >= 'A' && newChar <= 'Z'))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 获取选择的范围，同时进行高亮处理
		/// </summary>
		/// <param name="startPoint">起始点</param>
		/// <param name="endPoint">结束点</param>
		private void GetSelection(Point startPoint, Point endPoint)
		{
			// Identical points keep the previous _SelectedRange, and only regulation applies.
			if (startPoint.X != endPoint.X || startPoint.Y != endPoint.Y)
			{
				// Subtracting contentOffset moves the points into text layout coordinates.
				Point pos1 = new Point(startPoint.X - this.contentOffset.X, startPoint.Y - this.contentOffset.Y);
				Point pos2 = new Point(endPoint.X - this.contentOffset.X, endPoint.Y - this.contentOffset.Y);
				_SelectedRange = _formulaText.TextLayout.GetSelectedRange(pos1, pos2);
				int startOffset = _SelectedRange.Location;
				int endOffset = _SelectedRange.End;
				//记录选择的公式Id
				this._SelectedFormulas = new List<FormulaBlock>();
				// A formula counts as selected when its single position lies in [start, end).
				foreach (FormulaBlock FormulaBlock in Formulas)
				{
					int id = FormulaBlock.Location;
					if (id >= startOffset && id < endOffset)
					{
						_SelectedFormulas.Add(FormulaBlock);
					}
				}

				//记录选择的表格Id
				this._SelectedTables = new List<TableBlock>();
				// Tables use the same half-open test on their position.
				foreach (TableBlock TableBlock in Tables)
				{
					int id = TableBlock.Location;
					if (id >= startOffset && id < endOffset)
					{
						_SelectedTables.Add(TableBlock);
					}
				}
				// Cover types are computed from the raw points, before the contentOffset
				// subtraction.
				UpdateFormulasAndTablesSelectCoverInfo(startPoint, endPoint);
			}

			// 选择范围调整，如公式字符的开始于结尾
			Business.Model.Basic.Range regulatedRange = this.RegulateSelectRange(_SelectedRange);
			// The trimmed range replaces the current one only when it is non-empty, so a selection
			// holding just an uncovered formula keeps its untrimmed range.
			if (regulatedRange.Length > 0)
			{
				_SelectedRange = regulatedRange; ;
			}
		}

		/// <summary>
		/// 获取当前行的Y坐标在整个段落中的Y坐标
		/// </summary>
		/// <param name="glyphRunLine"></param>
		/// <returns></returns>
		private double GetLocationYOfRunLine(GlyphRunLine glyphRunLine)
		{
			// Sums the heights of the lines above the given line; a line that is not found yields
			// the total height, and null yields 0.
			double locationY = 0;
			if (glyphRunLine == null)
			{
				return locationY;
			}
			if (_EditPlace != null && _EditPlace.Lines.Count > 0)
			{
				for (int i = 0; i < _EditPlace.Lines.Count; i++)
				{
					GlyphRunLine line = this._EditPlace.Lines[i];
					if (line == glyphRunLine)
					{
						break;
					}
					locationY += line.Height;
				}
			}
			return locationY;


		}

        //选择指定范围内的文本
        public void SelectByRange(Business.Model.Basic.Range range)
        {
            // The range is trimmed with cover types that must already be set.
            var regulatedRange = this.RegulateSelectRange(range);
            if (regulatedRange.Length > 0)
            {
                range = regulatedRange;
            }

            //选择文本范围的Rect
            if (range.Length > 0)
            {
                // These layout rectangles cover the text characters, and the formula rectangles
                // are appended after them.
                List<Rect> rects = _formulaText.TextLayout.GetSelectedRect(range);

                _SelectedRange = range;
                _SelectionRects = rects;

                List<Rect> rectList = new List<Rect>();
                if (_SelectionRects != null)
                {
                    rectList.AddRange(_SelectionRects);
                }
                //公式类型的选择矩阵
                if (_SelectedFormulas != null)
                {
                    foreach (FormulaBlock formulaBlock in _SelectedFormulas)
                    {
                        //如果range长度超过2个公式时，要对range中content的选择.
                        //注意：如果range长度超过2，该操作所有的公式都会如此作为，包括最里层的公式也会.
                        // 这里要针对最里层进行单独判断 这种违反UI公式设计准则的操作-_-|| 目的仅仅是为了显示
                        
                        if (formulaBlock.Location > range.Location && formulaBlock.Location < range.End - 1)
                        {
							formulaBlock.Formula.CheckCaretSourceWhileAllSelected();
                        }
                        var formulaRects = formulaBlock.Formula.GetSelectedRects();
                        if (formulaRects == null || formulaRects.Count == 0)
                            continue;
                        foreach (Rect formulaRect in formulaRects)
                        {
                            // The top-left of each formula rectangle goes through GetRelativePoint
                            // before joining the text rectangles.
                            rectList.Add(new Rect(GetRelativePoint(formulaRect.TopLeft), formulaRect.Size));
                        }

                    }
                }
                //当前一行是文本Rect，下一行是公式Rect时，明文文本将被遮挡
                if (_SelectedRange.Length > 1)
                {
                    // Merging per line keeps a formula rectangle from drawing over text on the
                    // same line.
                    PutSameLineRectsTogether(ref rectList);
                }
                RenderSelection(rectList);
            }
            else
            {
                // An empty range clears the text, formula and table selections and re-renders.
                ClearSelectionState(false);
            }

            // This runs in both branches: formulas left at None lose their selection boxes.
            foreach (FormulaBlock formulaBlock in Formulas)
            {
                if (formulaBlock.Formula.SelectCoverType == SelectCoverType.None)
                {
                    formulaBlock.Formula.ClearSelectionBoxes();
                }
            }
        }

		/// <summary>
		/// 调整选择区域range，处理相关选择类型的公式
		/// </summary>
		/// <param name="range">选择区域</param>
		/// <returns>更方便选择文本的区域，忽略范围前后没有被选择中的公式</returns>
		private Business.Model.Basic.Range RegulateSelectRange(Business.Model.Basic.Range range)
		{
			// An uncovered formula on the first or last position is excluded, and the length is
			// clamped at 0. For example, range (5,4) covers 5..8; an uncovered formula at 5 gives
			// (6,3), and another at 8 then gives (6,2).
			if (range.Length == 0)
			{
				return range;
			}
			int location = range.Location;
			int length = range.Length;
			foreach (FormulaBlock formulaBlock in this.Formulas)
			{
				if (formulaBlock.Location == range.Location)
				{
					if (formulaBlock.Formula.SelectCoverType == SelectCoverType.None)
					{
						location ++;
						length --;
					}
				}
				else if (formulaBlock.Location + 1 == range.Location + range.Length)
				{
					if (formulaBlock.Formula.SelectCoverType == SelectCoverType.None)
					{
						length --;
					}
				}
			}
			length = length < 0 ? 0 : length;
			return new Business.Model.Basic.Range(location, length);
		}
		/// <summary>
		/// 存在公式的时候，会出现公式与明文如Rect，之明文被覆盖，暂未查出明文行错乱的原因
		/// </summary>
		/// <param name="rects"></param>
		private void PutSameLineRectsTogether(ref List<Rect> rects)
		{
			if (_EditPlace != null && _EditPlace.Lines.Count > 0)
			{
				List<Rect> newRects = new List<Rect>();
				// Line tops start at GlyphRunLine.RenderYOffset, not at 0, to match render
				// coordinates.
				double lineY = GlyphRunLine.RenderYOffset;
				for (int i = 0; i < _EditPlace.Lines.Count; i++)
				{
					GlyphRunLine line = this._EditPlace.Lines[i];
					List<Rect> lineRects = new List<Rect>();
					double lineNextY = lineY + line.Height;
					foreach (Rect rect in rects)
					{
						// A rectangle belongs to the line that contains its vertical midpoint, and
						// a midpoint on a boundary matches both lines.
						double rectY = rect.Y + rect.Height / 2;
						if (rectY >= lineY && rectY <= lineNextY)
						{
							lineRects.Add(rect);
						}
					}
					if (lineRects.Count > 0)
					{
						// The span starts at the line's right edge and at 0, then widens to the
						// least left and the greatest right of the line's rectangles. For example,
						// 10..30 and 50..80 become one rectangle 10..80 at full line height.
						double startX = line.X + line.Width;
						double endX = 0;
						for (int j = 0; j < lineRects.Count; j++)
						{
							var temp = lineRects[j];
							if (temp.X < startX)
							{
								startX = temp.X;
							}
							if ((temp.X + temp.Width) > endX)
							{
								endX = temp.X + temp.Width;
							}
						}
						double temWidth = endX - startX;
						Rect newRect = new Rect(startX, lineY, temWidth, line.Height);
						newRects.Add(newRect);
					}
					lineY += line.Height;

				}
				// Rectangles whose midpoint is in no line are dropped once any line merges; if
				// none merges, the original list is kept.
				if (newRects.Count > 0)
				{
					rects = newRects;
				}
			}
		}

		/// <summary>
		/// 清理选择状态
		/// </summary>
		public void ClearSelectionState(Boolean needClearFormulaCaretSource = false)
		{
			// Text is cleared first, then the formula and table selections. Each formula then
			// drops either all its caret info or only its select source, depending on the flag,
			// which also clears association through SendAssociate(null) before the re-render.
			this.ClearCharSelection();

			this.ClearFormulaAndTableSelection();

			if (this.Formulas != null && this.Formulas.Count > 0)
			{
				foreach (FormulaBlock formulaBlock in this.Formulas)
				{
					if (needClearFormulaCaretSource)
					{
						formulaBlock.Formula.ClearCaretInfo();
					}
					else
					{
						formulaBlock.Formula.ClearCaretSelectSource();
					}
				}
			}
			if (needClearFormulaCaretSource)
			{
				SendAssociate(null);
			}
			this.Render(this.Size);
		}
		/// <summary>
		/// 清理表格、公式的选中状态
		/// </summary>
		private void ClearFormulaAndTableSelection()
		{
			// Empty lists are assigned before rendering so that every formula and table is drawn
			// as deselected.
			_SelectedFormulas = new List<FormulaBlock>();
			this.RenderFormulaSelection();
			_SelectedTables = new List<TableBlock>();
			this.RenderTableSelection();
		}
        //清理明文选中状态
		internal void ClearCharSelection()
		{
			// _SelectedRange is reset to a default Range.
			_SelectionRects = new List<Rect>();
			this.RenderSelection(_SelectionRects);
			this._SelectedRange = new Range();
		}

		/// <summary>
		/// 键盘控制选择范围
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private bool KeyboardSelection(Key key)
		{
			bool success = false;
			if (_EditPlace == null)
			{
				return false;
			}

			// The anchor is the end of the existing selection that is far from the caret: End if
			// the caret is at Location, otherwise Location. With no selection, the anchor is the
			// caret.
			int oldLocation = this._EditPlace.LocationCount();
			int location = oldLocation;
			if (_SelectedRange.Length > 0)
			{
				if (oldLocation == _SelectedRange.Location)
				{
					location = _SelectedRange.End;
				}
				else
				{
					location = _SelectedRange.Location;
				}
			}
			// Each arrow key clears the selection and then moves the caret; other keys change
			// nothing and return false.
			if (key == Key.Left)
			{
				this.ClearSelectionState();
				MoveEditLocationTo(Direction.Left);
				success = true;
			}
			else if (key == Key.Right)
			{
				this.ClearSelectionState();
				MoveEditLocationTo(Direction.Right);
				success = true;
			}
			else if (key == Key.Up)
			{
				this.ClearSelectionState();
				MoveEditLocationTo(Direction.Up);
				success = true;
			}
			else if (key == Key.Down)
			{
				this.ClearSelectionState();
				MoveEditLocationTo(Direction.Down);
				success = true;
			}
			if (success)
			{
				// The new range spans from the anchor to the moved caret in either direction. For
				// example, anchor 5 and caret 3 give Range(3,2).
				oldLocation = this._EditPlace.LocationCount();
				Range range = new Range();
				if (oldLocation > location)
				{
					range = new Range(location, oldLocation - location);
				}
				else
				{
					range = new Range(oldLocation, location - oldLocation);
				}
				this.SelectByRange(range);
			}
			return success;
		}
		//渲染选中的公式
		private void RenderFormulaSelection()
		{
			foreach (FormulaBlock formulaBlock in Formulas)
			{
				// Selection boxes are cleared before IsSelected is flipped, and formulas that were
				// already deselected are skipped.
				if (_SelectedFormulas.Contains(formulaBlock))
				{
					formulaBlock.Formula.IsSelected = true;
				}
				else
				{
					if (formulaBlock.Formula.IsSelected)
					{
						formulaBlock.Formula.ClearSelectionBoxes();
						formulaBlock.Formula.IsSelected = false;
					}
				}
			}
		}
		//渲染选择的表格
		private void RenderTableSelection()
		{
			foreach (TableBlock tableBlock in Tables)
			{
				// Tables that were selected and are no longer in the list get ClearSelection.
				if (_SelectedTables.Contains(tableBlock))
				{
					tableBlock.Table.IsSelected = true;
				}
				else
				{
					if (tableBlock.Table.IsSelected)
					{
						tableBlock.Table.ClearSelection();
					}
				}
			}
		}

		/// <summary>
		/// 插入公式带撤销
		/// </summary>
		/// <param name="latexInfo">插入信息</param>
		/// <param name="isAssociate">是否是联想插入</param>
		/// <param name="caretAtStart">是否是光标放在公式左侧</param>
		/// <param name="insertOffset">插入位置偏移值</param>
		public bool InsertFormulaWithUndo(LatexInfo latexInfo, bool isAssociate = false, bool caretAtStart = false, int insertOffset = 0)
		{
			//埋点统计
			TrackManager.Instance.RecordInsertFormula(GetType().Name);
			#region 兼容老 方法  没有 替换的功能
			// An active table cell editor receives the whole call, and its result is returned.
			if (this.ActiveVisual is VisualTable tableView)
            {
				VisualTextEditor textVisaul = tableView.GetActiveEditor();
                if (textVisaul != null)
                {
					return textVisaul.InsertFormulaWithUndo(latexInfo, isAssociate, caretAtStart, insertOffset);
				}
			}
			//从输入公式开始处理光标位置问题
			if (_EditPlace == null)
			{
				// The edit place is created lazily so the caret location can be read.
				_EditPlace = new TextPlace(_lines, _formulaText.TextLayout);
			}

			if (latexInfo == null)
			{
				return false;
			}

			//插入的位置
			int insertLocation = _EditPlace.LocationCount();
			//根据光标位置修改插入位置
			insertLocation += insertOffset;

			//文本的长度
			int textLength = m_originalText.Length;
			#endregion
			// insertLocation is the caret location shifted by insertOffset.
			string latex = latexInfo.Latex;
			Range replaceRange = latexInfo.ReplaceRange;
			int movefor = latexInfo.MoveFor;
            
            if (this.ActiveVisual != null)
            {
                // An active formula inserts the text itself, outside the undo registration below.
                if (this.ActiveVisual is Formula formula)
                {
					return formula.InsertStringByAssoicate(latex, isAssociate, replaceRange, movefor);
                }
            }
			
			bool success = false;
			RunAndRegisterUndoAction(() =>
			{
				try
				{
					#region 兼容老 方法  没有 替换的功能
					/* 1.主要用于插入公式撤销操作，在此方法，记录插入之前的状态信息，主要针对插入的公式的左右边界
					 *
					 * 2. 2019/8/20修改支持攸坡，仅仅只记录原始选择文本的范围
					 * 
					 */
					Range lastAssociateWordRange = new Range();
					#endregion
					// Only the length of ReplaceRange is used: the range is rebuilt to end at the
					// insert point. For example, caret 12 with length 3 gives (9,3).
					replaceRange = new Range(insertLocation - replaceRange.Length, replaceRange.Length);//从结尾处替换
					// Characters up to the end of the last associated formula are not removed
					// again, so the removal start moves right by the overlap, capped at the
					// replace length. For example, replaceStart 9 with the formula at 10 gives
					// overlap 2, replace (11,1) and lastAssociateWordRange (0,2).
					if (m_lastAssociateFormula != null)
					{
						//光标的位置-替换的位置
						int replaceStart = insertLocation - replaceRange.Length;
						//该公式在文本中的结尾处-最小替换位置
						int overlapLength = m_lastAssociateFormula.Location + 1 - replaceStart;

						//xxxx  联想的时候 不能重复插入单词的字符
						if (overlapLength > 0)
						{
							if (overlapLength > replaceRange.Length)
							{
								overlapLength = replaceRange.Length;
							}

							//2019/8/15插入之后，原来的替换长度 最大限制 是联想单词的字符长度
							lastAssociateWordRange = new Range(0, overlapLength);
							replaceRange = new Range(replaceRange.Location + overlapLength, replaceRange.Length - overlapLength);
						}
					}
					//替换文本之前先移除指定长度的文本
					RemoveTextAndClearSelection(replaceRange);
					//插入的内容处理


					bool isLinkText = false;
					// Checks whether the removal point sits exactly at the end of a link range.
					if (this.LinkInfos != null && this.LinkInfos.Any())
					{
						foreach (var info in this.LinkInfos)
						{
							if (info.LinkRange.End == replaceRange.Location)
							{
								isLinkText = true;
								break;
							}
						}
					}



					/*
					 * 输入内容 与联想内容一致时 公式处理优化
					 * 根据输入的定位 根据输入的内容 + 联想的部分内容 重新插入内容
					 * 比如之前的公式是 \alpha   输入的内容为 \ alpha 其实是输入 \ _  _ alpha的部分
					 调用插入功能 的时候 传入的内容为  \\ +  alpha + 空格的内容
					 */
					if (!string.IsNullOrEmpty(latex) && isAssociate && !isLinkText)
					{
						//根据光标的位置 获取光标之前的数学符号
						var replaceRange1 = this.GetNumOrLetterRangeBeforeInsertLocation(replaceRange.Location);
						// For an associated insert outside a link, the math text before the point
						// becomes latex and is joined with the new latex. The method then recurses
						// once with isAssociate false; the inner result is not passed back, and
						// success stays false on this path.
						int lastChildMoveNum1 = 0;
						string completeReplaceContentLatex = this.GetLatexForMathText(FormulaEnterType.Expression, replaceRange1, ref lastChildMoveNum1);
						if (!string.IsNullOrEmpty(completeReplaceContentLatex))
						{
							int oldLocation = replaceRange.Location;
							insertOffset = 0;
							// Bracket completion runs only when text follows the location.
							// insertOffset becomes how far before the end the new latex is
							// spliced, and movefor shifts by that amount.
							if (m_originalText.Length > oldLocation)
							{
								completeReplaceContentLatex = GetCompleteMathTextForBracket(
								   completeReplaceContentLatex,
								   oldLocation,
								   ref replaceRange1,
								   ref insertOffset);
								movefor += insertOffset;
							}
							if (insertOffset > 0 && completeReplaceContentLatex.Length > insertOffset)
							{
								// For example, completed text of length 10 with insertOffset 3
								// receives " " + latex at index 7.
								latex = completeReplaceContentLatex.Insert(completeReplaceContentLatex.Length - insertOffset, " " + latex);
							}
							else
							{
								if (insertOffset > 0)
								{
									// An offset that does not fit is logged, and the latex is then
									// appended at the end instead.
									Logger.LogError($"插入内容异常：原文： {completeReplaceContentLatex} --- 偏移量：{insertOffset} --- 插入内容 {latex}", null);
								}

								latex = completeReplaceContentLatex + " " + latex;
							}
							LatexInfo newInfo = new LatexInfo(latex, replaceRange1, movefor);
							InsertFormulaWithUndo(newInfo, false, false, insertOffset);
							return;
						}
					}

					// This is the ordinary path: the formula is inserted at the cleared position
					// and success is set.
					insertFormula(latex, movefor, caretAtStart, lastAssociateWordRange);
					success = true;
				}
				catch (Exception e)
				{
                    // Exceptions are logged and reported as false.
                    Logger.LogException("插入公式内容出错", e);
					success = false;
				}
			});
			return success;

		}
		/// <summary>
		/// 插入字符串带撤销
		/// </summary>
		/// <param name="str"></param>
		public void InsertTextWithUndo(string str, Range replaceRange = default(Range))
		{
            // An active formula takes the text directly, without undo registration.
            if (this.ActiveVisual != null)
            {
                if (this.ActiveVisual is Formula formula)
                {
					formula.InsertStringByAssoicate(str, false, replaceRange, 0);
					return;
                }
            }
			
			int insertLocation = _EditPlace.LocationCount();
			
			// This is the same end-anchored replace range as for formulas; a default range gives
			// an empty replace at the caret.
			replaceRange = new Range(insertLocation - replaceRange.Length, replaceRange.Length);
			// An empty string inserts nothing and registers no undo action.
			if (!string.IsNullOrEmpty(str))
			{
				RunAndRegisterUndoAction(() =>
				{
					// The active formula is checked again when the registered action runs.
					if (this.ActiveVisual != null)
					{
						if (this.ActiveVisual is Formula formula)
						{
							formula.InsertStringByAssoicate(str, false, replaceRange, 0);
							return;
						}
					}
					
					// With a replace length, the selection and caret info are cleared and the
					// range is removed; otherwise the currently selected content is removed.
					if (replaceRange.Length > 0)
					{
						ClearSelectionState(true);
						RemoveText("InsertTextWithUndo", replaceRange, true, true);
					}
					else
					{
						ClearSelectionContent();
					}
					// The text goes in at the caret location captured before any removal.
					InsertText(str, insertLocation);
				});
			}
		}
	}
}
