/*
 * Plain data for one map entry of a map file. ToExportEntity fills it from a MapModel, ToModel
 * rebuilds maps from it, and child files nest recursively in childFileModels.
 */
using System.Collections.Generic;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.Business.Model.Extension
{
    /// <summary>
    /// 导图文件（.mkr 压缩包中的 json）的导图部分：导图属性、节点树和子文件
    /// </summary>
    public class MMMapExportModel
    {
        /// <summary>
        /// May be null; ToModel then gives the imported map a new Guid.
        /// </summary>
        public string identifier { get; set; }

        public string rootNodeId { get; set; }

        public string name { get; set; }

        public int skinIndex { get; set; }

        /// <summary>
        /// The inverse of MapModel.Expanded.
        /// </summary>
        public bool isFolded { get; set; }

        /// <summary>
        /// MMMapType 的值（FileType.Normal 为导图文件）
        /// </summary>
        public int fileType { get; set; }

        /// <summary>
        /// MMItemType 的值（导图/流程图）
        /// </summary>
        public int itemType { get; set; }

        /// <summary>
        /// layoutType and lineType hold PageLayoutType and MMLineType as ints, and ToModel casts
        /// them back without range checks.
        /// </summary>
        public int layoutType { get; set; }

        public int lineType { get; set; }

        public bool isFreelayout { get; set; }

        public string backColor { get; set; }

        public double theXAxisSpacingValue { get; set; }

        public double theYAxisSpacingValue { get; set; }

        public StyleType type { get; set; }

        public List<string> childsIdentifiers { get; set; }

        /// <summary>
        /// ToModel rebuilds the map's ChildIds and ChildFileModels from these nested files in list
        /// order, and treats null as empty.
        /// </summary>
        public List<MMMapExportModel> childFileModels { get; set; }

        /// <summary>
        /// Null means the map gets no node tree on import; otherwise ToModel takes RootNodeId from
        /// the id that AddNode assigns to this node.
        /// </summary>
        public MMNodeExportModel rootNodeModel { get; set; }

        public string lableNodePoint { get; set; }

        public string floatingThemePosition { get; set; }

        public bool isFloatingTheme { get; set; }
    }
}
