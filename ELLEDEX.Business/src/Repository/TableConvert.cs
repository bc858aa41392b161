/*
 * Converts file and node models to and from their database row types, one field at a time. Lists
 * of ids pass through Join and Split as comma-separated text, and structured node content passes
 * through ToJson and FromJson. A null or empty collection is written as null and read back as a
 * new empty collection. Enum values are stored as their int values and cast back when read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Repository
{
    /// <summary>
    /// 模型与数据表行的转换：id 列表以逗号连接，结构化内容存为 JSON，空集合存为 null
    /// </summary>
    internal static class TableConvert
    {
        /// <summary>
        /// Shape of the JSON stored in the node font column. Newtonsoft uses these lowercase
        /// property names as the JSON keys.
        /// </summary>
        private class FontInfo
        {
            public string name { get; set; }
            public int size { get; set; }
            public int style { get; set; }
        }

        /// <summary>
        /// Child ids are joined into one comma-separated column. Enum properties are stored as
        /// ints.
        /// </summary>
        internal static FileTable ToTable(MapModel map)
        {
            // The fields are crossed: the row's itemType holds the model's FileType, and the row's
            // fileType holds the model's itemType. ToModel applies the same crossing in reverse,
            // so a round trip returns each value to its own property.
            return new FileTable
            {
                identifier = map.identifier,
                parentId = map.ParentId,
                childIds = Join(map.ChildIds),
                rootNodeId = map.RootNodeId,
                name = map.Name,
                skinIndex = map.SkinIndex,
                expanded = map.Expanded,
                itemType = (int)map.FileType,
                fileType = (int)map.itemType,
                layoutType = (int)map.LayoutType,
                theXAxisSpacingValue = map.TheXAxisSpacingValue,
                theYAxisSpacingValue = map.TheYAxisSpacingValue,
                lineType = (int)map.LineType,
                backColor = map.BackColor,
                uploadTime = map.UploadTime,
                modifyTime = map.ModifyTime,
                createTime = map.CreateTime,
                modifyPriority = (int)map.ModifyPriority,
                isFreelayout = map.isFreelayout,
                type = (int)map.type,
                isRootFolder = map.IsRootMap
            };
        }

        /// <summary>
        /// A row read here becomes a model with ChildIds always non-null, because Split returns an
        /// empty collection when the column is null.
        /// </summary>
        internal static MapModel ToModel(FileTable table)
        {
            // ModifyPriority and FileModifyPriority both come from the single modifyPriority
            // column. LoadTime is not stored; it is set to the local time of the read.
            // isRootFolder is not read back into IsRootMap.
            return new MapModel
            {
                identifier = table.identifier,
                ParentId = table.parentId,
                ChildIds = Split(table.childIds),
                RootNodeId = table.rootNodeId,
                Name = table.name,
                SkinIndex = table.skinIndex,
                Expanded = table.expanded,
                FileType = (MMMapType)table.itemType,
                itemType = (MMItemType)table.fileType,
                LayoutType = (PageLayoutType)table.layoutType,
                TheXAxisSpacingValue = table.theXAxisSpacingValue,
                TheYAxisSpacingValue = table.theYAxisSpacingValue,
                LineType = (MMLineType)table.lineType,
                BackColor = table.backColor,
                UploadTime = table.uploadTime,
                ModifyTime = table.modifyTime,
                CreateTime = table.createTime,
                ModifyPriority = (ModifyPriority)table.modifyPriority,
                FileModifyPriority = (ModifyPriority)table.modifyPriority,
                isFreelayout = table.isFreelayout,
                type = (StyleType)table.type,
                LoadTime = DateTime.Now
            };
        }

        /// <summary>
        /// Each JSON column is written as null when its collection is null or empty, so an empty
        /// node keeps most optional columns null.
        /// </summary>
        internal static NodeTable ToTable(NodeModel node)
        {
            // The font column is null only when the name is null and both size and style are zero;
            // otherwise all three go into one FontInfo object. For example, "Arial", 12, 0 gives
            // {"name":"Arial","size":12,"style":0}. CustomWidth is serialized only when it has at
            // least one entry. LineType is stored as the decimal text of its int value, e.g. 3
            // becomes "3".
            return new NodeTable
            {
                identifier = node.identifier,
                sourceId = node.SourceImageID,
                parentId = node.ParentId,
                mapId = node.MapId,
                nodeType = (int)node.NodeType,
                labelNodePosition = node.LabelNodePosition,
                mainNodeColorNumber = node.MainNodeColorNumber,
                isFloatingTheme = node.isFloatingTheme,
                floatingThemePosition = node.FloatingThemePosition,
                coordinatesAfterDragging = MMNodeBaseUtils.PointToString(node.CoordinatesAfterDragging),
                isFolded = node.IsFolded,
                text = node.Text,
                childIds = Join(node.ChildIds),
                font = node.FontName == null && node.FontSize == 0 && node.FontStyle == 0 ? null
                    : JsonConvert.SerializeObject(new FontInfo { name = node.FontName, size = node.FontSize, style = node.FontStyle }),
                textColor = node.TextColor,
                borderColor = node.BorderColor,
                backColor = node.BackColor,
                imageUrl = node.ImageUrl,
                imageSize = MMNodeBaseUtils.KeyValuePairToSize(node.ImageSize),
                contentMapIds = Join(node.ContentMapIds),
                contentMapInfos = ToJson(node.ContentMapInfos),
                leftNodeIDs = Join(node.LeftNodeIDs),
                rightNodeIDs = Join(node.RightNodeIDs),
                formulaStr = ToJson(node.FormulaModels),
                alignment = (int)node.Alignment,
                customWidth = node.CustomWidth?.Count > 0 ? JsonConvert.SerializeObject(node.CustomWidth) : null,
                nodeImageUploaded = node.NodeImageUploaded,
                link = ToJson(node.LinkModels),
                textAttributes = ToJson(node.TextAttributeModels),
                fgColors = ToJson(node.FgColorModels),
                bgColors = ToJson(node.BgColorModels),
                markLines = ToJson(node.MarkLineModels),
                borderType = (int)node.BorderType,
                relativeLocation = MMNodeBaseUtils.PointToString(node.RelativeLocation),
                lineType = ((int)node.LineType).ToString(),
                lineThickness = (int)node.LineThickness,
                lineColor = node.LineColor,
                frontLineCap = (int)node.FrontLineCap,
                frontLinePos = (int)node.FrontLinePos,
                endLineCap = (int)node.EndLineCap,
                endLinePos = (int)node.EndLinePos,
                tableString = ToJson(node.TableInfos),
                linesData = ToJson(node.FlowChartLineDatas),
                imgStorageSize = node.imgStorageSize,
                imgRotateAngle = node.imgRotateAngle,
                connectorData = ToJson(node.ConnectLineDatas),
                bracketData = ToJson(node.BracketData),
                isBracketNode = node.isBracketNode,
                iconData = ToJson(node.IconData),
                comment = node.comment
            };
        }

        /// <summary>
        /// Every JSON-backed property read through FromJson ends up non-null, including the ones
        /// ToTable wrote as null for being empty.
        /// </summary>
        internal static NodeModel ToModel(NodeTable table)
        {
            // A null or empty font column gives a default FontInfo. The node then gets a null
            // FontName and zero size and style, the same values that made ToTable write null.
            var font = FromJson<FontInfo>(table.font);
            // CoordinatesAfterDragging falls back to the default Point (0,0) when StringToPoint
            // returns null. lineType text that is null or does not parse as an integer becomes
            // MMLineType.UnKnown rather than throwing.
            return new NodeModel
            {
                identifier = table.identifier,
                SourceImageID = table.sourceId,
                ParentId = table.parentId,
                MapId = table.mapId,
                NodeType = (MMNodeType)table.nodeType,
                LabelNodePosition = table.labelNodePosition,
                MainNodeColorNumber = table.mainNodeColorNumber,
                isFloatingTheme = table.isFloatingTheme,
                FloatingThemePosition = table.floatingThemePosition,
                CoordinatesAfterDragging = MMNodeBaseUtils.StringToPoint(table.coordinatesAfterDragging) ?? default(System.Windows.Point),
                IsFolded = table.isFolded,
                Text = table.text,
                ChildIds = Split(table.childIds),
                FontName = font?.name,
                FontSize = font?.size ?? 0,
                FontStyle = font?.style ?? 0,
                TextColor = table.textColor,
                BorderColor = table.borderColor,
                BackColor = table.backColor,
                ImageUrl = table.imageUrl,
                ImageSize = MMNodeBaseUtils.SizeToKeyValuePair(table.imageSize),
                ContentMapIds = Split(table.contentMapIds),
                ContentMapInfos = FromJson<ObservableCollection<ContentMapInfo>>(table.contentMapInfos),
                LeftNodeIDs = Split(table.leftNodeIDs),
                RightNodeIDs = Split(table.rightNodeIDs),
                FormulaModels = FromJson<ObservableCollection<FormulaModel>>(table.formulaStr),
                Alignment = (MMTextAlignment)table.alignment,
                CustomWidth = FromJson<Dictionary<string, int>>(table.customWidth),
                NodeImageUploaded = table.nodeImageUploaded,
                LinkModels = FromJson<ObservableCollection<LinkModel>>(table.link),
                TextAttributeModels = FromJson<List<TextAttributeModel>>(table.textAttributes),
                FgColorModels = FromJson<List<FgColorModel>>(table.fgColors),
                BgColorModels = FromJson<List<BgColorModel>>(table.bgColors),
                MarkLineModels = FromJson<List<MarkLineModel>>(table.markLines),
                BorderType = (MMBorderType)table.borderType,
                RelativeLocation = MMNodeBaseUtils.StringToPoint(table.relativeLocation),
                LineType = int.TryParse(table.lineType, out int lineType) ? (MMLineType)lineType : MMLineType.UnKnown,
                LineThickness = (MMLineThickness)table.lineThickness,
                LineColor = table.lineColor,
                FrontLineCap = (LineCapType)table.frontLineCap,
                FrontLinePos = (PointInNodeType)table.frontLinePos,
                EndLineCap = (LineCapType)table.endLineCap,
                EndLinePos = (PointInNodeType)table.endLinePos,
                TableInfos = FromJson<List<TableInfo>>(table.tableString),
                FlowChartLineDatas = FromJson<List<FlowChartLineModel>>(table.linesData),
                imgStorageSize = table.imgStorageSize,
                imgRotateAngle = table.imgRotateAngle,
                ConnectLineDatas = FromJson<List<ConnectLineModel>>(table.connectorData),
                BracketData = FromJson<List<BracketModel>>(table.bracketData),
                isBracketNode = table.isBracketNode,
                IconData = FromJson<List<KeyValuePair<IconVisualKindEnum, List<string>>>>(table.iconData),
                comment = table.comment
            };
        }

        /// <summary>
        /// Writes id lists for both file and node rows. A null list and an empty list both store
        /// null, so the two cases cannot be told apart after a save.
        /// </summary>
        internal static string Join(IEnumerable<string> ids)
        {
            // For example, ["a","b"] gives "a,b". The ids themselves are joined unchanged.
            return ids != null && ids.Any() ? string.Join(",", ids) : null;
        }

        /// <summary>
        /// Reads id lists for both file and node rows. It always returns a new collection that the
        /// caller can change freely.
        /// </summary>
        internal static ObservableCollection<string> Split(string ids)
        {
            // Null or empty text gives an empty collection. "a,b" gives ["a","b"]; "a,,b" keeps an
            // empty string in the middle, because empty entries are not removed.
            return new ObservableCollection<string>(string.IsNullOrEmpty(ids) ? new string[0] : ids.Split(','));
        }

        /// <summary>
        /// Used for every structured node column except font and CustomWidth, which ToTable handles
        /// inline with the same null-when-empty rule.
        /// </summary>
        private static string ToJson<T>(ICollection<T> items)
        {
            return items != null && items.Count > 0 ? JsonConvert.SerializeObject(items) : null;
        }

        /// <summary>
        /// The new() constraint lets the method create an empty instance when it has nothing to
        /// deserialize.
        /// </summary>
        private static T FromJson<T>(string json) where T : new()
        {
            // Returns an empty T for a null or empty column, and also when the text is the JSON
            // literal null, which DeserializeObject turns into null. Malformed JSON is not caught
            // here, so Newtonsoft's exception reaches the caller.
            return string.IsNullOrEmpty(json) ? new T() : JsonConvert.DeserializeObject<T>(json) ?? new T();
        }
    }
}
