using System.Collections.Generic;
using System.Collections.ObjectModel;
using ELLEDEX.Business.Model.Map;
using RensaTro.View.LeftView;

namespace RensaTro.Data
{
    /// <summary>
    /// Builds the local recycle bin tree from the bin's records: one top node per deleted file, its
    /// sub files below it.
    /// </summary>
    public class RecycleTreeNodeMgr : BaseTreeNodeMgr
    {
        private MapModel _curMap;
        private int _deletedIndex;

        public delegate void NoArgsHandle();

        public event NoArgsHandle CurrentMapChanged, MapClear;

        public ObservableCollection<RecycleTreeNode> Nodes { get; private set; }

        public MapModel CurrentMapModel
        {
            get => _curMap;
            set
            {
                if (_curMap != value)
                {
                    _curMap = value;
                    CurrentMapChanged?.Invoke();
                }
            }
        }

        public RecycleTreeNodeMgr(RecycleListView recycleListView)
            : base(recycleListView.treeView)
        {
            Nodes = new ObservableCollection<RecycleTreeNode>();
        }

        /// <summary>
        /// Builds the nodes off the UI thread; the view binds Nodes afterwards. With clear the
        /// previous nodes are dropped first.
        /// </summary>
        public void LoadRecycleTreeView(List<RecycleRecord> records, bool clear)
        {
            var nodes = clear ? new ObservableCollection<RecycleTreeNode>() : new ObservableCollection<RecycleTreeNode>(Nodes);
            foreach (var record in records)
            {
                if (record.MapModel != null)
                {
                    nodes.Add(LoadTreeNode(null, record.MapModel));
                }
            }
            Nodes = nodes;
        }

        private RecycleTreeNode LoadTreeNode(RecycleTreeNode parentNode, MapModel mapModel)
        {
            var node = new RecycleTreeNode(mapModel, parentNode);
            parentNode?.Children.Add(node);
            foreach (var childMap in mapModel.ChildFileModels)
            {
                LoadTreeNode(node, childMap);
            }
            return node;
        }

        /// <summary>
        /// Takes the node out of the tree; when nothing is left the shown map is cleared.
        /// </summary>
        public void DeleteNode(RecycleTreeNode node)
        {
            if (node.Parent != null)
            {
                node.Parent.Children.Remove(node);
                return;
            }
            _deletedIndex = Nodes.IndexOf(node);
            Nodes.Remove(node);
            if (Nodes.Count == 0)
            {
                MapClear?.Invoke();
            }
        }

        /// <summary>
        /// The file that took the place of the last deleted top file (the last one if that was at
        /// the end), or null when the bin is empty.
        /// </summary>
        public MapModel GetNextRenderMap()
        {
            if (Nodes.Count == 0)
            {
                return null;
            }
            int index = _deletedIndex < 0 ? 0 : System.Math.Min(_deletedIndex, Nodes.Count - 1);
            return Nodes[index].MapModel;
        }

        /// <summary>
        /// Selects the file's node; with loadFile the file becomes the current map.
        /// </summary>
        public void SetSelectFile(MapModel mapModel, bool loadFile = true)
        {
            SetSelectNode(mapModel.Identifier);
            if (loadFile)
                CurrentMapModel = mapModel;
            else
                _curMap = mapModel;
        }

        public new RecycleTreeNode GetTreeNode(string id)
        {
            return base.GetTreeNode(id) as RecycleTreeNode;
        }
    }
}
