/*
 * Draws one icon from a node's icon row. A visual is created for a particular kind and rank name.
 * At render time it finds its slot by walking the node's IconData in order, with special kinds 40
 * wide and others 20. The whole row, plus a normal node's text width, is centred within the node,
 * and the image from StaticIconResourceHelper is drawn there. The visual can also draw a dashed
 * frame rectangle, or replace its content with a dashed guide line.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Helper;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.Visualize
{
    public class IconVisual:DrawingVisual
    {
        public Brush BorderBrush { get; set; }

        public double LineExtendGap { get; set; } = 3;

        /// <summary>
        /// Location, Size and Frame are kept in step: setting either part rebuilds _frame, and
        /// setting Frame splits it back into both. RenderStar4 writes _location directly, so after
        /// a render Location reports the drawn spot while Frame keeps the last assigned value.
        /// </summary>
        public Point Location
        {
            get => _location;
            set
            {
                _location = value;
                _frame = new Rect(_location, _size);
            }
        }
        public Size Size
        {
            get => _size;
            set
            {
                _size = value;
                _frame = new Rect(_location, _size);
            }
        }
        public Rect Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                _location = _frame.Location;
                _size = _frame.Size;
            }
        }

        public Point Position;

        public MindBaseNode Node; //所属节点

        public LayoutGuidelineInfo LayoutGuidelineInfo;

        private Point _location;
        private Size _size;
        private Rect _frame;
        public Brush Background { get; set; } = Brushes.Transparent;

        private Brush changed_2022;
        private static readonly Geometry defaultGeometry_1;
        private static readonly Geometry defaultGeometry_2;
        private static readonly Geometry starGeometry;
        private static readonly Geometry rankGeometry_1;
        private static readonly Geometry rankGeometry_2;
        private static readonly Geometry rankGeometry_3;
        
        public Brush RenderColor { get => changed_2022; set => changed_2022 = value; }

        /// <summary>
        /// Runs once, before the type is first used. Keys missing from the dictionary, and values
        /// that are not Geometry, leave the field null. If the dictionary itself cannot be loaded,
        /// the exception makes the whole type unusable.
        /// </summary>
        static IconVisual()
        {
            //读取geometry
            ResourceDictionary resDic = new ResourceDictionary();
            resDic.Source = new Uri(@"/ELLEDEX.MapLibrary;component/Resource/Geometries.xaml", UriKind.Relative);
            if (resDic.Contains("markIcon_background"))
            {
                defaultGeometry_1 = resDic["markIcon_background"] as Geometry;
            }
            if (resDic.Contains("markIcon_background2"))
            {
                defaultGeometry_2 = resDic["markIcon_background2"] as Geometry;
            }
            if (resDic.Contains("markIcon_star1"))
            {
                starGeometry = resDic["markIcon_star1"] as Geometry;
            }
            if (resDic.Contains("rank_star1"))
            {
                rankGeometry_1 = resDic["rank_star1"] as Geometry;
            }
            if (resDic.Contains("rank_star2"))
            {
                rankGeometry_2 = resDic["rank_star2"] as Geometry;
            }
            if (resDic.Contains("rank_star3"))
            {
                rankGeometry_3 = resDic["rank_star3"] as Geometry;
            }
        }
        /// <summary>
        /// Kind and VisualRankName are fixed from here on and pick out this visual's entry in the
        /// node's IconData. Node must not be null for rendering.
        /// </summary>
        public IconVisual(MindBaseNode node, Rect frame,IconVisualKindEnum kind,string visualRankName)
        {
            Node = node;
            Frame = frame;
            Kind = kind;
            VisualRankName = visualRankName;
        }

        public IconVisualKindEnum Kind { get; private set; }

        public string VisualRankName { get; private set; }
        /// <summary>
        /// Replaces the visual's content with one line and remembers the brush, so a later Render
        /// also draws a dashed frame with it. WPF dash lengths scale with pen thickness, so {10,10}
        /// at 0.5 gives 5-pixel dashes and gaps. A null brush gives a null pen and nothing visible.
        /// </summary>
        public void RenderGuidline(Brush brush, Point start, Point end)
        {
            using (DrawingContext dc = this.RenderOpen())
            {
                BorderBrush = brush;
                Pen pen = null;
                if (BorderBrush != null)
                {
                    pen = new Pen(BorderBrush, 0.5);
                    List<double> dash = new List<double>() { 10, 10 };
                    pen.DashStyle = new DashStyle(dash, 0);
                }
                dc.DrawLine(pen, start, end);
            }
        }

        /// <summary>
        /// Replaces this visual's content. RenderInContext adds to a context the caller supplies.
        /// </summary>
        public void Render()
        {
            using (DrawingContext dc = this.RenderOpen())
            {
                RenderInContext(dc);
            }
        }

        internal void RenderInContext(DrawingContext dc)
        {
            Pen pen = null;
            if (BorderBrush != null)
            {
                pen = new Pen(BorderBrush, 1);
                List<double> dash = new List<double>() { 10, 10 };
                pen.DashStyle = new DashStyle(dash, 0);
            }
            // The guidelines snap the frame edges to device pixels so the 1-pixel dashed border
            // stays sharp. The set is not popped, so it applies to everything drawn after it in
            // this context.
            dc.PushGuidelineSet(GenerateClearGuidelines(_frame.Location, _frame.Size));
            // The transparent fill, unlike a null one, makes the whole frame respond to
            // hit-testing.
            dc.DrawRectangle(Brushes.Transparent, pen, _frame);
            RenderStar4(dc);
        }

        /// <summary>
        /// 获取图标的总大小
        /// </summary>
        /// <returns></returns>
        private int GetTotalIconSize()
        {
            var totalSize = 0;
            foreach (var iconPair in Node.NodeModel.IconData)
            {

                if (ELLEDEX.Constant.Enums.VisualRankKindHelper.IsSpecialVisualRankKind(iconPair.Key))
                {
                    totalSize += 40 * iconPair.Value.Count;
                }
                else
                {
                    totalSize += 20 * iconPair.Value.Count;
                }
            }

            return totalSize;
        }
        /// <summary>
        /// 获取当前图标在节点中的位置
        /// </summary>
        /// <returns></returns>
        private int GetPositionXInNode()
        {
            var x = 0;
            foreach (var iconPair in Node.NodeModel.IconData)
            {
                foreach (var rankName in iconPair.Value)
                {
                    if (iconPair.Key == Kind && rankName == VisualRankName)
                    {
                        return x;
                    }

                    if (ELLEDEX.Constant.Enums.VisualRankKindHelper.IsSpecialVisualRankKind(iconPair.Key))
                    {
                        x += 40;
                    }
                    else
                    {
                        x += 20;
                    }
                }
            }

            return x;
        }

        private void RenderStar4(DrawingContext dc)
        {
            Brush brush = Brushes.White;
            // Centres the icon vertically using its own height, while horizontal slots use the
            // fixed 20/40 widths rather than _size.Width.
            double posY = Node.Location.Y + (Node.Height - _size.Height) / 2;
            double allSize = GetTotalIconSize();
            if (Node is MindNormalNode normalNode)
            {
                allSize += normalNode.TextEditor.Size.Width;
            }
            // Example: node width 200, text width 60 and icons 80 give allSize 140 and a start of
            // 30. An icon at offset 60 then lands at Node.X + 90.
            var startXInNode = (Node.Width - allSize) / 2;
            var PositionX = GetPositionXInNode();
            var posX = startXInNode + Node.Location.X + PositionX;
            Rect rect = new Rect(posX, posY, _size.Width, _size.Height);
            _location = new Point(posX, posY);

            //绘制图标
            var imageSource =ELLEDEX.Infrastructure.Helper.StaticIconResourceHelper.Instance.GetImageSourceByVisualKindAndVisualName(Kind,VisualRankName);
            dc.DrawImage(imageSource, rect);
        }

        private void DrawGeometryInBounds(DrawingContext dc, Geometry geometry, Rect bounds, Brush brush)
        {
            var transform = bounds.Width / geometry.Bounds.Width;
            dc.DrawGeometry(brush, null, geometry);
        }

        /// <summary>
        /// Example: location (10,20) and size (30,15) give X guidelines 9.5 and 40.5 and Y
        /// guidelines 19.5 and 35.5.
        /// </summary>
        protected GuidelineSet GenerateClearGuidelines(Point location, Size size)
        {
            GuidelineSet gls = new GuidelineSet();
            gls.GuidelinesX.Add(location.X - 0.5);
            gls.GuidelinesX.Add(location.X + size.Width + 0.5);
            gls.GuidelinesY.Add(location.Y - 0.5);
            gls.GuidelinesY.Add(location.Y + size.Height + 0.5);
            return gls;
        }
    }
}
