/*
 * Keeps whatever the editor last copied inside the text in one lazily created shared instance.
 * That can be a CopyData with text plus its formula, table, link, font, colour and mark-line runs,
 * a grid of table cells, or a single link. Each copy method fills its own slot and resets some of
 * the others, and VaildPasteType records whether text content is waiting. GetCopyDataFromCellInfos
 * later flattens a cell grid into one CopyData, joining cells with spaces and rows with newlines
 * while shifting formula and link positions. GetSystemClipboardTableData separately reads the
 * system clipboard text as tab-separated rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 粘贴板，用来模拟复制粘贴，现在是针对文本内部操作
    /// </summary>
    public class TextClipBoard
    {
        /// <summary>
        /// Created on the first DefaultClipBoard call and reused after that.
        /// </summary>
        private static TextClipBoard _pasteBoard;

        /// <summary>
        /// 有效的粘贴类型
        /// </summary>
        public CurrentVaildPasteType VaildPasteType;

        /// <summary>
        /// When given content, CopyTextAndFormulas and CopyCells each reset the other's slot, so
        /// only one of CopyData and CellInfos holds data.
        /// </summary>
        public CopyData CopyData;
        /// <summary>
        /// Only CopyLink sets this, and no method here clears it.
        /// </summary>
        public LinkInfo Link;
        /// <summary>
        /// Each inner list is one row of cells.
        /// </summary>
        public List<List<CellInfo>> CellInfos;

        private TextClipBoard()
        {

        }

        /// <summary>
        /// A new instance starts with paste type Null and every content slot null.
        /// </summary>
        public static TextClipBoard DefaultClipBoard()
        {
            if (_pasteBoard == null)
            {
                _pasteBoard = new TextClipBoard();
                _pasteBoard.VaildPasteType = CurrentVaildPasteType.Null;
            }

            return _pasteBoard;
        }


        public static List<List<object>> GetSystemClipboardTableData()
        {
            try
            {
                // Empty text yields null, and so does any SystemException from clipboard access,
                // which the catch below handles.
                var clipboardText = Clipboard.GetText();
                if (string.IsNullOrEmpty(clipboardText))
                {
                    return null;
                }

                // Splitting on newline alone leaves a trailing carriage return on Windows line
                // endings; it is removed line by line below.
                var lines = clipboardText.Split('\n');

                var count = lines.Length;
                var result = new List<List<object>>();
                var columnCount = 0;
                for (int i = 0; i < count; i++)
                {
                    var cells = new List<object>();
                    var line = lines[i];

                    if (!string.IsNullOrEmpty(line))
                    {
                        cells.AddRange(RemoveCarriageReturns(line).Split('\t'));
                    }
                    else
                    {
                        // An empty line still counts as one empty cell.
                        cells.Add("");
                    }

                    if (i == 0)
                    {
                        columnCount = cells.Count;
                    }
                    else
                    {
                        // The first line fixes the column count, and later lines with a different
                        // count are dropped. Example: a\tb\r\nc\td\r\n splits into a\tb\r, c\td\r
                        // and an empty string, giving rows [a,b] and [c,d]. The empty last piece
                        // becomes a one-cell row and is skipped.
                        if (columnCount != cells.Count)
                        {
                            continue;
                        }
                    }

                    result.Add(cells);
                }

                return result;
            }
            catch (SystemException)
            {
                return null;
            }
        }


        /// <summary>
        /// Drops every carriage return anywhere in the line, not only at the end: a\r\tb\r becomes
        /// a\tb.
        /// </summary>
        private static string RemoveCarriageReturns(string line)
        {
            var result = "";
            for (int i = 0; i < line.Length; i++)
            {
                var ch = line[i];
                if (ch != '\r')
                {
                    result += ch.ToString();
                }
            }

            return result;
        }


        /// <summary>
        /// 把文本和数学式存在内部粘贴板上（内部模拟）
        /// </summary>
        /// <param name="text"></param>
        /// <param name="formulaInfos"></param>
        public void CopyTextAndFormulas(int startLocation, string text, List<FormulaContentInfo> formulaInfos, List<TableInfo> tableInfos,
            List<LinkInfo> linkInfos,List<TextAttributeInfo> textAttributeInfos, List<FgColorInfo> fgColorInfos = null, List<BgColorInfo> bgColorInfos = null,
            List<MarkLineInfo> markLineInfos = null)
        {
            // Null or empty text only sets CopyData to null; the paste type, cells and link keep
            // their values.
            if (!string.IsNullOrEmpty(text))
            {
                // A new CopyData is built on every call, so nothing from an earlier copy survives.
                // The lists below receive the caller's items by reference.
                CopyData = new CopyData();
                CopyData.TextData = text.Clone() as string;

                if (markLineInfos?.Count>0)
                {
                    CopyData.MarkLineInfos.AddRange(markLineInfos);
                }

                if (formulaInfos?.Count>0)
                {
                    CopyData.Formulas.AddRange(formulaInfos);
                }

                if (tableInfos?.Count>0)
                {
                    CopyData.Tables.AddRange(tableInfos);
                }
                
                if (linkInfos?.Count>0)
                {
                    CopyData.LinkInfos.AddRange(linkInfos);
                }
                
                if (textAttributeInfos?.Count>0)
                {
                    CopyData.TextAttributeInfos.AddRange(textAttributeInfos);
                }

                if (fgColorInfos?.Count>0)
                {
                    CopyData.FgColorInfos.AddRange(fgColorInfos);
                }

                if (bgColorInfos?.Count>0)
                {
                    CopyData.BgColorInfos.AddRange(bgColorInfos);
                }
                
                VaildPasteType = CurrentVaildPasteType.TextData;
                // With the cells emptied, GetCopyDataFromCellInfos returns null until the next
                // CopyCells call.
                CellInfos = new List<List<CellInfo>>();
            }
            else
            {
                CopyData = null;
            }
        }

        /// <summary>
        /// 从表格中复制的数据
        /// </summary>
        /// <param name="cells"></param>
        public void CopyCells(List<List<CellInfo>> cells)
        {
            // A null or empty grid only replaces CellInfos with an empty list; CopyData and the
            // paste type are left alone.
            if (cells != null && cells.Count > 0)
            {
                CellInfos = new List<List<CellInfo>>();
                // The outer list is new, but the row lists are the caller's own.
                CellInfos.AddRange(cells);
                VaildPasteType = CurrentVaildPasteType.TextData;
                // Cell content replaces any earlier text copy.
                CopyData = null;
            }
            else
            {
                CellInfos = new List<List<CellInfo>>();
            }
        }

        public void CopyLink(LinkInfo linkInfo)
        {
            if (linkInfo != null)
            {
                // A clone is stored, so later assignments to the caller's LinkInfo do not reach
                // the clipboard. The paste type is left unchanged.
                Link = linkInfo.Clone();
                CopyData = null;
                CellInfos = new List<List<CellInfo>>();
            }
        }

        public void ClearContentData()
        {
            // Cells and the stored link are kept.
            CopyData = null;
            VaildPasteType = CurrentVaildPasteType.Null;
        }
        /// <summary>
        /// 从单元格粘贴过来的数据
        /// 合并成一整坨
        /// </summary>
        /// <returns></returns>
        public CopyData GetCopyDataFromCellInfos()
        {
            CopyData result = null;
            if (CellInfos != null && CellInfos.Count > 0)
            {
                // offset is the length of TextData built so far, which is where the next cell's
                // text begins.
                var offset = 0;
                result = new CopyData();
                var isFirstLine = true;
                foreach (var line in CellInfos)
                {
                    if (!isFirstLine)
                    {
                        // Example: rows [ab, c] and [d] give "ab c", a newline, then "d". Cell c
                        // starts at 3 and d at 5; the extra one each time comes from the space or
                        // newline.
                        result.AddBreakLine();
                        offset += 1;
                    }

                    isFirstLine = false;

                    var isFirstColumn = true;
                    foreach (var cellInfo in line)
                    {
                        if (!isFirstColumn)
                        {
                            result.AddSpace();
                            offset += 1;
                        }

                        isFirstColumn = false;

                        // Formula and link positions in this cell are shifted by offset before
                        // they are added.
                        result.AddDataWithCellInfo(cellInfo, offset);
                        // A null or empty cell text adds nothing to the offset.
                        offset += cellInfo.txt?.Length ?? 0;
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// 用来表示粘贴板上的数据
    /// </summary>
    public class CopyData
    {
        /// <summary>
        /// 复制的文本数据，不包含Formulas,LinkInfos、FontSize
        /// </summary>
        public string TextData;
      

        /// <summary>
        /// 复制的公式数据
        /// </summary>
        public List<FormulaContentInfo> Formulas;

        /// <summary>
        /// 当前复制的链接
        /// </summary>
        public List<LinkInfo> LinkInfos;

        /// <summary>
        /// 复制的表格数据
        /// </summary>
        public List<TableInfo> Tables;

        /// <summary>
        /// 复制的前景色格式
        /// </summary>
        public List<FgColorInfo> FgColorInfos;

        /// <summary>
        /// 复制的背景色格式
        /// </summary>
        public List<BgColorInfo> BgColorInfos;

        /// <summary>
        /// 复制的文本属性信息
        /// </summary>
        public List<TextAttributeInfo> TextAttributeInfos;

        /// <summary>
        /// 下划线格式
        /// </summary>
        public List<MarkLineInfo> MarkLineInfos;

        /// <summary>
        /// TextData starts null. C# string concatenation treats null as empty, so appending works
        /// from the first cell or separator.
        /// </summary>
        public CopyData()
        {
            Formulas = new List<FormulaContentInfo>();
            LinkInfos = new List<LinkInfo>();
            Tables = new List<TableInfo>();
            FgColorInfos = new List<FgColorInfo>();
            BgColorInfos = new List<BgColorInfo>();
            TextAttributeInfos=new List<TextAttributeInfo>();
            MarkLineInfos = new List<MarkLineInfo>();
        }

        public void AddDataWithCellInfo(CellInfo cellInfo, int offset)
        {
            // Empty text appends nothing, which matches the zero the caller adds to its offset.
            if (!string.IsNullOrEmpty(cellInfo.txt))
            {
                TextData += cellInfo.txt;
            }

            if (!string.IsNullOrEmpty(cellInfo.formula))
            {
                // Convertor parses the cell's stored formula string. Each Index is treated as
                // relative to the cell and moved into the combined text.
                var formulaInfos = Convertor.StringToFormulaContentInfos(cellInfo.formula);
                foreach (var formulaInfo in formulaInfos)
                {
                    formulaInfo.Index += offset;
                }
                Formulas.AddRange(formulaInfos);
            }

            if (!string.IsNullOrEmpty(cellInfo.link))
            {
                var linkInfos = Convertor.StringToLinkInfos(cellInfo.link);
                foreach (var linkInfo in linkInfos)
                {
                    // Only the Location moves; the Length is unchanged.
                    linkInfo.LinkRange = new Range(linkInfo.LinkRange.Location + offset, linkInfo.LinkRange.Length);
                }
                LinkInfos.AddRange(linkInfos);
            }
        }

        public void AddSpace()
        {
            // Each separator adds exactly one character, which GetCopyDataFromCellInfos counts in
            // its offset.
            TextData += " ";
        }

        public void AddBreakLine()
        {
            TextData += "\n";
        }
    }
}
