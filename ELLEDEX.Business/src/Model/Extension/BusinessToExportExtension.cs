/*
 * Converts a map tree to and from the export model written to map files. Export walks the
 * MapModel, its child files and node trees recursively. Each node is first turned into a storage
 * row, and same-named columns are then copied by reflection. Import runs in two passes: it
 * flattens every map and node row into the lists maps and tables, then turns the rows into
 * NodeModel objects and hands them to MapRepository.LoadNodes. Finally it points each bracket at
 * the node that holds it. Colors change between "#rrggbbaa" strings and [r, g, b, a] lists along
 * the way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL.Entity;
using ELLEDEX.Infrastructure;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Extension
{
    /// <summary>
    /// 导图与导图文件模型的互相转换；节点各列经 NodeTable 的存储形式转换
    /// </summary>
    public static class BusinessToExportExtension
    {
        public static MMMapExportModel ToExportEntity(this MapModel mapModel)
        {
            // isFolded is stored as the inverse of Expanded, and ToModel inverts it back. Child
            // files are exported recursively, so the result nests the whole subtree.
            return new MMMapExportModel
            {
                identifier = mapModel.identifier,
                rootNodeId = mapModel.RootNodeId,
                name = mapModel.Name,
                skinIndex = mapModel.SkinIndex,
                isFolded = !mapModel.Expanded,
                fileType = (int)mapModel.FileType,
                itemType = (int)mapModel.itemType,
                layoutType = (int)mapModel.LayoutType,
                lineType = (int)mapModel.LineType,
                isFreelayout = mapModel.isFreelayout,
                backColor = mapModel.BackColor,
                theXAxisSpacingValue = mapModel.TheXAxisSpacingValue,
                theYAxisSpacingValue = mapModel.TheYAxisSpacingValue,
                type = mapModel.type,
                childsIdentifiers = mapModel.ChildIds.ToList(),
                childFileModels = mapModel.ChildFileModels.Select(p => p.ToExportEntity()).ToList(),
                rootNodeModel = mapModel.RootNodeModel == null ? null : ToExportEntity(mapModel.RootNodeModel)
            };
        }

        private static MMNodeExportModel ToExportEntity(NodeModel nodeModel)
        {
            var model = new MMNodeExportModel();
            // Going through the storage row lets CopyColumns fill every column with the same name
            // and type. textColor is a string there but a List<int> here, so CopyColumns skips it
            // and the next line sets it.
            CopyColumns(TableConvert.ToTable(nodeModel), model);
            model.textColor = nodeModel.TextColor.ListFromColor();
            model.children = nodeModel.Children.Select(ToExportEntity).ToList();
            // A bracket contributes an entry here only when its SubNode is loaded; a bracket whose
            // SubNode is null adds nothing to bracketNodes.
            model.bracketNodes = nodeModel.BracketData.Where(p => p.SubNode != null).Select(p => ToExportEntity(p.SubNode)).ToList();
            return model;
        }

        /// <summary>
        /// 由导图文件模型建立新的导图（含子文件和节点树）；没有 identifier 的节点取新 id
        /// </summary>
        public static MapModel ToModel(MMMapExportModel exportModel)
        {
            var maps = new List<MapModel>();
            var tables = new List<NodeTable>();
            // The recursive overload adds every map to maps and every node row to tables in
            // pre-order, so both lists are complete before any NodeModel exists.
            var mapModel = ToModel(exportModel, maps, tables);
            var nodes = tables.Select(TableConvert.ToModel).ToList();
            // All rows are converted first, and then every map and node goes to LoadNodes in one
            // call, child files included.
            MapRepository.LoadNodes(maps, nodes);
            // Bracket owners are rewritten after loading. A node that had no identifier got a new
            // Guid in AddNode, so an attachedNodeId read from the file could not name it.
            foreach (var node in nodes)
            {
                foreach (var bracket in node.BracketData)
                {
                    bracket.attachedNodeId = node.identifier;
                }
            }
            return mapModel;
        }

        private static MapModel ToModel(MMMapExportModel exportModel, List<MapModel> maps, List<NodeTable> tables)
        {
            // A missing identifier gets a new Guid, replacing the one the MapModel constructor
            // already made. CreateTime is always the import time, not a value from the file. The
            // int-to-enum casts do no range check, so an unknown number becomes an enum value with
            // no named member.
            var mapModel = new MapModel
            {
                identifier = exportModel.identifier ?? Guid.NewGuid().ToString(),
                Name = exportModel.name,
                SkinIndex = exportModel.skinIndex,
                Expanded = !exportModel.isFolded,
                FileType = (MMMapType)exportModel.fileType,
                itemType = (MMItemType)exportModel.itemType,
                LayoutType = (PageLayoutType)exportModel.layoutType,
                LineType = (MMLineType)exportModel.lineType,
                isFreelayout = exportModel.isFreelayout,
                BackColor = exportModel.backColor,
                TheXAxisSpacingValue = exportModel.theXAxisSpacingValue,
                TheYAxisSpacingValue = exportModel.theYAxisSpacingValue,
                type = exportModel.type,
                CreateTime = Utils.GetCurrentTimeStamp()
            };
            // The map is added before its nodes and child files, so maps ends up in pre-order,
            // with each parent before its children.
            maps.Add(mapModel);
            if (exportModel.rootNodeModel != null)
            {
                // RootNodeId comes from the id that AddNode returns, which may be newly generated,
                // not from the file's rootNodeId.
                mapModel.RootNodeId = AddNode(exportModel.rootNodeModel, null, mapModel.identifier, tables);
            }
            // A null childFileModels counts as no children. ChildFileModels and ChildIds are
            // rebuilt from the nested files, in their order.
            foreach (var child in exportModel.childFileModels ?? new List<MMMapExportModel>())
            {
                var childMap = ToModel(child, maps, tables);
                childMap.ParentFileModel = mapModel;
                childMap.ParentId = mapModel.identifier;
                mapModel.ChildFileModels.Add(childMap);
                mapModel.ChildIds.Add(childMap.identifier);
            }
            return mapModel;
        }

        /// <summary>
        /// 节点及其子节点、bracketData 所指的概要节点转为存储行，返回节点 id
        /// </summary>
        private static string AddNode(MMNodeExportModel model, string parentId, string mapId, List<NodeTable> tables)
        {
            var table = new NodeTable();
            CopyColumns(model, table);
            // Values set after CopyColumns override copied ones: the id, parent, map and text
            // color are fixed here.
            table.identifier = model.identifier ?? Guid.NewGuid().ToString();
            table.parentId = parentId;
            table.mapId = mapId;
            table.textColor = ColorFromList(model.textColor);
            // The row is added before any recursion, so tables stays in pre-order: a node, then
            // each child subtree, then this node's summary nodes.
            tables.Add(table);
            // string.Join drives the Select, so each child row is added while the ids are joined;
            // children with ids "b" and "c" give childIds "b,c".
            table.childIds = string.Join(",", model.children.Select(p => AddNode(p, table.identifier, mapId, tables)));
            // bracketData is a JSON list of BracketModel. Null or empty means no brackets, and
            // only each bracket's subNodeId is used below.
            var brackets = string.IsNullOrEmpty(model.bracketData) ? new List<BracketModel>() : JsonConvert.DeserializeObject<List<BracketModel>>(model.bracketData);
            // A summary node in bracketNodes is imported only if some bracket's subNodeId equals
            // its identifier; the rest are dropped.
            foreach (var subNode in model.bracketNodes.Where(p => brackets.Any(b => b.subNodeId == p.identifier)))
            {
                // AddNode appends the summary node's own row first, so the count taken before the
                // call is that row's index. Only that row is flagged, not its children, and its
                // parentId stays null.
                int index = tables.Count;
                AddNode(subNode, null, mapId, tables);
                tables[index].isBracketNode = true;
            }
            return table.identifier;
        }

        /// <summary>
        /// 复制同名同类型的属性（NodeTable 与 MMNodeExportModel 之间）
        /// </summary>
        private static void CopyColumns(object source, object target)
        {
            // Walks the target's public properties and copies a value only when the source has a
            // property with the same case-sensitive name and exactly the same type, and the target
            // property is writable. Every other target property keeps its current value.
            foreach (var property in target.GetType().GetProperties())
            {
                var sourceProperty = source.GetType().GetProperty(property.Name);
                if (sourceProperty != null && sourceProperty.PropertyType == property.PropertyType && property.CanWrite)
                {
                    property.SetValue(target, sourceProperty.GetValue(source));
                }
            }
        }

        /// <summary>
        /// "#rrggbb" 或 "#rrggbbaa" 颜色转为 [r, g, b, a]；空或无法识别时为 null
        /// </summary>
        public static List<int> ListFromColor(this string color)
        {
            // Accepts only "#" followed by 6 or 8 hex digits that parse together as an unsigned
            // number. Any other input returns null instead of throwing.
            if (color == null || !color.StartsWith("#") || (color.Length != 7 && color.Length != 9)
                || !uint.TryParse(color.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out _))
            {
                return null;
            }
            // Reads two hex digits per channel. "#ff8000" gives [255, 128, 0] and gains alpha 255
            // below, while "#11223344" gives [17, 34, 51, 68] unchanged.
            var values = Enumerable.Range(0, (color.Length - 1) / 2).Select(i => Convert.ToInt32(color.Substring(1 + i * 2, 2), 16)).ToList();
            if (values.Count == 3)
            {
                values.Add(255);
            }
            return values;
        }

        /// <summary>
        /// [r, g, b, a] 转为节点存储的 "#rrggbbaa"
        /// </summary>
        private static string ColorFromList(List<int> color)
        {
            // Only a four-item list converts, each item becoming two lower-case hex digits: [255,
            // 128, 0, 255] gives "#ff8000ff". A null or three-item list gives null.
            return color?.Count == 4 ? "#" + string.Concat(color.Select(p => p.ToString("x2"))) : null;
        }
    }
}
