/*
 * A flow-chart connector drawn as axis-aligned segments, with start, end and middle handles that
 * can be dragged. Draw rebuilds Segments from the drawn point list, except during a drag, and then
 * places the line text at half the path length. A middle drag moves one segment sideways:
 * DragStart loads the stored offsets into the segments, DragMove renders a preview through
 * RenderOnDrag without touching the model, and DragEnd commits the result through UpdateOffset
 * with undo. The stored offset list starts with two entries, the start and end side types,
 * followed by one offset per segment; the helpers add or strip that header.
 */
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartLine : MindLine
    {
        public FlowChartLineModel LineData { get; set; }
        /// <summary>
        /// Rebuilt by Draw unless a drag is in progress; set to null by UpdateOffset and when the
        /// point list has fewer than two points.
        /// </summary>
        public List<FlowChartLineSegment> Segments = new List<FlowChartLineSegment>();
        /// <summary>
        /// For an image node the image line type is forced, and that type is also written back into
        /// the given model.
        /// </summary>
        public FlowChartLine(MindBaseNode attachedNode, FlowChartLineModel lineData) : base(attachedNode, lineData.getID())
        {
            LineType = (MMLineType)lineData.type;
            if (attachedNode.NodeModel.NodeType == MMNodeType.ImageNode)
            {
                LineType = MMLineType.FlowChartImage;
                lineData.type = (int)MMLineType.FlowChartImage;
            }
            attachedNode.NodeModel.InitLineData();
            LineData = lineData;

            LineText = new LineTextBox(this);
        }

        /// <summary>
        /// Pointer position at the start of a middle drag; DragMove measures the whole drag from
        /// this point.
        /// </summary>
        private Point DragStartPoint = new Point(-1, -1);

        /// <summary>
        /// Derives the end side from the travel direction of the last segment: a line moving right
        /// (X&gt;0) enters the node's left side, and one moving down (Y&gt;0) enters its top. X is
        /// tested before Y; with no segments or a zero direction the result is No.
        /// </summary>
        public PointInNodeType GetRealEndPointType()
        {
            if (Segments != null && Segments.Count > 0)
            {
                var endPointDir = Segments.Last().Direction;
                if (endPointDir.X > 0)
                {
                    return PointInNodeType.Left;
                }
                else if (endPointDir.X < 0)
                {
                    return PointInNodeType.Right;
                }
                else if (endPointDir.Y > 0)
                {
                    return PointInNodeType.Top;
                }
                else if (endPointDir.Y < 0)
                {
                    return PointInNodeType.Bottom;
                }
            }
            return PointInNodeType.No;
        }
        /// <summary>
        /// Saves the segment offsets, with the side-type header put in front, into the model
        /// through SetLineDataWithUndo. It then drops Segments so the next Draw rebuilds them from
        /// the new data. When no segment has an offset the list stays null, so the stored offsets
        /// are cleared.
        /// </summary>
        public void UpdateOffset()
        {
            if (Segments != null)
            {
                var offsets = GetOffsetFromSegments();

                InsertPointTypeToOffsetList(offsets);

                var lineModel = GetFlowChartLineModel();
                lineModel.offSet = offsets;
                AttachedNode.SetLineDataWithUndo(lineModel, true, true, false);
                Segments = null;
            }
        }

        #region Offset & Segments

        /// <summary>
        /// Returns null when no segment reported an offset, so callers can tell "nothing set" apart
        /// from a list of values.
        /// </summary>
        private List<int> GetOffsetFromSegments()
        {
            var result = GenerateOffsetFromSegments();
            var hasAnyOffset = result.Item1;
            var offsets = result.Item2;
            if (!hasAnyOffset)
            {
                offsets = null;
            }

            return offsets;
        }
        /// <summary>
        /// Gives one entry per segment, in order; each entry holds whatever TryToGetOffset wrote
        /// out, and the flag is set if any call returned true.
        /// </summary>
        private Tuple<bool, List<int>> GenerateOffsetFromSegments()
        {
            var hasAnyOffset = false;
            var offsets = new List<int>();

            var length = Segments.Count;
            for(var index = 0; index < length; index++)
            {
                var segment = Segments[index];
                var offset = 0;
                if (segment.TryToGetOffset(out offset))
                {
                    hasAnyOffset = true;
                }
                offsets.Add(offset);
            }
            return new Tuple<bool, List<int>>(hasAnyOffset, offsets);
        }

        /// <summary>
        /// Drops the first two stored entries, which are the side-type header; the rest are used
        /// only when there is exactly one per segment. Example: five points give four segments, so
        /// a stored list of six entries fits and a list of five is ignored. Without offsets, the
        /// first and last segments get 0 and the inner segments get -1.
        /// </summary>
        private void GenerateSegments(List<Point> points, List<int> offsets)
        {
            if (offsets != null && offsets.Count <= 2)
                offsets = null;
            if (offsets != null)
                offsets = offsets.GetRange(2, offsets.Count - 2);

            if (points == null || points.Count < 2 || (offsets != null && offsets.Count != points.Count - 1))
            {
                offsets = null;
            }

            var newSegments = new List<FlowChartLineSegment>();

            var count = points.Count;

            var lastIndex = count - 1;
            for (var i = 0; i < lastIndex; i++)
            {
                var start = points[i];
                var end = points[i + 1];
                var isEndPoint = false;
                // count - 2 is the index of the last segment.
                if (i == 0 || i == count - 2)
                {
                    isEndPoint = true;
                }
                var offsetValue = 0;
                if (!isEndPoint)
                {
                    offsetValue = -1;
                }
                if (offsets != null)
                {
                    offsetValue = offsets[i];
                }
                var segment = new FlowChartLineSegment(start, end, 5);
                segment.IsEndPoint = isEndPoint;
                segment.Offset = offsetValue;
                newSegments.Add(segment);
            }

            if (newSegments.Count > 0)
            {
                Segments = newSegments;
            }
            else
            {
                Segments = null;// 只有一个点，没有任何Line
            }
        }

        /// <summary>
        /// Uses the same header stripping and count check as GenerateSegments, but writes into the
        /// existing segment objects. When the stored list is missing or does not fit, the segments
        /// keep their current offsets.
        /// </summary>
        private void SetOffsetForSegments(List<int> offsets)
        {
            if (offsets != null && offsets.Count <= 2)
                offsets = null;
            if (offsets != null)
                offsets = offsets.GetRange(2, offsets.Count - 2);

            if (Segments == null || Segments.Count < 1 || (offsets != null && offsets.Count != Segments.Count))
            {
                offsets = null;
            }

            if (offsets == null)
            {
                return;
            }

            var lastIndex = Segments.Count - 1;
            for (var i = 0; i < Segments.Count; i++)
            {
                var isEndPoint = false;
                if (i == 0 || i == lastIndex)
                {
                    isEndPoint = true;
                }
                var offsetValue = 0;
                if (!isEndPoint)
                {
                    offsetValue = -1;
                }
                if (offsets != null)
                {
                    offsetValue = offsets[i];
                }
                Segments[i].Offset = offsetValue;
            }
        }

        #endregion


        /// <summary>
        /// Drag state: the segment under the pointer at DragStart, and the offset for the whole
        /// drag across it. CurentDragOffset stays 0 for moves under 5 pixels, which makes DragEnd
        /// skip the commit.
        /// </summary>
        FlowChartLineSegment CurrentDragSegment;
        int CurentDragOffset;
        /// <summary>
        /// The last parameters and render data that were passed to Draw.
        /// </summary>
        LineDrawParas tempPas = null;
        LineRenderData tempRenderData = null;
        /// <summary>
        /// Builds a preview offset list and renders it through a temporary line model, leaving the
        /// stored model unchanged. tempOffset is the total distance from the drag start, so it is
        /// added to the offset rebuilt from the segments rather than added up over moves. Example:
        /// a segment with offset 30 dragged 12 pixels shows 42 in the preview.
        /// </summary>
        private void RenderOnDrag(FlowChartLineSegment segment, int tempOffset)
        {
            if (DebugLog) Debug.WriteLine($"{this}.{nameof(RenderOnDrag)} 设置偏移：{tempOffset}");

            if (tempOffset == 0)
            {
                return;
            }

            // When no segment has an offset, the raw per-segment values are used instead of null,
            // so the chosen index can still be written.
            var offsetAlles = GetOffsetFromSegments();

            if (offsetAlles == null)
            {
                offsetAlles = GenerateOffsetFromSegments().Item2;
            }
            if (segment != null)
            {
                var index = Segments.IndexOf(segment);
                if (index >= 0 && index < Segments.Count)
                {
                    // An inner segment with a negative offset has no offset of its own yet, so its
                    // Source value becomes the base. Source is also stored as the segment's
                    // offset, so that DragEnd's final commit adds to it.
                    if (index != 0 && index != Segments.Count - 1 && segment.Offset < 0)
                    {
                        offsetAlles[index] = segment.Source + tempOffset;
                        segment.Offset = segment.Source;
                    }
                    else
                    {
                        offsetAlles[index] = offsetAlles[index] + tempOffset;
                    }
                }
            }

            InsertPointTypeToOffsetList(offsetAlles);

            // 执行拖拽的时候，拖拽的结果直接渲染，不影响数据
            var renderData = new LineRenderData((int)LineRenderEvent.RelativeNodeMoved, true);
            var tempLineModel = GetFlowChartLineModel();
            tempLineModel.offSet = offsetAlles;
            renderData.flowLineData = tempLineModel;
            Render(renderData);
        }

        /// <summary>
        /// Puts the start side type and then the end side type in front, so index 0 is the start
        /// and index 1 the end. A side stored in the model is kept unless it is No or Middle;
        /// otherwise it is read from the first or last segment. A null or empty list is left
        /// unchanged, and a non-empty list needs Segments to be non-null.
        /// </summary>
        private void InsertPointTypeToOffsetList(List<int> offsets, bool getRealType = true)
        {
            if (offsets != null && offsets.Count > 0)
            {
                var firstSegment = Segments.First();
                var lastSegment = Segments.Last();

                var lineModel = GetFlowChartLineModel();

                var endType = PointInNodeType.No;
                var startType = PointInNodeType.No;
                if (lineModel.EndPosType != PointInNodeType.No && lineModel.EndPosType != PointInNodeType.Middle)
                {
                    endType = lineModel.EndPosType;
                }
                if(lineModel.StartPosType != PointInNodeType.No && lineModel.StartPosType != PointInNodeType.Middle)
                {
                    startType = lineModel.StartPosType;
                }
                if (endType == PointInNodeType.No)
                {
                    endType = lastSegment.GetPointInNodeType(false);
                }
                if(startType == PointInNodeType.No)
                {
                    startType = firstSegment.GetPointInNodeType(true);
                }

                offsets.Insert(0, (int)endType);
                offsets.Insert(0, (int)startType);
            }
        }


        /// <summary>
        /// Returns true when the pointer is on any handle. For a middle hit, the stored offsets are
        /// first loaded into the segments, so the preview starts from the saved shape.
        /// DragLine.DragStart is called in every case.
        /// </summary>
        public override bool DragStart(Point pt, ref Vector DragOffset, string strFrom = null)
        {
            if (!canDrug())
                return false;

            CurentDragOffset = 0;
            CurrentDragSegment = null;

            SelectedType = isInDragRect(pt, nameof(DragStart));
            if (SelectedType == LineSelectType.Middle)
            {
                DragStartPoint = pt;


                FlowChartLineModel lineModel = GetFlowChartLineModel();
                SetOffsetForSegments(lineModel.offSet);
                CurrentDragSegment = GetLineSegment(pt);
                IsDargging = true;
            }

            DragLine.DragStart(pt, strFrom);

            return (SelectedType != LineSelectType.None);
        }

        /// <summary>
        /// For a horizontal segment only the vertical movement counts, and for a vertical segment
        /// only the horizontal, because the segment moves sideways. A start or end drag sets
        /// ConflictClearEnable instead. The DragLine result is returned, or false when there is no
        /// DragLine.
        /// </summary>
        public override bool DragMove(Point pt, string strFrom = null)
        {
            if (DebugLog) Debug.WriteLine($"{this}.{nameof(DragMove)} 开始拖拽");

            if (SelectedType == LineSelectType.Middle)
            {
                if (CurrentDragSegment != null)
                {
                    var offset = pt - DragStartPoint;
                    // 移动距离小于5，则直接放弃
                    if (Math.Abs(offset.X) < 5 && Math.Abs(offset.Y) < 5)
                    {
                        // Resetting to 0 means that a drag which returns to within 5 pixels of
                        // where it started is cancelled when it ends.
                        CurentDragOffset = 0;
                        return true;
                    }

                    switch (CurrentDragSegment.Orientation)
                    {
                        case Orientation.Horizontal:
                            CurentDragOffset = (int)offset.Y;
                            break;
                        case Orientation.Vertical:
                            CurentDragOffset = (int)offset.X;
                            break;
                    }
                    RenderOnDrag(CurrentDragSegment, CurentDragOffset);
                }
            }
            else if (SelectedType != LineSelectType.None)
            {
                ConflictClearEnable = true;
            }

            return DragLine?.DragMove(pt, strFrom) ?? false;
        }
        /// <summary>
        /// Ends any drag. A non-zero middle offset is committed into the segment and the model,
        /// DragLine finishes start or end drags, the selection is cleared and the line renders
        /// again. Without a DragLine only the flags are reset and nothing is rendered.
        /// </summary>
        public override void DragEnd(Point pt)
        {
            IsDargging = false;
            ConflictClearEnable = false;

            if (DragLine == null)
            {
                DragNewLine = false;
                return;
            }

            // 中间的拖拽处理
            if (SelectedType == LineSelectType.Middle && CurrentDragSegment != null && CurentDragOffset != 0)
            {
                // 最终结果
                CurrentDragSegment.Offset += CurentDragOffset;
                if (CurentDragOffset != 0)
                {
                    UpdateOffset();
                }
            }

            // 拖拽线的结尾处理
            DragLine.DragEnd(pt);
            DragNewLine = false;
            SelectedType = LineSelectType.None;

            // 渲染
            Render();
        }
        /// <summary>
        /// Hits are checked in the order start handle, end handle, then any segment, so a point
        /// where a handle rectangle overlaps a segment selects the endpoint.
        /// </summary>
        public override LineSelectType isInDragRect(Point pt, string strFrom)
        {
            if (StartPointRect.Contains(pt))
            {
                if (DebugLog) Debug.WriteLine($"{this}.{nameof(isInDragRect)} {strFrom} 起始点抓取");
                return LineSelectType.Start;
            }

            if (EndPointRect.Contains(pt))
            {
                if (DebugLog) Debug.WriteLine($"{this}.{nameof(isInDragRect)} {strFrom} 结束点抓取");
                return LineSelectType.End;
            }

            if (Segments != null)
            {
                foreach (var segment in Segments)
                {
                    if (segment.ContainsPoint(pt))
                    {
                        if (DebugLog) Debug.WriteLine($"{this}.{nameof(isInDragRect)} {strFrom} 中间Segment抓取");
                        return LineSelectType.Middle;
                    }
                }
            }

            if (DebugLog) Debug.WriteLine($"{this}.{nameof(isInDragRect)} {strFrom} 抓取失败（清理）");
            return LineSelectType.None;
        }

        #region 分割判定

        private FlowChartLineSegment GetLineSegment(Point pt)
        {
            if (Segments != null)
            {
                foreach (var segment in Segments)
                {
                    if (segment.ContainsPoint(pt))
                    {
                        return segment;
                    }
                }
            }
            return null;
        }

        #endregion


        #region Line Text

        /// <summary>
        /// Path length, refreshed by RefreshTextLocation before FindPointbyLength reads it.
        /// </summary>
        double totalLength = 0;

        #endregion

        #region Debug Method

        public override string ToString()
        {
            return $"{this.GetType().Name}" +
                $"(\"{AttachedNode}\",{LineID},[{StartPointRect}],[{EndPointRect}])";
        }
        #endregion


        #region 拖拽以新节点生成

        /// <summary>
        /// Before the drag line draws, presets its nearest side from the draw data: the start side
        /// for a Start drag, and the end side for any other selection. A side of No or Middle
        /// leaves Nearest null.
        /// </summary>
        public void UpdateNearestPosInNode(LineDrawData lineData)
        {
            if (DragLine == null)
            {
                return;
            }

            DragLine.Nearest = null;

            if (SelectedType == LineSelectType.Start)
            {
                if (lineData.startPos != PointInNodeType.No && lineData.startPos != PointInNodeType.Middle)
                {
                    NearestPointInNode nearest = new NearestPointInNode();
                    nearest.typeInNode = lineData.startPos;
                    DragLine.Nearest = nearest;
                }
            }
            else
            {
                if (lineData.endPos != PointInNodeType.No && lineData.endPos != PointInNodeType.Middle)
                {
                    NearestPointInNode nearest = new NearestPointInNode();
                    nearest.typeInNode = lineData.endPos;
                    DragLine.Nearest = nearest;
                }
            }
        }

        #endregion

        /// <summary>
        /// Segments survive a Draw only during a drag. The drag preview renders again while
        /// CurrentDragSegment still refers to an object in the list, and RenderOnDrag finds that
        /// segment by reference, so rebuilding the list would lose it.
        /// </summary>
        public override void Draw(LineDrawParas paras, LineDrawData lineData, LineRenderData renderData)
        {
            this.StartPoint = lineData.startPointNoCap;
            this.EndPoint = lineData.endPointNoCap;
            this.EndPointNoCap = lineData.endPointNoCap;

            UpdateNearestPosInNode(lineData);

            base.Draw(paras, lineData, renderData);

            tempPas = paras;
            tempRenderData = renderData;

            if (!IsDargging)
            {
                Segments = null;
            }
            if (Segments == null || Segments.Count==0)
            {
                GenerateSegments(lineData.ptList, null);
            }

            RefreshTextLocation();
        }

        /// <summary>
        /// Returns the endpoint that the current segment shares with the previous one, or the
        /// current segment's start when none is shared.
        /// </summary>
        private Point findCurrentSegmentStart(FlowChartLineSegment lastSegment, FlowChartLineSegment currSegment)
        {
            var result = currSegment.StartPoint;
            if (lastSegment != null && currSegment != null)
            {
                var lStart = lastSegment.StartPoint;
                if (lStart == currSegment.StartPoint || lStart == currSegment.EndPoint)
                {
                    return lStart;
                }
                var lEnd = lastSegment.EndPoint;
                if (lEnd == currSegment.StartPoint || lEnd == currSegment.EndPoint)
                {
                    return lEnd;
                }
            }
            return result;
        }
        /// <summary>
        /// Gives the point at the given distance along the path. Negative lengths give the first
        /// start point, and lengths past the end give the last segment's start. Null or empty
        /// Segments give a default point.
        /// </summary>
        public Point FindPointbyLength(double length)
        {
            var result = new Point();
            if (Segments == null || !Segments.Any())
            {
                return result;
            }

            result = Segments[0].StartPoint;
            if (length < 0)
            {
                return result;
            }
            if (length > totalLength)
            {
                return Segments.Last().StartPoint;
            }

            var total = Segments.Count;
            var currentLength = 0.0;
            for (var i = 0; i < total; i++)
            {
                var previous = currentLength;

                var segment = Segments[i];
                var segLength = segment.Length;

                // The first segment whose cumulative end passes the target length holds the point;
                // direction1 is the distance into that segment.
                if (previous + segLength > length)
                {
                    var direction1 = (length - currentLength);

                    // Takes the point from EndPoint when the direction component is negative and
                    // from StartPoint otherwise, then moves it along the axis by the distance
                    // times that component.
                    if (segment.Orientation == Orientation.Horizontal)
                    {
                        var dirX = segment.Direction.X;
                        if (dirX < 0)
                        {
                            result = segment.EndPoint;
                        }
                        else
                        {
                            result = segment.StartPoint;
                        }
                        result.X = result.X + direction1 * dirX;
                    }
                    else
                    {
                        var dirY = segment.Direction.Y;
                        if (dirY < 0)
                        {
                            result = segment.EndPoint;
                        }
                        else
                        {
                            result = segment.StartPoint;
                        }
                        result.Y = result.Y + direction1 * dirY;
                    }
                    break;
                }
                else
                {
                    currentLength += segLength;
                }

            }

            return result;
        }
        public double GetTotalLength()
        {
            var result = 0.0;
            if (Segments != null && Segments.Any())
            {
                foreach (var segment in Segments)
                {
                    result += segment.Length;
                }
            }
            return result;
        }

        /// <summary>
        /// Centres the text box on the midpoint of the path, adds the box's own custom offset, and
        /// with locationCheck keeps it inside the map. Example: with a map 800 wide and text 100
        /// wide, X is held between 0 and 700. The location argument is always replaced, and nothing
        /// moves while the text is being edited.
        /// </summary>
        public override void RefreshTextLocation(Point location = new Point(), bool locationCheck = true)
        {
            if (this.LineText.OnEditing)
            {
                return;
            }

            totalLength = GetTotalLength();

            var mLen = totalLength / 2;

            location = this.FindPointbyLength(mLen);

            // 文本控件显示在一半的位置，所以起始点要减去自己的一半
            var size = LineText.Size;
            location.Offset(-size.Width / 2, -size.Height / 2);

            // 添加偏移量
            location.Offset(LineText.CustomOffset.X, LineText.CustomOffset.Y);

            if (locationCheck)//限制
            {
                // 避免小于起始坐标
                location = new Point(Math.Max(location.X, 0), Math.Max(location.Y, 0));

                // 避免超过右下角的地址
                var maxX = this.Map.ActualWidth - size.Width;
                var maxY = this.Map.ActualHeight - size.Height;
                location = new Point(Math.Min(location.X, maxX), Math.Min(location.Y, maxY));
            }

            LineText.Location = location;
            LineText.Render();
        }

        protected override bool canDrug()
        {
            return true;
        }
        public override bool canDelete()
        {
            return true;
        }

        /// <summary>
        /// The base delete runs only when the base class allows it, but the line is always
        /// unselected. With bDeleteData the line is also removed from its node's list, and its
        /// model data is removed with undo; configConnectLine passes false so that only the view is
        /// dropped.
        /// </summary>
        public override void Delete(bool bDeleteData = true)
        {
            if (base.canDelete())
            {
                base.Delete(bDeleteData);
            }
            this.Map.UnselectLine(this);
            if (bDeleteData)
            {
                AttachedNode?.RemoveAttachLine(this);

                AttachedNode.RemoveFlowLineDataWithUndo(this.LineID);
            }
        }
    }
}
