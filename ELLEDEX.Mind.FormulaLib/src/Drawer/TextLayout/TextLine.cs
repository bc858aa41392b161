/*
 * Holds the content of one editable text: the string, its embedded formula and table blocks,
 * links, alignment, font size and, once SetTextAttributes is called, the style lists. It owns a
 * GlyphRunTextLayout and a TextPlace built over that layout's lines, so both share the same line
 * collection. FormulaInfo pairs a LaTeX string with a position.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Mind.FormulaLib.Commons;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class GlyphFormulaText
    {
        internal string Text { get; set; }
        internal string IMEText { get; set; }
        internal int InsertLocation { get; set; }

        /// <summary>
        /// 位置管理器
        /// </summary>
        internal TextPlace EditPlace { get; set; }

        /// <summary>
        /// Created by the field initializer before the constructor body runs, so EditPlace can be
        /// built over its GlyphRunLines.
        /// </summary>
        readonly internal GlyphRunTextLayout TextLayout = new GlyphRunTextLayout();

        public TextAlignment Alignment { get; set; }

        public List<FormulaBlock> Formulas { get; set; }
        public List<TableBlock> TableBlocks { get; set; }

        public List<LinkInfo> LinkInfos { get; set; }

        public List<TextAttributeInfo> TextAttributeInfos { get; set; }

        public List<FgColorInfo> FgColorInfos { get; set; }

        public List<BgColorInfo> BgColorInfos { get; set; }

        public List<MarkLineInfo> MarkLineInfos { get; set; }

        public double TotalWidth { get; set; }

        public double TotalHeight { get; set; }

        public double FontSize { get; set; }

        public GlyphFormulaText(string text, double fontSize,
            List<FormulaBlock> formulaInfos,
            List<TableBlock> tableBlocks,
            List<LinkInfo> linkInfos,
             TextAlignment alignment)
        {
            Alignment = alignment;
            Text = text;
            Formulas = formulaInfos;
            TableBlocks = tableBlocks;
            LinkInfos = linkInfos;
            FontSize = fontSize;
            // EditPlace works on the layout's own line list, so changes to that list are seen
            // through EditPlace.
            EditPlace = new TextPlace(TextLayout.GlyphRunLines, TextLayout);
        }

        /// <summary>
        /// The constructor leaves these four lists null, so this must be called before they are
        /// read.
        /// </summary>
        public void SetTextAttributes(List<TextAttributeInfo> textAttributeInfos,
        List<FgColorInfo> fgColorInfos,
        List<BgColorInfo> bgColorInfos,
        List<MarkLineInfo> markLineInfos)
        {
            TextAttributeInfos = textAttributeInfos;
            FgColorInfos = fgColorInfos;
            BgColorInfos = bgColorInfos;
            MarkLineInfos = markLineInfos;
        }
    }
    public class FormulaInfo
    {
        /// <summary>
        /// Plain pairing of a LaTeX string with its position in the text.
        /// </summary>
        public FormulaInfo(string latex, int index)
        {
            Index = index;
            Latex = latex;
        }
        public string Latex { get; set; }
        public int Index { get; set; }

    }
}
