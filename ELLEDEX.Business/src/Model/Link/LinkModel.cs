/*
 * Either LinkUri is set for a web link, or LinkNodeId with LinkPath for a node link; each
 * LinkNodeManager generator fills only one kind.
 */
using ELLEDEX.Business.Model.Basic;

namespace ELLEDEX.Business.Model.Link
{
    /// <summary>
    /// 节点文本中的链接：指向网址（LinkUri）或另一节点（LinkNodeId/LinkPath）
    /// </summary>
    public class LinkModel
    {
        public Range LinkRange { get; set; }

        public string LinkText { get; set; }

        public string LinkUri { get; set; }

        public string LinkNodeId { get; set; }

        public string LinkPath { get; set; }
    }
}
