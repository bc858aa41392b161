/*
 * Models one entry of the file tree, a map or a folder, linked to its parent and children both by
 * reference and by id. Tree helpers walk ParentFileModel up to the root folder or ChildFileModels
 * down in pre-order. Whole-tree work such as cloud flags, image saving and node-link search goes
 * through GetAllMapModel. Node access starts at RootNodeModel. The ModifyTime and conflict setters
 * raise events only on a real change, and send a null property name when no modify time is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;

namespace ELLEDEX.Business.Model.Map
{
    /// <summary>
    /// 导图文件或文件夹（根文件夹的 identifier 为 DefaultRootFileID）：
    /// 文件树关系、根节点、布局皮肤、时间与修改优先级、同步冲突状态
    /// </summary>
    public class MapModel : MMMapBase
    {
        /// <summary>
        /// Computed once when the type loads, and IsRootMap compares against it.
        /// </summary>
        public static readonly string DefaultRootFileID = Utils.GetRootMapId();

        private string _modifyTime;
        private bool _isConflictFile;
        private MapModel _conflictOriginalFile;

        /// <summary>
        /// ModifyTime 变化；清空时 PropertyName 为 null
        /// </summary>
        public event PropertyChangedEventHandler ModifyTimeChanged;

        /// <summary>
        /// 冲突状态变化；没有待上传修改时 PropertyName 为 null
        /// </summary>
        public event PropertyChangedEventHandler ConflictStateChanged;

        public MapModel()
        {
            // Every new map gets a distinct Guid; code rebuilding a known map overwrites it, as
            // ToModel does.
            identifier = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Identifier and ItemType are aliases for the base-class fields, so both names read and
        /// write the same storage.
        /// </summary>
        public string Identifier
        {
            get => identifier;
            set => identifier = value;
        }

        public MMItemType ItemType
        {
            get => itemType;
            set => itemType = value;
        }

        public string Name { get; set; }

        public MMMapType FileType { get; set; }

        public string ParentId { get; set; }

        /// <summary>
        /// ParentFileModel and ParentId are set separately; nothing here keeps them in step.
        /// </summary>
        public MapModel ParentFileModel { get; set; }

        /// <summary>
        /// ChildFileModels and ChildIds are separate lists, so whoever adds a child must update
        /// both, as ToModel does.
        /// </summary>
        public ObservableCollection<MapModel> ChildFileModels { get; set; } = new ObservableCollection<MapModel>();

        public ObservableCollection<string> ChildIds { get; set; } = new ObservableCollection<string>();

        public bool Expanded { get; set; }

        public string RootNodeId { get; set; }

        public NodeModel RootNodeModel { get; set; }

        /// <summary>
        /// 以此图为子图的节点
        /// </summary>
        public NodeModel SourceNodeModel { get; set; }

        public int SkinIndex { get; set; }

        public PageLayoutType LayoutType { get; set; }

        public MMLineType LineType { get; set; }

        public string BackColor { get; set; }

        public double TheXAxisSpacingValue { get; set; }

        public double TheYAxisSpacingValue { get; set; }

        public string CreateTime { get; set; }

        public string UploadTime { get; set; }

        public string ModifyTime
        {
            get => _modifyTime;
            set
            {
                if (_modifyTime != value)
                {
                    _modifyTime = value;
                    // Clearing to null or "" sends a null property name; any other new value sends
                    // "ModifyTime".
                    ModifyTimeChanged?.Invoke(this, new PropertyChangedEventArgs(string.IsNullOrEmpty(value) ? null : nameof(ModifyTime)));
                }
            }
        }

        public ModifyPriority ModifyPriority { get; set; }

        public ModifyPriority FileModifyPriority { get; set; }

        /// <summary>
        /// 从数据库载入的时间
        /// </summary>
        public DateTime LoadTime { get; set; }

        public MMUndoManager UndoMG { get; set; }

        /// <summary>
        /// 是否已挂在文件树节点上
        /// </summary>
        public bool treeNodeMap { get; set; }

        public bool IsCloudFile { get; set; }

        public string DeviceCode { get; set; }

        public string CloudHightPriorityModifyTime { get; set; }

        public MapModel ConflictFile { get; set; }

        public string ConflictFileId { get; set; }

        public bool IsConflictFile
        {
            get => _isConflictFile;
            set
            {
                if (_isConflictFile != value)
                {
                    _isConflictFile = value;
                    // The property name depends on ModifyTime, not on the new flag, so with no
                    // modify time listeners get null even when the flag turns true.
                    ConflictStateChanged?.Invoke(this, new PropertyChangedEventArgs(string.IsNullOrEmpty(ModifyTime) ? null : nameof(IsConflictFile)));
                }
            }
        }

        /// <summary>
        /// 本图作为冲突副本时对应的原文件
        /// </summary>
        public MapModel ConflictOriginalFile
        {
            get => _conflictOriginalFile;
            set
            {
                if (_conflictOriginalFile != value)
                {
                    _conflictOriginalFile = value;
                    // Raises ModifyTimeChanged, not ConflictStateChanged, with the name
                    // "ConflictOriginalFile", or null when no modify time is set.
                    ModifyTimeChanged?.Invoke(this, new PropertyChangedEventArgs(string.IsNullOrEmpty(ModifyTime) ? null : nameof(ConflictOriginalFile)));
                }
            }
        }

        /// <summary>
        /// True only for the root folder, whose id is DefaultRootFileID.
        /// </summary>
        public bool IsRootMap => identifier == DefaultRootFileID;

        /// <summary>
        /// 文件树的根文件夹
        /// </summary>
        public MapModel RootFileModel
        {
            get
            {
                // Follows ParentFileModel until none is left and returns that map, or this one if
                // it has no parent; it relies on the parent chain ending.
                var map = this;
                while (map.ParentFileModel != null)
                {
                    map = map.ParentFileModel;
                }
                return map;
            }
        }

        /// <summary>
        /// Builds a new collection from a fresh traversal on each read, so adding to it does not
        /// change the map.
        /// </summary>
        public ObservableCollection<NodeModel> NodeModels => new ObservableCollection<NodeModel>(GetNodeModels());

        /// <summary>
        /// 本图全部节点（由根节点遍历，含概要节点）
        /// </summary>
        public List<NodeModel> GetNodeModels()
        {
            // A null root node gives an empty list.
            return RootNodeModel?.GetAllNodes() ?? new List<NodeModel>();
        }

        /// <summary>
        /// 本图及其全部子文件，先序
        /// </summary>
        public List<MapModel> GetAllMapModel()
        {
            // Pre-order: folder R holding A (which holds A1) and B gives [R, A, A1, B].
            var maps = new List<MapModel> { this };
            foreach (var child in ChildFileModels)
            {
                maps.AddRange(child.GetAllMapModel());
            }
            return maps;
        }

        /// <summary>
        /// 上次打开的导图，找不到时取第一个导图文件
        /// </summary>
        public MapModel FindLastOpenMapOrDefault(string identifier)
        {
            // Both folder types and this map itself are excluded. If no map matches identifier,
            // the first remaining map in pre-order is returned, or null if none remain.
            var maps = GetAllMapModel().Where(p => p.FileType != MMMapType.Folder && p.FileType != MMMapType.MMMapTypeFolder && p != this).ToList();
            return maps.FirstOrDefault(p => p.identifier == identifier) ?? maps.FirstOrDefault();
        }

        public void SetCloudFileInfo(bool isCloudFile)
        {
            // Applies the flag to this map and every file below it.
            foreach (var map in GetAllMapModel())
            {
                map.IsCloudFile = isCloudFile;
            }
        }

        public void SetHighModifyPriority(string modifyTime)
        {
            // Both priorities are set before ModifyTime, so ModifyTimeChanged handlers already see
            // Hight.
            ModifyPriority = ModifyPriority.Hight;
            FileModifyPriority = ModifyPriority.Hight;
            ModifyTime = modifyTime;
        }

        /// <summary>
        /// 拷贝皮肤、布局、线型等样式属性
        /// </summary>
        public void CopyMediumProperties(MapModel map)
        {
            // Copies only style and layout fields; identity, name, tree links, times and nodes
            // stay as they are.
            SkinIndex = map.SkinIndex;
            LayoutType = map.LayoutType;
            LineType = map.LineType;
            BackColor = map.BackColor;
            TheXAxisSpacingValue = map.TheXAxisSpacingValue;
            TheYAxisSpacingValue = map.TheYAxisSpacingValue;
            type = map.type;
            itemType = map.itemType;
            isFreelayout = map.isFreelayout;
        }

        /// <summary>
        /// 按 ChildIds 重建节点的父子引用，并让所有节点指向本图
        /// </summary>
        public void CheckNodeRelation()
        {
            if (RootNodeModel == null)
            {
                return;
            }
            // In this method only the root node and loaded summary nodes get MapModel set. Every
            // node visited gets MapId, and every child gets Parent and ParentId from the node that
            // lists it.
            RootNodeModel.MapModel = this;
            // The node list is taken once, before the loop, so resetting Parent inside it does not
            // change what is visited.
            foreach (var node in GetNodeModels())
            {
                node.MapId = identifier;
                foreach (var child in node.Children)
                {
                    child.Parent = node;
                    child.ParentId = node.identifier;
                }
                foreach (var bracket in node.BracketData.Where(p => p.SubNode != null))
                {
                    bracket.SubNode.MapModel = this;
                }
            }
        }

        /// <summary>
        /// 借用来源图片的图片节点（复制、导入的节点），把图片存为以本节点 id 命名的文件
        /// </summary>
        public void SaveImage()
        {
            foreach (var node in GetAllMapModel().SelectMany(p => p.GetNodeModels()))
            {
                // Skips non-image nodes, nodes with no source image, and nodes that already have
                // their own image file, so running this again copies nothing new.
                if (node.NodeType != MMNodeType.Image || string.IsNullOrEmpty(node.SourceImageID)
                    || !string.IsNullOrEmpty(ImageUtil.GetImageNodeResFile(node.identifier)))
                {
                    continue;
                }
                var source = ImageUtil.GetImageNodeResFile(node.SourceImageID);
                if (!string.IsNullOrEmpty(source))
                {
                    // An existing target is overwritten, and a source id with no image file is
                    // skipped silently.
                    File.Copy(source, ImageUtil.CreateImageResPath(node.identifier), true);
                }
            }
        }

        public string ExportFileName(string extension = "")
        {
            // Falls back to the root node's text when Name is empty; with neither, only the
            // extension is left.
            return ToFileName(string.IsNullOrEmpty(Name) ? RootNodeModel?.Text : Name) + extension;
        }

        internal static string ToFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Trims first, then replaces each invalid character, CR and LF with '_', so the length
            // is kept: " Plan: Q1 " becomes "Plan_ Q1", and null becomes "".
            return new string((name ?? "").Trim().Select(c => invalid.Contains(c) || c == '\r' || c == '\n' ? '_' : c).ToArray());
        }
    }
}
