/*
 * Carries, for one connector line, the layout and line type, the two points to draw between, the
 * line's own original endpoints, the offset cap, and both nodes' sizes and centers.
 */
using System.Windows;
using Point = System.Windows.Point;

namespace ELLEDEX.MapLibrary.Layout.LineLayout
{
    class LineLayoutData
    {
        internal Constant.Enums.PageLayoutType LayoutType;
        internal Constant.Enums.MMLineType LineType;

        internal Point StartPoint;
        internal Point EndPoint;

        internal Point OriginStartPoint;
        internal Point OriginEndPoint;

        internal double RoundOffsetMax;

        internal Size StartSize;
        internal Size EndSize;

        internal Point StartCenterPoint;    //父节点中心点
        internal Point EndCenterPoint;      //子节点中心点
    }
}
