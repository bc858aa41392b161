/*
 * Supplies default sizes, brushes, font and alignments for table cells, and converts cell data to
 * and from JSON strings with Json.NET. The parsing helpers start from an empty list and return it
 * when the input is null, empty or fails to parse. The serialising helpers return an empty string
 * on failure. Link entries pass through Convertor between LinkInfo and LinkModel, while formula
 * entries are mapped field by field between FormulaInfo and FormulaModel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Model.Table;
using Newtonsoft.Json;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Business.Model.Formula;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    public static class TableCellDefaultUtils
    {
        #region Default Values
        internal static readonly double DefaultFontSize = 14d;
        internal static readonly string DefaultFontName = "SimSun";
        internal static readonly double DefaultCellContentMargin = 10d;
        internal static readonly Point DefaultCellEditorMargin = new Point(3d, 3d);
        internal static readonly CellHorizontalAlignment DefaultHorizontalAlignment = CellHorizontalAlignment.Center;
        internal static readonly CellVerticalAlignment DefaultVerticalAligment = CellVerticalAlignment.Center;
        internal static readonly Brush DefaultCellBackground = Brushes.Transparent;
        internal static readonly Brush DefaultCellBorderBrush = Brushes.Black;
        internal static readonly Size DefaultCellMinSize = new Size(20, 20);
        internal static readonly Size DefaultCustomCellSize = new Size(70, 22);
        #endregion

        #region Utils For Serialization
        /// <summary>
        /// Parses a JSON array of numbers such as "[20,30.5]" into a list. Null, empty or malformed
        /// text gives an empty list, with the parse error discarded and not logged, while the JSON
        /// text null gives null.
        /// </summary>
        internal static List<double> GetDoubleListFromString(string rowH)
        {
            var doubleList = new List<double>();
            if (!string.IsNullOrEmpty(rowH))
            {
                try
                {
                    doubleList = JsonConvert.DeserializeObject<List<double>>(rowH);
                }
                catch (System.Exception)
                {
                }
            }
            return doubleList;
        }

        /// <summary>
        /// Any int is cast first. Only Left, Center, Right or Stretch are returned as they are;
        /// anything else, such as 99, falls back to the enum's zero value.
        /// </summary>
        public static CellHorizontalAlignment IntToHorizontalAlignment(int i)
        {
            var alignment = (CellHorizontalAlignment)i;
            if (alignment == CellHorizontalAlignment.Left || alignment == CellHorizontalAlignment.Center ||
                alignment == CellHorizontalAlignment.Right || alignment == CellHorizontalAlignment.Stretch)
            {
                return alignment;
            }

            return default(CellHorizontalAlignment);
        }

        /// <summary>
        /// Same check for Center, Stretch, Top or Bottom; any other value becomes the enum's zero
        /// value.
        /// </summary>
        public static CellVerticalAlignment IntToVerticalAlignment(int i)
        {
            var alignment = (CellVerticalAlignment)i;
            if (alignment == CellVerticalAlignment.Center || alignment == CellVerticalAlignment.Stretch ||
                alignment == CellVerticalAlignment.Top || alignment == CellVerticalAlignment.Bottom)
            {
                return alignment;
            }

            return default(CellVerticalAlignment);
        }


        /// <summary>
        /// 将字符串反序列化为LinkInfo列表
        /// </summary>
        public static List<LinkInfo> StringToLinkInfos(string str)
        {
            var infos = new List<LinkInfo>();
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    // Links converted before an exception stay in the returned list. The JSON text
                    // null makes the loop throw, which is logged and leaves the list empty.
                    var linkModels = JsonConvert.DeserializeObject<List<LinkModel>>(str);
                    foreach (var model in linkModels)
                    {
                        var info = Convertor.ConvertLinkModelToLinkInfo(model);
                        infos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("链接信息解析失败！", ex);
                }
            }
            return infos;
        }

        /// <summary>
        /// 序列化Link列表
        /// </summary>
        public static string LinkInfosToString(List<LinkInfo> linkInfos)
        {
            var linkModels = new List<LinkModel>();
            var modelString = "";
            try
            {
                // A null list throws here and is caught and logged, giving an empty string; an
                // empty list serialises as "[]".
                foreach (var info in linkInfos)
                {
                    var model = Convertor.ConvertLinkInfoToLinkModel(info);
                    linkModels.Add(model);
                }
                modelString = JsonConvert.SerializeObject(linkModels);
            }
            catch (Exception ex)
            {
                Logger.LogException("序列化Link信息出错", ex);
            }

            return modelString;
        }


        /// <summary>
        /// 将字符串反序列化为formulaInfo列表
        /// </summary>
        public static List<FormulaInfo> StringToFormulaInfos(string str)
        {
            var infos = new List <FormulaInfo>();
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    var formulaModels = JsonConvert.DeserializeObject<List<FormulaModel>>(str);
                    foreach (var model in formulaModels)
                    {
                        // Each model's formulaLatex and formulaLocation feed the FormulaInfo
                        // constructor; as with links, entries parsed before a failure are kept.
                        var info = new FormulaInfo(model.formulaLatex, model.formulaLocation);
                        infos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("解析公式信息出错", ex);
                }
            }
            return infos;
        }

        /// <summary>
        /// 序列化公式列表
        /// </summary>
        public static string FormulaInfosToString(List<FormulaInfo> formulaInfos)
        {
            var formulaModels = new List<FormulaModel>();
            var modelString = "";
            try
            {
                // Unlike LinkInfosToString, a null or empty list yields an empty string and not
                // "[]".
                if (formulaInfos!=null && formulaInfos.Count > 0)
                {
                    foreach (var info in formulaInfos)
                    {
                        var model = new FormulaModel();
                        model.formulaLatex = info.Latex;
                        model.formulaLocation = info.Index;
                        formulaModels.Add(model);
                    }
                    modelString = JsonConvert.SerializeObject(formulaModels);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("序列化公式信息出错", ex);
            }

            return modelString;
        }

        #endregion

    }
}
