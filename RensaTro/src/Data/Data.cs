/*
 * Supplies WPF helpers: eased thickness and double animations, a lazily created SkinManager that
 * reads skin colour sets from an embedded plist chosen by map layout and gives each a preview
 * image path, a base class that finds, selects, expands and walks FileTreeNode items in a
 * TreeViewEx, and a CloudData singleton holding a range-checked sync interval and a read-only
 * flag. For skins, GetSkinInfo maps a MapModel's page layout to a MapLayoutType and calls
 * ConfigLayoutType, which reloads the list when the skin file changes. It then picks the entry at
 * the model's SkinIndex. Tree lookups search depth-first by identifier, and ExpandParent walks
 * Parent links upward, saving ancestors it newly expands.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using PList;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.DragNDrop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace RensaTro.Data
{
    /// <summary>
    /// Builds eased animations that share a PowerEase in EaseInOut mode, so motion speeds up and
    /// then slows down symmetrically.
    /// </summary>
    public class AnimationHelper
    {
        /// <summary>
        /// Only the target is set, so the animation starts from the property's current value; the
        /// default target is a Thickness with all four sides zero and the default length is 200 ms.
        /// </summary>
        public static ThicknessAnimation CreateAnimation(Thickness thickness = default(Thickness), double milliseconds = 200)
        {
            return new ThicknessAnimation(thickness, new Duration(TimeSpan.FromMilliseconds(milliseconds)))
            {
                EasingFunction = new PowerEase()
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };
        }

        /// <summary>
        /// Same easing and default 200 ms as the Thickness overload, animating a double from its
        /// current value to toValue.
        /// </summary>
        public static DoubleAnimation CreateAnimation(double toValue, double milliseconds = 200)
        {
            return new DoubleAnimation(toValue, new Duration(TimeSpan.FromMilliseconds(milliseconds)))
            {
                EasingFunction = new PowerEase()
                {
                    EasingMode = EasingMode.EaseInOut
                }
            };
        }
    }


    /// <summary>
    /// Keeps one list of SkinInfo entries for the skin file of the current layout; Source paths on
    /// those entries are filled only by ConfigLayoutType or ConfigProjectLayoutType.
    /// </summary>
    public class SkinManager
    {
        static int[] orderIndex = new int[] { 0, 6, 1, 2, 3, 4, 5, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19 };
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        static SkinManager mg = null;
        /// <summary>
        /// Replaced as a whole by LoadData and by both Config methods; its order matches the
        /// entries in the plist file.
        /// </summary>
        public List<SkinInfo> SkinInfos;
        /// <summary>
        /// Decides which skin file LoadData reads; starting as Classical means the first load reads
        /// VerticalSkin_1_0.xml.
        /// </summary>
        MapLayoutType _currentMapLayout = MapLayoutType.Classical;
        /// <summary>
        /// The first call creates the manager and loads skins for the Classical layout; later calls
        /// return that same object without reloading.
        /// </summary>
        public static SkinManager GetInstance()
        {
            if (mg == null)
            {
                mg = new SkinManager();
                mg.LoadData();
            }
            return mg;
        }
        /// <summary>
        /// Rebuilds SkinInfos from the file for _currentMapLayout, discarding any Source paths set
        /// earlier.
        /// </summary>
        public void LoadData()
        {
            SkinInfos = GetSkinModelFromXml(GetSkinFileName(_currentMapLayout));
        }

        /// <summary>
        /// FishBone and FishBoneLeft share one file, Classical reads the vertical file, and every
        /// other layout, Logic and LeftLogic included, reads ClassicalSkin_1_0.xml.
        /// </summary>
        private static string GetSkinFileName(MapLayoutType layoutType)
        {
            string fileName = "";
            if (layoutType == MapLayoutType.Classical)
                fileName = "VerticalSkin_1_0.xml";
            else if (layoutType == MapLayoutType.FishBone)
                fileName = "FishBoneSkin_1_0.xml";
            else if (layoutType == MapLayoutType.FishBoneLeft)
                fileName = "FishBoneSkin_1_0.xml";
            else
                fileName = "ClassicalSkin_1_0.xml";
            return fileName;
        }

        /// <summary>
        /// The argument is a resource file name, not XML text; the plist root must be an array of
        /// dictionaries, one per skin.
        /// </summary>
        public List<SkinInfo> GetSkinModelFromXml(string xml)
        {
            // Manifest resource names are the default namespace plus the folder path with dots.
            // For example "ClassicalSkin_1_0.xml" becomes
            // "RensaTro.Resource.Skin.ClassicalSkin_1_0.xml".
            string prefix = "RensaTro.";
            string skinPath = "Resource.Skin.";
            string path = prefix + skinPath + xml;
            // The stream comes from the assembly running this code, so the skin file must be
            // embedded in it under the built name.
            var Skins = PListRoot.Load(Assembly.GetExecutingAssembly().GetManifestResourceStream($"{path}"));
            List<SkinInfo> lstSkin = new List<SkinInfo>();
            // Counts entries so each skin records its position in the file.
            var index = 0;
            foreach (PListDict item in (PListArray)Skins.Root)
            {
                SkinInfo skin = new SkinInfo();

                // Every colour key goes through ColorHx16toRGB, so a malformed or empty value
                // becomes opaque black instead of stopping the load.
                string strHxColor = (PListString)item["back_color"];
                int lineType = 0;
                skin.backColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["root_node_back"];
                skin.rootNodeBackColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["root_node_border"];
                skin.rootNodeBorderColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["root_node_text"];
                skin.rootNodeTextColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["main_node_back"];
                skin.mainNodeBackColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["main_node_border"];
                skin.mainNodeBorderColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["main_node_text"];
                skin.mainNodeTextColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["normal_node_back"];
                skin.normalNodeBackColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["normal_node_border"];
                skin.normalNodeBorderColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["normal_node_text"];
                skin.normalNodeTextColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["line_color"];
                skin.lineColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["bracket_color"];
                skin.bracketColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["bracket_node_back"];
                skin.bracketNodeBackColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["bracket_node_border"];
                skin.bracketNodeBorderColor = ColorHx16toRGB(strHxColor);
                strHxColor = (PListString)item["connector_color"];
                skin.connectorLineColor = ColorHx16toRGB(strHxColor);
                // Bracket text has no key of its own and copies the normal node text colour,
                // except for the entry at position 17 (the eighteenth), which copies the root node
                // text colour.
                skin.bracketNodeTextColor = skin.normalNodeTextColor;
                if (index == 17)
                {
                    skin.bracketNodeTextColor = skin.rootNodeTextColor;
                }

                PListArray bracket_type = (PListArray)item["bracket_type"];
                int bType;
                // Entry 0 of bracket_type feeds the classic bracket type and entry 1 the other; a
                // value that is not an integer leaves 0, because TryParse writes 0 on failure.
                Int32.TryParse((PListString)bracket_type[0], out bType);
                skin.classicBracketType = bType;
                Int32.TryParse((PListString)bracket_type[1], out bType);
                skin.bracketType = bType;

                //rootNodelineType
                PListArray node_line_type = (PListArray)item["root_node_line_type"];
                // Same two-slot layout as bracket_type: slot 0 for the classic root line type,
                // slot 1 for rootNodelineType, with 0 on parse failure.
                Int32.TryParse((PListString)node_line_type[0], out lineType);
                skin.classicRootLineType = lineType;
                Int32.TryParse((PListString)node_line_type[1], out lineType);
                skin.rootNodelineType = lineType;

                lstSkin.Add(skin);
                // ListIndex equals the list position, so the first skin has 0 and the last has
                // Count - 1; the lookups by index depend on this.
                skin.ListIndex = index;
                index++;
            }
            return lstSkin;
        }

        /// <summary>
        /// Aligns the shared manager with the model's layout first, which may reload SkinInfos from
        /// another file, then selects by SkinIndex.
        /// </summary>
        public static SkinInfo GetSkinInfo(MapModel mapModel)
        {
            SkinManager mgr = GetInstance();
            MapLayoutType layoutType = mgr.GetMapLayoutType(mapModel);
            mgr.ConfigLayoutType(layoutType);
            int nSkinIndex = mapModel.SkinIndex;
            List<SkinInfo> lstSkins = mgr.SkinInfos;
            // Because ListIndex matches position, an in-range index always finds its entry; for
            // example, SkinIndex 3 in a 20-skin list returns the fourth skin.
            if (nSkinIndex < lstSkins.Count && nSkinIndex >= 0)
            {
                foreach (var item in lstSkins)
                {
                    if (item.ListIndex == nSkinIndex)
                    {
                        return item;
                    }
                }
            }
            // Out-of-range or negative indexes fall back to the first skin; an empty list makes
            // this indexer throw.
            return lstSkins[0];
        }

        /// <summary>
        /// The skin at that position in the list loaded for the current layout, else the first.
        /// </summary>
        public SkinInfo GetSkinAccordingToIndex(int skinIndex)
        {
            // Matches on ListIndex rather than indexing the list, with the same fallback to the
            // first entry for any index not found.
            foreach (var item in SkinInfos)
            {
                if (item.ListIndex == skinIndex)
                {
                    return item;
                }
            }
            return SkinInfos[0];
        }

        /// <summary>
        /// Reads a string whose first character is skipped and whose next eight characters are hex
        /// pairs in alpha, red, green, blue order.
        /// </summary>
        public Color ColorHx16toRGB(string strHxColor)
        {
            try
            {
                // An empty string gives opaque black; a null string throws on Length and ends in
                // the catch, with the same result.
                if (strHxColor.Length == 0)
                {
                    return Color.FromArgb(255, 0, 0, 0);
                }

                // Example: "#FF336699" gives A=255, R=0x33=51, G=0x66=102, B=0x99=153; strings
                // under nine characters make Substring throw and fall into the catch.
                return Color.FromArgb(
                    byte.Parse(strHxColor.Substring(1, 2), NumberStyles.AllowHexSpecifier),
                    byte.Parse(strHxColor.Substring(3, 2), NumberStyles.AllowHexSpecifier),
                    byte.Parse(strHxColor.Substring(5, 2), NumberStyles.AllowHexSpecifier),
                    byte.Parse(strHxColor.Substring(7, 2), NumberStyles.AllowHexSpecifier));
            }
            catch
            {
                // Any parse failure, including non-hex characters, gives opaque black rather than
                // an exception.
                return Color.FromArgb(255, 0, 0, 0);
            }
        }
        /// <summary>
        /// Turns the layout into a preview tab number from 1 to 5, switches the loaded skin file if
        /// needed, then stamps every skin with its preview image path.
        /// </summary>
        public void ConfigLayoutType(MapLayoutType layoutType)
        {
            int skinLayoutTabIndex = 0;
            switch (layoutType)
            {
                case MapLayoutType.Logic:
                    skinLayoutTabIndex = 1;
                    break;
                case MapLayoutType.LeftLogic:
                    skinLayoutTabIndex = 2;
                    break;
                case MapLayoutType.Classical:
                    skinLayoutTabIndex = 3;
                    break;
                case MapLayoutType.FishBone:
                    skinLayoutTabIndex = 4;
                    break;
                case MapLayoutType.FishBoneLeft:
                    skinLayoutTabIndex = 5;
                    break;
                default:
                    skinLayoutTabIndex = 0;
                    break;
            }

            // Layouts without a tab number return here, leaving both the current layout and the
            // list unchanged.
            if (skinLayoutTabIndex <= 0)
                return; // 此处用于设置皮肤的预览图

            int index = 0;
            // The list is reloaded only when the new layout reads another skin file. Between layouts
            // of one file the loaded list is kept and only its preview paths are rewritten.
            if (layoutType != _currentMapLayout)
            {
                if (GetSkinFileName(_currentMapLayout) != GetSkinFileName(layoutType))
                {
                    _currentMapLayout = layoutType;
                    LoadData();
                }
                else
                {
                    _currentMapLayout = layoutType;
                }
            }
            // The new list holds the same SkinInfo objects, so the Source set here is also seen
            // through any reference handed out earlier.
            List<SkinInfo> skinInfos = new List<SkinInfo>();
            foreach (SkinInfo sInfo in SkinInfos)
            {
                index++;
                // The image number is 1-based: under Classical (tab 3), the first skin gets
                // skin_tab3_preview_1.png and the tenth gets skin_tab3_preview_10.png.
                string source = $"/RensaTro;component/Resource/Img/Skin/Layout{skinLayoutTabIndex}/skin_tab{skinLayoutTabIndex}_preview_{index}.png";
                sInfo.Source = source;
                skinInfos.Add(sInfo);
            }
            SkinInfos = skinInfos;
        }

        /// <summary>
        /// Works like ConfigLayoutType but never returns early and writes paths under the SkinTab
        /// folders with the new_tab file pattern.
        /// </summary>
        public void ConfigProjectLayoutType(MapLayoutType layoutType)
        {
            int skinLayoutTabIndex = 0;
            switch (layoutType)
            {
                case MapLayoutType.Logic:
                    skinLayoutTabIndex = 1;
                    break;
                case MapLayoutType.LeftLogic:
                    skinLayoutTabIndex = 2;
                    break;
                case MapLayoutType.Classical:
                    skinLayoutTabIndex = 3;
                    break;
                case MapLayoutType.FishBone:
                    skinLayoutTabIndex = 4;
                    break;
                // FishBoneLeft has no case here, so it takes tab 1 images, while the file switch
                // below still loads the fish-bone skin file for it.
                default:
                    skinLayoutTabIndex = 1;
                    break;
            }

            int index = 0;
            if (layoutType != _currentMapLayout)
            {
                if (GetSkinFileName(_currentMapLayout) != GetSkinFileName(layoutType))
                {
                    _currentMapLayout = layoutType;
                    LoadData();
                }
                else
                {
                    _currentMapLayout = layoutType;
                }
            }
            List<SkinInfo> skinInfos = new List<SkinInfo>();
            foreach (SkinInfo sInfo in SkinInfos)
            {
                index++;
                // Example: Logic (tab 1) gives the third skin
                // /RensaTro;component/Resource/Img/Skin/SkinTab1/new_tab1_skin_3.png.
                string source = $"/RensaTro;component/Resource/Img/Skin/SkinTab{skinLayoutTabIndex}/new_tab{skinLayoutTabIndex}_skin_{index}.png";
                sInfo.Source = source;
                skinInfos.Add(sInfo);
            }
            SkinInfos = skinInfos;
        }

        /// <summary>
        /// Page layouts without a matching case map to Classical.
        /// </summary>
        public MapLayoutType GetMapLayoutType(MapModel mapModel)
        {
            MapLayoutType map_layout_type = MapLayoutType.Classical;
            switch (mapModel.LayoutType)
            {
                case PageLayoutType.Classical:
                    map_layout_type = MapLayoutType.Classical;
                    break;
                case PageLayoutType.LeftLogic:
                    map_layout_type = MapLayoutType.LeftLogic;
                    break;
                case PageLayoutType.Logic:
                    map_layout_type = MapLayoutType.Logic;
                    break;
                case PageLayoutType.FishBone:
                    map_layout_type = MapLayoutType.FishBone;
                    break;
                case PageLayoutType.FishBoneLeft:
                    map_layout_type = MapLayoutType.FishBoneLeft;
                    break;
            }
            return map_layout_type;
        }
    }


    /// <summary>
    /// 管理Tree的加载显示等
    /// </summary>
    public class BaseTreeNodeMgr
    {
        /// <summary>
        /// Image slot numbers for plain, folder and clicked nodes, kept as public fields that
        /// callers may change.
        /// </summary>
        public int NormalTreeViewNodeImageIndex = 0;
        public int FolderTreeViewNodeImageIndex = 1;
        public int NormalTreeViewNodeClickImageIndex = 2;

        /// <summary>
        /// 绑定的tree
        /// </summary>
        public TreeViewEx TargetTreeView { get; private set; }

        /// <summary>
        /// Protected, so only subclasses bind a manager to a tree; every lookup below reads this
        /// tree's items.
        /// </summary>
        protected BaseTreeNodeMgr(TreeViewEx treeViewEx)
        {
            TargetTreeView = treeViewEx;
        }

        /// <summary>
        /// 清楚TreeView
        /// </summary>
        public void Clear()
        {
            // Detaches the data source, which empties the visible tree without touching the
            // MapModel objects.
            TargetTreeView.ItemsSource = null;
        }
        #region private

        /// <summary>
        /// Returns null for a null model so callers can pass the result straight into
        /// AddNodeToNodeTree, which ignores a null node.
        /// </summary>
        protected FileTreeNode CreateNewNode(MapModel mapModel)
        {
            if (mapModel == null)
            {
                return null;
            }
            FileTreeNode node = new FileTreeNode(mapModel);
            return node;
        }

        /// <summary>
        /// 逐层添加子节点
        /// </summary>
        /// <param name="parentNode">父节点</param>
        /// <param name="node">当前mapModel的项</param>
        /// <param name="index">插入位置，-1则为追加</param>
        protected void AddNodeToNodeTree(FileTreeNode parentNode, MapModel mapModel, FileTreeNode node, int index = -1)
        {
            // Any missing argument makes the call do nothing.
            if (TargetTreeView == null || mapModel == null || node == null || parentNode == null)
                return;

            // Only models that have a parent file are attached, so a top-level model is never
            // added to a parent here.
            if (mapModel.ParentFileModel != null)
            {
                string id = mapModel.ParentFileModel.Identifier;
                if (parentNode == null)
                    return;
                node.Parent = parentNode;
                // A negative index appends; otherwise Insert is used, which throws if the index is
                // greater than the child count.
                if (index < 0)
                    parentNode.Children.Add(node);
                else
                    parentNode.Children.Insert(index, node);
            }

        }
        #endregion

        /// <summary>
        /// 更新节点tree
        /// </summary>
        /// <param name="mapModel"></param>
        public void UpdateNodeText(MapModel mapModel)
        {
            // A model that is not in the tree is ignored; otherwise only the node's display name
            // changes.
            FileTreeNode treeNode = GetTreeNode(mapModel.Identifier);
            if (treeNode == null)
            {
                return;
            }
            treeNode.Name = mapModel.Name;
        }

        /// <summary>
        /// 根据ID返回对应的MapModel
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public MapModel GetMapModel(string id)
        {
            FileTreeNode node = GetTreeNode(id);
            if (node != null)
            {
                return node.MapModel;
            }
            return null;
        }

        /// <summary>
        /// 根据节点返回对应的MapModel
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public MapModel GetMapModel(FileTreeNode node)
        {
            if (node == null)
            {
                return null;
            }
            if (node.MapModel != null)
            {
                return node.MapModel;
            }
            return null;
        }

        /// <summary>
        /// 根据ID返回对应TreeNode
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public FileTreeNode GetTreeNode(string id)
        {
            // Null or empty ids return null at once without walking the tree.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // Searches each top-level item's subtree in turn, so the first match in pre-order wins
            // when ids repeat.
            foreach (FileTreeNode item in TargetTreeView.Items)
            {
                var result = GetTreeNode(item, id);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// 返回当前选择的节点
        /// </summary>
        /// <returns></returns>
        public List<FileTreeNode> GetCurrSelectNode()
        {
            List<FileTreeNode> selectedNodes = new List<FileTreeNode>();
            // Items of other types in the selection are skipped.
            foreach (var node in TargetTreeView.SelectedItems)
            {
                if (node is FileTreeNode)
                {
                    selectedNodes.Add(node as FileTreeNode);
                }
            }
            return selectedNodes;
        }

        /// <summary>
        /// 取得所有map
        /// </summary>
        /// <returns></returns>
        public List<MapModel> GetAllMapModels()
        {
            List<MapModel> maps = new List<MapModel>();
            // Invoke runs the walk on the UI thread and waits for it, so the list is complete on
            // return even when called from another thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (FileTreeNode item in TargetTreeView.Items)
                {
                    maps.AddRange(GetAllMapModels(item));
                }
            });
            return maps;
        }

        /// <summary>
        /// 递归查找目标node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private FileTreeNode GetTreeNode(FileTreeNode node, string id)
        {
            // Ordinal, case-sensitive comparison; every visited node must have a MapModel.
            if (node.MapModel.Identifier.Equals(id))
            {
                return node;
            }
            foreach (var item in node.Children)
            {
                var searchResult = GetTreeNode(item, id);//递归剩处理子节点
                if (searchResult != null)
                    return searchResult;
            }
            return null;
        }

        /// <summary>
        /// 所有的mapmodel
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        private List<MapModel> GetAllMapModels(FileTreeNode node)
        {
            List<MapModel> maps = new List<MapModel>();
            // Pre-order: a root A with children B (which has child C) and D yields A, B, C, D.
            maps.Add(node.MapModel);
            foreach (var item in node.Children)
            {
                maps.AddRange(GetAllMapModels(item));
            }
            return maps;
        }

        /// <summary>
        /// 设置颜色
        /// </summary>
        /// <param name="items"></param>
        /// <param name="color"></param>
        public void SetTreeViewColor(ObservableCollection<FileTreeNode> items, Color color)
        {
            foreach (var item in items)
            {
                if (item != null)
                {

                    // Each non-null node and all of its descendants get FontColor reset to their
                    // own DefaultFontColor.
                    item.FontColor = item.DefaultFontColor;
                    ObservableCollection<FileTreeNode> children = item.Children;
                    this.SetTreeViewColor(children, color);

                }
            }
        }

        /// <summary>
        /// 根据map列表设置当前选中项，用于粘贴等
        /// </summary>
        /// <param name="maps"></param>
        public void SetSelectNodes(List<MapModel> maps)
        {
            if (maps == null || maps.Count <= 0)
                return;
            List<FileTreeNode> nodes = new List<FileTreeNode>();

            // Models not found in the tree are skipped; if none are found the current selection
            // stays as it is.
            foreach (var item in maps)
            {
                var node = GetTreeNode(item.identifier);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            if (nodes.Count > 0)
            {
                SelectNodes(nodes);
            }
        }
        public TreeNodeBase SetSelectNode(string mapId, string lastOpenID = null)
        {
            if (string.IsNullOrEmpty(mapId) && string.IsNullOrEmpty(lastOpenID))
            {
                return null;
            }
            // The second id is tried only when the first finds nothing; if neither matches, null
            // is returned and no ancestors are expanded.
            FileTreeNode node = GetTreeNode(mapId);
            if (node == null)
                node = GetTreeNode(lastOpenID);
            var list = new List<FileTreeNode>();
            list.Add(node);
            SelectNodes(list);
            if (node != null)
            {
                ExpandParent(node);
            }
            return node;
        }

        /// <summary>
        /// 设置选中节点
        /// </summary>
        /// <param name="nodes"></param>
        void SelectNodes(List<FileTreeNode> nodes)
        {
            // After selecting, every node's font colour is reset through SetTreeViewColor over all
            // top-level items.
            TargetTreeView.SelectItems(nodes);

            // The top-level items are copied into an ObservableCollection because SetTreeViewColor
            // takes that type.
            ObservableCollection<FileTreeNode> nodeSource = new ObservableCollection<FileTreeNode>();
            foreach (var item in TargetTreeView.Items)
            {
                nodeSource.Add(item as FileTreeNode);
            }
            SetTreeViewColor(nodeSource, Colors.Black);
            foreach (var item in TargetTreeView.SelectedItems)
            {
            }
        }

        /// <summary>
        /// 扩开树结构上面的所有节点
        /// </summary>
        /// <param name="node"></param>
        public void ExpandParent(FileTreeNode node)
        {
            // Runs the climb inside DataInstanceManager.DataTransactionChangeAction; the recursive
            // call below starts a nested action for each higher ancestor.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (node.Parent != null)
                {
                    FileTreeNode p = node.Parent;
                    // May be null when the tree has no container for that ancestor yet, in which
                    // case only the model-side state is expanded.
                    var tree = TargetTreeView.GetTreeViewItemFor(p);
                    // A save happens only when the stored Expanded flag changes from false, so
                    // ancestors already expanded cause no database write.
                    if (p.MapModel.Expanded == false)
                    {
                        p.SetExpand(true);
                        new MapRepository().SaveToDatabase(p.MapModel);
                    }
                    else
                    {
                        p.SetExpand(true);
                    }
                    if (tree != null)
                    {
                        tree.IsExpanded = true;
                    }
                    // Climbing stops at a top-level node, whose Parent is null.
                    ExpandParent(p);
                }
            });
        }
        public bool IsFolderNode(FileTreeNode node)
        {
            MapModel map = GetMapModel(node);
            if (map == null)
            {
                return false;
            }
            // True only for FolderMap; a null node or a node without a model counts as not a
            // folder.
            if (map.FileType == MMMapType.FolderMap)
            {
                return true;
            }
            return false;
        }
        public bool CanDrag(FileTreeNode dragNode, FileTreeNode targetNode)
        {
            // A node cannot be dropped onto itself.
            if (dragNode == targetNode)
            {
                return false;
            }
            // Dropping onto a descendant is refused: with A over B over C, dragging A onto C
            // returns false, while dragging C onto A is allowed.
            if (isContains(dragNode, targetNode))
            {
                return false;
            }
            return true;
        }
        private bool isContains(FileTreeNode dragNode, FileTreeNode targetNode)
        {
            // Checks direct children first, then recurses depth-first into each child.
            if (dragNode.Children.Contains(targetNode))
            {
                return true;
            }
            foreach (FileTreeNode item in dragNode.Children)
            {
                if (isContains(item, targetNode))
                {
                    return true;
                }
            }
            return false;
        }

        protected bool IsContainMapModel(string id)
        {
            // Presence means a node with that identifier exists anywhere in the tree.
            return GetMapModel(id) != null;
        }

        protected bool IsContainMapModel(MapModel model)
        {
            if (model == null)
            {
                return false;
            }
            return IsContainMapModel(model.Identifier);
        }
    }


    /// <summary>
    ///云数据实体类
    /// </summary>
    public class CloudData : INotifyPropertyChanged
    {
        /// <summary>
        /// Created lazily by ShareInstance and shared by every caller.
        /// </summary>
        private static CloudData _instance;

        public static CloudData ShareInstance()
        {
            if (_instance == null)
            {
                _instance = new CloudData();
            }
            return _instance;
        }

        /// <summary>
        /// 属性变更通知
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Only IsReadOnly raises this event.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public const int DefaultTimeInterval = 1;

        /// <summary>
        /// Starts at the default of 1 until CloudSyncTimeInitial or a setter changes it.
        /// </summary>
        private int _CloudTimeInterval = DefaultTimeInterval;
        /// <summary>
        /// 云同步的时间间隔
        /// </summary>
        public int CloudTimeInterval
        {
            get { return _CloudTimeInterval; }
            set
            {
                // Values outside the accepted range are ignored and the previous interval stays.
                if (CheckTimeLegal(value))
                {
                    _CloudTimeInterval = value;
                }
            }
        }


        /// <summary>
        /// An unparsable configured value resets the interval to 1; an empty setting picks 3 for
        /// the ShareEmail user and 1 for everyone else.
        /// </summary>
        public void CloudSyncTimeInitial()
        {
            string interval = ELLEDEX.Infrastructure.ConfigHelper.GetAutoSyncInterval();

            if (!string.IsNullOrEmpty(interval))
            {
                // A parsed but out-of-range value such as 0 or -5 is rejected by the setter, so
                // the earlier interval stays.
                if (int.TryParse(interval, out int i))
                {
                    CloudTimeInterval = i;
                }
                else
                {
                    CloudTimeInterval = DefaultTimeInterval;
                }
            }
            else
            {
                if (User.Instance.Email == User.ShareEmail)
                {
                    CloudTimeInterval = 3;
                }
                else
                {
                    CloudTimeInterval = DefaultTimeInterval;
                }
            }
        }

        private bool CheckTimeLegal(int time)
        {
            // Both bounds are exclusive, so 1 through 2147482 are accepted and 0 and 2147483 are
            // not.
            if (time > 0 && time < 2147483)
                return true;
            return false;
        }
        /// <summary>
        /// 置只读
        /// </summary>
        private bool _IsReadOnly = false;
        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
            set
            {
                // Change notification fires only when the value actually changes, so setting the
                // same value again raises nothing.
                if (_IsReadOnly != value)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }
    }


}
