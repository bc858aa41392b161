/*
 * Adds connector-only shape data to LineBaseModel. Points, MidPoint and IsMidMove carry no
 * JsonIgnore, so they travel with clones and with copyFrom.
 */
using System.Windows;

namespace ELLEDEX.Business.Model.Line
{
    /// <summary>
    /// 联系线：终点节点 eID，两端控制点相对各自节点中心的偏移 ctrlP1/ctrlP2
    /// </summary>
    public class ConnectLineModel : LineBaseModel
    {
        public int dashType { get; set; }

        public Vector ctrlP1 { get; set; }

        public Vector ctrlP2 { get; set; }

        public Point[] Points { get; set; }

        public Point MidPoint { get; set; }

        public bool IsMidMove { get; set; }

        /// <summary>
        /// Overwrites every serialized member of this connector, id included, with a deep copy of
        /// the given one.
        /// </summary>
        public void copyFrom(ConnectLineModel model)
        {
            CopyValues(model);
        }
    }
}
