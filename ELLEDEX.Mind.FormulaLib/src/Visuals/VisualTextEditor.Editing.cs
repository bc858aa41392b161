/*
 * Keeps a plain text buffer, m_originalText, in step with the formula and table blocks placed in
 * it, where each block takes one character position. Typed text goes through addTextToLines, which
 * inserts at the caret read from _EditPlace, shifts the link, attribute, colour and mark-line
 * ranges, and pushes later blocks forward. RemoveText does the reverse: it drops blocks inside the
 * removed range, pulls later ones back, and merges two formulas that end up next to each other.
 * Typing ^, _, / or an operator character can turn the letters or digits before the caret into a
 * formula through autoInsertFormula and its LaTeX builders. DisplayContent builds a new layout and
 * takes a new _EditPlace from it, and Render draws that layout, the background and the caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Undo;
using System.Windows.Media.Animation;
using ELLEDEX.Infrastructure.Log;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        #region Formula

        /// <summary>
        /// Puts LaTeX at the caret. If a formula touches the caret, the LaTeX goes into that
        /// formula. Otherwise a new formula block is created. A formula that ends just before the
        /// caret, at currLocation - 1, takes priority, and the caret goes to its end. A formula
        /// sitting at the caret gets the caret at its start. replaceRange is passed only to an
        /// existing formula's InsertString. caretAtStart only affects a new formula.
        /// </summary>
        private void insertFormula(string latex, int movefor, bool caretAtStart = false, ELLEDEX.Business.Model.Basic.Range replaceRange = default(ELLEDEX.Business.Model.Basic.Range))
        {
            // Caret position as a character index into m_originalText. Each formula placeholder
            // counts as one index.
            int currLocation = _EditPlace.LocationCount();

            this.ClearSelectionState();

            bool atFormulaYoungEdge = false;
            FormulaBlock formulaAtom = null;
            if (Formulas != null && Formulas.Count > 0)
            {
                // Sorting by Location means a formula at currLocation - 1 is met before one at
                // currLocation, and the break keeps it. Example: caret 5 with formulas at 4 and 5
                // picks the one at 4 and enters it at its end.
                foreach (FormulaBlock formula in Formulas.ToList().OrderBy(s => s.Location))
                {
                    if (formula.Location == (currLocation - 1))
                    {
                        formulaAtom = formula;
                        atFormulaYoungEdge = true;
                        break;
                    }
                    else if (formula.Location == currLocation)
                    {
                        formulaAtom = formula;
                    }
                }
            }

            if (formulaAtom != null)
            {
                ChangeActiveBlock(formulaAtom.Formula, Direction.None);
                if (atFormulaYoungEdge)
                {
                    formulaAtom.Formula.MoveCaretToFormulaEndLocation();
                }
                else
                {
                    formulaAtom.Formula.MoveCaretToFormulaStartLocation();
                }
                formulaAtom.Formula.InsertString(latex, false, movefor, replaceRange);
            }
            else
            {
                // The space reserves the one-character slot the new formula will occupy.
                // addTextToLines also shifts later blocks and moves the caret past it, so
                // currLocation now points at that space.
                addTextToLines(" ");

                Formula formula = this.AddFormulaAtom(latex, currLocation, FontSize);

                ChangeActiveBlock(formula, Direction.None);

                this.UpdateContentRender("");

                // MoveFor is applied only when there is LaTeX. An empty formula keeps its caret
                // where creation left it.
                if (!string.IsNullOrEmpty(latex))
                {
                    formula.MoveFor(movefor);
                }

                if (caretAtStart)
                {
                    formula.MoveCaretToFormulaStartLocation();
                }
                // StartAssociate runs only for a newly created formula, not when the LaTeX goes
                // into an existing one.
                formula.StartAssociate();
            }
        }

        /// <summary>
        /// Adds an already built block at the caret. It reserves its placeholder space first, the
        /// same way insertFormula does. With needRender false, the layout is not refreshed here and
        /// waits for a later UpdateContentRender.
        /// </summary>
        public void InsertFormula(FormulaBlock formulaAtom, bool needRender)
        {
            this.ClearSelectionState();

            this.addTextToLines(" ");

            this.AddFormulaAtom(formulaAtom);

            if (needRender)
            {
                this.UpdateContentRender("");
            }
        }

        #endregion

        #region InsertText Functions
        /// <summary>
        /// Inserts typed text as one undoable action. The undo snapshot editorContentInfo is taken
        /// before the change, or defaults to the current content. Exceptions inside the action are
        /// logged and not rethrown. After the insert, the typed string may be turned into a
        /// formula. If it is, the association update is skipped; otherwise the association text is
        /// sent again.
        /// </summary>
        public void InsertTextWithRevert(string inputstr, bool needClearSelection = false, EditorContentInfo editorContentInfo = null)
        {
            if (editorContentInfo == null)
            {
                editorContentInfo = GetCurrentEditorContentInfo();
            }

            RunAndRegisterUndoAction(() =>
            {
                try
                {
                    if (needClearSelection)
                    {
                        ClearSelectionContent();
                    }
                    // Without an edit place the location stays 0. The text itself is still placed
                    // at the caret by addTextToLines inside InsertText.
                    int location = 0;
                    if (_EditPlace != null)
                    {
                        location = _EditPlace.LocationCount();
                    }
                    int count = inputstr.Length;
                    InsertText(inputstr, location);
                }
                catch (Exception ex)
                {
                    ELLEDEX.Infrastructure.Log.Logger.LogException("插入内容出错", ex);
                }
            }, editorContentInfo);
            //处理关联插入
            int curLocation = _EditPlace.LocationCount();
            // curLocation is the caret after the insert, so the typed string ends just before it.
            // autoInsertFormula relies on this when it scans backwards.
            if (autoInsertFormula(inputstr, curLocation))
            {
                return;
            }
            SendAssociate(GetAssosiateText());
        }

        /// <summary>
        /// Runs only when formula mode is on, FormulaProgressEnable is true and the input is not
        /// empty. "^" and "_" become a script, "/" becomes a fraction, and any input whose first
        /// character is in OperatorChars becomes an operator. Everything else, including the
        /// Expression type, returns false and leaves the text as it is.
        /// </summary>
        private bool autoInsertFormula(string inputStr, int location)
        {
            if (!(FormulaConfiger.GetInstance().FormulaMode && FormulaProgressEnable
                && !string.IsNullOrEmpty(inputStr)))
            {
                return false;
            }
            string latex = "";
            string insertStr = "";
            FormulaEnterType enterType = FormulaEnterType.None;
            switch (inputStr)
            {
                case "^":
                case "_":
                    enterType = FormulaEnterType.Script;
                    break;
                case "/":
                    enterType = FormulaEnterType.Fraction;
                    break;
                default:
                    char inputChar = inputStr[0];
                    if (OperatorChars.Contains(inputChar))
                    {
                        enterType = FormulaEnterType.Operator;
                    }
                    break;
            }
            if (enterType != FormulaEnterType.None)
            {
                // moveFor is the length of the just-typed character. The range search starts
                // scanning one character before it, but the returned range still ends at the
                // caret, so it includes that character.
                int moveFor = 1;
                // At caret 0 there can be no typed character before the caret, so nothing is
                // converted.
                if (moveFor > location)
                {
                    return false;
                }
                // Example: text "x^" with caret 2 gives the range (0,2). The scan from index 0
                // finds the letter "x" and extends the range to the start.
                ELLEDEX.Business.Model.Basic.Range replaceRange = GetNumOrLetterRangeBeforeInsertLocation(location, moveFor);

                int prepos = 1;

                // Stops when the range would reach past the buffer, which would make the Substring
                // calls below throw.
                if(replaceRange.End > m_originalText.Length)
                {
                    return false;
                }

                // prepos starts at 1. The builders may change it: operators set it to 0, and
                // fractions set it to 1 or 2, or to the associate's MoveFor.
                latex = GetLatexForMathText(enterType, replaceRange, ref prepos);

                if (!string.IsNullOrEmpty(latex))
                {
                    if (!string.IsNullOrEmpty(insertStr) && latex.Length >= moveFor)
                    {
                        latex = latex.Remove(latex.Length - moveFor) + insertStr;
                    }
                    int bracketOffset = 0;
                    // Only when text continues after the caret can the character at the caret be a
                    // closing bracket that GetCompleteMathTextForBracket pulls into the formula.
                    if (m_originalText.Length > location)
                    {
                        latex = GetCompleteMathTextForBracket(latex, location, ref replaceRange, ref bracketOffset);
                        //move for需要考虑展开的括号内容
                        prepos += bracketOffset;
                    }
                    // The LaTeX, the text range it replaces, and how far the caret moves back are
                    // passed together. bracketOffset tells the insert how many trailing bracket
                    // characters were added.
                    LatexInfo latexInfo = new LatexInfo(latex, replaceRange, prepos);
                    bool inserted = InsertFormulaWithUndo(latexInfo, false, false, bracketOffset);

                    //插入成功后，处理关联状态
                    if (enterType == FormulaEnterType.Fraction
                        && inserted && ActiveVisual != null)
                    {
                        if (ActiveVisual is Formula)
                        {
                            Formula activeFormula = ActiveVisual as Formula;
                            activeFormula.ExeReplaceAssociate();
                        }
                    }
                    // Returns true once LaTeX has been built, whatever InsertFormulaWithUndo
                    // reported, so the caller skips the association update in both cases.
                    return true;
                }

            }

            return false;
        }

        /// <summary>
        ///当括号为右括号输入并且存在左括号没有右括号匹配的情况下展开括号
        /// </summary>
        /// <param name="mathText"></param>
        /// <param name="location"></param>
        /// <param name="replaceRange"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private string GetCompleteMathTextForBracket(string mathText, int location, ref ELLEDEX.Business.Model.Basic.Range replaceRange, ref int offset)
        {
            // Reads the character at the caret, which is the first character after the replaced
            // range. Callers check that location is less than m_originalText.Length. Example: text
            // "(a/)" with caret 3 and range (0,3) gives ")". "(a/" has one unmatched left bracket,
            // so the range grows to (0,4), ")" is added to the LaTeX, and offset becomes 1.
            char curChar = m_originalText[location];

            if (curChar.IsRightBrace() && FindSingleLeftBracketCount(m_originalText.Substring(replaceRange.Location, replaceRange.Length)) > 0)
            {
                replaceRange = new ELLEDEX.Business.Model.Basic.Range(replaceRange.Location, replaceRange.Length + 1);
                mathText += Formula.FormateInputText($"{curChar}");
                offset += 1;
            }

            return mathText;
        }

        /// <summary>
        ///找到单独的 "左"，不考虑前面有"右"的情况返回个数
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private int FindSingleLeftBracketCount(string text)
        {
            // The result is the number of left brackets minus the number of right brackets. The
            // scan direction does not change the sum, and the result can be negative. Examples:
            // "(a" gives 1, "a)(" gives 0, ")" gives -1, and null or empty gives 0.
            int leftCount = 0;
            if (!string.IsNullOrEmpty(text))
            {
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    char c = text[i];
                    if (c.IsRightBrace())
                    {
                        leftCount--;
                    }
                    else if (c.IsLeftBrace())
                    {
                        leftCount++;
                    }
                }
            }

            return leftCount;
        }


        /// <summary>
        /// Builds LaTeX from the text under replaceRange. Expression and Operator use the formatted
        /// text as it is. Operator also sets moveFor to 0, so the caret is not pulled back into the
        /// formula. Script adds an empty "{}" group for the script argument and keeps the caller's
        /// moveFor. An empty range gives empty LaTeX, and autoInsertFormula then returns false.
        /// </summary>
        private string GetLatexForMathText(FormulaEnterType type, ELLEDEX.Business.Model.Basic.Range replaceRange, ref int moveFor)
        {
            string latex = "";
            switch (type)
            {
                case FormulaEnterType.Expression:
                    if (replaceRange.Length > 0)
                    {
                        latex = m_originalText.Substring(replaceRange.Location, replaceRange.Length);
                        latex = Formula.FormateInputText(latex);
                    }
                    break;
                case FormulaEnterType.Fraction:
                    latex = GetFractionLatexWhileAutoInsert(replaceRange, ref moveFor);
                    break;
                case FormulaEnterType.Operator:
                    moveFor = 0;
                    if (replaceRange.Length > 0)
                    {
                        latex = m_originalText.Substring(replaceRange.Location, replaceRange.Length);
                        latex = Formula.FormateInputText(latex);
                    }
                    break;
                case FormulaEnterType.Script:
                    if (replaceRange.Length > 0)
                    {
                        latex = m_originalText.Substring(replaceRange.Location, replaceRange.Length);
                        latex = Formula.FormateInputText(latex);
                        latex += "{}";
                    }
                    break;
                case FormulaEnterType.None:
                    break;
                default:
                    break;
            }
            return latex;
        }


        /// <summary>
        /// replaceRange includes the typed "/". A length above 1 means there is text before the
        /// slash that could become the numerator. The associate is asked about the whole range
        /// first, and its LaTeX replaces the end of the text it covers. Otherwise the slash is
        /// dropped and FindNumerator splits off the numerator. Example: "12/" becomes "\frac{12}{
        /// }" with moveFor 1, and a lone "/" becomes "\frac{ }{ }" with moveFor 2.
        /// </summary>
        private string GetFractionLatexWhileAutoInsert(ELLEDEX.Business.Model.Basic.Range replaceRange, ref int moveFor)
        {
            string fractionLatex = "";
            string numerator = "";
            string preText = "";
            if (replaceRange.Length > 1)
            {
                //查找完整的分子
                string targetString = m_originalText.Substring(replaceRange.Location, replaceRange.Length);
                AssociateTextInfo associateTextInfo = new AssociateTextInfo();
                associateTextInfo.AssociateText = targetString;
                associateTextInfo.OriginText = targetString;
                associateTextInfo.isFraction = true;
                LatexInfo extraInfo = SendAssociate(associateTextInfo);
                if (extraInfo != null)
                {
                    if (!string.IsNullOrEmpty(extraInfo.Latex))
                    {
                        // Keeps the part of the range the associate did not cover and adds the
                        // associate's LaTeX after it. The associate's MoveFor replaces the
                        // fraction defaults.
                        targetString = targetString.Remove(targetString.Length - extraInfo.ReplaceRange.Length, extraInfo.ReplaceRange.Length);
                        targetString += extraInfo.Latex;

                        moveFor = extraInfo.MoveFor;

                        return targetString;
                    }
                }

                //按输入的正常查找
                targetString = m_originalText.Substring(replaceRange.Location, replaceRange.Length - 1);
                // Example: range text "(/" gives targetString "(". That ends with a left bracket,
                // so the numerator is empty, and the result is "(\frac{ }{ }" with moveFor 2.
                FindNumerator(targetString, out numerator, out preText);

                if (numerator.Length > 0)
                {
                    fractionLatex = preText + @"\frac{" + numerator + @"}" + @"{ }";
                    moveFor = 1; //需要往右移动预留分母 )}
                }
                else
                {
                    fractionLatex = preText + @"\frac{ }{ }";
                    moveFor = 2; //需要往右移动预留分子分母 ))}
                }
            }
            else
            {
                fractionLatex = preText + @"\frac{ }{ }";
                moveFor = 2; //需要往右移动预留分子分母 ))}
            }
            return fractionLatex;
        }

        /// <summary>
        /// 查找某段文字的分子
        /// </summary>
        /// <param name="targetString"></param>
        /// <param name="numerator"></param>
        /// <param name="preText"></param>
        /// <returns></returns>
        private void FindNumerator(string targetString, out string numerator, out string preText)
        {
            // Splits targetString into preText and a trailing numerator. After a last character
            // that is not a bracket, it walks back over letters, digits and dots, starting at the
            // second-to-last character. Example: "x+3.5" stops at "+", giving numerator "3.5" and
            // preText "x+". If nothing stops the walk, location becomes 0 and the whole string is
            // the numerator.
            numerator = "";
            preText = "";
            int location = -1;
            if (!string.IsNullOrEmpty(targetString))
            {
                int outputLen = targetString.Length;
                char lastChar = targetString[outputLen - 1];

                if (lastChar.IsBrace() == false)
                {
                    //文本已 数字 或 字母 结尾
                    for (int i = outputLen - 2; i >= 0; i--)
                    {
                        char c = targetString[i];
                        if (c.IsLetter() || c.IsNum() || c == '.')
                            continue;
                        location = i + 1;
                        break;
                    }
                    location = Math.Max(location, 0);
                }
                else if (lastChar.IsRightBrace())
                {
                    // For a closing bracket, the loop counts nesting back to the matching left
                    // bracket. It then keeps walking over letters and digits. Example: "a+sin(x)"
                    // gives numerator "sin(x)" and preText "a+".
                    char left = lastChar.FindLeftBraceByRight();
                    char right = lastChar;
                    int i = outputLen - 2;
                    if (left != '\0')
                    {
                        int bracesCount = 1;
                        for (; i >= 0; i--)
                        {
                            char c = targetString[i];
                            // bracesCount reaches 0 on the matching left bracket, but it is
                            // checked on the next pass. So i++ lands one past the first character
                            // that is neither a letter nor a digit before the bracket.
                            if (bracesCount == 0)
                            {
                                if (c.IsLetter() || c.IsNum())
                                    continue;
                                i++;
                                break;
                            }

                            if (c == right)
                            {
                                bracesCount++;
                            }
                            else if (c == left)
                            {
                                bracesCount--;
                            }
                        }

                        // An unmatched bracket, or a closing character with no left pair ('\0'),
                        // leaves location at -1. The whole string then becomes preText and the
                        // numerator is empty.
                        if (bracesCount == 0)
                        {
                            location = Math.Max(i, 0);
                        }
                    }

                }
                else if (lastChar.IsLeftBrace())
                {
                    // A trailing left bracket puts location at the end of the string. That fails
                    // the range check below, so the numerator is empty and all the text is
                    // preText.
                    location = targetString.Length;
                }

                if ((location >= 0) && (location < targetString.Length))
                {
                    numerator = targetString.Substring(location);
                    if (location > 0)
                    {
                        preText = targetString.Substring(0, location);
                    }
                }
                else
                {
                    preText = targetString;
                }
            }
        }

        /// <summary>
        /// 根据位置和偏移量获取关联需要的字母或者数字字符串范围
        /// </summary>
        /// <param name="location"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private ELLEDEX.Business.Model.Basic.Range GetNumOrLetterRangeBeforeInsertLocation(int location, int offset = 0)
        {
            // Finds the run of letters, digits, IsGraceChar characters, brackets and decimal
            // points that ends offset characters before location. It returns that run plus the
            // offset characters, as a range ending at location. A dot counts only when a digit
            // comes before it. Any other character stops the run just after itself. If start is at
            // or below 0, the range is (0, location). If start is beyond the text or not below
            // location, the default range is returned.
            int start = location - offset;
            if (start <= 0)
            {
                return new ELLEDEX.Business.Model.Basic.Range(0, location);
            }
            else if (start <= m_originalText.Length)
            {
                bool skipBraces = false;
                for (int i = location - 1 - offset; i >= 0; i--)
                {
                    char c = m_originalText[i];
                    if (c.IsLetter() || c.IsNum() || c.IsGraceChar())
                    {
                        skipBraces = false;
                        // If the run reaches index 0 the loop ends without a break, so start must
                        // be set to 0 here. Otherwise it would keep its initial value, location -
                        // offset.
                        if (i == 0)
                        {
                            start = 0;
                        }
                        continue;
                    }
                    else if (c.IsBrace())
                    {
                        // skipBraces is set only when the character right before the offset
                        // characters is a bracket. Any letter, digit or IsGraceChar character
                        // found further back clears it.
                        if (i == location - 1 - offset)
                        {
                            skipBraces = true;
                        }
                        if (i == 0)
                        {
                            start = 0;
                        }
                        continue;
                    }
                    else if (c == '.' && i > 0 && m_originalText[i - 1].IsNum())
                    {
                        continue;
                    }
                    else
                    {
                        start = i + 1;
                    }
                    break;
                }

                // If no letter, digit or IsGraceChar character came before that bracket, and the
                // character at location - 2 is a closing bracket, the range shrinks to the offset
                // characters alone. Example: "+)^" with caret 3 gives (2,1), while "x)^" gives
                // (0,3).
                if (skipBraces)
                {
                    if (location >= 2 && m_originalText[location - 2].IsRightBrace())
                    {
                        start = location - offset;
                    }
                }

                if (start < location && start >= 0)
                {
                    return new ELLEDEX.Business.Model.Basic.Range(start, location - start);
                }
            }
            return default(ELLEDEX.Business.Model.Basic.Range);
        }
        //插入（不可还原）
        public void InsertText(string addstr, int location)
        {
            // Inserts at the caret without registering undo. Null or empty input only clears the
            // selection state and skips the render.
            ClearSelectionState();
            if (!string.IsNullOrEmpty(addstr))
            {
                addTextToLines(addstr);
                UpdateContentRender("");
            }
        }

        /// <summary>
        /// Inserts text at the caret, or appends it when the caret is at or past the end, and then
        /// moves the caret past the new text. Example: "abc" with caret 1 and text "XY" becomes
        /// "aXYbc" with range (1,2). A block at 2 moves to 4, and the caret goes to 3.
        /// </summary>
        private void addTextToLines(string text)
        {
            int count = 0;
            if (_EditPlace != null)
            {
                count = _EditPlace.LocationCount();
            }
            //追加 or 插入
            if (count < m_originalText.Length)
            {
                int oldCount = count;
                int totalCount = text.Length;
                m_originalText = m_originalText.Insert(count, text);

                ELLEDEX.Business.Model.Basic.Range range = new ELLEDEX.Business.Model.Basic.Range(count, totalCount);

                // Each range list is adjusted against the new text and the inserted range, so
                // styling and links stay attached to the characters they belonged to.
                updateLinkInfoByAddText(m_originalText, range);
                updateTextAttributeInfoByAddText(m_originalText, range);
                updateFgColorInfoByAddText(m_originalText, range);
                updateBgColorInfoByAddText(m_originalText, range);
                updateMarkLineInfoByAddText(m_originalText, range);

                count += totalCount;

                // Shifts every formula and table block at or after the insert point forward by the
                // inserted length.
                UpdateFormulaAndTableIndex(new ELLEDEX.Business.Model.Basic.Range(oldCount, totalCount), OperateType.Input);
            }
            else
            {
                m_originalText += text;

                // On the append path, whitespace-only text, such as a formula's placeholder space
                // or "\r\n", leaves the attribute, foreground and mark-line ranges unchanged.
                // Links, background colours and block positions are not updated on this path.
                if (!string.IsNullOrEmpty(text) && !string.IsNullOrWhiteSpace(text))
                {
                    ELLEDEX.Business.Model.Basic.Range range = new ELLEDEX.Business.Model.Basic.Range(count, text.Length);
                    updateTextAttributeInfoByAddText(m_originalText, range);
                    updateFgColorInfoByAddText(m_originalText, range);
                    updateMarkLineInfoByAddText(m_originalText, range);
                }
                count = m_originalText.Length;
            }
            if (_EditPlace != null)
            {
                _EditPlace.UpdateByTotalIndex(count);
            }
        }

        #endregion

        #region Remove Text functions

        /// <summary>
        /// Deletes a range from the buffer and its range lists. It also removes any formula or
        /// table block whose placeholder lies inside the range, and returns those blocks. An empty
        /// range or a negative location does nothing and returns an empty list. The caret is put at
        /// range.Location. needCombineFormula lets formulas that are now next to each other merge.
        /// needRefresh controls the final render.
        /// </summary>
        private List<BlockBase> RemoveText(string strFrom, ELLEDEX.Business.Model.Basic.Range range, bool needCombineFormula = true, bool needRefresh = true)
        {
            List<BlockBase> blocksRemove = new List<BlockBase>();
            this.ClearCharSelection();
            if (range.Length == 0 || range.Location < 0)
            {
                return blocksRemove;
            }
            if (m_originalText.Length >= range.MaxRange())
            {
                m_originalText = m_originalText.Remove(range.Location, range.Length);
            }
            updateLinkInfoByRemoveText(m_originalText, range);
            updateTextAttributeInfoByRemoveText(m_originalText, range);
            updateBgColorInfoByRemoveText(m_originalText, range);
            updateFgColorInfoByRemoveText(m_originalText, range);
            updateMarkLineInfoByRemoveText(m_originalText, range);
            // Block positions are updated after the text change. Blocks inside the range are
            // removed from Formulas or Tables, and later blocks move back by range.Length.
            blocksRemove = UpdateFormulaAndTableIndex(range, OperateType.Delete);
            _EditPlace.UpdateByTotalIndex(range.Location);

            if (needCombineFormula)
            {
                CombineFormula();
            }


            // Resets the remembered IME insert position, since positions after the deleted range
            // have moved.
            m_insertLocationBeforeIME = -1;
            if (needRefresh)
            {
                this.FontSize = this.FontSize;
                this.UpdateContentRender("");
            }

            return blocksRemove;
        }

        #region Formula Combine
        /// <summary>
        /// After a removal, looks for a formula ending just before the caret and another at the
        /// caret. Example: formulas at 4 and 6 with "x" at 5; deleting "x" moves the second formula
        /// to 5, and with the caret at 5 both are found. The method returns early when
        /// CheckFormulaNeedCombine reports true. Otherwise the two formulas are replaced by one.
        /// </summary>
        private void CombineFormula()
        {
            if (Formulas != null && Formulas.Count >= 2)
            {
                int currLocation = _EditPlace.LocationCount();
                FormulaBlock mainFormulaBlock = null;
                FormulaBlock formulaBlock = null;
                foreach (FormulaBlock formula in Formulas)
                {
                    if (formula.Location == (currLocation - 1))
                    {
                        mainFormulaBlock = formula;
                    }
                    else if (formula.Location == currLocation)
                    {
                        formulaBlock = formula;
                    }
                }

                if (mainFormulaBlock != null && formulaBlock != null)
                {
                    if (CheckFormulaNeedCombine(mainFormulaBlock, formulaBlock))
                    {
                        return;
                    }
                    int insertLocation;
                    var combinedFormulaBlock = CombineTwoFormula(mainFormulaBlock, formulaBlock, out insertLocation);
                    if (combinedFormulaBlock != null)
                    {
                        // Both old blocks leave Formulas before the second placeholder is deleted.
                        // The combined block stays at the first slot, outside the deleted range,
                        // so the nested RemoveText does not remove it.
                        RemoveFormula(formulaBlock);
                        RemoveFormula(mainFormulaBlock);
                        this.AddFormulaAtom(combinedFormulaBlock);

                        ELLEDEX.Business.Model.Basic.Range removeRange = new ELLEDEX.Business.Model.Basic.Range(formulaBlock.Location, 1);
                        // Removes the second formula's one-character slot. needCombineFormula is
                        // false, so this nested removal does not try to combine again, and
                        // needRefresh is false, so it does not render.
                        this.RemoveText("CombineFormula", removeRange, false, false);
                        combinedFormulaBlock.Formula.SetCaretLocation(insertLocation);

                        ChangeActiveBlock(combinedFormulaBlock.Formula);
                    }
                }
            }
        }

        /// <summary>
        /// Combines two formulas only when the second sits exactly one position after the first;
        /// otherwise it returns null. The new formula joins both formula strings and uses the first
        /// one's scale and undo manager. insertLocation keeps the caret where it was. Example:
        /// first "a+b" with the second active at caret 2 gives 2 + 3 = 5. If neither is active, it
        /// gives 3, the point where the two strings meet.
        /// </summary>
        private FormulaBlock CombineTwoFormula(FormulaBlock mainFormulaBlock, FormulaBlock formulaBlock, out int insertLocation)
        {
            insertLocation = 0;
            FormulaBlock combinedFormulaBlock = null;
            if (formulaBlock.Location == (mainFormulaBlock.Location + 1))
            {
                Formula mainFormula = mainFormulaBlock.Formula;
                if (formulaBlock.Formula == ActiveVisual)
                {
                    insertLocation = formulaBlock.Formula.GetCurrentInsertLocation() + mainFormula.FormulaString.Length;
                }
                else if (mainFormula == ActiveVisual)
                {
                    insertLocation = mainFormula.GetCurrentInsertLocation();
                }
                else
                {
                    insertLocation = mainFormula.FormulaString.Length;
                }
                combinedFormulaBlock = new FormulaBlock(new Formula(mainFormulaBlock.Formula.FormulaString + formulaBlock.Formula.FormulaString, mainFormula.Scale, mainFormula.UndoMG));
                combinedFormulaBlock.Location = mainFormulaBlock.Location;
            }
            return combinedFormulaBlock;
        }


        /// <summary>
        /// A non-empty range is deleted directly. An empty range falls back to deleting the current
        /// selection.
        /// </summary>
        private void RemoveTextAndClearSelection(ELLEDEX.Business.Model.Basic.Range range, bool needCombineFormula = true)
        {
            if (range.Length > 0)
            {
                this.ClearSelectionState();
                RemoveText("RemoveTextAndClearSelection", range, needCombineFormula);
            }
            else
            {
                ClearSelectionContent();
            }
        }
        #endregion
        /// <returns>remove blockbase</returns>
        private List<BlockBase> UpdateFormulaAndTableIndex(ELLEDEX.Business.Model.Basic.Range range, OperateType operateType)
        {
            // Returns null, not an empty list, for an empty range or a negative location. Example
            // for Delete with range (3,2): a block at 4 is removed, a block at 7 moves to 5, and a
            // block at 2 stays. For Input with (3,2), blocks at 3 or later move forward by 2.
            if (range.Length == 0 || range.Location < 0)
            {
                return null;
            }

            int start = range.Location;
            int length = range.Length;
            int end = range.End;
            List<BlockBase> blocksRemove = new List<BlockBase>();
            List<BlockBase> blocks = new List<BlockBase>();

            void updateBlockIndex(BlockBase item)
            {
                switch (operateType)
                {
                    case OperateType.Delete:

                        // A removed block that is the active visual also clears ActiveVisual, so
                        // later edits do not go to a formula or table that has been taken off the
                        // editor.
                        if (item.Location >= start && item.Location < end)
                        {
                            if (item is FormulaBlock formulaBlock)
                            {
                                blocksRemove.Add(item);
                                RemoveFormula(formulaBlock);
                                if (formulaBlock.Formula == ActiveVisual)
                                {
                                    ActiveVisual = null;
                                }
                            }
                            else if (item is TableBlock tableBlock)
                            {
                                blocksRemove.Add(item);
                                RemoveTable(tableBlock);
                                if (tableBlock.Table == ActiveVisual)
                                {
                                    ActiveVisual = null;
                                }
                            }
                        }
                        else if (item.Location >= end)
                        {
                            item.Location -= length;
                        }
                        break;
                    case OperateType.Input:
                        if (item.Location >= start)
                        {
                            item.Location += length;
                        }
                        break;
                    default:
                        break;
                }
            }

            // Iterates over a copy because RemoveFormula and RemoveTable change Formulas and
            // Tables during the loop.
            blocks.AddRange(Formulas);
            blocks.AddRange(Tables);
            foreach (var item in blocks)
            {
                updateBlockIndex(item);
            }
            return blocksRemove;
        }

        /// <summary>
        /// Takes the formula off the block list and the text visual. The block's last position is
        /// stored in Formula.Index.
        /// </summary>
        private void RemoveFormula(FormulaBlock formulaAtom)
        {
            Formulas.Remove(formulaAtom);
            TextVisual.Children.Remove(formulaAtom.Formula);

            formulaAtom.Formula.Index = formulaAtom.Location;
        }

        /// <summary>
        /// Deletes one step backwards as an undoable action. It does nothing without an edit place,
        /// or when the caret is at 0 with no selection and no active visual. The order is: delete
        /// the selection, else the active visual deletes inside itself, else a formula found in the
        /// Prev direction is entered at its end and deletes its last content. Only after these is a
        /// text character removed.
        /// </summary>
        public void Backward()
        {
            if (_EditPlace == null)
            {
                return;
            }
            int insertLocation = _EditPlace.LocationCount();

            if (this._SelectedRange.Length != 0 || ActiveVisual != null || insertLocation > 0)
            {
                RunAndRegisterUndoAction(() =>
                {
                    try
                    {
                        if (this._SelectedRange.Length != 0)
                        {
                            ClearSelectionContent();
                        }
                        else
                        {
                            if (ActiveVisual != null)
                            {
                                ActiveVisual.Backward();
                            }
                            else
                            {
                                ELLEDEX.Business.Model.Basic.Range range;
                                FormulaBlock lastBlock = FindSuggestedBlock(Direction.Prev) as FormulaBlock;
                                if (lastBlock != null)
                                {
                                    ChangeActiveBlock(lastBlock.Formula, Direction.None);
                                    lastBlock.Formula.MoveCaretToFormulaEndLocation();
                                    lastBlock.Formula.Backward();
                                }
                                else
                                {
                                    // "\r\n" is removed as one unit. Example: "ab\r\n" with caret
                                    // 4 removes the range (2,2); otherwise one character before
                                    // the caret is removed.
                                    if (insertLocation >= 2 && m_originalText.Substring(insertLocation - 2, 2) == "\r\n")
                                    {
                                        range = new ELLEDEX.Business.Model.Basic.Range(insertLocation - 2, 2);
                                    }
                                    else
                                    {
                                        range = new ELLEDEX.Business.Model.Basic.Range(insertLocation - 1, 1);
                                    }
                                    string removedText = m_originalText.Substring(range.Location, range.Length);
                                    this.RemoveText("Backward", range);
                                    // Sends the association text again after a plain text
                                    // deletion. Deletions inside formulas skip this step.
                                    this.SendAssociate(this.GetAssosiateText());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException("", ex);
                    }
                    return;
                });
            }
        }

        /// <summary>
        /// A line break goes to the active visual when there is one. Otherwise it becomes "\r\n" in
        /// the text, the same pair Backward removes in one step.
        /// </summary>
        internal void BreakLine()
        {
            if (ActiveVisual != null)
            {
                ActiveVisual.BreakLine();
            }
            else
            {
                this.InsertTextWithUndo("\r\n");
            }
        }

        private string FormateText(string text)
        {
            return text;
        }

        public void Undo()
        {
            // Before the undo manager restores content, the association is cleared and the
            // selection state is reset.
            if (UndoMG != null && UndoMG.CanUndo())
            {
                this.SendAssociate(null);
                this.ClearSelectionState(false);
                UndoMG.Undo();
            }
        }

        public void Redo()
        {
            if (UndoMG != null && UndoMG.CanRedo())
            {
                // The same clearing as Undo runs before a redo.
                this.SendAssociate(null);
                this.ClearSelectionState(false);
                UndoMG.Redo();
            }
        }

        #endregion

        public ELLEDEX.Business.Model.Basic.Range GetSelectionRange()
        {
            return this._SelectedRange;
        }

        public string GetText()
        {
            // Returns the text held by _formulaText, which DisplayContent builds from
            // m_originalText.
            return this._formulaText.Text;
        }

        private void removeSelection(ELLEDEX.Business.Model.Basic.Range range, List<Rect> rects)
        {
            // Empty or negative ranges are ignored. Anything else goes to RemoveText with
            // combining and refresh turned on.
            if (range.Length == 0 || range.Location < 0)
            {
                return;
            }

            this.RemoveText("removeSelection", range);
        }

        private void recoverSelection(string addstr, int location, List<Rect> rects)
        {
            // The text is inserted at the caret. The restored selection starts at location, so it
            // covers the inserted text only when the caret is at location.
            InsertText(addstr, location);
            this._SelectedRange = new ELLEDEX.Business.Model.Basic.Range(location, addstr.Length);
            this._SelectionRects = rects;
            this.RenderSelection(rects);
        }

        /// <summary>
        /// Selects the whole buffer and deletes it. Returns false, and changes nothing, when the
        /// buffer is already empty.
        /// </summary>
        public bool ClearAllContent()
        {
            bool cleared = false;
            if (!string.IsNullOrEmpty(m_originalText))
            {
                _SelectedRange = new ELLEDEX.Business.Model.Basic.Range(0, m_originalText.Length);
                ClearSelectionContent();
                cleared = true;
            }
            return cleared;
        }

        /// <summary>
        /// Deletes the selected range. A fully selected formula whose placeholder is the first or
        /// last character of the selection is emptied in place instead of removed, and the range
        /// shrinks to leave its placeholder out. Example: selection (3,5) with such formulas at 3
        /// and 7 keeps both blocks and removes only (4,3). The selection is always reset at the
        /// end.
        /// </summary>
        public void ClearSelectionContent()
        {
            if (_SelectedRange.Location < 0 || this._SelectedRange.Length == 0)
            {
                return;
            }

            if (this._SelectedRange.End > m_originalText.Length)
            {
                Logger.LogError($"ClearSelectionWithRevert 参数错误 _SelectRange={_SelectedRange}");
            }
            string addstr = m_originalText.Substring(this._SelectedRange.Location, this._SelectedRange.Length);
            int start = this._SelectedRange.Location;
            int length = this._SelectedRange.Length;
            // A copy of Formulas is iterated because the deletions below may change the list.
            foreach (FormulaBlock formulaAtom in new List<FormulaBlock>(this.Formulas))
            {
                if (formulaAtom.Formula.SelectCoverType == SelectCoverType.All)
                {
                    if (formulaAtom.Location == start)
                    {
                        formulaAtom.Formula.DeleteSelectionContent();
                        length--;
                        start++;
                    }
                    else if (formulaAtom.Location == start + length - 1)
                    {
                        formulaAtom.Formula.DeleteSelectionContent();
                        length--;
                    }
                }
            }

            // If only formula placeholders were selected, length reaches 0 and no text is removed.
            if (length > 0)
            {
                List<Rect> rects = new List<Rect>();
                if (_SelectionRects != null)
                {
                    rects.AddRange(_SelectionRects);
                }
                ELLEDEX.Business.Model.Basic.Range range = new ELLEDEX.Business.Model.Basic.Range(start, length);
                this.removeSelection(range, rects);
                this.FontSize = this.FontSize;
            }

            this.ClearSelectionState(false);
            this._SelectedRange = new ELLEDEX.Business.Model.Basic.Range();
        }


        public void SetFocus(HwndSource source)
        {
        }

        /// <summary>
        /// Rebuilds the layout from the current text, font size, blocks, links and alignment. It
        /// carries the caret index over from the old edit place and measures within maxWidth. Empty
        /// text is padded up to m_minSize. The new layout supplies _lines and a new _EditPlace.
        /// Margins are added on both sides by node type; example: 100x20 with a margin of (8,4)
        /// gives 116x28.
        /// </summary>
        public Size DisplayContent(int maxWidth)
        {
            this.MaxWidth = maxWidth;
            _formulaText = new GlyphFormulaText(this.m_originalText, this.FontSize, this.Formulas, this.Tables, this.LinkInfos,this.Alignment);
            if (_EditPlace != null)
            {
                _formulaText.InsertLocation = _EditPlace.LocationCount();
            }
            _formulaText.SetTextAttributes(this.TextAttributeInfos, this.FgColorInfos, this.BgColorInfos, this.MarkLineInfos);
            var size = _textDrawer.MeasureSize(_formulaText, this.MaxWidth);
            if (string.IsNullOrEmpty(m_originalText))
            {
                size = new Size(Math.Max(m_minSize.Width, size.Width), Math.Max(m_minSize.Height, size.Height));
            }

            _lines = _formulaText.TextLayout.GlyphRunLines;
            this._EditPlace = _formulaText.EditPlace;

            switch (this.AssociateNodeType)
            {
                case MMNodeType.MINDMASTER_ROOT_NODE_TYPE:
                    this.ContentSize = new Size(size.Width + this.RootNodeMargin.X * 2, size.Height + this.RootNodeMargin.Y * 2);
                    this.Size = new Size(size.Width + this.RootNodeMargin.X * 2, size.Height + this.RootNodeMargin.Y * 2);
                    break;
                case MMNodeType.MINDMASTER_FIRST_LEVEL_NODE_TYPE:
                    this.ContentSize = new Size(size.Width + this.MainNodeMargin.X * 2, size.Height + this.MainNodeMargin.Y * 2);
                    this.Size = new Size(size.Width + this.MainNodeMargin.X * 2, size.Height + this.MainNodeMargin.Y * 2);
                    break;
                default:
                    this.ContentSize = new Size(size.Width + this.CommonNodeMargin.X * 2, size.Height + this.CommonNodeMargin.Y * 2);
                    this.Size = new Size(size.Width + this.CommonNodeMargin.X * 2, size.Height + this.CommonNodeMargin.Y * 2);
                    break;
            }

            return this.ContentSize;
        }

        internal double GetLayoutMinWidth()
        {
            // Uses the minimum width of the last built layout plus the common node margin on both
            // sides.
            return _textDrawer.GetMinLayoutWidth(this._formulaText) + this.CommonNodeMargin.X * 2;
        }

        /// <summary>
        /// Draws the text into TextVisual and the rounded background into this visual. Then it
        /// places the caret if it is shown: at the origin while a formula or table is active,
        /// otherwise from the edit place. Exceptions from placing the caret are swallowed, so
        /// rendering still completes.
        /// </summary>
        public void Render(Size size)
        {
            using (DrawingContext dc = this.TextVisual.RenderOpen())
            {
                this.RenderInContext(dc, size, false);
                dc.Close();
            }

            using (DrawingContext dc = this.RenderOpen())
            {
                if (Background != null)
                {
                    dc.DrawRoundedRectangle(Background, null, new Rect(Location, this.Size), this.BorderRadius, this.BorderRadius);
                }
            }

            if (_EditPlace != null)
            {
                try
                {
                    if (Caret.IsShow)
                    {
                        if (ActiveVisual != null)
                        {
                            this.SetEditPoint(new Point());
                        }
                        else
                        {
                            this.UpdateEditPoint("Render");
                        }
                    }

                }
                catch (Exception)
                {

                }

            }
        }
    }
}
