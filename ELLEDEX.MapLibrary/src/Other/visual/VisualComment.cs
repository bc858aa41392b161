/*
 * Draws a fixed 20x20 comment icon image beside a node's content and stores where it was drawn in
 * Position. IsAbove uses that stored spot for hit-testing.
 */
using ELLEDEX.MapLibrary.Node;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Other.visual
{
    public class VisualComment : DrawingVisual
    {
        /// <summary>
        /// The size is in whole pixels and sets both the drawn image size and the hit area.
        /// </summary>
        public System.Drawing.Size size = new System.Drawing.Size(20, 20);
        public Point Position = new Point(0, 0);
        public MindBaseNode Node;

        /// <summary>
        /// Draws into a context the caller already holds, so the icon can be combined with other
        /// drawings. The overload below instead replaces this visual's own content.
        /// </summary>
        public void RenderCommentIcon(DrawingContext dc)
        {
            Render(dc);
        }

        public void RenderCommentIcon()
        {
            using (DrawingContext dc = RenderOpen())
            {
                Render(dc);
            }
        }

        private void Render(DrawingContext dc)
        {
            // With no node nothing is drawn and Position keeps its previous value.
            if (Node == null)
            {
                return;
            }
            System.Drawing.Brushes.White.GetType();
            // Centres the icon vertically. Example: a node height of 40 gives posY = Y + 10.
            double posY = Node.Location.Y + (Node.Height - size.Height) / 2;
            double posX = Node.Location.X;
            if (Node is MindNormalNode normalNode)
            {
                // Takes half the summed widths of the node, comment, content and icons, then moves
                // 20 to the left.
                posX += (Node.Width + Node.m_commentSize.Width
                    + normalNode.m_contentSize.Width
                    + normalNode.m_iconsSize.Width)
                    / 2 - 20;
            }

            Position = new Point(posX, posY);
            Rect rect = new Rect(posX, posY, size.Width, size.Height);
            // A new BitmapImage is loaded on every render.
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new System.Uri("pack://application:,,,/RensaTro;component/Resource/img/icon_comment.png");
            image.EndInit();
            dc.DrawImage(image, rect);
        }

        /// <summary>
        /// Returns false until a render with a node has set Position. The bounds are strict, so
        /// points on the edge do not count.
        /// </summary>
        internal bool IsAbove(Point pt)
        {
            if (pt.X > Position.X && pt.X < Position.X + size.Width && pt.Y > Position.Y && pt.Y < Position.Y + size.Height)
                return true;
            return false;
        }
    }
}
