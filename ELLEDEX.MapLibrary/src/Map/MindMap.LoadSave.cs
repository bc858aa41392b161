using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Business.Undo;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        public async Task LoadData(MapModel mapModel, SkinInfo skin, DatabaseType databaseType = DatabaseType.SelfBuilt,bool isTeacher = false)
        {
            try
            {
                mapModel.CheckNodeRelation();
                string tid = Guid.NewGuid().ToString();
                this.TaskID = tid;
                nodeCount = 0;
                Clear();
                ShowLoading?.Invoke();
                MemoryClear?.BeginInvoke(null, null);


                if (mapModel.RootNodeModel == null)
                {
                    HideLoading?.Invoke();
                    return;
                }

                if (MapModel != null && MapModel.UndoMG != null)
                {
                    MapModel.UndoMG.ReflushUndoState -= UndoMG_ReflushUndoState;
                }

                RecordScrollLocation();
                MindMap.LastRenderRect = Rect.Empty;

                MapModel = mapModel;
                var size = new Size(ScrollView.ViewportWidth + 600, ScrollView.ViewportHeight + MarginWidth);
                this.Width = size.Width;
                this.Height = size.Height;
                initScroll(new Point(0, 0));

                if (databaseType == DatabaseType.SelfBuilt)
                {
                    if(mapModel.UndoMG == null)
                        mapModel.UndoMG = new MMUndoManager();
                    MapModel.UndoMG.ReflushUndoState += UndoMG_ReflushUndoState;
                }

                this.Skin = skin;

                this.DatabaseType = databaseType;

                isRendered = false;


                InitLayoutHelper();
                LoadLayoutData();


                TextOrigin = new Point(20, 20);


                var nodeModels = mapModel.NodeModels;

                var nodems = TextOrigin;


                NodeRender renderRader = NodeRender.GetInstance();


                if (databaseType == DatabaseType.SelfBuilt)
                {
                    LinkNodeManager.GetInstance().ValiateAndRepairNodeLinkForMap(mapModel);
                }
                var r = await LoadNodeData(mapModel.RootNodeModel, true,true);
                if (!tid.Equals(this.TaskID))
                    return;

                if (r == null)
                {
                    Infrastructure.Log.Logger.LogError("node节点为null：可能是节点中的Map与当前打开Map不一致产生的错误！");
                    HideLoading?.Invoke();
                    return;
                }

                ImageLoader.GetInstance().CancelAllTasks();

                RootNode = r;

                Action blockExec = () =>
                {
                    try
                    {

                        RootNode.ValidateSubNodes();


                        setSkinData(skin, SkinChangeMode.Load);

                        if (MapChanged != null)
                            MapChanged(MapModel);

                        Point loc = ConfigHelper.GetPageScrollPos(MapModel.Identifier);
                        if (FocusNodeModel != null)
                        {
                            RootNode.GetNodeByModel(this.FocusNodeModel);
                        }

                        if (IsFlowChart())
                        {
                            LastMousePoint = new Point();
                            FlowChartLayoutHelper.InitAllNodesPosition(RootNode, GetPasteRelativePoint());
                        }

                        if (this.IsLoaded)
                        {
                            if (!tid.Equals(this.TaskID))
                                return;
                            isRendered = true;
                            RenderWithInitPoint(new Point(loc.X, loc.Y));
                        }
                        if (HideLoading != null)
                            HideLoading();

                        if (databaseType == DatabaseType.SelfBuilt)
                        {
                            RefreshUndoBtnState?.Invoke();
                            HidePreview?.Invoke();
                        }
                        else if (databaseType == DatabaseType.TeachingBuilt || databaseType == DatabaseType.TemplateBuilt)
                        {
                            if(!isTeacher)
                                ShowPreview?.Invoke();
                        }
                        if (FocusNodeModel != null)
                        {
                            SelectNode(FocusNodeModel);
                            FocusNodeModel = null;
                        }
                    }
                    catch (Exception e)
                    {
                        SelfBuiltWarehouseDataUpload.MapLoadingFailedDataUpload("加载文件出错", e.ToString());
                        Infrastructure.Log.Logger.LogException("加载文件出错！", e);
                        MessageBox.Show(LanguageHelper.GetValue("LoadFileError"));
                    }
                };

                DataInstanceManager.DataTransactionChangeAction(blockExec);
            }
            catch (Exception e)
            {
                SelfBuiltWarehouseDataUpload.MapLoadingFailedDataUpload("加载画布数据出错", e.ToString());
                Infrastructure.Log.Logger.LogException("加载画布数据出错！", e);
                MessageBox.Show(LanguageHelper.GetValue("LoadFileError"));
            }

            loadNodeImage();
        }

        private void LoadLayoutData()
        {
            if (MapModel.ItemType == MMItemType.FlowChart)
            {
                MapModel.isFreelayout = true;
            }

            setFreeLayoutEnable(MapModel.isFreelayout);


            if (m_isFreeLayout && MapModel.ItemType != MMItemType.FlowChart)
            {
                _layoutHelper = freeLayoutHelper;
            }

            if (FreeLayoutStateChangedEvent != null)
                FreeLayoutStateChangedEvent(m_isFreeLayout);
        }


        private void UndoMG_ReflushUndoState(MMUndoManager mg)
        {
            RefreshUndoBtnState?.Invoke();
        }

        public async Task LoadNewData(MapModel mapModel, SkinInfo skin)
        {
            await LoadData(mapModel, skin, DatabaseType.SelfBuilt, false);
            MindBaseNode newNode = RootNode;
            if (mapModel.ItemType == MMItemType.FlowChart)
            {
                var firstChild = RootNode.ChildNodes.FirstOrDefault();
                if (firstChild == null)
                    return;
                newNode = firstChild;
                FlowChartManager.CurrentNode = newNode;
            }

            CreatedNewNode?.Invoke(newNode);
            SelectNode(newNode);
            ScrollNodeToVisibleRect(newNode, true);
        }

        private bool LoadNodeContentRecursively(MindBaseNode node)
        {
            try
            {
                if (MapModel != node.NodeModel.MapModel)
                    return false;

                if (node is MindNormalNode)
                {
                    (node as MindNormalNode).loadContent();
                }

                bool success = true;
                if (node.ChildNodes.Count > 0)
                {
                    foreach (var childNode in node.ChildNodes)
                    {
                        childNode.Level = node.Level + 1;
                        success = LoadNodeContentRecursively(childNode);
                        if (!success)
                            break;
                    }
                }
                return success;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private MindBaseNode InitNodeData(NodeModel nodeModel, bool shouldAddToMap)
        {
            // read current node
            MindBaseNode newNode;

            if (nodeModel.NodeType == MMNodeType.ImageNode)
            {
                newNode = MindBaseNode.createNodeFromModel(MapModel, nodeModel, this.Skin, DefaultImage, true);
                if (DatabaseType == DatabaseType.SelfBuilt)
                {
                    ((MindImageNode)newNode).UploadImageEvent = (NodeModel NodeModel) =>
                    {
                        UploadImageEvent?.Invoke(NodeModel);
                    };
                }
            }
            else
            {
                newNode = MindBaseNode.createNodeFromModel(MapModel, nodeModel, this.Skin, false);
            }


            if (shouldAddToMap)
            {
                AddNode(newNode, false);
            }
            else
            {
                newNode.Map = this;
            }

            if (newNode.NodeModel != null)
            {
                if (m_isFreeLayout)
                {
                    newNode.RelativePostion = newNode.NodeModel.RelativeLocation;
                }
            }


            shouldAddToMap = !newNode.Folded && shouldAddToMap;


            InitBracket(newNode, shouldAddToMap, false);


            if (nodeModel.Children.Count > 0)
            {
                foreach (var cNodeModel in nodeModel.Children)
                {
                    var newSubNode = InitNodeData(cNodeModel, shouldAddToMap);
                    newNode.ChildNodes.Add(newSubNode);
                    newSubNode.ParentNode = newNode;
                    if (shouldAddToMap)
                        newSubNode.configConnectLine();
                }
            }

            return newNode;
        }

        /// <summary>
        /// 主要用于颜色的改变。
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="shouldAddToMap"></param>
        private void loadChildNode(MindBaseNode parentNode, bool shouldAddToMap)
        {
            var parentModel = parentNode.NodeModel;
            var map = parentNode.Map;
            if (parentModel != null)
            {
                if (parentModel.Children.Any())
                {
                    System.Collections.ObjectModel.ObservableCollection<ELLEDEX.Business.Model.Node.NodeModel> children = parentModel.Children;
                    for (int i = 0; i < children.Count; i++)
                    {
                        ELLEDEX.MapLibrary.Node.MindBaseNode childNode = map.LoadNodeData(children[i], shouldAddToMap);
                        parentNode.AddChildNode(childNode, null, true);
                    }
                }

                InitBracket(parentNode, shouldAddToMap, false);
            }

        }

        //异步加载节点数据

        public async Task<MindBaseNode> LoadNodeData(NodeModel nodeModel, bool shouldAddToMap, bool async)
        {
            MindBaseNode node = InitNodeData(nodeModel, shouldAddToMap);

            if (node.NodeModel.Children.Count > 0 && Skin.isColorMode && Skin.ColorGroup.Count > 0)
            {
                int rootChildNodeCount = node.NodeModel.Children.Where((t) => t.MainNodeColorNumber == 0).Count();

                if (rootChildNodeCount > 1)
                {
                    NodeColorNumberRecursion(node.NodeModel);
                    if (node.ChildNodes.Any(c => c is MindNormalNode))
                        node = InitNodeData(nodeModel, shouldAddToMap);
                    foreach (var nodeChild in node.ChildNodes)
                    {
                        ReloadNode(nodeChild);
                    }
                }
            }

            bool success = true;
            if (async)
            {
                await Task.Run(() =>
                {
                    success = LoadNodeContentRecursively(node);
                });
            }
            else
            {
                success = LoadNodeContentRecursively(node);
            }
            if (!success)
            {
                return null;
            }


            return node;
        }

        /// <summary>
        /// 图片节点加载后，若对直属子节点进行换颜色将不起作用，是因为对直属子节点换颜色时获取的节点是内存中的数据，
        /// 而此时应该是显示的重新构建的图片节点，通过此方法对孙子节点刷新，这样对直属节点进行换颜色才起作用
        /// </summary>
        /// <param name="baseNode"></param>
        private void ReloadNode(MindBaseNode baseNode)
        {
            if (baseNode == null)
                return;
            if (baseNode.ChildNodes.Count > 0)
            {
                foreach (var node in baseNode.ChildNodes)
                {
                    var copyNode = node as MindNormalNode;
                    if (copyNode != null)
                    {
                        copyNode.configColorInfo(SkinChangeMode.UseSkin);
                        ReloadNode(copyNode);
                    }
                    else
                    {
                        var copyImageNode = node as MindImageNode;
                        if (copyImageNode != null)
                        {
                            ReloadNode(copyImageNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 在切换皮肤颜色模式时，根据节点类型初始化nodeModel的MainNodeColorNumber
        /// </summary>
        /// <param name="node"></param>
        private void NodeColorNumberRecursion(NodeModel node)
        {
            if (node.Children.Count > 0)
            {
                for (int i = 0; i < node.Children.Count; i++)
                {
                    if (node.Children[i].NodeType == MMNodeType.TitleNode)
                    {
                        node.Children[i].MainNodeColorNumber = i;
                    }
                    else
                    {
                        node.Children[i].MainNodeColorNumber = node.MainNodeColorNumber;
                    }

                    NodeColorNumberRecursion(node.Children[i]);
                }
            }
        }



        public MindBaseNode LoadNodeData(NodeModel nodeModel, bool shouldAddToMap)
        {
            MindBaseNode node = InitNodeData(nodeModel, shouldAddToMap);

            bool success = LoadNodeContentRecursively(node);


            if (!success)
            {

                return null;
            }

            return node;
        }


        public void SetMapBack(SolidColorBrush backColor)
        {
            string newBackColor = "";
            if (backColor != null)
            {
                newBackColor = Utils.BrushToArgbStr(backColor);
            }


            string oldType = MapModel.BackColor;
            if (oldType == newBackColor)
            {
                return;
            }

            RunUndoTransection(() =>
            {
                SetMapBackUndo(newBackColor, oldType);
            }, true);
        }

        private void SetMapBackUndo(string newBackColor, string oldType, bool bRender = false)
        {
            MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                MapModel.BackColor = newBackColor;

                UpdateBackBrush();


                SaveData();

                MapChanged(MapModel);

                this.ChangeMapModifyTime(ModifyPriority.ModityStyle);
            }, () =>
            {
                MapModel.BackColor = oldType;

                UpdateBackBrush();


                SaveData();
                if (bRender)
                {
                    renderMap(true);
                }

                MapChanged(MapModel);

                this.ChangeMapModifyTime(ModifyPriority.ModityStyle);
            });
        }

        /// <summary>
        /// 获取
        /// </summary>
        /// <returns></returns>
        public Color GetMapBack()
        {
            if (string.IsNullOrEmpty(MapModel.BackColor))
            {
                return Skin.backColor;
            }
            else
            {
                return Utils.ColorFromArgbStr(MapModel.BackColor);
            }
        }

        public SolidColorBrush GetMapBackBrush()
        {
            return backBrush;
        }

        protected void UpdateBackBrush()
        {
            Color c = GetMapBack();

            backBrush = new SolidColorBrush(c);

            RefreshAllLineTextSkin();
        }

        private void RefreshAllLineTextSkin()
        {
            foreach (Visual i in TextLayer.Children)
            {
                LineTextBox v = i as LineTextBox;
                if (v != null)
                {
                    v.UpdateTextBackandSkin(needRefresh: true);
                }
            }

            foreach (Visual i in ConnectorLayer.Children)
            {
                LineTextBox v = i as LineTextBox;
                if (v != null)
                {
                    v.UpdateTextBackandSkin(needRefresh: true);
                }
            }
        }

        private List<string> setSkinData(SkinInfo skin, SkinChangeMode skinChange)
        {
#if DEBUG

            Trace.WriteLine(skinChange);
#endif
            List<string> listColor = null;
            Skin = skin;
            if (skinChange == SkinChangeMode.UseSkin || (skinChange == SkinChangeMode.KeepCus && IsFlowChart()))
            {
                string newMapBack = "";

                string oldMapBack = MapModel.BackColor;
                if (newMapBack != oldMapBack)
                {
                    MapModel.BackColor = newMapBack;

                    listColor = new List<string>();
                    listColor.Add(newMapBack);
                    listColor.Add(oldMapBack);
                }
            }

            UpdateBackBrush();

            SkinChanged?.Invoke();

            return listColor;
        }

        public void ConfigSkinInfo(SkinInfo skin, int skinIndex, MapLayoutType mapLayout, SkinChangeMode skinChange, int nMode)
        {
            if (skin == null)
            {
                Infrastructure.Log.Logger.LogWarn("警告：皮肤数据为 null !");
                return;
            }


            var listColor = setSkinData(skin, skinChange);//MindMap刷新画布皮肤

            MapModel.SkinIndex = skin.ListIndex;


            PageLayoutType oldPageLayoutType = MapModel.LayoutType;
            PageLayoutType newPageLayoutType = 0;

            bool reposition = false;


            if (MapModel.ItemType == MMItemType.FlowChart)
            {
                MapModel.LayoutType = PageLayoutType.Horizontal;
                MapModel.LineType = MMLineType.Beeline;
                _layoutHelper = new FlowChartLayoutHelper();
                newPageLayoutType = PageLayoutType.Horizontal;
            }
            else
            {
                switch (mapLayout)
                {
                    case MapLayoutType.Horizontal:
                        if (MapModel.LayoutType != PageLayoutType.Horizontal || MapModel.LineType != MMLineType.Orthogonal)
                        {
                            reposition = true;
                        }

                        MapModel.LayoutType = PageLayoutType.Horizontal;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.Origin;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.Origin, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                    case MapLayoutType.Tree:
                        if (MapModel.LayoutType != PageLayoutType.Tree)
                        {
                            reposition = true;
                        }

                        MapModel.LayoutType = PageLayoutType.Tree;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.Origin;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.Origin, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                    case MapLayoutType.Vertical:
                        if (MapModel.LayoutType != PageLayoutType.Vertical)
                        {
                            reposition = true;
                        }

                        MapModel.LayoutType = PageLayoutType.Vertical;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.Origin;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.Origin, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                    case MapLayoutType.Bracket:
                        if (MapModel.LayoutType != PageLayoutType.Bracket)
                        {
                            reposition = true;
                        }

                        MapModel.LayoutType = PageLayoutType.Bracket;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.Origin;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.Origin, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                    case MapLayoutType.Fishbone:
                        if (MapModel.LayoutType != PageLayoutType.Fishbone)
                        {
                            reposition = true;
                        }

                        MapModel.LayoutType = PageLayoutType.Fishbone;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.Origin;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.Origin, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                    case MapLayoutType.Flow:
                        if (MapModel.LayoutType != PageLayoutType.Flow)
                        {
                            reposition = true;
                        }
                        MapModel.LayoutType = PageLayoutType.Flow;
                        if (skinChange == SkinChangeMode.UseSkin)
                        {
                            MapModel.LineType = MMLineType.FlowLine;
                            (RootNode as MindNormalNode).SetLineType(MMLineType.FlowLine, true, false, true);
                        }
                        _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
                        newPageLayoutType = MapModel.LayoutType;
                        break;
                }

            }

            if (RootNode == null)
            {
                return;
            }

            if (nMode == 0)
            {
                if (SupportBrackets())
                {
                    InitBracket(RootNode, true, true);
                }
                else
                {
                    RemoveBracket(RootNode);
                }
            }


            var blockExec = new Action(() =>
            {
                RunUndoTransection(() =>
                {
                    if (listColor != null && listColor.Count > 1)
                    {
                        SetMapBackUndo(listColor[0], listColor[1], true);
                    }
                    RootNode.SetSkinInfo(skin, oldPageLayoutType, newPageLayoutType, skinChange);

                    if (skinChange == SkinChangeMode.UseSkin)
                    {
                        if (RootNode is FlowChartNode)
                        {
                            RootNode.SetAllLineColorWithUndo(null, false);
                        }
                        var lineColor = Utils.ColorRgbaToString(skin.lineColor);

                        (RootNode as MindNormalNode).SetLineColor(null, null, true, false, true);
                    }
                    ChangeMapModifyTime(ModifyPriority.ModityStyle);
                }, true);
                Point loc = new Point(0, 0);
                if (reposition == false)
                {
                    var offsetX = ScrollView.HorizontalOffset;
                    var offsetY = ScrollView.VerticalOffset;
                    loc = new Point(offsetX, offsetY);
                    RenderWithInitPoint(loc);
                }
                else
                {
                    RootNode.UpdateDefaultWidth();
                    if (m_isFreeLayout)
                    {
                        RenderWithFocusNode(RootNode);
                    }
                    else
                    {
                        RenderWithRootNodeInCenter();
                    }
                }

                SaveData();

            });

            DataInstanceManager.DataTransactionChangeAction(blockExec);




        }



        public void SetCurrentStyle(StyleType styleType)
        {
            MapModel.type = styleType;
            SaveData();
            renderMap(true);
            this.ChangeMapModifyTime(ModifyPriority.ModityStyle);
        }

        public void SetCurrentStyleWithUndo(StyleType oldStyle, StyleType newStyle, bool needSave)
        {
            var blockExec = new Action(() =>
            {
                MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    MapModel.type = newStyle;
                    if (needSave)
                    {
                        SaveData();
                    }
                    renderMap(true);
                    this.ChangeMapModifyTime(ModifyPriority.ModityStyle);
                }, () =>
                {
                    MapModel.type = oldStyle;
                    if (needSave)
                    {
                        SaveData();
                    }
                    renderMap(true);
                    this.ChangeMapModifyTime(ModifyPriority.ModityStyle);
                });
            });

            DataInstanceManager.DataTransactionChangeAction(blockExec);

        }

        private void ChangeMapModifyTime(ModifyPriority priority, bool bSave = true)
        {
            var newTime = Utils.GetCurrentTimeStamp();
            var tList = new List<MapModel>();
            MapModel.ModifyPriority = priority;
            MapModel.FileModifyPriority = priority;
            MapModel.ModifyTime = newTime;
            tList.Add(MapModel);

            var repository = new MapRepository(DatabaseType);
            var parentPath = repository.UpdateParentPathModifyTime(MapModel);
            tList.AddRange(parentPath);

            if (bSave)
            {
                tList = tList.Distinct(new MapComparer()).ToList();
                repository.SaveToDatabase(tList);

            }



        }

        public MapLayoutType GetMapLayout()
        {
            var mapLayout = MapLayoutType.Horizontal;
            switch (MapModel.LayoutType)
            {
                case PageLayoutType.Tree:
                    mapLayout = MapLayoutType.Tree;
                    break;
                case PageLayoutType.Vertical:
                    mapLayout = MapLayoutType.Vertical;
                    break;
                case PageLayoutType.Horizontal:
                    mapLayout = MapLayoutType.Horizontal;
                    break;
                case PageLayoutType.Bracket:
                    mapLayout = MapLayoutType.Bracket;
                    break;
                case PageLayoutType.Fishbone:
                    mapLayout = MapLayoutType.Fishbone;
                    break;
                case PageLayoutType.Flow:
                    mapLayout = MapLayoutType.Flow;
                    break;
                default:
                    return mapLayout;
            }

            return mapLayout;
        }

        /// <summary>
        /// 编辑状态
        /// </summary>
        /// <returns></returns>
        public bool EditingState()
        {
            return this.CurrentEditNode != null || DraggingNodes != null && DraggingNodes.Count > 0 || (this.CurrentEditNode != null && this.CurrentEditNode.IsEditing);
        }



        public void SaveData()
        {
            var repository = new MapRepository(DatabaseType);
            repository.SaveToDatabase(MapModel);
        }





    }
}
