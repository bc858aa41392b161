using System.Collections.Generic;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Data
{
    /// <summary>
    /// One map colour theme, with colours and line or bracket types for each kind of node. ToString
    /// returns Source, so lists display that text.
    /// </summary>
    public class SkinInfo
    {
        /// <summary>
        /// Only the note-node colours and an empty ColorGroup get values here. Every other colour
        /// stays default(Color), all components zero, which is fully transparent.
        /// </summary>
        public SkinInfo()
        {
            labelNodeBackColor = Color.FromArgb(0xFF, 0xFF, 0xF7, 0xE2);
            // Same as the background, so the border of a note node does not stand out from its
            // fill.
            labelNodeBorderColor = Color.FromArgb(0xFF, 0xFF, 0xF7, 0xE2);
            labelNodeTextColor = Color.FromArgb(0xFF, 0x33, 0x33, 0x33);
            isColorMode = false;
            ColorGroup = new List<Color>();
        }
        public int ListIndex { get; set; }
        public string Source { get; set; }
        public override string ToString()
        {
            return Source;
        }

        #region 导图皮肤项
        /// <summary>
        /// 背景颜色
        /// </summary>
        public Color backColor { get; set; }

        /// <summary>
        /// 中心主题节点背景颜色
        /// </summary>
        public Color rootNodeBackColor { get; set; }
        /// <summary>
        /// 中心主题边框颜色
        /// </summary>
        public Color rootNodeBorderColor { get; set; }
        /// <summary>
        /// 中心主题文本颜色
        /// </summary>
        public Color rootNodeTextColor { get; set; }

        /// <summary>
        /// 中心主题的连接线类型（鱼骨结构图ClassicLineType，其他结构图TreeLineType）
        /// </summary>
        public int classicRootLineType { get; set; }

        /// <summary>
        /// 中心节点的连接线风格（TreeLineType）
        /// </summary>
        public int rootNodelineType { get; set; }

        /// <summary>
        /// 中心节点直接下级节点文本背景
        /// </summary>
        public Color mainNodeBackColor { get; set; }
        /// <summary>
        /// 中心节点直接下级节点文本边框颜色
        /// </summary>
        public Color mainNodeBorderColor { get; set; }
        /// <summary>
        /// 中心节点直接下级节点文本颜色
        /// </summary>
        public Color mainNodeTextColor { get; set; }

        /// <summary>
        /// 普通节点背景
        /// </summary>
        public Color normalNodeBackColor { get; set; }
        /// <summary>
        /// 普通节点边框颜色
        /// </summary>
        public Color normalNodeBorderColor { get; set; }
        /// <summary>
        /// 普通节点文本颜色
        /// </summary>
        public Color normalNodeTextColor { get; set; }

        /// <summary>
        /// 线条颜色
        /// </summary>
        public Color lineColor { get; set; }
        /// <summary>
        /// 连接线颜色
        /// </summary>
        public Color connectorLineColor { get; set; }

        /// <summary>
        /// 框图颜色
        /// </summary>
        public Color bracketColor { get; set; }

        /// <summary>
        /// 鱼骨结构图框图类型
        /// </summary>
        public int classicBracketType { get; set; }
        /// <summary>
        /// 其他结构框图类型
        /// </summary>
        public int bracketType { get; set; }

        /// <summary>
        /// 框图节点背景颜色
        /// </summary>
        public Color bracketNodeBackColor { get; set; }
        /// <summary>
        /// 框图节点边框颜色
        /// </summary>
        public Color bracketNodeBorderColor { get; set; }
        /// <summary>
        /// 框图节点文本颜色
        /// </summary>
        public Color bracketNodeTextColor { get; set; }

        /// <summary>
        /// 纯备注节点背景颜色
        /// </summary>
        public Color labelNodeBackColor { get; set; }
        /// <summary>
        /// Border colour of a pure note node.
        /// </summary>
        public Color labelNodeBorderColor { get; set; }
        /// <summary>
        /// 纯备注节点文本颜色
        /// </summary>
        public Color labelNodeTextColor { get; set; }

        /// <summary>
        /// 是否是多彩模式
        /// </summary>
        public bool isColorMode { get; set; }
        /// <summary>
        /// 透明背景
        /// </summary>
        public bool isTransparentBack { get; set; }
        /// <summary>
        /// 组成色组的颜色取值，主要是用于自定义皮肤，不是多彩模式的换色配置使用的是ColorGroup
        /// </summary>
        public List<Color> ColorGroup { get; set; }
        #endregion
    }
}
