/*
 * Converts the editor's attribute and link objects to and from their storage models field by
 * field. Also parses a cell's formula and link JSON into editor objects and maps change kinds and
 * cell alignments to the types the editor uses. Each conversion builds a new object, and the class
 * keeps no state.
 */
using System.Collections.Generic;
using System.Windows;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Link;
using Newtonsoft.Json;

namespace ELLEDEX.Mind.FormulaLib.Commons
{
    /// <summary>
    /// 编辑器属性信息（*Info）与存储模型（*Model）之间的转换
    /// </summary>
    public static class Convertor
    {
        public static LinkInfo ConvertLinkModelToLinkInfo(LinkModel model)
        {
            // The constructor takes the text and range, then the copy writes the remaining link
            // fields; the same copy also refreshes an existing info in place.
            var info = new LinkInfo(model.LinkText, model.LinkRange);
            CopyDataFromLinkModel2LinkInfo(model, info);
            return info;
        }

        public static void CopyDataFromLinkModel2LinkInfo(LinkModel model, LinkInfo info)
        {
            info.Link = model.LinkText;
            info.LinkRange = model.LinkRange;
            info.LinkNodeId = model.LinkNodeId;
            info.LinkPath = model.LinkPath;
            info.LinkUri = model.LinkUri;
        }

        public static LinkModel ConvertLinkInfoToLinkModel(LinkInfo info)
        {
            return new LinkModel
            {
                LinkRange = info.LinkRange,
                LinkText = info.Link,
                LinkUri = info.LinkUri,
                LinkNodeId = info.LinkNodeId,
                LinkPath = info.LinkPath
            };
        }

        public static TextAttributeInfo ConvertTextAttributeModelToTextAttributeInfo(TextAttributeModel model)
        {
            // FName, FSize and FStyle carry over unchanged in both directions, as do the color
            // strings and mark line flags below.
            return new TextAttributeInfo(model.Range, model.FName, model.FSize, model.FStyle);
        }

        public static TextAttributeModel ConvertTextAttributeInfoToTextAttributeModel(TextAttributeInfo info)
        {
            return new TextAttributeModel { Range = info.Range, FName = info.FName, FSize = info.FSize, FStyle = info.FStyle };
        }

        public static FgColorInfo ConvertFgColorModelToFgColorInfo(FgColorModel model)
        {
            return new FgColorInfo(model.Range, model.FColor);
        }

        public static FgColorModel ConvertFgColorInfoToFgColorModel(FgColorInfo info)
        {
            return new FgColorModel { Range = info.Range, FColor = info.FColor };
        }

        public static BgColorInfo ConvertBgColorModelToBgColorInfo(BgColorModel model)
        {
            return new BgColorInfo(model.Range, model.BColor);
        }

        public static BgColorModel ConvertBgColorInfoToBgColorModel(BgColorInfo info)
        {
            return new BgColorModel { Range = info.Range, BColor = info.BColor };
        }

        public static MarkLineInfo ConvertMarkLineModelToMarkLineInfo(MarkLineModel model)
        {
            return new MarkLineInfo(model.Range, model.UnderLineExist, model.StrikeThroughExist);
        }

        public static MarkLineModel ConvertMarkLineInfoToMarkLineModel(MarkLineInfo info)
        {
            return new MarkLineModel { Range = info.Range, UnderLineExist = info.UnderLineExist, StrikeThroughExist = info.StrikeThroughExist };
        }

        /// <summary>
        /// 单元格的公式 JSON（FormulaModel 列表）转为公式内容
        /// </summary>
        public static List<FormulaContentInfo> StringToFormulaContentInfos(string str)
        {
            var infos = new List<FormulaContentInfo>();
            // Null or empty input gives an empty list without parsing, and JSON that is the
            // literal null also gives an empty list. Malformed JSON throws from Json.NET.
            var models = string.IsNullOrEmpty(str) ? null : JsonConvert.DeserializeObject<List<FormulaModel>>(str);
            if (models != null)
            {
                foreach (var model in models)
                {
                    // formulaLocation becomes the content's Index and formulaLatex its LaTeX text.
                    infos.Add(new FormulaContentInfo { Latex = model.formulaLatex, Index = model.formulaLocation });
                }
            }
            return infos;
        }

        /// <summary>
        /// 单元格的链接 JSON（LinkModel 列表）转为链接信息
        /// </summary>
        public static List<LinkInfo> StringToLinkInfos(string str)
        {
            var infos = new List<LinkInfo>();
            var models = string.IsNullOrEmpty(str) ? null : JsonConvert.DeserializeObject<List<LinkModel>>(str);
            if (models != null)
            {
                foreach (var model in models)
                {
                    // Each entry goes through the same model-to-info conversion as a single link.
                    infos.Add(ConvertLinkModelToLinkInfo(model));
                }
            }
            return infos;
        }

        /// <summary>
        /// Alias names resolve by value, so Foreground or FgColorChange also give FgColor. Font,
        /// bold, italic, alignment and cell changes all fall to Text.
        /// </summary>
        public static AttributeType GetAttributeTypeWithAttributeChangeType(AttributeChangeType changeType)
        {
            switch (changeType)
            {
                case AttributeChangeType.ChangeForegroundColor:
                    return AttributeType.FgColor;
                case AttributeChangeType.ChangeBackgroundColor:
                    return AttributeType.BgColor;
                // Underline and strikethrough share one kind because one MarkLineInfo carries both
                // flags.
                case AttributeChangeType.UnderlineChanged:
                case AttributeChangeType.StrikeThroughChanged:
                    return AttributeType.MarkLine;
                default:
                    return AttributeType.Text;
            }
        }

        /// <summary>
        /// Center doubles as the fallback: None and Center give Center, Stretch gives Justify, and
        /// Left and Right map straight across.
        /// </summary>
        public static TextAlignment ConvertHorizontalAlignmentToTextAligment(CellHorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case CellHorizontalAlignment.Left:
                    return TextAlignment.Left;
                case CellHorizontalAlignment.Right:
                    return TextAlignment.Right;
                case CellHorizontalAlignment.Stretch:
                    return TextAlignment.Justify;
                default:
                    return TextAlignment.Center;
            }
        }
    }
}
