/*
 * Plain data for one node in a map file. Its column properties share names and types with
 * NodeTable so CopyColumns can move them by reflection; a column whose name or type differs is
 * silently skipped. Children and summary nodes nest inside, so one root object carries the whole
 * tree.
 */
using System.Collections.Generic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Line;
using Newtonsoft.Json;

namespace ELLEDEX.Business.Model.Extension
{
    /// <summary>
    /// 导图文件中的节点：与 NodeTable 同名同类型的列，文本颜色为 [r, g, b, a]，
    /// 子节点与概要节点为嵌套的树；联系线、括号以 connectorData、bracketData 保存
    /// </summary>
    public class MMNodeExportModel
    {
        /// <summary>
        /// Null makes AddNode assign a new Guid on import, and the node's brackets then have
        /// attachedNodeId rewritten to match it.
        /// </summary>
        public string identifier { get; set; }

        /// <summary>
        /// 没有 identifier 的节点（XMind 深层节点）的来源 id，导入时节点另取新 id
        /// </summary>
        public string testUniqueIdentifier { get; set; }

        public string sourceId { get; set; }
        public int nodeType { get; set; }
        public string labelNodePosition { get; set; }
        public int mainNodeColorNumber { get; set; }
        public bool isFloatingTheme { get; set; }
        public string floatingThemePosition { get; set; }
        public string coordinatesAfterDragging { get; set; }
        public bool isFolded { get; set; }
        public string text { get; set; }
        public string font { get; set; }
        /// <summary>
        /// Holds channels from 0 to 255. Import keeps the color only with exactly four items,
        /// otherwise the node's color becomes null, and export adds alpha 255 to six-digit colors.
        /// </summary>
        public List<int> textColor { get; set; }
        public string borderColor { get; set; }
        public string backColor { get; set; }
        public string imageUrl { get; set; }
        public string imageSize { get; set; }
        public string contentMapIds { get; set; }
        public string contentMapInfos { get; set; }
        public string leftNodeIDs { get; set; }
        public string rightNodeIDs { get; set; }
        public string formulaStr { get; set; }
        public int alignment { get; set; }
        public string customWidth { get; set; }
        public bool nodeImageUploaded { get; set; }
        public string link { get; set; }
        public string textAttributes { get; set; }
        public string fgColors { get; set; }
        public string bgColors { get; set; }
        public string markLines { get; set; }
        public int borderType { get; set; }
        public string relativeLocation { get; set; }
        public string lineType { get; set; }
        public int lineThickness { get; set; }
        public string lineColor { get; set; }
        public int frontLineCap { get; set; }
        public int frontLinePos { get; set; }
        public int endLineCap { get; set; }
        public int endLinePos { get; set; }
        public string tableString { get; set; }
        public string linesData { get; set; }
        public int imgStorageSize { get; set; }
        public int imgRotateAngle { get; set; }
        public string connectorData { get; set; }
        /// <summary>
        /// A JSON list of BracketModel; import reads only each subNodeId, to choose which
        /// bracketNodes to keep.
        /// </summary>
        public string bracketData { get; set; }
        /// <summary>
        /// Import sets this to true on summary-node rows even if the file says false, but not on
        /// their descendants. Entries in bracketNodes whose identifier matches no subNodeId are
        /// dropped, and kept ones get no parent.
        /// </summary>
        public bool isBracketNode { get; set; }
        public string iconData { get; set; }
        public string comment { get; set; }

        /// <summary>
        /// On import, this order becomes the parent's comma-joined childIds.
        /// </summary>
        public List<MMNodeExportModel> children { get; set; } = new List<MMNodeExportModel>();

        /// <summary>
        /// 本节点括号的概要节点（按 bracketData 中的 subNodeId 对应）
        /// </summary>
        public List<MMNodeExportModel> bracketNodes { get; set; } = new List<MMNodeExportModel>();

        /// <summary>
        /// 生成时收集的联系线，写入 connectorData 后才进入文件
        /// </summary>
        [JsonIgnore]
        public List<ConnectLineModel> ConnectorList { get; set; } = new List<ConnectLineModel>();

        /// <summary>
        /// 生成时收集的括号，写入 bracketData 后才进入文件
        /// </summary>
        [JsonIgnore]
        public List<BracketModel> BracketList { get; set; } = new List<BracketModel>();
    }
}
