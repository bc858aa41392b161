/*
 * ToString rebuilds the full path on every call and shortens it, so a list showing these reads,
 * for example, "Map > … > Leaf" for deep nodes.
 */
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.Business.Model.Link
{
    /// <summary>
    /// 节点链接候选：显示为节点的简略路径
    /// </summary>
    public class LinkAssociateModel
    {
        public NodeModel NodeModel { get; set; }

        public override string ToString()
        {
            return LinkNodeManager.GetInstance().GetBriefLinkPath(LinkNodeManager.GetInstance().GetLinkPath(NodeModel));
        }
    }
}
