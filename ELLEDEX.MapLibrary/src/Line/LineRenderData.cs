/*
 * Bundles the options for one line draw: a render mode, whether the stroke and the end caps are
 * drawn, a print flag, optional flowchart or connector line data, and an optional start node, all
 * passed together to the line drawing code.
 */
using ELLEDEX.Business.Model.Line;
using ELLEDEX.MapLibrary.Node;

namespace ELLEDEX.MapLibrary.Line {
	public class LineRenderData {
		public int Mode { get; protected set; }
		public bool RenderDraw { get; protected set; } = true;  // 是否绘制线段
		public bool RenderCap { get; protected set; } = true;   // 是否绘制线段端点；内容区连线形状内容图形不绘制存在
		public bool RenderWhilePrint { get; set; } = false;     // 绘制是否是打印时的连线绘制
		public FlowChartLineModel flowLineData { get; set; }           // 流程图连线数据
		public ConnectLineModel connectorData { get; set; }              // 概念图线数据
		public MindBaseNode StartNode = null;

		public LineRenderData(int Mode, bool RenderDraw, bool RenderCap = true) {
			this.Mode = Mode;
			this.RenderDraw = RenderDraw;
			this.RenderCap = RenderCap;
		}
	}
}
