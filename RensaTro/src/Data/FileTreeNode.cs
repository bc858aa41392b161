/*
 * Wraps one MapModel, either a folder or a file, as a node of a bindable WPF file tree. Its
 * Visibility flags, icon paths and tooltip text raise PropertyChanged so the view can redraw. A
 * per-node FileMarkState (None, Upload, Modified, Conflict) is driven by the MapModel's
 * ModifyTimeChanged and ConflictStateChanged events. The state is pushed up to ancestors by
 * SetParentFileState and lowered again by ResolveParentFileState and SolveParentMark.
 * Drag-and-drop entry points (OnInsert, OnTopInsert, OnDrop) first filter the dragged items. They
 * then move nodes through InsertTo or AddTo inside
 * DataInstanceManager.DataTransactionChangeAction: the repository is updated first, then the
 * Children collections, and owners are told through events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.DragNDrop;
using RensaTro.Behavior;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;

namespace RensaTro.Data
{
    /// <summary>
    /// Parent and Children are kept by this class itself, so any node can walk both up and down the
    /// tree without a separate index.
    /// </summary>
    public class FileTreeNode : TreeNodeBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Also the starting value of _imagePath, so ImagePath points at the animation before
        /// SyncMarkVisible has ever been set.
        /// </summary>
        private static readonly string AnimateGif = "/RensaTro;component/Resource/Img/autoSync.gif";
        private bool _isExpanded;
        private MapModel _mapModel;
        public string StudentName;

        /// <summary>
        /// Written only by UpdateSelectedRange; Range exposes it read-only.
        /// </summary>
        private ISelectionRange _Range;

        private Visibility showConflictEdit = Visibility.Collapsed;
        private Visibility showConflictDel = Visibility.Collapsed;
        /// <summary>
        /// Left at default(Visibility), which is Visible, so a map whose FileType is neither folder
        /// nor file keeps this flag visible after construction.
        /// </summary>
        private Visibility isMap;
        private Visibility showMoreButton = Visibility.Collapsed;
        private Visibility isGroup = Visibility.Collapsed;
        private Visibility _SyncMarkVisible = Visibility.Collapsed;
        
        private string _imagePath = AnimateGif;
        /// <summary>
        /// Hidden rather than Collapsed, so the element keeps its layout space; nothing in this
        /// class changes it.
        /// </summary>
        private Visibility isKnowledge = Visibility.Hidden;
        private Visibility isNormal = Visibility.Collapsed;
        private Visibility isFlowChart = Visibility.Collapsed;
        /// <summary>
        /// Shares its text with the None branch of SetFileState and SetFileTip, so a fresh node
        /// looks the same as one reset to None.
        /// </summary>
        private string tipContent = "本地文件";
        private bool tipEnable = false;
        private FileMarkState _FileState = FileMarkState.None;
        private string markIconPath = "";

        /// <summary>
        /// The numeric order is used as a severity scale: SetParentFileState, the change handlers
        /// and SolveParentMark compare states with &lt; and &gt;, so reordering or renumbering
        /// members changes how marks propagate.
        /// </summary>
        public enum FileMarkState
        {
            None = 0,
            Upload = 1,
            Modified = 2,
            Conflict = 3,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Moving a node onto another model detaches the old one first, so a model never keeps
        /// firing events into a node that no longer shows it. The equality check stops a
        /// reassignment of the same model from subscribing twice.
        /// </summary>
        public MapModel MapModel
        {
            get => _mapModel;
            set
            {
                if (_mapModel != value)
                {
                    if (_mapModel != null)
                    {
                        _mapModel.treeNodeMap = false;
                        _mapModel.ModifyTimeChanged -= MapModel_ModifyTimeChanged;
                        _mapModel.ConflictStateChanged -= MapModel_ConflictStateChanged;
                    }

                    _mapModel = value;
                    if (_mapModel != null)
                    {
                        _mapModel.treeNodeMap = true;
                        _mapModel.ModifyTimeChanged += MapModel_ModifyTimeChanged;
                        _mapModel.ConflictStateChanged += MapModel_ConflictStateChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Post-order collection: each child's subtree comes before the node itself. For a root R
        /// with child A, which has child B, the result is [B, A, R].
        /// </summary>
        public List<FileTreeNode> GetAllTreeNodes()
        {
            List<FileTreeNode> list = new List<FileTreeNode>();
            foreach (var item in Children)
            {
                list.AddRange(item.GetAllTreeNodes());
            }
            list.Add(this);
            return list;
        }

        public ISelectionRange Range
        {
            get => _Range;
        }

        public Visibility ShowConflictEdit
        {
            get => showConflictEdit;
            set
            {
                if (showConflictEdit != value)
                {
                    showConflictEdit = value;
                    OnPropertyChanged(nameof(ShowConflictEdit));
                }
            }
        }

        public Visibility ShowConflictDel
        {
            get => showConflictDel;
            set
            {
                if (showConflictDel != value)
                {
                    showConflictDel = value;
                    OnPropertyChanged(nameof(ShowConflictDel));
                }
            }
        }

        public Visibility ShowMoreButton
        {
            get => showMoreButton;
            set
            {
                if (showMoreButton != value)
                {
                    showMoreButton = value;
                    OnPropertyChanged(nameof(ShowMoreButton));
                }
            }
        }

        public Visibility IsGroup
        {
            get => isGroup;
            set
            {
                if (isGroup != value)
                {
                    isGroup = value;
                    OnPropertyChanged(nameof(IsGroup));
                }
            }
        }


        /// <summary>
        /// The image is switched before the flag is stored, so ImagePath raises its change
        /// notification ahead of SyncMarkVisible. Hiding the mark sets ImagePath to null instead of
        /// keeping the path.
        /// </summary>
        public Visibility SyncMarkVisible
        {
            get => _SyncMarkVisible;
            set
            {
                if (_SyncMarkVisible != value)
                {
                    if (value == Visibility.Visible)
                    {
                        ImagePath = AnimateGif;
                    }
                    else
                    {
                        ImagePath = null;
                    }

                    _SyncMarkVisible = value;
                    OnPropertyChanged(nameof(SyncMarkVisible));
                }
            }
        }

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (_imagePath != value)
                {
                    _imagePath = value;
                    OnPropertyChanged(nameof(ImagePath));
                }
            }
        }

        public Visibility IsKnowledge
        {
            get => isKnowledge;
            set
            {
                if (isKnowledge != value)
                {
                    isKnowledge = value;
                    OnPropertyChanged(nameof(IsKnowledge));
                }
            }
        }

        public Visibility IsMap
        {
            get => isMap;
            set
            {
                if (isMap != value)
                {
                    isMap = value;
                    OnPropertyChanged(nameof(IsMap));
                }
            }
        }

        public Visibility IsNormal
        {
            get => isNormal;
            set
            {
                if (isNormal != value)
                {
                    isNormal = value;
                    OnPropertyChanged(nameof(IsNormal));
                }
            }
        }

        public Visibility IsFlowChart
        {
            get => isFlowChart;
            set
            {
                if (isFlowChart != value)
                {
                    isFlowChart = value;
                    OnPropertyChanged(nameof(IsFlowChart));
                }
            }
        }

        public string TipContent
        {
            get => tipContent;
            set
            {
                if (tipContent != value)
                {
                    tipContent = value;
                    OnPropertyChanged(nameof(TipContent));
                }
            }
        }

        public bool TipEnable
        {
            get => tipEnable;
            set
            {
                if (tipEnable != value)
                {
                    tipEnable = value;
                    OnPropertyChanged(nameof(TipEnable));
                }
            }
        }

        /// <summary>
        /// Has no setter and raises no notification; only SetFileState changes it, and bindings see
        /// the change through MarkIconPath and the tooltip properties.
        /// </summary>
        public FileMarkState FileState
        {
            get => _FileState;
        }

        public string MarkIconPath
        {
            get => markIconPath;
            set
            {
                if (markIconPath != value)
                {
                    markIconPath = value;
                    OnPropertyChanged(nameof(MarkIconPath));
                }
            }
        }

        /// <summary>
        /// Upload and Modified read MapModel, so the node must have a model. When the matching time
        /// is null, the tooltip falls back to the local-file text and is disabled. Conflict changes
        /// only the icon and keeps whatever tooltip was there. The state itself is stored last,
        /// after the visible properties.
        /// </summary>
        public void SetFileState(FileMarkState fileState)
        {
            if (fileState == FileMarkState.None)
            {
                this.MarkIconPath = "";
                this.TipContent = "本地文件";
                this.TipEnable = false;
            }
            else if (fileState == FileMarkState.Upload)
            {
                this.MarkIconPath = "/RensaTro;component/Resource/Img/normal@2x.png";
                if (MapModel.UploadTime != null)
                {
                    this.TipContent = "上传时间：" + MapModel.UploadTime;
                    this.TipEnable = true;
                }
                else
                {
                    this.TipContent = "本地文件";
                    this.TipEnable = false;
                }
            }
            else if (fileState == FileMarkState.Modified)
            {
                this.MarkIconPath = "/RensaTro;component/Resource/Img/modified@2x.png";
                if (MapModel.ModifyTime != null)
                {
                    this.TipContent = "修改时间：" + MapModel.ModifyTime;
                    this.TipEnable = true;
                }
                else
                {
                    this.TipContent = "本地文件";
                    this.TipEnable = false;
                }
            }
            else if (fileState == FileMarkState.Conflict)
            {
                this.MarkIconPath = "/RensaTro;component/Resource/Img/conflict@2x.png";
            }
            this._FileState = fileState;
        }

        /// <summary>
        /// Walks up while the new state is more severe than the parent's. For Modified, the
        /// parent's icon changes only if the parent's own ModifyPriority is above FILE + 1. That
        /// check reads the parent's value before the next line overwrites it with this node's
        /// priority and time, which are copied up either way.
        /// </summary>
        public void SetParentFileState(FileMarkState fileState)
        {
            if (Parent != null && fileState > Parent.FileState)
            {
                if (fileState == FileMarkState.Modified)
                {
                    if (Parent.MapModel.ModifyPriority > ModifyPriority.FILE + 1)
                    {
                        Parent.SetFileState(fileState);
                    }
                    Parent.MapModel.ModifyPriority = MapModel.ModifyPriority;
                    Parent.MapModel.ModifyTime = MapModel.ModifyTime;
                }
                else
                {
                    Parent.SetFileState(fileState);
                }
                // Recursion continues from the parent, so the next comparison is against the
                // grandparent's state.
                Parent.SetParentFileState(fileState);
            }
        }

        /// <summary>
        /// NaN is the WPF value for automatic width. Because NaN never equals itself, assigning NaN
        /// again through TextWidth still raises PropertyChanged.
        /// </summary>
        public double _TextWidth = double.NaN;

        public double TextWidth
        {
            get => _TextWidth;
            set
            {
                if (_TextWidth != value)
                {
                    _TextWidth = value;
                    OnPropertyChanged(nameof(TextWidth));
                }
            }
        }

        /// <summary>
        /// Raised instead of touching a Children collection when the node has no Parent, so the
        /// owner of the top-level list can insert or remove it.
        /// </summary>
        public event NodeInsertEvent InsertTopMap;
        public event NodeRemoveEvent TopMapRemove;
        public delegate void NodeInsertEvent(FileTreeNode node, int index);
        public delegate void NodeRemoveEvent(FileTreeNode node);


        public string ConflictDownloadIconPath { get; set; }
        public string ConflictUploadIconPath { get; set; }
        public string ConflictPreviewIconPath { get; set; }

        public event SubmapDeleteHandle SubmapRemoved;
        public delegate void SubmapDeleteHandle(NodeModel sourceNodeModel, MapModel submap);

        public event TreeNodeFileEvent DragNodes;
        public delegate void TreeNodeFileEvent(List<FileTreeNode> dragNodes);

        public event BuildNewNodeHandle BuildNewNode;
        public event BuildNodeWidthInsertHandle BuildNodeWithInsert;
        public delegate void BuildNewNodeHandle(FileTreeNode parentNode, MapModel mapModel);
        public delegate void BuildNodeWidthInsertHandle(FileTreeNode parentNode, MapModel mapModel, int index);

        public event NotifyCloudToDelete NotifyCloudToDeleteEvent;
        public delegate void NotifyCloudToDelete(MapModel needDeleteNode);

        public event ConflictMarkShouldUpdate ConflictMarkShouldUpdateEvent;
        public delegate void ConflictMarkShouldUpdate(MapModel mapModel);

        /// <summary>
        /// mapModel must be non-null, since its properties are read directly. The node does not add
        /// itself to parentNode.Children; the caller does that. FileState starts as None with an
        /// empty mark icon.
        /// </summary>
        public FileTreeNode(MapModel mapModel, FileTreeNode parentNode = null)
        {
            Children = new ObservableCollection<FileTreeNode>();
            Parent = parentNode;
            MapModel = mapModel;
            MapModel.treeNodeMap = true;
            IsExpanded = mapModel.Expanded;
            AllowDrag = true;
            AllowInsert = true;
            AllowDrop = false;
            // Only folders accept a drop onto themselves; files still allow drag and insert
            // between siblings.
            if (mapModel.FileType == MMMapType.MMMapTypeFolder)
            {
                AllowDrop = true;
                IsMap = Visibility.Collapsed;
                IsNormal = Visibility.Collapsed;
                IsFlowChart = Visibility.Collapsed;
                IsGroup = Visibility.Visible;
            }
            else if (mapModel.FileType == MMMapType.MMMapTypeFile)
            {
                IsMap = Visibility.Visible;
                // A file shows exactly one of the flow-chart or normal icons, chosen by ItemType.
                if (mapModel.ItemType == MMItemType.MMItemTypeFlow)
                {
                    IsNormal = Visibility.Collapsed;
                    IsFlowChart = Visibility.Visible;
                }
                else
                {
                    IsNormal = Visibility.Visible;
                    IsFlowChart = Visibility.Collapsed;
                }
                IsGroup = Visibility.Collapsed;
            }
            Name = mapModel.Name;

            ConflictDownloadIconPath = "/RensaTro;component/Resource/Img/pop_tag_download_nor@2x.png";
            ConflictUploadIconPath = "/RensaTro;component/Resource/Img/pop_tag_upload_nor@2x.png";
            ConflictPreviewIconPath = "/RensaTro;component/Resource/Img/pop_tag_view_nor@2x.png";
        }

        /// <summary>
        /// A conflict wins over everything else and is pushed up to ancestors. A non-null
        /// PropertyName is treated as a new change; a null one as a signal that pending changes
        /// were cleared.
        /// </summary>
        private void MapModel_ConflictStateChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MapModel.IsConflictFile)
            {
                SetFileState(FileMarkState.Conflict);
                SetParentFileState(FileMarkState.Conflict);
                return;
            }
            if (e.PropertyName != null)
            {
                // The FileState <= Modified test keeps a Conflict mark from being downgraded by a
                // later edit.
                if (FileState <= FileMarkState.Modified && MapModel.ModifyPriority > ModifyPriority.FILE + 1)
                {
                    SetFileState(FileMarkState.Modified);
                    SetParentFileState(FileMarkState.Modified);
                }

            }
            else
            {
                // Both priorities are reset before the state is recomputed, so
                // ResolveParentFileState sees this node as clean.
                MapModel.ModifyPriority = ModifyPriority.FILE;
                MapModel.FileModifyPriority = ModifyPriority.FILE;
                // 当前已没有未上传的变更
                if (MapModel.UploadTime != null)
                {
                    SetFileState(FileMarkState.Upload);
                }
                else
                {
                    SetFileState(FileMarkState.None);
                }
                ResolveParentFileState(FileMarkState.Modified);
            }
        }

        /// <summary>
        /// Same logic as MapModel_ConflictStateChanged, except that the conflict test uses
        /// ConflictOriginalFile and the Conflict mark is set on this node only, without
        /// SetParentFileState.
        /// </summary>
        private void MapModel_ModifyTimeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (MapModel.ConflictOriginalFile != null)
            {
                SetFileState(FileMarkState.Conflict);
                return;
            }
            if (e.PropertyName != null)
            {
                if (FileState <= FileMarkState.Modified && MapModel.ModifyPriority > ModifyPriority.FILE + 1)
                {
                    SetFileState(FileMarkState.Modified);
                    SetParentFileState(FileMarkState.Modified);
                }

            }
            else
            {
                MapModel.ModifyPriority = ModifyPriority.FILE;
                MapModel.FileModifyPriority = ModifyPriority.FILE;
                // 当前已没有未上传的变更
                if (MapModel.UploadTime != null)
                {
                    SetFileState(FileMarkState.Upload);
                }
                else
                {
                    SetFileState(FileMarkState.None);
                }
                ResolveParentFileState(FileMarkState.Modified);
            }
        }


        /// <summary>
        /// Acts only when the parent currently shows exactly fileState. It returns early while any
        /// child of the parent, this node included, still has a ModifyTime. Example: folder F is
        /// Modified with children a and b; a is cleared but b still has a ModifyTime, so F stays
        /// Modified.
        /// </summary>
        public void ResolveParentFileState(FileMarkState fileState)
        {
            if (Parent != null && fileState == Parent.FileState)
            {
                bool modified = false;

                if (Parent.Children.Count != 0)
                {
                    foreach (var item in Parent.Children)
                    {
                        if (item.MapModel.ModifyTime != null)
                        {
                            modified = true;
                            break;
                        }
                    }
                }

                if (modified)
                {
                    return;
                }

                // The parent is cleared only if its own file has no pending change at a priority
                // above FILE; otherwise its mark stays. A cleared parent then repeats the check
                // one level up.
                if (Parent.MapModel.FileModifyPriority <= ModifyPriority.FILE)
                {
                    Parent.MapModel.ModifyTime = null;
                    Parent.MapModel.ModifyPriority = ModifyPriority.FILE;
                    Parent.MapModel.FileModifyPriority = ModifyPriority.FILE;
                    if (Parent.MapModel.UploadTime != null)
                    {
                        Parent.SetFileState(FileMarkState.Upload);
                    }
                    else
                    {
                        Parent.SetFileState(FileMarkState.None);
                    }
                    Parent.ResolveParentFileState(FileMarkState.Modified);
                }
            }
        }

        /// <summary>
        /// 重命名时需要更新选中的信息
        /// </summary>
        /// <param name="keyword"></param>
        public void UpdateSelectedRange(string keyword)
        {
            // IndexOf gives the first match. For name "ProjectPlan" and keyword "Plan", start is 7
            // and end is 11. If the keyword is absent, start is -1 and end is the keyword length
            // minus one.
            int start = (this.MapModel?.Name).IndexOf(keyword);
            int end = start + keyword.Length;
            // 搜索状态下定位当前搜索文件的选中范围
            _Range = new SelectionRange(start, end);
        }

        /// <summary>
        /// Dropping between children: the whole drop is abandoned, without raising DragNodes, if
        /// any dragged node is this node or one of its ancestors. dragNodes keeps every dragged
        /// node. SelectedNodes drops those whose ancestor is also dragged, because moving the
        /// ancestor already carries them along.
        /// </summary>
        public override void OnInsert(int index, object obj)
        {
            List<FileTreeNode> SelectedNodes;
            if (obj is DragContent dragContent)
            {
                List<object> nodes = dragContent.Items.Reverse().ToList();
                SelectedNodes = new List<FileTreeNode>();
                List<FileTreeNode> dragNodes = new List<FileTreeNode>();
                foreach (var item in nodes)
                {
                    if (item is FileTreeNode node)
                    {
                        if (item.Equals(this))
                        {
                            return;
                        }
                        //不能拖动到父节点中
                        for (FileTreeNode p = this.Parent; p != null; p = p.Parent)
                        {
                            if (p == item)
                            {
                                return;
                            }
                        }
                        dragNodes.Add(node);
                        FileTreeNode temp = node.Parent;
                        bool parentCanBeDragged = false;
                        for (; temp != null; temp = temp.Parent)
                        {
                            // nodes holds the dragged items as objects, so Contains matches
                            // ancestors by Equals.
                            if (nodes.Contains(temp))
                            {
                                parentCanBeDragged = true;
                                break;
                            }
                        }
                        if (!parentCanBeDragged)
                        {
                            SelectedNodes.Add(node);
                        }
                    }
                }

                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    // A negative index cancels the move, but DragNodes is still raised afterwards
                    // with all dragged nodes.
                    if (index < 0)
                    {
                        return;
                    }
                    foreach (var selectedNode in SelectedNodes)
                    {
                        if (selectedNode != null)
                        {
                            // Inside the same parent, removing the node first shifts later
                            // positions down by one. Example: with [A, B, C, D], moving A to index
                            // 3 lowers index to 2, and inserting into [B, C, D] gives [B, C, A,
                            // D]. The adjusted index carries over to later nodes in the loop.
                            if (selectedNode.Parent == this)
                            {
                                var temp = Children.IndexOf(selectedNode);
                                if (temp == index)
                                {
                                    continue;
                                }
                                else
                                {
                                    if (temp < index)
                                    {
                                        index--;
                                    }
                                }
                            }
                            else
                            {
                                // A node leaving its parent is detached from any source node
                                // before it is moved.
                                selectedNode.ClearSubmap();
                            }
                            selectedNode.InsertTo(this, index, false);
                        }
                    }
                });
                DragNodes?.Invoke(dragNodes);
            }
        }

        /// <summary>
        /// Same filtering as OnInsert, but the nodes go into the top-level list through
        /// InsertTopMap, whose handler does the insertion. Each call gets the same index, reduced
        /// by one first.
        /// </summary>
        public override void OnTopInsert(int index, object obj)
        {
            if (obj is DragContent dragContent)
            {
                List<object> nodes = dragContent.Items.Reverse().ToList();
                List<FileTreeNode> SelectedNodes = new List<FileTreeNode>();
                List<FileTreeNode> dragNodes = new List<FileTreeNode>();
                foreach (var item in nodes)
                {
                    if (item is FileTreeNode node)
                    {
                        if (item.Equals(this))
                        {
                            return;
                        }
                        //不能拖动到父节点中
                        for (FileTreeNode p = this.Parent; p != null; p = p.Parent)
                        {
                            if (p == item)
                            {
                                return;
                            }
                        }
                        dragNodes.Add(node);
                        FileTreeNode temp = node.Parent;
                        bool parentCanBeDragged = false;
                        for (; temp != null; temp = temp.Parent)
                        {
                            if (nodes.Contains(temp))
                            {
                                parentCanBeDragged = true;
                                break;
                            }
                        }
                        if (!parentCanBeDragged)
                        {
                            SelectedNodes.Add(node);
                        }
                    }
                }

                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    index--;
                    // SelectedNodes was built from the reversed item list, so walking it backwards
                    // hands nodes over in the original drag order.
                    for (int i = SelectedNodes.Count - 1; i >= 0; i--)
                    {
                        FileTreeNode node = SelectedNodes[i];
                        if (node != null)
                        {
                            InsertTopMap?.Invoke(node, index);
                        }
                    }
                });
                DragNodes?.Invoke(dragNodes);
            }
        }

        /// <summary>
        /// Depth-first search by Equals; true when node is this node or any descendant.
        /// </summary>
        public bool ContainNode(FileTreeNode node)
        {
            if (this.Equals(node))
            {
                return true;
            }
            if (this.Children != null && this.Children.Count > 0)
            {
                foreach (var item in this.Children)
                {
                    if (item.ContainNode(node))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The source node is captured before SourceNodeModel is cleared, so SubmapRemoved can
        /// still name the node the submap was attached to.
        /// </summary>
        private void ClearSubmap()
        {
            if (MapModel.SourceNodeModel != null)
            {
                NodeModel submapSourceNodeModel = MapModel.SourceNodeModel;
                new NodeRepository().RemoveContentMapModel(MapModel, submapSourceNodeModel);
                MapModel.SourceNodeModel = null;
                SubmapRemoved?.Invoke(submapSourceNodeModel, MapModel);
            }
        }

        /// <summary>
        /// Keeps the stored model flag and the view's expansion state in step.
        /// </summary>
        public void SetExpand(bool expand)
        {
            MapModel.Expanded = expand;
            IsExpanded = expand;
        }

        /// <summary>
        /// Saves only nodes whose stored flag actually changes, then recurses through every
        /// descendant within the same transaction call.
        /// </summary>
        public void ExpandAllNode(bool expand)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (expand != MapModel.Expanded)
                {
                    SetExpand(expand);
                    new MapRepository().SaveToDatabase(MapModel);
                }
                else
                {
                    SetExpand(expand);
                }

                foreach (var item in this.Children)
                {
                    item.ExpandAllNode(expand);
                }
            });
        }

        /// <summary>
        /// The repository removal runs only when the model has a ParentFileModel. The view removal
        /// goes through the parent's Children, or through TopMapRemove for a top-level node. Parent
        /// is cleared last.
        /// </summary>
        internal void RemoveFromParent()
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapRepository mapRepository = new MapRepository();
                if (MapModel.ParentFileModel != null)
                {
                    mapRepository.RemoveModel(MapModel, true, MapModel.ParentFileModel);
                }
                if (this.Parent != null)
                {
                    Parent.Children.Remove(this);
                }
                else
                {
                    TopMapRemove?.Invoke(this);
                }
                this.Parent = null;
            }, null, false);
        }

        /// <summary>
        /// The repository is updated first: the node is removed from its old place, inserted under
        /// parentNode's model at index, and saved. The view collections are updated afterwards.
        /// </summary>
        public void InsertTo(FileTreeNode parentNode, int index, bool forbidCopy = false)
        {
            bool bNeedCopy = false;

            MapRepository mapRepository = new MapRepository();
            MapModel oldFileModel = MapModel;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                RemoveFromParent();
                mapRepository.InsertSubModel(MapModel, index, true, parentNode.MapModel);
                mapRepository.SaveData(MapModel);
            }, null, false);
            
            if (this.Parent != null)
            {
                Parent.Children.Remove(this);
            }
            else
            {
                TopMapRemove?.Invoke(this);
            }

            // An index past the last child appends. For example, with 3 children index 5 gives 2 <
            // 5 and adds at the end, while index 1 inserts at position 1.
            if (parentNode.Children.Count - 1 < index)
            {
                if (bNeedCopy)
                {
                    BuildNewNode?.Invoke(parentNode, MapModel);
                }
                else
                {
                    parentNode.Children.Add(this);
                }
            }
            else
            {
                if (bNeedCopy)
                {
                    BuildNodeWithInsert?.Invoke(parentNode, MapModel, index);
                }
                else
                {
                    parentNode.Children.Insert(index, this);
                }
            }
            this.Parent = parentNode;
            // Raised with the moved node's model so listeners can recompute conflict marks after
            // the move.
            ConflictMarkShouldUpdateEvent?.Invoke(oldFileModel);
        }

        /// <summary>
        /// Like InsertTo, but the model is added through AddSubModel and the node is appended as
        /// the last child of parentNode.
        /// </summary>
        public void AddTo(FileTreeNode parentNode, bool forbidCopy = false)
        {
            int index = 0;

            MapRepository mapRepository = new MapRepository();
            MapModel oldFileModel = MapModel;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                RemoveFromParent();
                mapRepository.AddSubModel(MapModel, true, parentNode.MapModel);
                mapRepository.SaveData(MapModel);
            }, null, false);

            if (this.Parent != null)
            {
                Parent.Children.Remove(this);
            }
            else
            {
                TopMapRemove?.Invoke(this);
            }

            if (index != 0)
            {
                BuildNewNode?.Invoke(parentNode, MapModel);
            }
            else
            {
                parentNode.Children.Add(this);
            }
            this.Parent = parentNode;
            ConflictMarkShouldUpdateEvent?.Invoke(oldFileModel);
        }

        /// <summary>
        /// Dropping onto a folder node: each dragged node is appended to this node through AddTo.
        /// Items are taken in reverse, so [x, y, z] ends as ..., z, y, x.
        /// </summary>
        public override void OnDrop(object obj)
        {
            if (obj is DragContent content)
            {
                List<FileTreeNode> SelectedNodes = new List<FileTreeNode>();
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    foreach (var item in content.Items.Reverse())
                    {
                        if (item is FileTreeNode)
                        {
                            // Meeting this node or one of its ancestors stops the loop. Nodes
                            // already moved stay moved, and the offending item is still listed in
                            // the DragNodes notification.
                            if (item.Equals(this))
                            {
                                SelectedNodes.Add((FileTreeNode)item);
                                return;
                            }

                            //不能拖动到父节点中
                            for (FileTreeNode p = this.Parent; p != null; p = p.Parent)
                            {
                                if (p == item)
                                {
                                    SelectedNodes.Add((FileTreeNode)item);
                                    return;
                                }
                            }

                            FileTreeNode node = (FileTreeNode)item;
                            node.AddTo(this);
                            SelectedNodes.Add(node);
                        }
                    }
                });
                DragNodes?.Invoke(SelectedNodes);
            }
        }


        public ObservableCollection<FileTreeNode> Children { get; set; }
        public FileTreeNode Parent { get; set; }
        private string fontColor = "#FF000000";
        public bool canChangeFontColor = true;
        /// <summary>
        /// Ignored while canChangeFontColor is false; otherwise it notifies only when the string
        /// differs.
        /// </summary>
        public string FontColor
        {
            set
            {
                if (canChangeFontColor == false)
                {
                    return;
                }
                if (string.IsNullOrEmpty(fontColor) || !fontColor.Equals(value))
                {
                    fontColor = value;
                    OnPropertyChanged(nameof(FontColor));
                }
            }
            get => fontColor;
        }

        string defaultFontColor = "#FF000000";
        /// <summary>
        /// Computed on every read and never notified: grey while the map has a
        /// ConflictOriginalFile, black otherwise.
        /// </summary>
        public string DefaultFontColor
        {
            get
            {
                if (MapModel?.ConflictOriginalFile != null)
                {
                    defaultFontColor = "#FFA0A0A0";
                }
                else
                {
                    defaultFontColor = "#FF000000";
                }
                return defaultFontColor;
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Checks this map's own nodes first, then each child subtree depth-first; the first match
        /// wins. Both outputs are null when nothing matches, because every recursive call resets
        /// them before searching.
        /// </summary>
        public void FindMapAndNodeModelByNodeId(string nodeID, out MapModel mapModel, out NodeModel nodeModel)
        {
            mapModel = null;
            nodeModel = null;
            if (MapModel != null)
            {
                ObservableCollection<NodeModel> nodeModels = MapModel.NodeModels;
                if (nodeModels != null && nodeModels.Count > 0)
                {
                    foreach (var item in nodeModels)
                    {
                        if (item.Identifier.Equals(nodeID))
                        {
                            nodeModel = item;
                            mapModel = MapModel;
                            return;
                        }
                    }
                }
            }

            foreach (FileTreeNode node in Children)
            {
                node.FindMapAndNodeModelByNodeId(nodeID, out mapModel, out nodeModel);
                if (nodeModel != null)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Chooses a tooltip only; FileState and the icon are left alone. A pending modification
        /// time takes precedence over an upload time.
        /// </summary>
        public void SetFileTip()
        {
            if (this.MapModel?.ModifyTime != null)
            {
                TipContent = "修改时间：" + MapModel.ModifyTime;
                TipEnable = true;
            }
            else if (this.MapModel?.UploadTime != null)
            {
                TipContent = "上传时间：" + MapModel.UploadTime;
                TipEnable = true;
            }
            else
            {
                TipContent = "本地文件";
                TipEnable = false;
            }
        }

        /// <summary>
        /// Recomputes this node's state from its times with the same precedence: Modified, then
        /// Upload, then None. Ancestors are not touched.
        /// </summary>
        public void RemoveConflictMark()
        {
            MapModel currentModel = this.MapModel;
            if (currentModel == null)
            {
                return;
            }
            if (currentModel.ModifyTime != null)
            {
                SetFileState(FileMarkState.Modified);
            }
            else if (currentModel.UploadTime != null)
            {
                SetFileState(FileMarkState.Upload);
            }
            else
            {
                SetFileState(FileMarkState.None);
            }
        }

        //参与冲突状态解除
        public void SolveParentMark(FileMarkState fileMarkState)
        {
            // Clearing a conflict: this node becomes Modified if it still has a ModifyTime. The
            // walk up stops while any sibling is still in Conflict. Otherwise the parent becomes
            // Modified if this node or a sibling is Modified, else Upload or None depending on its
            // upload time.
            if (fileMarkState == FileMarkState.Conflict)
            {
                bool modified = false;
                if (MapModel.ModifyTime != null)
                {
                    SetFileState(FileMarkState.Modified);
                }
                if (FileState == FileMarkState.Modified)
                {
                    modified = true;
                }
                if (this.Parent != null)
                {
                    foreach (var treenode in this.Parent.Children)
                    {
                        if (treenode.FileState == FileMarkState.Conflict)
                        {
                            return;
                        }
                        if (treenode.FileState == FileMarkState.Modified)
                        {
                            modified = true;
                        }
                    }
                    if (modified)
                    {
                        Parent.SetFileState(FileMarkState.Modified);
                    }
                    else
                    {
                        if (this.Parent.MapModel?.UploadTime != null)
                        {
                            Parent.SetFileState(FileMarkState.Upload);
                        }
                        else
                        {
                            Parent.SetFileState(FileMarkState.None);
                        }
                    }
                    Parent.SolveParentMark(fileMarkState);
                }
            }
            else if (fileMarkState == FileMarkState.Modified)
            {
                // Clearing a modification checks the children of the grandparent, and the parent
                // itself is among them. So a parent still at Modified or Conflict, or any of its
                // siblings, stops the walk. A top-level parent has no grandparent, so the empty
                // sequence lets it be reset.
                if (Parent != null)
                {
                    foreach (var treenode in Parent.Parent?.Children ?? Enumerable.Empty<FileTreeNode>())
                    {
                        if (treenode.FileState >= FileMarkState.Modified)
                        {
                            return;
                        }
                    }
                    if (Parent.MapModel?.UploadTime != null)
                    {
                        Parent.SetFileState(FileMarkState.Upload);
                    }
                    else
                    {
                        Parent.SetFileState(FileMarkState.None);
                    }
                    Parent.SolveParentMark(fileMarkState);
                }
            }
        }

        /// <summary>
        /// False only for a top-level node that is not a folder; any nested node or any folder
        /// returns true.
        /// </summary>
        public bool NeedCreateMainPage()
        {
            if (this.Parent != null || this.MapModel.FileType == MMMapType.MMMapTypeFolder)
            {
                return true;
            }
            return false;
        }
    }
}
