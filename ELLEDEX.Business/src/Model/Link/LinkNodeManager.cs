/*
 * Builds link models, finds candidate target nodes across a whole file tree, and keeps each node
 * link's readable path current. A path is node texts joined with " > " from the map name down to
 * the node, and both the brief form and the repair pass rely on that format. One eagerly created
 * instance is shared through GetInstance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.Business.Model.Link
{
    /// <summary>
    /// 节点链接：生成指向网址或节点的链接，按文本搜索可链接的节点，维护链接路径
    /// </summary>
    public class LinkNodeManager
    {
        private const string PathSeparator = " > ";

        private static readonly LinkNodeManager instance = new LinkNodeManager();

        public static LinkNodeManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 是否为网址：http/https/ftp 绝对地址，或以 www. 开头
        /// </summary>
        public bool CheckTargetStringIsUri(string text)
        {
            // Whitespace anywhere rules the text out, so "a b" is never treated as a link.
            if (string.IsNullOrWhiteSpace(text) || text.Any(char.IsWhiteSpace))
            {
                return false;
            }
            if (Uri.TryCreate(text, UriKind.Absolute, out Uri uri))
            {
                return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp;
            }
            return text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) && text.IndexOf('.', 4) > 4;
        }

        /// <summary>
        /// 同一文件树中文本含关键字的节点（不含源节点本身）
        /// </summary>
        public List<LinkAssociateModel> SearchNodeTextMatchedNodes(string keyword, NodeModel sourceModel)
        {
            // No map or no file tree gives an empty list, not null.
            var rootFile = sourceModel.MapModel?.RootFileModel;
            if (rootFile == null)
            {
                return new List<LinkAssociateModel>();
            }
            // Searches every map under the root folder, ignoring case and skipping only the
            // source, by reference. An empty keyword matches every node that has text, and a null
            // keyword throws.
            return rootFile.GetAllMapModel().SelectMany(p => p.GetNodeModels())
                .Where(p => p != sourceModel && p.Text != null && p.Text.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                .Select(p => new LinkAssociateModel { NodeModel = p }).ToList();
        }

        public LinkModel GenerateNodeLinkForSourceNode(Range range, string linkText, NodeModel targetNode)
        {
            return new LinkModel { LinkRange = range, LinkText = linkText, LinkNodeId = targetNode.identifier, LinkPath = GetLinkPath(targetNode) };
        }

        public LinkModel GenerateNodeLinkForUrl(Range range, string linkText, string url)
        {
            return new LinkModel { LinkRange = range, LinkText = linkText, LinkUri = url };
        }

        /// <summary>
        /// 节点路径：导图名 > 各级节点文本
        /// </summary>
        public string GetLinkPath(NodeModel nodeModel)
        {
            var parts = new List<string>();
            // Walks up through Parent and inserts each text at the front, so the root ends up
            // first.
            for (var node = nodeModel; node != null; node = node.Parent)
            {
                parts.Insert(0, node.Text);
            }
            // Null or empty names and texts are dropped by the filter, so a map "Plan" with root
            // "Goals" and child "Q1" gives "Plan > Goals > Q1".
            parts.Insert(0, nodeModel.MapModel?.Name);
            return string.Join(PathSeparator, parts.Where(p => !string.IsNullOrEmpty(p)));
        }

        /// <summary>
        /// 超过三级的路径只留首尾两级
        /// </summary>
        public string GetBriefLinkPath(string path)
        {
            // A null path splits into one empty part and comes back unchanged as null.
            var parts = (path ?? "").Split(new[] { PathSeparator }, StringSplitOptions.None);
            // "A > B > C > D" becomes "A > … > D"; a path of three parts or fewer is returned as
            // is.
            return parts.Length > 3 ? parts.First() + PathSeparator + "…" + PathSeparator + parts.Last() : path;
        }

        /// <summary>
        /// 更新导图中节点链接的路径，使其与目标节点当前位置一致
        /// </summary>
        public void ValiateAndRepairNodeLinkForMap(MapModel mapModel)
        {
            // Targets may sit in any map of the file tree, and ToDictionary throws if two nodes
            // share an identifier.
            var nodes = mapModel.RootFileModel.GetAllMapModel().SelectMany(p => p.GetNodeModels()).ToDictionary(p => p.identifier);
            // Only links in this map's own nodes are rewritten, and a link whose target is not
            // found keeps its old path.
            foreach (var link in mapModel.GetNodeModels().SelectMany(p => p.LinkModels).Where(p => !string.IsNullOrEmpty(p.LinkNodeId)))
            {
                if (nodes.TryGetValue(link.LinkNodeId, out NodeModel target))
                {
                    link.LinkPath = GetLinkPath(target);
                }
            }
        }
    }
}
