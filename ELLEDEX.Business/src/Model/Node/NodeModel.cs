/*
 * Represents one mind map node: its text, style, image, icons, formulas, tables, links, brackets
 * and two kinds of line data, plus its place in the tree through Parent, Children and separate id
 * lists. MapModel falls back along the Parent chain, so only a node without a parent needs its map
 * set. GetAllNodes walks the branch, including bracket summary nodes, and
 * InitBranchRelativePosition builds on it. Line data lives in two lists, and lookup, replacement
 * and removal match entries by getID.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.ContentMap;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Business.Model.Node
{
    /// <summary>
    /// 导图节点：内容、样式、连线和树结构（Parent/Children 及其 id 列表）
    /// </summary>
    public class NodeModel : MMNodeBase
    {
        /// <summary>
        /// When null, the MapModel getter asks the parent instead.
        /// </summary>
        private MapModel _mapModel;

        public NodeModel()
        {
            // Each new node gets a fresh GUID. CopyMediumProperties does not touch it, so a copy
            // keeps its own id unless Identifier is set.
            identifier = Guid.NewGuid().ToString();
        }

        public string Identifier
        {
            get => identifier;
            set => identifier = value;
        }

        /// <summary>
        /// 所在导图；未单独设置时沿用父节点的导图
        /// </summary>
        public MapModel MapModel
        {
            // Walks up the Parent chain to the first node with its own map. A node with no map
            // anywhere above it returns null.
            get => _mapModel ?? Parent?.MapModel;
            set => _mapModel = value;
        }

        public string MapId { get; set; }

        /// <summary>
        /// Nothing in this class keeps ParentId in step with Parent, or ChildIds, LeftNodeIDs and
        /// RightNodeIDs in step with Children.
        /// </summary>
        public string ParentId { get; set; }

        public NodeModel Parent { get; set; }

        public ObservableCollection<NodeModel> Children { get; set; } = new ObservableCollection<NodeModel>();

        public ObservableCollection<string> ChildIds { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<string> LeftNodeIDs { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<string> RightNodeIDs { get; set; } = new ObservableCollection<string>();

        public MMNodeType NodeType { get; set; }

        public string Text { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public int FontStyle { get; set; }

        /// <summary>
        /// 未自定义字号时按层级得到的当前字号（不存储）
        /// </summary>
        public int CurrentFontSize { get; set; }

        public MMTextAlignment Alignment { get; set; } = MMTextAlignment.Default;

        public string TextColor { get; set; }

        public string BackColor { get; set; }

        public string BorderColor { get; set; }

        public MMBorderType BorderType { get; set; } = MMBorderType.None;

        public int MainNodeColorNumber { get; set; }

        public bool IsFolded { get; set; }

        public bool IsFloatingTheme
        {
            get => isFloatingTheme;
            set => isFloatingTheme = value;
        }

        public string FloatingThemePosition { get; set; }

        public string LabelNodePosition { get; set; }

        public Point? RelativeLocation { get; set; }

        public Point CoordinatesAfterDragging { get; set; }

        public Dictionary<string, int> CustomWidth { get; set; } = new Dictionary<string, int>();

        public string ImageUrl { get; set; }

        public string SourceImageID { get; set; }

        public KeyValuePair<int, int> ImageSize { get; set; }

        public bool NodeImageUploaded { get; set; }

        public int ImgStorageSize
        {
            get => imgStorageSize;
            set => imgStorageSize = value;
        }

        public int ImgRotateAngle
        {
            get => imgRotateAngle;
            set => imgRotateAngle = value;
        }

        public List<KeyValuePair<IconVisualKindEnum, List<string>>> IconData { get; set; } = new List<KeyValuePair<IconVisualKindEnum, List<string>>>();

        public MMLineType LineType { get; set; } = MMLineType.UnKnown;

        public MMLineThickness LineThickness { get; set; } = MMLineThickness.Default;

        public string LineColor { get; set; }

        public LineCapType FrontLineCap { get; set; } = LineCapType.Default;

        public LineCapType EndLineCap { get; set; } = LineCapType.Default;

        public PointInNodeType FrontLinePos { get; set; } = PointInNodeType.Default;

        public PointInNodeType EndLinePos { get; set; } = PointInNodeType.Default;

        public ObservableCollection<FormulaModel> FormulaModels { get; set; } = new ObservableCollection<FormulaModel>();

        public List<TableInfo> TableInfos { get; set; } = new List<TableInfo>();

        public ObservableCollection<LinkModel> LinkModels { get; set; } = new ObservableCollection<LinkModel>();

        public List<TextAttributeModel> TextAttributeModels { get; set; } = new List<TextAttributeModel>();

        public List<FgColorModel> FgColorModels { get; set; } = new List<FgColorModel>();

        public List<BgColorModel> BgColorModels { get; set; } = new List<BgColorModel>();

        public List<MarkLineModel> MarkLineModels { get; set; } = new List<MarkLineModel>();

        public List<BracketModel> BracketData { get; set; } = new List<BracketModel>();

        public List<FlowChartLineModel> FlowChartLineDatas { get; set; } = new List<FlowChartLineModel>();

        public List<ConnectLineModel> ConnectLineDatas { get; set; } = new List<ConnectLineModel>();

        public ObservableCollection<string> ContentMapIds { get; set; } = new ObservableCollection<string>();

        public ObservableCollection<ContentMapInfo> ContentMapInfos { get; set; } = new ObservableCollection<ContentMapInfo>();

        public ObservableCollection<MapModel> ContentMapModels { get; set; } = new ObservableCollection<MapModel>();

        public void SetFont(string fontName, int fontSize)
        {
            FontName = fontName;
            FontSize = fontSize;
        }

        /// <summary>
        /// 字号小于 8 视为未自定义（存 0 表示默认）
        /// </summary>
        public bool IsCustomFontSize(double defaultFontSize)
        {
            // A FontSize below 8 is not custom, and neither is a size equal to the truncated
            // default. For example, with a default of 14.5, a FontSize of 14 gives false and 16
            // gives true.
            return FontSize >= 8 && FontSize != (int)defaultFontSize;
        }

        public bool IsCustomAlignment()
        {
            return Alignment != MMTextAlignment.Default;
        }

        public bool IsCustomCapType()
        {
            return FrontLineCap != LineCapType.Default || EndLineCap != LineCapType.Default;
        }

        public bool IsCustomPosType()
        {
            return FrontLinePos != PointInNodeType.Default || EndLinePos != PointInNodeType.Default;
        }

        public bool HasBracketData(string subNodeId)
        {
            // True when any bracket of this node has the given subNodeId.
            return BracketData.Any(p => p.subNodeId == subNodeId);
        }

        /// <summary>
        /// 本节点及其全部后代（含概要节点），先序
        /// </summary>
        public List<NodeModel> GetAllNodes()
        {
            // Pre-order: this node first, then each child's branch, then each bracket's summary
            // branch. A bracket whose SubNode is this node is skipped so the walk does not recurse
            // into itself. Duplicates are not removed.
            var nodes = new List<NodeModel> { this };
            foreach (var child in Children)
            {
                nodes.AddRange(child.GetAllNodes());
            }
            foreach (var bracket in BracketData)
            {
                if (bracket.SubNode != null && bracket.SubNode != this)
                {
                    nodes.AddRange(bracket.SubNode.GetAllNodes());
                }
            }
            return nodes;
        }

        /// <summary>
        /// 清除本支所有节点的相对位置，由布局重新放置
        /// </summary>
        public void InitBranchRelativePosition()
        {
            // A null RelativeLocation clears the stored position of every node in the branch,
            // summary nodes included.
            foreach (var node in GetAllNodes())
            {
                node.RelativeLocation = null;
            }
        }

        /// <summary>
        /// 以节点文本作导出文件名（去掉文件名中不允许的字符）
        /// </summary>
        public string ExportFileName(string extension = "")
        {
            // The extension is appended unchanged, so it must include its dot.
            return MapModel.ToFileName(Text) + extension;
        }

        /// <summary>
        /// 拷贝文本与样式等属性（不含标识和树结构）
        /// </summary>
        public void CopyMediumProperties(NodeModel node)
        {
            // Copies content and style only. Identity, tree links, MapModel, positions, image
            // fields, brackets, line data, content maps and folding stay as they were.
            Text = node.Text;
            NodeType = node.NodeType;
            SetFont(node.FontName, node.FontSize);
            FontStyle = node.FontStyle;
            Alignment = node.Alignment;
            TextColor = node.TextColor;
            BackColor = node.BackColor;
            BorderColor = node.BorderColor;
            BorderType = node.BorderType;
            comment = node.comment;
            LineType = node.LineType;
            LineThickness = node.LineThickness;
            LineColor = node.LineColor;
            FrontLineCap = node.FrontLineCap;
            EndLineCap = node.EndLineCap;
            FrontLinePos = node.FrontLinePos;
            EndLinePos = node.EndLinePos;
            // Each new collection holds the source's own element objects, so the lists are
            // independent but their items are shared. This includes IconData's inner string lists.
            FormulaModels = new ObservableCollection<FormulaModel>(node.FormulaModels);
            TableInfos = new List<TableInfo>(node.TableInfos);
            LinkModels = new ObservableCollection<LinkModel>(node.LinkModels);
            TextAttributeModels = new List<TextAttributeModel>(node.TextAttributeModels);
            FgColorModels = new List<FgColorModel>(node.FgColorModels);
            BgColorModels = new List<BgColorModel>(node.BgColorModels);
            MarkLineModels = new List<MarkLineModel>(node.MarkLineModels);
            IconData = new List<KeyValuePair<IconVisualKindEnum, List<string>>>(node.IconData);
        }

        #region 连线数据

        /// <summary>
        /// 保证连线集合存在
        /// </summary>
        public void InitLineData()
        {
            // Restores lists that a setter left null, because the lookups below call Find and Any
            // on them directly.
            FlowChartLineDatas = FlowChartLineDatas ?? new List<FlowChartLineModel>();
            ConnectLineDatas = ConnectLineDatas ?? new List<ConnectLineModel>();
        }

        public FlowChartLineModel GetFlowChartLineData(int lineID, bool clone)
        {
            // Returns the first line with that id, or null. With clone, the caller gets a copy it
            // can change without touching the stored line.
            var line = FlowChartLineDatas.Find(p => p.getID() == lineID);
            return clone ? line?.Clone<FlowChartLineModel>() : line;
        }

        public ConnectLineModel GetConnectLineModel(int lineID, bool clone)
        {
            var line = ConnectLineDatas.Find(p => p.getID() == lineID);
            return clone ? line?.Clone<ConnectLineModel>() : line;
        }

        public bool HasFlowChartLineData(int lineID)
        {
            return FlowChartLineDatas.Any(p => p.getID() == lineID);
        }

        public bool HasConnectLineData(int lineID)
        {
            return ConnectLineDatas.Any(p => p.getID() == lineID);
        }

        public List<FlowChartLineModel> GetAllFlowChartLineData(bool clone)
        {
            // Even without clone, this returns a new list, but it holds the same line objects.
            return clone ? FlowChartLineDatas.Select(p => p.Clone<FlowChartLineModel>()).ToList() : FlowChartLineDatas.ToList();
        }

        public List<FlowChartLineModel> GetAllLineData()
        {
            // Unlike GetAllFlowChartLineData, this returns the live list itself, so changes to the
            // result change this node.
            return FlowChartLineDatas;
        }

        /// <summary>
        /// 用同 id 的新数据替换已有连线，没有则添加
        /// </summary>
        public void ReplaceLineData(LineBaseModel lineData)
        {
            // Dispatches on the runtime type. Any other LineBaseModel subtype is ignored.
            if (lineData is FlowChartLineModel flowLine)
            {
                Replace(FlowChartLineDatas, flowLine);
            }
            else if (lineData is ConnectLineModel connectLine)
            {
                Replace(ConnectLineDatas, connectLine);
            }
        }

        private static void Replace<T>(List<T> lines, T line) where T : LineBaseModel
        {
            int index = lines.FindIndex(p => p.getID() == line.getID());
            if (index >= 0)
            {
                lines[index] = line;
            }
            else
            {
                lines.Add(line);
            }
        }

        public void RemoveLineData(int lineID)
        {
            // Removes from both lists, so the caller does not need to know which kind the id
            // belongs to.
            FlowChartLineDatas.RemoveAll(p => p.getID() == lineID);
            ConnectLineDatas.RemoveAll(p => p.getID() == lineID);
        }

        /// <summary>
        /// 节点移动时，流程图线的自由端随之平移
        /// </summary>
        public void UpdateLineDataOffset(Vector offset)
        {
            foreach (var line in FlowChartLineDatas)
            {
                UpdateLineDataOffsetForLineModel(line, offset);
            }
        }

        public void UpdateLineDataOffsetForLineModel(FlowChartLineModel lineModel, Vector offset)
        {
            // Only ends at a free position are moved; ends of any other position type keep their
            // points.
            if (lineModel.fPos == (int)PointInNodeType.Position)
            {
                lineModel.fPoint += offset;
            }
            if (lineModel.ePos == (int)PointInNodeType.Position)
            {
                lineModel.ePoint += offset;
            }
        }

        /// <summary>
        /// 去掉连线终点 id 上的复制/回收前缀
        /// </summary>
        public void RemoveLineDataIDPrefix()
        {
            // Cast lets both line kinds go through one loop over their shared base type, which
            // holds eID.
            foreach (var line in FlowChartLineDatas.Cast<LineBaseModel>().Concat(ConnectLineDatas))
            {
                line.eID = Utils.RemoveIdPrefix(line.eID);
            }
        }

        #endregion
    }
}
