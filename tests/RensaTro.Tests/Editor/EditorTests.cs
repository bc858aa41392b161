/*
 * Tests for the editor's text clipboard and its text attribute rules. The Cell helper builds table
 * cells whose formula and link fields hold JSON lists, and the clipboard tests copy those cells
 * and read them back as one flat text. The clipboard holds either copied text or copied cells:
 * copying one replaces the other, and copying empty text leaves nothing. The attribute tests check
 * four rules: how colour runs give way to links, when a mark line is common to a whole selection,
 * when a text attribute is valid, and how font sizes step.
 */
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using Newtonsoft.Json;
using Xunit;

namespace RensaTro.Tests.Editor
{
    public class TextClipboardTests
    {
        /// <summary>
        /// Formulas and links are stored on the cell as JSON strings holding a one-item list, and
        /// the clipboard reads them from that form. A null formula or link leaves the field unset,
        /// so a plain text cell carries neither.
        /// </summary>
        private static CellInfo Cell(string text, string formulaLatex = null, int formulaAt = 0, Range? link = null)
        {
            var cell = new CellInfo { txt = text };
            if (formulaLatex != null)
            {
                cell.formula = JsonConvert.SerializeObject(new List<FormulaModel> { new FormulaModel { formulaLatex = formulaLatex, formulaLocation = formulaAt } });
            }
            if (link != null)
            {
                cell.link = JsonConvert.SerializeObject(new List<LinkModel> { new LinkModel { LinkRange = link.Value, LinkText = "x", LinkUri = "http://127.0.0.1/" } });
            }
            return cell;
        }

        [Fact]
        public void CopiedCellsPasteAsOneTextWithFormulasAndLinksMovedToTheirCell()
        {
            var board = TextClipBoard.DefaultClipBoard();
            // Text is copied first so the test can show that copying cells clears it; the
            // assertion after the read checks that CopyData is null.
            board.CopyTextAndFormulas(0, "old", null, null, null, null);

            board.CopyCells(new List<List<CellInfo>>
            {
                new List<CellInfo> { Cell("ab"), Cell("c d", "x^2", 1) },
                new List<CellInfo> { Cell("ef", link: new Range(0, 2)) }
            });
            // Cells in a row are joined with a space and rows with a newline, so the text is "ab c
            // d" (0 to 5), "\n" at 6, and "ef" from 7. The link at (0, 2) in "ef" is shifted by
            // that start to (7, 2).
            var data = board.GetCopyDataFromCellInfos();

            Assert.Null(board.CopyData);
            Assert.Equal("ab c d\nef", data.TextData);
            // "c d" starts at 3, so its formula at 1 lands at 4; the second row starts at 7.
            Assert.Equal(4, data.Formulas.Single().Index);
            Assert.Equal("x^2", data.Formulas.Single().Latex);
            Assert.Equal(new Range(7, 2), data.LinkInfos.Single().LinkRange);
        }

        [Fact]
        public void CopiedCellWithoutTextPastesAsEmpty()
        {
            var board = TextClipBoard.DefaultClipBoard();
            // A null cell text counts as empty but still gets its separator, so "ab" starts at 1
            // and its link (0, 2) becomes (1, 2).
            board.CopyCells(new List<List<CellInfo>> { new List<CellInfo> { Cell(null), Cell("ab", link: new Range(0, 2)) } });

            var data = board.GetCopyDataFromCellInfos();

            Assert.Equal(" ab", data.TextData);
            Assert.Equal(new Range(1, 2), data.LinkInfos.Single().LinkRange);
        }

        [Fact]
        public void CopyingTextReplacesCopiedCellsAndEmptyTextClearsTheCopy()
        {
            var board = TextClipBoard.DefaultClipBoard();
            board.CopyCells(new List<List<CellInfo>> { new List<CellInfo> { Cell("a") } });
            var marks = new List<MarkLineInfo> { new MarkLineInfo(new Range(0, 2), true, false) };

            // Assert.Same below shows that the mark line objects are kept as the same instances,
            // not copies.
            board.CopyTextAndFormulas(0, "hi", null, null, null, null, markLineInfos: marks);

            Assert.Equal("hi", board.CopyData.TextData);
            Assert.Same(marks[0], board.CopyData.MarkLineInfos.Single());
            // Copying text drops the copied cells, so reading from cells now gives null.
            Assert.Null(board.GetCopyDataFromCellInfos());

            board.CopyTextAndFormulas(0, "", null, null, null, null);
            Assert.Null(board.CopyData);
        }
    }

    public class AttributeRuleTests
    {
        [Fact]
        public void LinkedTextDropsColourRunsAndSplitsARunAroundTheLink()
        {
            var runs = new List<FgColorInfo>
            {
                new FgColorInfo(new Range(0, 20), "#FFFF0000"),
                new FgColorInfo(new Range(30, 3), "#FF00FF00"),
                new FgColorInfo(new Range(40, 10), "#FF0000FF")
            };
            var links = new List<LinkInfo> { new LinkInfo("a", new Range(5, 5)), new LinkInfo("b", new Range(29, 5)), new LinkInfo("c", new Range(45, 10)) };

            // The red run 0 to 20 contains link 5 to 10, so it splits into (0, 5) and (10, 10).
            // The green run 30 to 33 lies wholly inside link 29 to 34 and is dropped. The blue run
            // 40 to 50 loses its tail under link 45 to 55, which leaves (40, 5).
            AttributeUtil.CheckLinkModelForFgColorInfos(runs, links);

            var ranges = runs.Select(r => r.Range).OrderBy(r => r.Location).ToList();
            Assert.Equal(new[] { new Range(0, 5), new Range(10, 10), new Range(40, 5) }, ranges);
        }

        [Fact]
        public void CommonMarkLineNeedsFullAgreeingCover()
        {
            var selection = new Range(0, 10);
            var full = new List<MarkLineInfo> { new MarkLineInfo(new Range(0, 6), true, true), new MarkLineInfo(new Range(6, 4), true, false) };
            var partial = new List<MarkLineInfo> { new MarkLineInfo(new Range(0, 6), true, false) };

            // The two pieces in "full" cover 0 to 10 and both underline, so underline is common.
            // Only the first piece strikes through, so strike-through is not. The "partial" list
            // covers only 0 to 6, which is not enough for underline.
            var common = MarkLineInfo.GetCommonMarkLine(full, selection);
            Assert.True(common.UnderLineExist);
            Assert.False(common.StrikeThroughExist);
            Assert.False(MarkLineInfo.GetCommonMarkLine(partial, selection).UnderLineExist);
        }

        [Fact]
        public void TextAttributeValidityAndContent()
        {
            // A text attribute is valid only with a non-zero length and a non-empty font name.
            // ContentEquals ignores the range but fails when compared with a different attribute
            // type.
            var a = new TextAttributeInfo(new Range(0, 3), "Arial", 14);
            Assert.True(a.IsValid());
            Assert.False(new TextAttributeInfo(new Range(0, 0), "Arial", 14).IsValid());
            Assert.False(new TextAttributeInfo(new Range(0, 3), "", 14).IsValid());
            Assert.True(a.ContentEquals(new TextAttributeInfo(new Range(9, 1), "Arial", 14)));
            Assert.False(a.ContentEquals(new MarkLineInfo(new Range(0, 3), true, false)));
        }

        [Fact]
        public void FontSizeStepsAlongTheSizeList()
        {
            // Size 13 lies between the steps 12 and 14, so one step up or down lands on those
            // neighbours. Size 96 does not grow and size 8 does not shrink, because each is at an
            // end of the list.
            Assert.Equal(14, Macros.GetChangedFontSize(13, FontSizeChangedType.BigIncrease));
            Assert.Equal(12, Macros.GetChangedFontSize(13, FontSizeChangedType.BigDecrease));
            Assert.Equal(96, Macros.GetChangedFontSize(96, FontSizeChangedType.Bigger));
            Assert.Equal(8, Macros.GetChangedFontSize(8, FontSizeChangedType.BigDecrease));
        }
    }
}
