/*
 * Holds a table cell's rich-text formatting as four JSON strings: text attributes, foreground
 * colors, background colors and mark lines, so the formatting can travel with the cell. LoadData
 * reads the four info collections from a VisualTextEditor, converts each item to a model through
 * Convertor and serializes the model lists. The Get methods go the other way: they deserialize one
 * string each and convert the models back into info objects for the editor. Every conversion
 * section catches and logs its own exceptions, so a failure in one section leaves that list
 * partial or empty while the other sections still run.
 */
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Mind.FormulaLib.Commons;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 节点表格单元格自定义属性
    /// </summary>
    public class CellCustomAttribute
    {
        /// <summary>
        /// 文本字体属性
        /// </summary>
        public string textAttributes { get; set; }

        /// <summary>
        /// 文本前景色属性
        /// </summary>
        public string fgColors { get; set; }

        /// <summary>
        /// 文本背景色属性
        /// </summary>
        public string bgColors { get; set; }

        /// <summary>
        /// 文本标线属性
        /// </summary>
        public string markLines { get; set; }

        /// <summary>
        /// 装载自定义数据到当前编辑器
        /// </summary>
        /// <param name="editor"></param>
        /// <returns></returns>
        public bool LoadData(VisualTextEditor editor)
        {
            // Stays false when all four lists end up empty; the string properties then keep their
            // earlier values, and the caller learns there is nothing to store.
            bool canSave = false;

            #region 表格单个单元格内文本字体数据
            List<TextAttributeModel> texts = new List<TextAttributeModel>();
            // If a conversion throws partway through, the items already converted stay in texts
            // and this section stops. A null TextAttributeInfos collection also throws inside this
            // try, so it is logged and texts stays empty.
            try
            {
                foreach (var item in editor.TextAttributeInfos)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    TextAttributeModel attributeModel = Convertor.ConvertTextAttributeInfoToTextAttributeModel(item);
                    texts.Add(attributeModel);
                }
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("保存文本字体相关数据时出错！", ex);
            }
            #endregion

            #region 表格单个单元格内文本背景色
            List<BgColorModel> backgrounds = new List<BgColorModel>();
            // The background collection is enumerated without a prior null check, so a null
            // collection is caught and logged here, leaving backgrounds empty.
            try
            {
                foreach (var item in editor.BgColorInfos)
                {
                    if (null == item)
                    {
                        continue;
                    }
                    BgColorModel bgColorModel = Convertor.ConvertBgColorInfoToBgColorModel(item);
                    backgrounds.Add(bgColorModel);
                }
            }
            catch (Exception ex)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("保存文本背景色数据时出错！", ex);
            }
            #endregion

            #region 表格单个单元格内文本前景色
            List<FgColorModel> foregrounds = new List<FgColorModel>();
            // A null foreground collection skips this section without logging, leaving foregrounds
            // empty.
            if (editor.FgColorInfos is null == false)
            {
                try
                {
                    foreach (var item in editor.FgColorInfos)
                    {
                        if (null == item)
                        {
                            continue;
                        }
                        FgColorModel fgColorModel = Convertor.ConvertFgColorInfoToFgColorModel(item);
                        foregrounds.Add(fgColorModel);
                    }
                }
                catch (Exception ex)
                {
                    ELLEDEX.Infrastructure.Log.Logger.LogException("保存文本前景色数据时出错！", ex);
                }
            }
            #endregion

            #region 表格单个单元格内文本自定义标线数据
            List<MarkLineModel> customLines = new List<MarkLineModel>();
            // A null mark-line collection is skipped silently, like the foreground section.
            if (editor.MarkLineInfos is null == false)
            {
                try
                {
                    foreach (var item in editor.MarkLineInfos)
                    {
                        MarkLineModel markLineModel = Convertor.ConvertMarkLineInfoToMarkLineModel(item);
                        customLines.Add(markLineModel);
                    }
                }
                catch (Exception ex)
                {
                    ELLEDEX.Infrastructure.Log.Logger.LogException("保存文本自定义标线数据时出错！", ex);
                }
            }
            #endregion

            // One non-empty list is enough to serialize all four, so empty sections are written as
            // "[]" and overwrite whatever was stored before. For example, one background and
            // nothing else gives bgColors a one-element array and "[]" in the other three
            // properties.
            if (texts.Any() || backgrounds.Any() || foregrounds.Any() || customLines.Any())
            {
                textAttributes = JsonConvert.SerializeObject(texts);
                fgColors = JsonConvert.SerializeObject(foregrounds);
                bgColors = JsonConvert.SerializeObject(backgrounds);
                markLines = JsonConvert.SerializeObject(customLines);
                canSave = true;
            }

            return canSave;

        }
        /// <summary>
        /// 此处是自定义文本属性json数据
        /// </summary>
        /// <returns></returns>
        public List<TextAttributeInfo> GetTextAttributeInfos()
        {
            // The result is never null: an empty string, JSON "null", an empty array or a parse
            // failure all give an empty list.
            List<TextAttributeInfo> resultOfTextAttributeInfos = new List<TextAttributeInfo>();
            if (string.IsNullOrEmpty(textAttributes) == false)
            {
                try
                {
                    List<TextAttributeModel> textAttributeModels = new List<TextAttributeModel>();
                    // The empty list created just above is replaced by the deserialized result,
                    // which can be null for the JSON text "null".
                    textAttributeModels = JsonConvert.DeserializeObject<List<TextAttributeModel>>(textAttributes);
                    if (textAttributeModels is null == false && textAttributeModels.Count > 0)
                    {
                        foreach (var item in textAttributeModels)
                        {
                            TextAttributeInfo textAttributeInfo = Convertor.ConvertTextAttributeModelToTextAttributeInfo(item);
                            resultOfTextAttributeInfos.Add(textAttributeInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure partway through the loop returns the attributes converted before
                    // the exception.
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载自定义文本属性数据到节点编辑器时出错！", ex);
                }
            }
            return resultOfTextAttributeInfos;
        }
        /// <summary>
        /// 此处是自定义文本背景色属性Json数据
        /// </summary>
        /// <returns></returns>
        public List<BgColorInfo> GetbgColorInfos()
        {
            List<BgColorInfo> resultOfbgColorInfos = new List<BgColorInfo>();
            if (string.IsNullOrEmpty(bgColors) == false)
            {
                try
                {
                    // Each Get method parses only its own property, so a bad bgColors string does
                    // not affect the text, foreground or mark-line data.
                    List<BgColorModel> bgColorModels = JsonConvert.DeserializeObject<List<BgColorModel>>(bgColors);
                    if (bgColorModels is null == false && bgColorModels.Count > 0)
                    {
                        foreach (var item in bgColorModels)
                        {
                            // JSON null entries in the array are dropped rather than passed to the
                            // converter.
                            if (null == item)
                            {
                                continue;
                            }
                            BgColorInfo bgColorInfo = Convertor.ConvertBgColorModelToBgColorInfo(item);
                            resultOfbgColorInfos.Add(bgColorInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The background entries converted before the exception are still returned.
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载节点文本自定义背景色数据到节点编辑器时出错！", ex);
                }
            }
            return resultOfbgColorInfos;
        }
        /// <summary>
        /// 此处是自定义文前景色属性Json数据
        /// </summary>
        /// <returns></returns>
        public List<FgColorInfo> GetfgColorInfos()
        {
            List<FgColorInfo> resultOffgColorInfos = new List<FgColorInfo>();
            if (string.IsNullOrEmpty(fgColors) == false)
            {
                try
                {
                    // Follows the same steps as GetbgColorInfos, but uses the fgColors string and
                    // the foreground converters.
                    List<FgColorModel> fgColorModels = JsonConvert.DeserializeObject<List<FgColorModel>>(fgColors);
                    if (fgColorModels is null == false && fgColorModels.Count > 0)
                    {
                        foreach (var item in fgColorModels)
                        {
                            if (null == item)
                            {
                                continue;
                            }
                            FgColorInfo fgColorInfo = Convertor.ConvertFgColorModelToFgColorInfo(item);
                            resultOffgColorInfos.Add(fgColorInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The foreground entries converted before the exception are still returned.
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载节点文本自定义前景色数据到节点编辑器时出错！", ex);
                }
            }
            return resultOffgColorInfos;
        }
        /// <summary>
        /// 此处是自定义文本标线属性Json数据
        /// </summary>
        /// <returns></returns>
        public List<MarkLineInfo> GetMarkLineInfos()
        {
            List<MarkLineInfo> resultOfMarkLineInfos = new List<MarkLineInfo>();
            if (string.IsNullOrEmpty(markLines) == false)
            {
                try
                {
                    // Reads only markLines; for a null or empty string the try block is skipped
                    // and an empty list is returned.
                    List<MarkLineModel> customMarkLines = JsonConvert.DeserializeObject<List<MarkLineModel>>(markLines);
                    if (customMarkLines is null == false && customMarkLines.Count > 0)
                    {
                        foreach (var item in customMarkLines)
                        {
                            if (null == item)
                            {
                                continue;
                            }
                            MarkLineInfo markLineInfo = Convertor.ConvertMarkLineModelToMarkLineInfo(item);
                            resultOfMarkLineInfos.Add(markLineInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The mark lines converted before the exception are still returned.
                    ELLEDEX.Infrastructure.Log.Logger.LogException("加载节点文本自定义标线数据到节点编辑器时出错！", ex);
                }
            }
            return resultOfMarkLineInfos;
        }
    }
}
