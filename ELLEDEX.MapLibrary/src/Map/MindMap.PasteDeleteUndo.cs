/*
 * Handles pasting, deleting, undo and redo, plus several map-level helpers for the mind map
 * control. Paste and delete both run inside RunUndoTransection, which wraps the caller's work in
 * paired do/undo actions that open and close a data transaction and call renderMap, so each edit
 * and its reversal are registered with MapModel.UndoMG as one transaction. Paste keeps only the
 * tops of the pasted subtrees, copies them, attaches the copies under the target and registers
 * add/remove pairs. Delete walks each selected node's ancestors, so only the topmost deleted nodes
 * register remove/restore pairs. The rest forwards IME events to the active editor, makes
 * snapshots through MapScreenShot, and drives the start, move and end of a bracket rectangle
 * resize through the shared CurrentDragBracket field.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant;
using ELLEDEX.Constant.Enums;
using ELLEDEX.DAL;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Manager;
using ELLEDEX.IncidentReporting;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.PrintScreenshot;
using ELLEDEX.Mind.FormulaLib.Controls;
using MM.UI.Commons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        /// <summary>
        /// 粘贴节点
        /// </summary>
        /// <param name="targetNode">粘贴的位置要挂在这个节点</param>
        public void PasteNode(MindBaseNode targetNode)
        {
            // The count check runs first, so a paste that would push the map past the node limit
            // opens the page and stops without touching the target.
            if (PasteNodeDisplayVip())
            {
                ShowVIPPage?.Invoke(VIPFunctionIDs.PasteNode, true);
                return;
            }
            // When the target has a parent, the paste point is set 50 units right of and below the
            // target's relative position. GetPasteRelativePoint later reads LastMousePoint to
            // place flowchart pastes.
            if (targetNode is not null && targetNode.ParentNode is not null)
            {
                if (targetNode.RelativePostion != null)
                {
                    LastMousePoint = (Point)targetNode.RelativePostion;
                    LastMousePoint = new(LastMousePoint.X + 50, LastMousePoint.Y + 50);
                }
            }

            // In a flowchart every paste goes to the root, whatever node was passed in.
            if (IsFlowChart())
            {
                targetNode = RootNode;
            }

            // Callout nodes cannot take pasted children, so the paste ends with a warning.
            if (targetNode.NodeModel.NodeType == MMNodeType.Callout)
            {
                ShowWarning(LanguageHelper.GetValue("OperationFail"), LanguageHelper.GetValue("CanNotPasteNode"));
                return;
            }
            //优先粘贴截图板中截图
            if (PasteSystemClipBoradImage(targetNode))
            {
                return;
            }

            // The in-app paste board supplies the node models only when no clipboard image was
            // pasted.
            var nodeModels = PasteBoard.DefaultPasteBoard().pasteNodeModels;
            PasteNodeModels(nodeModels, targetNode);
        }

        /// <summary>
        /// Copies the given models under targetNode as one undoable step. A null list does nothing,
        /// and an empty list opens no transaction.
        /// </summary>
        private void PasteNodeModels(List<Business.Model.Node.NodeModel> nodeModels, MindBaseNode targetNode)
        {
            if (nodeModels == null)
            {
                return;
            }
            List<Business.Model.Node.NodeModel> enableCopyModels = new List<Business.Model.Node.NodeModel>();

            if (nodeModels.Count > 0)
            {
                Business.Repository.DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    // needRefreshMap is false here because RunUndoTransection below calls
                    // renderMap itself.
                    targetNode.UnfoldSelf(needRefreshMap: false);


                    RunUndoTransection(() =>
                    {
                        foreach (var nodeModel in nodeModels)
                        {
                            // A model whose ancestor is also in the list is skipped, because it is
                            // copied as part of that ancestor's subtree. For a list [A, B] where B
                            // is A's grandchild, only A is kept and B arrives through A.
                            bool hasParentInfoChild = false;
                            Business.Model.Node.NodeModel? nodeParent = nodeModel.Parent;
                            while (nodeParent != null)
                            {
                                if (nodeModels.Contains(nodeParent))
                                {
                                    hasParentInfoChild = true;
                                    break;
                                }
                                nodeParent = nodeParent.Parent;
                            }
                            if (!hasParentInfoChild)
                            {
                                // Kept models are pointed at this map before the copy.
                                nodeModel.MapModel = MapModel;
                                enableCopyModels.Add(nodeModel);
                            }
                        }
                        NodeRepository repository = new NodeRepository(this.DatabaseType);
                        // CopyNodeModelsWithoutSave fills copyIDDict through ref, and the
                        // dictionary is later passed to PasteBracketModel together with the
                        // original models.
                        Dictionary<string, string> copyIDDict = new Dictionary<string, string>();
                        List<Business.Model.Node.NodeModel> newNodeModels = repository.CopyNodeModelsWithoutSave(enableCopyModels, ref copyIDDict);
                        bool isFlowchart = IsFlowChart();
                        List<Business.Model.Node.NodeModel> flatNodeModels = new List<Business.Model.Node.NodeModel>();
                        // A flowchart paste flattens each copied subtree into one list, so every
                        // node, not only the subtree top, is pasted on its own.
                        if (isFlowchart)
                        {
                            //流程图代码特殊处理
                            foreach (var item in newNodeModels)
                            {
                                var itemFlats = item.GetAllNodes();
                                flatNodeModels.AddRange(itemFlats);
                            }
                        }
                        else
                        {
                            flatNodeModels.AddRange(newNodeModels);
                        }
                        List<MindBaseNode> newNodes = new();
                        foreach (var nodeModel in flatNodeModels)
                        {
                            if (isFlowchart)
                            {
                                // Clearing child ids and children stops the flattened nodes from
                                // bringing their subtrees along a second time. In the tree case,
                                // only the subtree tops get their branch positions initialised.
                                nodeModel.ChildIds = new();
                                nodeModel.Children = new();
                            }
                            else
                            {
                                nodeModel.InitBranchRelativePosition();
                            }
                            //修改节点类型，考虑子节点也要
                            if ((int)nodeModel.NodeType < (int)MMNodeType.Callout)
                            {
                                // For any type whose enum value is below Callout, the new type is
                                // the target's value plus one, capped at Common. Under a Common
                                // target, for example, the result stays Common. Types at or above
                                // Callout keep their own type, and the same rule applies to every
                                // flattened child.
                                nodeModel.NodeType = (MMNodeType)Math.Min((int)targetNode.NodeModel.NodeType + 1, (int)MMNodeType.Common);
                            }

                            // The target is looked up again by identifier in the live tree, and
                            // PasteModel on that node returns the control for the model.
                            MindBaseNode newNode = RootNode.GetNodeFromNodeTree(targetNode.NodeModel.Identifier).PasteModel(nodeModel);
                            newNodes.Add(newNode);
                        }
                        if (isFlowchart)
                        {
                            // Flowchart nodes are placed from GetPasteRelativePoint, which also
                            // moves LastMousePoint on by 50,50 for the next paste.
                            FlowChartLayoutHelper.InitNodesPosition(newNodes, GetPasteRelativePoint());
                        }
                        foreach (MindBaseNode? newNode in newNodes)
                        {
                            if (newNode != null)
                            {
                                MindBaseNode node = newNode;
                                // Each new control gets an add/delete pair, so undo removes it and
                                // redo adds it back. node is a per-iteration local captured by
                                // both lambdas and passed by ref.
                                MapModel.UndoMG.RunAndRegisterUndoAction(
                                    () =>
                                    {
                                        AddNodeControl(ref node, null);
                                    },
                                    () =>
                                    {
                                        DeleteNode(ref node);
                                    });
                            }
                        }
                        //粘贴括弧
                        var bracketModels = PasteBoard.DefaultPasteBoard().pasteBacketModels;
                        // Brackets are pasted last, after all node controls exist, using the id
                        // map from the node copy.
                        PasteBracketModel(bracketModels, nodeModels, targetNode, copyIDDict);
                    }, true, true);
                    return;
                });
            }
        }

        /// <summary>
        /// 粘贴会员判断
        /// </summary>
        public bool PasteNodeDisplayVip()
        {
            // 获取粘贴节点数
            var nodeModels = PasteBoard.DefaultPasteBoard().pasteNodeModels;
            // pasteNodeSum collects the top-level model count, then GetPasteNodeCount adds every
            // descendant. Two models with three descendants in total give 5, for example.
            if (nodeModels.Count > 0)
            {
                pasteNodeSum += nodeModels.Count;
                foreach (var item in nodeModels)
                {
                    GetPasteNodeCount(item);
                }
            }

            // 计算总节点数
            int allCount = RootNode.GetAllNodes(false).Count + pasteNodeSum;
            // The field only carries the count between this method and GetPasteNodeCount, so it is
            // reset before the next check.
            pasteNodeSum = 0;

            // 判断是否满足会员条件
            if (allCount > 20 && !User.Instance.IsVIP)
            {
                // With 18 nodes on the map and 5 pasted, allCount is 23, which is above 20, so a
                // user who is not IsVIP is blocked.
                return true;
            }
            return false;
        }

        /// <summary>
        /// 粘贴节点的总数
        /// </summary>
        private void GetPasteNodeCount(Business.Model.Node.NodeModel nodeModel)
        {
            // Adds each level's child count and recurses, so every descendant of nodeModel is
            // counted once. nodeModel itself is counted by the caller.
            pasteNodeSum += nodeModel.Children.Count;
            foreach (var item in nodeModel.Children)
            {
                GetPasteNodeCount(item);
            }
        }



        /// <summary>
        /// Deletes the selected nodes, lines and line text as one undo transaction, after reporting
        /// the kind of the first selected node under the given source.
        /// </summary>
        public void DeleteSelected(string source)
        {
            // 编辑状态下，删除操作失效
            if (CurrentEditNode != null || CurrentEditLineTextBox != null)
            {
                return;
            }
            // Only the first selected node decides which usage report is sent. The checks run in
            // order: bracket, Callout, Image, nodes with tables, then everything else.
            if (CurrentSelectedNodes != null && CurrentSelectedNodes.Count > 0)
            {
                if (CurrentSelectedNodes[0].IsBracketNode())
                {
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("汇总", "删除", source);
                }
                else if (CurrentSelectedNodes[0].NodeModel.NodeType == MMNodeType.Callout)
                {
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("标注", "删除", source);
                }
                else if (CurrentSelectedNodes[0].NodeModel.NodeType == MMNodeType.Image)
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "图片节点", source);
                }
                else if (CurrentSelectedNodes[0].NodeModel.TableInfos.Count > 0)
                {
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("表格", "删除", source);
                }
                else
                {
                    SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("删除", "普通节点", source);
                }
            }
            // DeleteNode opens its own RunUndoTransection inside this one, so all the deletions
            // nest in one outer transaction. DeleteLineText runs even when DeleteNode returns
            // false.
            RunUndoTransection(() =>
            {
                DeleteNode(CurrentSelectedNodes, true, CurrentSelectedLines);
                DeleteLineText(CurrentSelectedLineText);
                return;
            }, true, true);
        }


        /// <summary>
        /// 删除节点
        /// 目前只删选中的节点和线
        /// </summary>
        /// <param name="deleteNodes">要删除的节点</param>
        /// <param name="deleteLines">要删除的联系</param>
        /// <returns>true 删除成功；false 删除失败</returns>
        public bool DeleteNode(List<MindBaseNode> deleteNodes, bool showTipWindow = true, List<MindLine> deleteLines = null)
        {
            // Deletion only runs for the STeMM database type. Any other type returns false with
            // nothing removed.
            if (DatabaseType != DatabaseType.STeMM)
            {
                return false;
            }
            // With no nodes, any given lines are removed in their own transaction and the call
            // counts as a success.
            if (deleteNodes.Count == 0)
            {
                if (deleteLines != null && deleteLines.Count > 0)
                {
                    RunUndoTransection(() =>
                    {
                        deleteLine(deleteLines);
                    }, true, true);
                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("联系", "删除", "快捷键");
                }
                return true;
            }

            MindBaseNode[] deleteNodesArray = deleteNodes.ToArray();

            // Every node is deselected first. A Root-type node outside RootNode's tree stops the
            // whole delete before the dialog, leaving earlier nodes deselected but still in place.
            foreach (var deleteNode in deleteNodesArray)
            {
                deleteNode.Selected = false;
                if (!RootNode.NodeTreeContainNode(deleteNode) && deleteNode.NodeModel.NodeType == MMNodeType.Root)
                {
                    ErrorInfoShow(LanguageHelper.GetValue("DeleteFailed"), LanguageHelper.GetValue("RootNodeNotDeleted"));
                    return false;
                }
            }

            if (deleteNodes.Any())
            {

                // If the confirmation dialog returns anything other than Delete, stopNewNode is
                // held true for about 100 ms by a thread-pool task and the call returns false.
                if (showTipWindow && DeleTipShow != null && DeleTipShow() != MM.UI.Commons.Tip.MindMessageResult.Delete)
                {
                    stopNewNode = true;
                    Task.Run(() =>
                    {
                        Thread.Sleep(100);
                        stopNewNode = false;
                    });
                    return false;
                }

                RunUndoTransection(() =>
                {
                    // Lines are removed first, inside the same transaction as the nodes.
                    deleteLine(deleteLines);
                    foreach (var mmBaseNode in deleteNodesArray)
                    {
                        mmBaseNode.Selected = false;
                        if (RootNode.NodeTreeContainNode(mmBaseNode) || mmBaseNode.NodeModel.NodeType != MMNodeType.Root)
                        {
                            // A node must have a parent, or be a bracket node, to be removed. A
                            // bracket node's walk starts at the node its bracket is attached to.
                            if (mmBaseNode.ParentNode is not null || mmBaseNode is MindBracketNode)
                            {
                                // The index is read before removal so undo can put the node back
                                // at the same place.
                                var nodeIndex = mmBaseNode.GetNodeIndex();

                                MindBaseNode parentNode = mmBaseNode.ParentNode;
                                if (mmBaseNode is MindBracketNode bracketNode)
                                {
                                    parentNode = bracketNode.AttachBracket.AttachedNode;
                                }

                                // Walks up the ancestors. If an ancestor, or a bracket on the
                                // path, is also being deleted, this node goes with it and
                                // registers nothing of its own. Only on reaching the top node (no
                                // ParentNode) is a remove/restore pair registered. Deleting A and
                                // its child B, for example, B stops at A, while A reaches the top
                                // and registers.
                                while (true)
                                {
                                    if (parentNode is MindBracketNode lastBracketNode)
                                    {
                                        if (deleteNodesArray.Contains(parentNode))
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            parentNode = lastBracketNode.AttachBracket.AttachedNode;
                                        }
                                    }
                                    else if (parentNode.ParentNode is null)
                                    {
                                        MindBaseNode? targetNode = mmBaseNode;
                                        // willDelete runs before the bracket ranges are recorded.
                                        targetNode.willDelete();
                                        // Each affected bracket's range is recorded before
                                        // removal, so undo can put it back after the node is
                                        // re-added.
                                        Dictionary<MindBracket, Business.Model.Basic.Range> bracketAndOldRangeRecord = targetNode.GetBracketsbyChildNode(targetNode);
                                        // The do half removes the node. The undo half re-adds the
                                        // same control at its old index, then reapplies every
                                        // recorded range.
                                        MapModel.UndoMG.RunAndRegisterUndoAction(
                                                             () =>
                                                             {
                                                                 MindBaseNode node = RootNode.GetNodeFromNodeTree(mmBaseNode.NodeModel.Identifier);
                                                                 DeleteNode(ref targetNode);
                                                             },
                                                             () =>
                                                             {
                                                                 AddNodeControl(ref targetNode, nodeIndex);
                                                                 if (bracketAndOldRangeRecord.Any())
                                                                 {
                                                                     foreach (var item in bracketAndOldRangeRecord)
                                                                     {
                                                                         item.Key.ApplyRange(item.Value);
                                                                     }
                                                                 }
                                                             });

                                        break;
                                    }
                                    else if (deleteNodesArray.Contains(parentNode))
                                    {
                                        break;
                                    }
                                    else
                                    {
                                        parentNode = parentNode.ParentNode;
                                    }

                                }
                                // The node leaves the selection list whether or not it registered
                                // its own action.
                                if (CurrentSelectedNodes.Contains(mmBaseNode))
                                {
                                    CurrentSelectedNodes.Remove(mmBaseNode);
                                }
                            }
                        }
                    }

                }, true, true);
            }
            return true;
        }


        /// <summary>
        /// 指令操作之前需要先结束的操作
        /// </summary>
        private void EndOperate()
        {
            // Line text editing is ended, passing true, before an undo runs.
            EndEditLineText(true);
        }


        /// <summary>
        /// Undoes the last transaction, or shows a 1500 ms message when there is none. The undo
        /// button state is refreshed in both cases.
        /// </summary>
        public void Undo()
        {
            EndOperate();
            if (MapModel != null && MapModel.UndoMG != null && MapModel.UndoMG.CanUndo())
            {
                MapModel.UndoMG.Undo();
            }
            else
            {
                MMMessageBox.Show(LanguageHelper.GetValue("NoUndoAction"), 1500);
            }
            RefreshUndoBtnState?.Invoke();
        }

        /// <summary>
        /// Works like Undo but does not end line text editing first.
        /// </summary>
        public void Redo()
        {
            if (MapModel != null && MapModel.UndoMG != null && MapModel.UndoMG.CanRedo())
            {
                MapModel.UndoMG.Redo();
            }
            else
            {
                MMMessageBox.Show(LanguageHelper.GetValue("NoRedoAction"), 1500);
            }
            RefreshUndoBtnState?.Invoke();
        }

        /// <summary>
        /// 从左到右的布局重新调整一级节点的顺序
        /// </summary>
        private void UpdateRootChildsOrder(MindBaseNode root)
        {

            // Reordering only applies to the FreeLeft layout and only to the top node. Bracket
            // nodes and nodes with a parent are ignored.
            if (MapModel.LayoutType != PageLayoutType.FreeLeft)
            {
                return;
            }
            if (root != null && root.ParentNode == null && root is not MindBracketNode)
            {
                // OrderBy is stable, so the two sorts give an order by X with Y breaking ties. For
                // example, (0,100), (0,50), (200,10) becomes (0,50), (0,100), (200,10).
                List<MindBaseNode> rootChilds = root.ChildNodes;

                // 按照Y轴从上到下排序
                rootChilds = rootChilds.OrderBy(p => p.Location.Y).ToList();
                // 按照X轴从左到右排序
                rootChilds = rootChilds.OrderBy(p => p.Location.X).ToList();
                int rootChildsCount = rootChilds.Count;
                root.ChildNodes = rootChilds;

                var ChildIDs = root.NodeModel.ChildIds;
                // ChildIds is rewritten and saved only when it holds one id per child control.
                // Otherwise only the in-memory ChildNodes order changes.
                if (rootChildsCount > 0 && rootChildsCount == ChildIDs.Count)
                {
                    ObservableCollection<string> newChildIDs = new();
                    foreach (var item in rootChilds)
                    {
                        var strID = ((Business.Model.Node.MMNodeBase)item.NodeModel).identifier;
                        newChildIDs.Add(strID);
                    }
                    root.NodeModel.ChildIds = newChildIDs;
                    root.SaveData();
                }
            }
        }

        /// <summary>
        /// Returns where the next flowchart paste goes and advances LastMousePoint by 50,50, so
        /// repeated pastes cascade. A stored point of (0,0), or one outside the visible area, is
        /// replaced by the visible area's centre. For example, offsets (100,200) with an 800x600
        /// viewport give the rect (100,200,800,600) and centre (500,500); that point is returned
        /// and (550,550) is stored.
        /// </summary>
        private Point GetPasteRelativePoint()
        {
            // viewHeight holds the viewport width and viewWidth the height; they are passed to
            // Rect in width, height order.
            double viewHeight = ScrollView.ViewportWidth;
            double viewWidth = ScrollView.ViewportHeight;
            double horizontalOffset = ScrollView.HorizontalOffset;
            double verticalOffset = ScrollView.VerticalOffset;
            Rect visibleArea = new Rect(horizontalOffset, verticalOffset, viewHeight, viewWidth);
            if ((LastMousePoint.X == 0 && LastMousePoint.Y == 0) || !visibleArea.Contains(LastMousePoint))
            {
                LastMousePoint = visibleArea.Center();
            }
            var point = LastMousePoint;
            LastMousePoint = new(LastMousePoint.X + 50, LastMousePoint.Y + 50);
            return point;
        }



        /// <summary>
        /// Renders node to a bitmap through a new MapScreenShot. When no specifyback is given, the
        /// map's backBrush is used.
        /// </summary>
        public RenderTargetBitmap GetImageFromNode(MindBaseNode node
            , bool needRefreshMap = true
            , bool A4PageScale = false
            , bool needPageCount = false
            , ImageExportQuality quality = ImageExportQuality.Normal
            , SolidColorBrush specifyback = null)
        {
            if (specifyback == null)
            {
                specifyback = backBrush;
            }

            MapScreenShot screenShot = new(this, specifyback, ScrollView, m_isFreeLayout, _layoutHelper);
            return screenShot.GetImageFromNode(node, needRefreshMap, A4PageScale, needPageCount, quality);
        }

        /// <summary>
        /// Works like GetImageFromNode but returns the DrawingVisual and always uses backBrush.
        /// </summary>
        public DrawingVisual GetVisualFromNode(MindBaseNode node
            , bool needRefreshMap = true)
        {
            MapScreenShot screenShot = new(this, backBrush, ScrollView, m_isFreeLayout, _layoutHelper);
            return screenShot.GetDrawingVisualFromNode(node, needRefreshMap: needRefreshMap);
        }

        public GuidelineSet GenerateGuidelines(Point location, Size size)
        {
            double x = location.X - 0.5;
            double width = location.X + size.Width + 0.5;
            double y = location.Y - 0.5;
            double height = location.Y + size.Height + 0.5;

            return new GuidelineSet(new double[] { x, width }, new double[] { y, height });
        }

        /// <summary>
        /// Runs action inside one undo transaction between two registered do/undo pairs. The
        /// opening pair's do half begins the data transaction (needSaveData) and calls
        /// renderMap(false) (needRefreshMap). The closing pair's do half calls renderMap(true),
        /// checks the file modify state and ends the transaction. Each undo half does the opposite
        /// of its do half, so the closing pair's undo opens the transaction and the opening pair's
        /// undo closes it. With both flags false, no pairs are registered.
        /// </summary>
        public void RunUndoTransection(Action action, bool needSaveData = true, bool needRefreshMap = true)
        {
            // Without a MapModel or an UndoMG, the action is not run at all.
            if (MapModel == null)
            {
                return;
            }

            if (MapModel.UndoMG == null)
            {
                return;
            }

            // STeMM uses the static DataInstanceManager transaction and checks the modify state
            // before ending it.
            if (DatabaseType == DatabaseType.STeMM)
            {
                MapModel.UndoMG.RunActionInUndoTransaction(() =>
                {
                    if (needSaveData || needRefreshMap)
                    {
                        MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            if (needSaveData)
                            {
                                Business.Repository.DataInstanceManager.BeginTransaction();
                            }
                            if (needRefreshMap)
                            {
                                renderMap(false);
                            }
                        },
                        () =>
                        {
                            if (needRefreshMap)
                            {
                                renderMap(true);
                            }
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(MapModel, DatabaseType, ModifyPriority.Self);
                            if (needSaveData)
                            {
                                Business.Repository.DataInstanceManager.EndTransaction(null);
                            }
                        });
                    }
                    // The action runs between the two pairs, so whatever it registers sits inside
                    // them.
                    action();
                    if (needRefreshMap || needSaveData)
                    {
                        MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            if (needRefreshMap)
                            {
                                renderMap(true);
                            }
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(MapModel, DatabaseType, ModifyPriority.Self);
                            if (needSaveData)
                            {
                                Business.Repository.DataInstanceManager.EndTransaction(null);
                            }
                        },
                        () =>
                        {
                            if (needRefreshMap)
                            {
                                renderMap(false);
                            }
                            if (needSaveData)
                            {
                                Business.Repository.DataInstanceManager.BeginTransaction();
                            }
                        });
                    }
                });
                return;
            }

            // Other database types use one TransactionManager per call, captured by all four
            // lambdas so undo and redo reuse the same instance. Here the transaction ends before
            // the modify check.
            TransactionManager transaction = new(DatabaseType);
            MapModel.UndoMG.RunActionInUndoTransaction(() =>
            {
                if (needSaveData || needRefreshMap)
                {
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        if (needSaveData)
                        {
                            transaction.BeginTransaction();
                        }
                        if (needRefreshMap)
                        {
                            renderMap(false);
                        }
                    },
                    () =>
                    {
                        if (needRefreshMap)
                        {
                            renderMap(true);
                        }
                        if (needSaveData)
                        {
                            transaction.EndTransaction();
                        }
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(MapModel, DatabaseType, ModifyPriority.Self);
                    });
                }
                action();
                if (needRefreshMap || needSaveData)
                {
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        if (needRefreshMap)
                        {
                            renderMap(true);
                        }
                        if (needSaveData)
                        {
                            transaction.EndTransaction();
                        }
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(MapModel, DatabaseType, ModifyPriority.Self);
                    },
                    () =>
                    {
                        if (needRefreshMap)
                        {
                            renderMap(false);
                        }
                        if (needSaveData)
                        {
                            transaction.BeginTransaction();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// When no handler is attached, the warning is dropped.
        /// </summary>
        public void ShowWarning(string info, string message)
        {
            WarningInfoShow?.Invoke(info, message);
        }


        public void RecordScrollLocation()
        {
            if (MapModel == null)
            {
                return;
            }
            // Offsets are truncated to int and stored under this map's identifier.
            ConfigHelper.UpdatePageScrollPos(MapModel.Identifier, (int)ScrollView.HorizontalOffset, (int)ScrollView.VerticalOffset);
        }

        ///开始组合输入
        public override void OnIMEStartComposition()
        {
            // IME events go to the node's text editor while a node is being edited, otherwise to
            // the line text box editor. With neither, they are dropped; the other IME handlers
            // below follow the same order.
            if (CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnIMEStartComposition();
            }
            else if (CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnIMEStartComposition();
            }
        }

        ///组合输入进行
        public override void OnIMEComposition(string text)
        {

            if (CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnIMEComposition(text);
            }
            else if (CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnIMEComposition(text);
            }

        }

        ///结束组合输入
        public override void OnIMEEndComposition()
        {
            if (CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnIMEEndComposition();
            }
            else if (CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnIMEEndComposition();
            }
        }

        // 更新组合输入的预选窗口位置
        public override void UpdateCompositionBounds(List<Rect> bounds)
        {
            // The bounds are only stored on KeyboardHandler; no editor is called.
            KeyboardHandler.compositionBounds = bounds;
        }

        // 输入
        public override void OnIMEInput()
        {
            if (CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnIMEInput();
            }
            else if (CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnIMEInput();
            }
        }


        public void UpdateMapModifyState()
        {
            // ModifyPriority is raised to at least Child by comparing enum values and is never
            // lowered here. The time is then stamped and the parent map is notified.
            if ((int)MapModel.ModifyPriority < (int)ModifyPriority.Child)
            {
                MapModel.ModifyPriority = ModifyPriority.Child;
            }
            MapModel.ModifyTime = Utils.GetCurrentTimeStamp();
            FileModifyCheckManager.GetInstance().UpdateParentMapModifyState(MapModel);
        }

        /// <summary>
        /// Starts a bracket resize from a click on its rectangle. The clicked edge picks the
        /// direction, and two limits are taken from the bracket's nested child brackets and its
        /// range children, then handed to ResizeStart with clickPoint.
        /// </summary>
        private void ClickAtMindRect(MindRect mindRect)
        {
            MindBracket bracket = mindRect.AttachBracket;
            // CurrentDragBracket stays set until MouseEndMindRect ends the resize and clears it.
            CurrentDragBracket = bracket;
            double bracketInflate = mindRect.AttachBracket.Inflate;

            if (bracket?.AttachedNode != null)
            {
                // The top-level children are reordered by position before the bracket lookups run.
                UpdateRootChildsOrder(bracket.AttachedNode);
            }

            List<MindBaseNode> attachChilds = new List<MindBaseNode>();
            if (bracket != null)
            {
                attachChilds = bracket.GetBracketChildNodeByRange();
            }
            List<MindBaseNode> bracketAttachedNodes = new List<MindBaseNode>();
            if (bracket != null)
            {
                bracketAttachedNodes = bracket.GetAllChildBracket();
            }

            // When both lists are non-empty, ResizeStart is called even if no edge matched; it
            // then gets Direction.None and both values 0.
            if (bracketAttachedNodes.Any() && attachChilds.Any())
            {
                double resizeXLocation = 0;
                double anchorLocation = 0;
                Direction direction = Direction.None;
                if (MapModel.LayoutType == PageLayoutType.FreeLeft ||
                     MapModel.LayoutType == PageLayoutType.HorizontalRight ||
                     MapModel.LayoutType == PageLayoutType.Spectrum)
                {
                    // For the top edge, the limit is the first nested bracket's top minus Inflate,
                    // and the anchor is the last range child's top minus half of Inflate. For
                    // example, Inflate 10, nested top 200 and child top 300 give 190 and 295. The
                    // bottom edge mirrors this.
                    if (mindRect.TopEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = bracketAttachedNodes.First().Top - bracketInflate;
                        anchorLocation = attachChilds.Last().Top - bracketInflate / 2;
                        direction = Direction.Top;
                    }
                    else if (mindRect.BottomEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = bracketAttachedNodes.Last().Bottom + bracketInflate;
                        anchorLocation = attachChilds.First().Bottom + (bracketInflate / 2);
                        direction = Direction.Bottom;
                    }
                }
                else if (MapModel.LayoutType == PageLayoutType.VerticalDown)
                {
                    // VerticalDown layouts use the left and right edges in the same way.
                    if (mindRect.LeftEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = bracketAttachedNodes.First().Left - bracketInflate;
                        anchorLocation = attachChilds.Last().Left - bracketInflate / 2;
                        direction = Direction.Left;
                    }
                    else if (mindRect.RightEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = bracketAttachedNodes.Last().Right + bracketInflate;
                        anchorLocation = attachChilds.First().Right + (bracketInflate / 2);
                        direction = Direction.Right;
                    }
                }
                else if (MapModel.LayoutType == PageLayoutType.LeftSpectrum ||
                        MapModel.LayoutType == PageLayoutType.RightSpectrum)
                {
                    // The side spectrum layouts take the minimum or maximum edge across all nodes
                    // instead of the first or last list entry.
                    if (mindRect.TopEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = MindMapUtils.nodesTopMinPos(bracketAttachedNodes) - bracketInflate;
                        anchorLocation = MindMapUtils.nodesTopMaxPos(attachChilds) - bracketInflate / 2;
                        direction = Direction.Top;
                    }
                    else if (mindRect.BottomEdgeArea.Contains(mouseMovePoint))
                    {
                        resizeXLocation = MindMapUtils.nodesBottomMaxPos(bracketAttachedNodes) + bracketInflate;
                        anchorLocation = MindMapUtils.nodesBottomMinPos(attachChilds) + (bracketInflate / 2);
                        direction = Direction.Bottom;
                    }
                }

                mindRect.ResizeStart(clickPoint, anchorLocation, resizeXLocation, direction);
            }
        }
        private void MouseMoveMindRect(MindRect mindRect)
        {
            if (mindRect == null)
            {
                return;
            }

            // Horizontal layouts show the north-south cursor over the top or bottom edge, and
            // VerticalDown shows the east-west cursor over the side edges. NeedResetCursor marks
            // that the cursor was changed.
            if (MapModel.LayoutType == PageLayoutType.FreeLeft ||
                     MapModel.LayoutType == PageLayoutType.HorizontalRight ||
                     MapModel.LayoutType == PageLayoutType.LeftSpectrum ||
                    MapModel.LayoutType == PageLayoutType.Spectrum ||
                        MapModel.LayoutType == PageLayoutType.RightSpectrum)
            {
                if (mindRect.TopEdgeArea.Contains(mouseMovePoint))
                {
                    this.Cursor = Cursors.SizeNS;
                    NeedResetCursor = true;
                }
                else if (mindRect.BottomEdgeArea.Contains(mouseMovePoint))
                {
                    this.Cursor = Cursors.SizeNS;
                    NeedResetCursor = true;
                }
            }
            else if (MapModel.LayoutType == PageLayoutType.VerticalDown)
            {
                if (mindRect.LeftEdgeArea.Contains(mouseMovePoint))
                {
                    this.Cursor = Cursors.SizeWE;
                    NeedResetCursor = true;
                }
                else if (mindRect.RightEdgeArea.Contains(mouseMovePoint))
                {
                    this.Cursor = Cursors.SizeWE;
                    NeedResetCursor = true;
                }
            }

            // While the left button is held, every move resizes, passing the fish-bone flag taken
            // from the layout.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                bool isFishBone = BaseLayoutHelper.isFishBone(MapModel);
                mindRect.OnResize(mouseMovePoint, isFishBone);
            }
        }

        private void MouseEndMindRect()
        {
            // When no drag is in progress, the release does nothing.
            if (CurrentDragBracket == null)
            {
                return;
            }
            CurrentDragBracket.BracketRect.ResizeEnd();
            CurrentDragBracket = null;
        }

    }
}
