/*
 * A search result tree item. A map item shows the map's name and starts expanded; a node item
 * shows the text it is given. Both keep their model in Tag and receive child items through
 * AddChild.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls.DragNDrop;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;

namespace RensaTro.View.RightView
{
    /// <summary>
    /// 搜索结果项：导图一项，其下为命中的节点
    /// </summary>
    public class SearchNode : TreeNodeBase
    {
        public SearchNode(MapModel map)
        {
            Tag = map;
            Name = map.Name;
            IsExpanded = true;
        }

        public SearchNode(NodeModel node, string findStr, string keyword)
        {
            Tag = node;
            Name = findStr;
        }

        /// <summary>
        /// MapModel 或 NodeModel
        /// </summary>
        public object Tag { get; }

        /// <summary>
        /// The tree binds to this collection, so added children appear as they are added.
        /// </summary>
        public ObservableCollection<SearchNode> Children { get; } = new ObservableCollection<SearchNode>();

        public void AddChild(SearchNode child)
        {
            Children.Add(child);
        }
    }
}
