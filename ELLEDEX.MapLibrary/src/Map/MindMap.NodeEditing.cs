/*
 * Creates, places, selects, edits, copies and deletes nodes on the mind map and flow chart canvas.
 * New text and image nodes start as NodeModel objects styled from a sibling or the parent.
 * MindBaseNode.createNodeFromModel turns them into controls, and AddNodeControl attaches them
 * inside an undo transaction whose inverse calls DeleteNode; both methods write through
 * NodeRepository before changing the parent's child nodes and the map. In flow charts every new
 * node is parented to RootNode, and when FlowChartManager.CurrentNode is a flow chart node the new
 * node is placed from it and linked to it by a FlowChartLineModel. Selection, editing, focus and
 * the point conversions keep CurrentSelectedNodes, CurrentEditNode and the keyboard handler in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ELLEDEX.Business.Model;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Tracker;
using MM.UI.Commons;
using ELLEDEX.Business.Undo;
using System.Threading;
using System.Threading.Tasks;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        /// <summary>
        /// Builds the model and control for a new text, label or table node under parentNode
        /// without adding it to the map; NewTextNode does the attaching. Returns null when no node
        /// may be created.
        /// </summary>
        private MindBaseNode CreateNewTextNode(MindBaseNode parentNode, bool isLabelNode = false, bool isTableNode = false, MMBorderType? borderType = null)
        {
            // In a flow chart the caller's parent is ignored, so every flow chart text node is a
            // direct child of the root.
            if (MapModel.ItemType == MMItemType.FlowChart)
            {
                parentNode = RootNode;
            }
            if (isTableNode)
            {
                TrackManager.Instance.RecordInsertTable(GetType().Name);
            }

            // A label node cannot have children, and stopNewNode blocks all creation. Either case
            // returns null before any model is built, and callers must check for it.
            if (parentNode.NodeModel.NodeType == MMNodeType.LabelNode || this.stopNewNode)
            {
                return null;
            }

            // The label flag wins over everything else. Otherwise a child of the root becomes a
            // MainNode and any deeper child a TextNode.
            MMNodeType nodeType = MMNodeType.TextNode;
            if (isLabelNode)
            {
                nodeType = MMNodeType.LabelNode;
            }
            else if (parentNode.GetNodeType() == MindNodeType.Root)
            {
                nodeType = MMNodeType.MainNode;
            }

            MindNormalNode newNode = null;

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                // Unfolds a folded parent first so the new child is shown once it is added.
                if (parentNode.Folded)
                {
                    parentNode.UnfoldSelf(false, true, false);
                }

                MapModel map = MapModel;
                var nodeCollection = map.NodeModels;


                NodeModel model = new NodeModel();
                model.NodeType = nodeType;
                model.MapModel = map;
                model.MapId = map.Identifier;
                model.Text = "";
                model.ParentId = parentNode.NodeModel.Identifier;
                model.Parent = parentNode.NodeModel;
                // NodeType is set before this call because GetDefaultFontSize reads the model, so
                // the default size depends on the node type chosen above.
                model.SetFont(FontUtil.DefaultFontFamily.Source, (int)MindNormalNode.GetDefaultFontSize(model));


                if (isTableNode)
                {
                    model.Text = " ";
                    model.TableInfos = new List<TableInfo> { ELLEDEX.Business.Model.Table.TableInfo.DefaultTableInfo() };
                }



                var nodeModelCollection = model.Parent.MapModel.NodeModels;
                if (isLabelNode)
                {
                    model.Alignment = MMTextAlignment.Center;
                }
                else
                {
                    model.Alignment = MMTextAlignment.Left;
                    // Inherited style is copied after Alignment is set to Left, so a sibling's or
                    // parent's alignment replaces it. The borderType argument is applied below and
                    // so overrides the inherited border.
                    this.InitNodeCustomStyleFromParent(model, parentNode);
                }
                if (borderType.HasValue)
                {
                    model.BorderType = borderType.Value;
                }

                newNode = (MindNormalNode)MindBaseNode.createNodeFromModel(MapModel, model, this.Skin);
                newNode.ParentNode = parentNode;

                // Children of the root are numbered by how many children the root already has:
                // with 3 existing main nodes the new one gets 3. An empty skin colour group forces
                // 0. Deeper nodes reuse their parent's number, so a whole branch shares one
                // colour.
                if (parentNode.IsRootNode())
                {
                    if (this.Skin.ColorGroup.Count == 0)
                    {
                        //使用默认颜色
                        newNode.MainNodeColorNumber = 0;
                    }
                    else
                    {
                        newNode.MainNodeColorNumber = parentNode.ChildNodes.Count;
                    }
                }
                else
                {
                    newNode.MainNodeColorNumber = parentNode.MainNodeColorNumber;
                }

                if (Skin.isColorMode)
                {
                    newNode.configColorInfo(SkinChangeMode.UseSkin);
                }


                //发生在创建节点过程中，该变量用于判断是创建新节点的时候保存，还是编辑节点的时候保存
                this.isNewNode = true;
            });

            return newNode;
        }

        /// <summary>
        /// Returns the selection only when exactly one node is selected and it is not an image
        /// node; otherwise null.
        /// </summary>
        public MindBaseNode GetCurrentNormalNode()
        {
            if (this.CurrentSelectedNodes != null && CurrentSelectedNodes.Count == 1)
            {
                var t = CurrentSelectedNodes[0];
                if (t is MindImageNode)
                    return null;
                return t;
            }
            return null;
        }


        /// <summary>
        /// Puts the single selected text node into edit mode if needed, then inserts a table
        /// through its text editor. Does nothing when the selection is not exactly one
        /// MindNormalNode.
        /// </summary>
        public void InsertTable()
        {
            if (this.GetCurrentNormalNode() is MindNormalNode curNode)
            {

                // Entering edit mode hides the new-node button and clears the editor's selection
                // state before the table is inserted.
                if (!curNode.IsEditing)
                {
                    this.HideNewBtn();

                    this.EditNode(curNode, false, false);
                    curNode.TextEditor.ClearSelectionState(true);
                }
                curNode.TextEditor?.InsertTable();
            }
        }
        /// <summary>
        /// Creates a flow chart text node near the free end of a line. Returns null when line is
        /// null.
        /// </summary>
        public MindBaseNode NewFlowChartNode(FlowChartLine line, Point initPoint)
        {
            MindBaseNode newNode = null;
            FlowChartLineModel lineModel = null;
            MindBaseNode lineStartNode = null;
            var borderType = MMBorderType.None;
            if (line != null)
            {
                
                var endType = line.GetRealEndPointType();
                var location = initPoint;
                if (line.AttachedNode != null)
                {
                    lineStartNode = line.AttachedNode;
                    borderType = line.AttachedNode.NodeModel.BorderType;
                }
                
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    double x;
                    double y;
                    // The new node's position is offset from initPoint depending on which side the
                    // line ends on. With initPoint (100, 50), a Right end gives (106, 35) and any
                    // other end gives (20, 35).
                    if (endType == PointInNodeType.Right)
                    {
                        x = location.X + 6;
                        y = location.Y - 15;
                    }
                    else
                    {
                        x = location.X - 80;
                        y = location.Y - 15;
                    }

                    var p = new Point(x, y);
                    // The node is parented to RootNode and takes the attached node's border type,
                    // or None when the line has no attached node.
                    newNode = this.NewTextNode(RootNode, false, false, borderType, p);
                });
            }

            return newNode;
        }

        /// <summary>
        /// Creates a text node and attaches it inside one undo transaction, then makes it the flow
        /// chart's current node, selects it and scrolls to it. Returns null when CreateNewTextNode
        /// refuses to create one.
        /// </summary>
        public MindBaseNode NewTextNode(MindBaseNode parentNode, bool isLabelNode = false, bool isTableNode = false, MMBorderType? borderType = null, Point? relativePos = null)
        {
            MindBaseNode newNode = null;
            FlowChartLineModel lineModel = null;
            MindBaseNode lineStartNode = null;

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                newNode = this.CreateNewTextNode(parentNode, isLabelNode, isTableNode, borderType);
                if (newNode == null)
                {
                    return;
                }
                // The explicit position is written to both the control and the model.
                // InitRelativeLocation then uses the model value instead of placing the node from
                // the current flow chart node.
                if (relativePos.HasValue)
                {
                    newNode.RelativePostion = relativePos;
                    newNode.NodeModel.RelativeLocation = relativePos;
                }
                // A true result means the node continues from FlowChartManager.CurrentNode. The
                // line model's end id is the new node, and its start is the node that was current
                // before this one.
                if (InitRelativeLocation(newNode))
                {
                    //如果是流程图线的末端创建出来的节点
                    lineModel = new FlowChartLineModel();
                    lineModel.eID = newNode.NodeModel.identifier;
                    lineStartNode = FlowChartManager.CurrentNode;
                }

                // Three paired delegates, each second one reversing its first: skip rendering and
                // re-render; add the control and line and remove both; render and raise the event
                // and skip rendering.
                MapModel.UndoMG.RunActionInUndoTransaction(() =>
                {
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        renderMap(render: false);
                    }, () =>
                    {
                        renderMap();
                    });
                    //生成
                    MindBaseNode targetNode = newNode;
                    // targetNode is passed by ref, so DeleteNode in the inverse can replace it
                    // with the instance found in the node tree.
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        this.AddNodeControl(ref targetNode, null);

                        if (lineModel != null && lineStartNode != null)
                        {
                            lineStartNode.SetLineData(lineModel);
                        }
                    }, () =>
                    {
                        if (lineModel != null && lineStartNode != null)
                        {
                            lineStartNode.RemoveLineData(lineModel.getID());
                        }
                        this.DeleteNode(ref targetNode);
                    });

                    // isNewNode was set by CreateNewTextNode. Clearing it here means
                    // CreatedNewNode is raised once per created node.
                    MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        renderMap();
                        if (this.isNewNode)
                        {
                            this.isNewNode = false;
                            this.CreatedNewNode?.Invoke(newNode);
                        }
                    }, () =>
                    {
                        renderMap(render: false);
                    });
                });

                // Making the new node current means the next flow chart node is placed from it and
                // linked to it.
                this.FlowChartManager.CurrentNode = newNode;
                SelectNode(newNode);

                //滚动到可现实位置
                this.ScrollNodeToVisibleRect(newNode);

            });

            return newNode;
        }

        public void SetNewTextNode(MindBaseNode mindBaseNode, string comment)
        {
        }

        /// <summary>
        /// Turns each non-empty line of paragraph into a child node of parentNode by going through
        /// the paste board and PasteNode.
        /// </summary>
        public void NewMultiTextNodesByParagraph(MindBaseNode parentNode, string paragraph)
        {
            if (paragraph == null || string.IsNullOrEmpty(paragraph))
            {
                return;
            }

            // Splitting on both CR and LF with empty entries removed treats "\r\n" and blank lines
            // alike: "a\r\n\r\nb" gives ["a", "b"].
            List<string> textList = paragraph.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            textList.RemoveAll(p => p == null || String.IsNullOrEmpty(p));
            if (textList.Count == 0)
            {
                return;
            }
            var nodeRepository = new NodeRepository(DatabaseType);
            var parentModel = parentNode.NodeModel;
            List<NodeModel> nodeModels = new List<NodeModel>();

            foreach (string p in textList)
            {
                NodeModel node = new NodeModel { Text = p };
                nodeModels.Add(node);
            }

            // The paste board's node models are replaced, so whatever was copied before is lost
            // after this call.
            PasteBoard.DefaultPasteBoard().ClearNodeModel();
            PasteBoard.DefaultPasteBoard().AddNodeModels(nodeModels);
            this.PasteNode(parentNode);
        }

        /// <summary>
        /// Positions a new flow chart node and reports whether it continues from
        /// FlowChartManager.CurrentNode. Returns false, and changes nothing, for nodes that are not
        /// FlowChartNode or FlowChartImageNode.
        /// </summary>
        private bool InitRelativeLocation(MindBaseNode newNode)
        {
            var model = newNode.NodeModel;
            if (newNode is FlowChartNode flowChartNode)
            {
                // Without a stored location the node is placed relative to the current node using
                // _CreatOrient; with one, the stored location wins. Both cases return true.
                if (this.FlowChartManager?.CurrentNode is FlowChartNode || this.FlowChartManager?.CurrentNode is FlowChartImageNode)
                {
                    var node = this.FlowChartManager.CurrentNode;
                    if (!model.RelativeLocation.HasValue)
                        flowChartNode.UpdatePositionbyContext(node, this._CreatOrient);
                    else
                        flowChartNode.RelativePostion = model.RelativeLocation;
                    return true;
                }

                // No current flow chart node: the node only takes the model's stored location,
                // which may be null.
                flowChartNode.RelativePostion = newNode.NodeModel.RelativeLocation;
            }
            else if (newNode is FlowChartImageNode flowChartImageNode)
            {
                if (this.FlowChartManager?.CurrentNode is FlowChartNode || this.FlowChartManager?.CurrentNode is FlowChartImageNode)
                {
                    var node = this.FlowChartManager.CurrentNode;
                    if (!model.RelativeLocation.HasValue)
                        flowChartImageNode.UpdatePositionbyContext(node, this._CreatOrient);
                    else
                        flowChartImageNode.RelativePostion = model.RelativeLocation;
                    return true;
                }
                flowChartImageNode.RelativePostion = newNode.NodeModel.RelativeLocation;
            }
            return false;
        }
        
        /// <summary>
        /// Copies alignment, border, colours, font name, style and a custom font size onto a new
        /// model. Image nodes get nothing.
        /// </summary>
        private void InitNodeCustomStyleFromParent(NodeModel nodeModel, MindBaseNode parentNode, bool isImageNode = false)
        {
            if(isImageNode)
                return;
            NodeModel node = null;
            // Copies from the last existing child of the parent, so a new sibling matches the one
            // created before it; a childless parent lends its own style.
            if (parentNode.NodeModel.Children.Count > 0)
            {
                node = parentNode.NodeModel.Children.Last();
            }
            else
            {
                node = parentNode.NodeModel;
            }

            if (node != null)
            {
                nodeModel.Alignment = node.Alignment;
                nodeModel.BorderType = node.BorderType;
                nodeModel.BorderColor = node.BorderColor;
                nodeModel.BackColor = node.BackColor;
                nodeModel.FontName = node.FontName;
                // Font size is copied only when the source has a size other than its own default.
                // Otherwise the new model keeps the default computed for its own type.
                if (node.IsCustomFontSize(MindNormalNode.GetDefaultFontSize(node)))
                {
                    nodeModel.FontSize = node.FontSize;
                }
                nodeModel.FontStyle = node.FontStyle;
            }
        }

        /// <summary>
        /// Attaches an existing control to the map and saves its model. Bracket nodes hang on their
        /// attached node; all other nodes go under the node whose identifier matches their
        /// ParentId. nodeIndex is passed on to the repository and AddChildNode.
        /// </summary>
        public void AddNodeControl(ref MindBaseNode baseNode, NodeIndex nodeIndex)
        {
            var node = baseNode;

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                NodeModel model = node.NodeModel;

                //确认该节点是否有子节点,如果没有就创建children collection
                node.VaildateChildNodeCollection();
                //如果节点为括号节点,添加bracketModel
                if (node is MindBracketNode bNode)
                {
                    // A bracket without an attached node is not added at all.
                    var AttachedNode = bNode.AttachBracket.AttachedNode;
                    if (AttachedNode == null)
                    {
                        return;
                    }
                    var attachedModel = AttachedNode.NodeModel;


                    //把attachNodeModel加入dataFactory中
                    var repository = new NodeRepository(DatabaseType);
                    // The bracket model is added only if the attached model does not already hold
                    // it; otherwise the attached model is saved again, so repeated adds do not
                    // duplicate it.
                    if (!attachedModel.HasBracketData(bNode.NodeModel.identifier))
                    {
                        BracketModel bracketModel = bNode.AttachBracket.BracketModel;
                        repository.AddBracketModel(attachedModel, bracketModel, bNode.NodeModel);
                    }
                    else
                    {
                        repository.SaveToDatabase(attachedModel);
                    }

                    var bracket = bNode.AttachBracket;
                    if (AttachedNode.Brackets == null)
                    {
                        AttachedNode.Brackets = new List<MindBracket>();
                    }
                    AttachedNode.Brackets.Add(bracket);
                    AddBracketToMap(bracket);
                }
                else
                {  //如果节点是普通节点,则为父节点添加Node
                    // The parent is looked up in the live node tree by ParentId. If it is not
                    // there, nothing is saved or added.
                    var targetParentNode = this.RootNode.GetNodeFromNodeTree(node.NodeModel.ParentId);

                    if (targetParentNode == null)
                    {
                        return;
                    }

                    if (m_isFreeLayout)
                    {
                        if (!node.NodeModel.RelativeLocation.HasValue)
                        {
                            Point point = new Point();
                            // In free layout a node without a position goes 10 units right of the
                            // parent's last dragged child: a child at (200, 100) with width 80
                            // gives (290, 100). If a last dragged child exists but has no
                            // position, the point stays (0, 0).
                            if (targetParentNode.LastDragChild == null)
                            {
                                targetParentNode.SetDefaultLastDragNode();
                            }
                            if (targetParentNode.LastDragChild != null)
                            {
                                var lastdragChild = targetParentNode.LastDragChild;
                                if (lastdragChild.RelativePostion.HasValue)
                                {
                                    Point p = lastdragChild.NodeModel.RelativeLocation.Value;
                                    point = new Point(p.X + lastdragChild.Width + 10, p.Y);
                                }

                            }
                            else if (targetParentNode.NodeModel.RelativeLocation.HasValue)
                            {
                                Point p = targetParentNode.NodeModel.RelativeLocation.Value;
                                point = new Point(p.X + (targetParentNode.Width - node.Width) / 2d, p.Y + targetParentNode.Height + 45);
                            }
                            // The new node becomes the parent's last dragged child, so the next
                            // free-layout child is placed to its right.
                            targetParentNode.LastDragChild = node;
                            node.RelativePostion = point;
                            node.NodeModel.RelativeLocation = node.RelativePostion;
                        }
                    }

                    // The model is inserted under the parent model only when it is not already a
                    // child; otherwise it is just saved. This keeps redo from inserting it twice.
                    var parentModel = node.ParentNode.NodeModel;
                    var repository = new NodeRepository(DatabaseType);
                    if (!parentModel.Children.Contains(model))
                    {
                        repository.AddSubModel(model, nodeIndex, parentModel);
                    }
                    else
                    {
                        repository.SaveToDatabase(model);
                    }

                    targetParentNode.AddChildNode(node, nodeIndex, true);

                    // When the new child lands under a folded parent, the parent is unfolded, and
                    // an image node's image load is started first.
                    if (targetParentNode.Folded)
                    {
                        (node as MindImageNode)?.LoadImageAsync(true);
                        targetParentNode.UnfoldSelf();
                    }
                    node.ValidateSubNodes();
                    this.AddNode(node);
                }

                // Shows the node's own subtree unless it is folded, for nodes re-added with
                // children such as by redo.
                if (!node.Folded)
                {
                    node.ShowAllChildren();
                }

                if (node is MindImageNode)
                {
                    (node as MindImageNode).LoadImageAsync();
                }

                if (node is MindImageNode)
                {
                    (node as MindImageNode).SaveImage();
                }
            }, needTrack: false);
        }

        /// <summary>
        /// Removes a node from the repository and from the map. node is replaced with the instance
        /// found in the node tree by identifier, or null when none is found.
        /// </summary>
        public void DeleteNode(ref MindBaseNode node)
        {
            // Clears the flow chart's current node if it is the one being deleted.
            if (this.FlowChartManager.CurrentNode != null && this.FlowChartManager.CurrentNode == node)
            {
                this.FlowChartManager.CurrentNode = null;
            }
            NodeModel deleteModel = node.NodeModel;
            node = this.RootNode.GetNodeFromNodeTree(deleteModel.Identifier);

            if (node == null)
            {
                return;
            }

            var repository = new NodeRepository(DatabaseType);
            // The model is deleted first: a bracket is removed from its attached node's model, and
            // any other node from its parent model.
            if (node is MindBracketNode)
            {
                var bracketNode = node as MindBracketNode;
                var attachNode = bracketNode.GetAttachNode();
                if (attachNode != null)
                {
                    var attachModel = attachNode.NodeModel;
                    var bracketModel = bracketNode.AttachBracket?.BracketModel;
                    if (bracketModel != null)
                    {
                        repository.DeleteBracketforAttachNode(attachModel, bracketModel, deleteModel);
                    }
                }

            }
            else
            {
                repository.Delete(deleteModel.Parent, deleteModel);
            }

            // A bracket loses its children and is detached from both the map and its attached
            // node. A node with a parent loses its subtree and leaves the parent's child list. A
            // node without a parent is left on the map.
            if (node is MindBracketNode bracketNode1)
            {
                node.RemoveAllChildrenFromMap();
                var mindBracket = bracketNode1.AttachBracket;
                RemoveBracketFromMap(mindBracket);
                node.RemoveBracketFromAttachNode(mindBracket);
            }
            else if (node.ParentNode != null)
            {
                node.RemoveAllChildrenFromMap();
                this.RemoveNode(node);
                node.ParentNode.RemoveChildNode(node);
                // If the deleted node was the parent's last dragged child, the parent picks a new
                // default, so later free-layout placement does not use a removed node.
                if (node.ParentNode.LastDragChild != null && node.ParentNode.LastDragChild == node)
                {
                    node.ParentNode.SetDefaultLastDragNode();
                }
            }
            else
            {
                if (node.NodeModel.IsFloatingTheme)
                {

                }
            }
            this.HideNewBtn();
        }

        /// <summary>
        /// Creates an image node under parentNode, or under the root in a flow chart, and adds it
        /// inside an undo transaction. A null image shows a message and creates nothing.
        /// </summary>
        public void NewImageNode(MindBaseNode parentNode, BitmapSource image)
        {
            if (image == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.GetValue("ImagePathError"));
                return;
            }

            try
            {
                TrackManager.Instance.RecordNewImage(GetType().Name);
                if (IsFlowChart())
                {
                    parentNode = RootNode;
                }

                NodeModel model = new NodeModel();
                model.NodeType = MMNodeType.ImageNode;
                model.ParentId = parentNode.NodeModel.Identifier;
                model.Parent = parentNode.NodeModel;
                model.MapModel = this.MapModel;
                model.MapId = this.MapModel.Identifier;

                // Passing true makes InitNodeCustomStyleFromParent return at once, so image nodes
                // inherit no text style.
                this.InitNodeCustomStyleFromParent(model, parentNode, true);

                var node = MindBaseNode.createNodeFromModel(this.MapModel, model, this.Skin, image);

                node.ParentNode = parentNode;

                MindBaseNode lineStartNode = null;
                FlowChartLineModel lineModel = null;

                // The flow chart position and the line to the current node are worked out before
                // the transaction, the same way NewTextNode does.
                if (InitRelativeLocation(node))
                {   // 如果是流程图线的末端创建出来的节点
                    lineModel = new FlowChartLineModel();
                    lineModel.eID = node.NodeModel.identifier;
                    lineStartNode = FlowChartManager.CurrentNode;
                }

                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.RunUndoTransection(() =>
                    {
                        var targetNode = node;
                        
                        this.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            this.AddNodeControl(ref targetNode, null);
                            if (lineModel != null && lineStartNode != null)
                            {
                                lineStartNode.SetLineData(lineModel);
                            }
                        }, () =>
                        {
                            if (lineModel != null && lineStartNode != null)
                            {
                                lineStartNode.RemoveLineData(lineModel.getID());
                            }
                            this.DeleteNode(ref targetNode);
                        });
                    });
                    this.SelectNode(node);
                });
            }
            catch (Exception e)
            {
                // Any exception is logged and not rethrown, so the caller gets no sign that the
                // node was not added.
                Logger.LogException("add image node error！", e);
            }
        }

        /// <summary>
        /// Moves logical and keyboard focus to the map and tells the keyboard handler, so typed
        /// input reaches the map after editing starts.
        /// </summary>
        public void SetFocus()
        {
            Focus();
            FocusManager.SetFocusedElement(this, this);
            Keyboard.Focus(this);
            KeyboardHandler.SetFocus();
        }

        /// <summary>
        /// Converts the rectangle's corner to window coordinates and stores it as the only
        /// text-input composition bound. The size is kept unscaled.
        /// </summary>
        public void SetCompositionRect(Rect rect)
        {
            rect = new Rect(ConvertMapPointToWindow(rect.Location), rect.Size);
            KeyboardHandler.compositionBounds = new List<Rect>() { rect };
        }

        /// <summary>
        /// Maps a map point to screen coordinates. A normal window adds its Left and Top: a point
        /// at (50, 20) inside a window at (100, 200) gives (150, 220). A maximized window instead
        /// has 8 subtracted from X.
        /// </summary>
        public Point ConvertMapPointToScreen(Point point)
        {
            Point point1 = this.TranslatePoint(point, this.sourceWindow);
            if (sourceWindow.WindowState != WindowState.Maximized)
            {

                point1 = new Point(point1.X + sourceWindow.Left, point1.Y + sourceWindow.Top);
            }
            else
            {

                point1.X -= 8;
            }
            return point1;
        }

        /// <summary>
        /// Like ConvertMapPointToScreen, but then scales by m_scaleX and m_scaleY. With scale 1.5,
        /// (150, 220) becomes (225, 330). When maximized the 8 is subtracted after scaling. Without
        /// a sourceWindow the point is returned unchanged.
        /// </summary>
        public Point ConvertPointToMainWindow(Point point)
        {
            if (this.sourceWindow != null)
            {
                Point point1 = this.TranslatePoint(point, this.sourceWindow);
                if (this.sourceWindow.WindowState != WindowState.Maximized)
                {
                    point1 = new Point(point1.X + this.sourceWindow.Left, point1.Y + this.sourceWindow.Top);
                    point1 = new Point(point1.X * m_scaleX, point1.Y * m_scaleY);
                }
                else
                {
                    point1 = new Point(point1.X * m_scaleX, point1.Y * m_scaleY);
                    point1.X -= 8;
                }
                return point1;
            }
            return point;
        }
        /// <summary>
        /// TranslatePoint with null converts to the root of the visual tree. The result is then
        /// scaled by m_scaleX and m_scaleY.
        /// </summary>
        public Point ConvertMapPointToWindow(Point point)
        {
            Point point1 = this.TranslatePoint(point, null);
            return new Point(point1.X * m_scaleX, point1.Y * m_scaleY);
        }

        /// <summary>
        /// Passes the node, the text info and the editor's current struct associate text to the
        /// handler. Returns null when no handler is attached.
        /// </summary>
        public LatexInfo ProgressAssociateText(MindNormalNode node, AssociateTextInfo text)
        {
            return ProgressAssociateTextEvent?.Invoke(node, text, node.TextEditor.CurrentStructAssociateText);
        }

        /// <summary>
        /// Returns true only when a handler is attached and returns true; no handler counts as
        /// false.
        /// </summary>
        public bool SendHotKeyToAssociateForm(KeyEventArgs e)
        {
            var result = SendEventToAssociateFormEvent?.Invoke(e);
            return result == true;
        }
        /// <summary>
        /// Selects every node and its lines and raises NodeSelectedChanged. Does nothing without a
        /// root.
        /// </summary>
        public void SelectAll()
        {
            if (this.RootNode == null)
            {
                return;
            }

            CurrentSelectedNodes = this.RootNode.SelectAllNodes();
            // The root is added to a copy that is used only for selecting lines, so
            // CurrentSelectedNodes keeps whatever SelectAllNodes returned.
            if (!CurrentSelectedNodes.Contains(this.RootNode))
            {
                var results = CurrentSelectedNodes.GetRange(0, CurrentSelectedNodes.Count);
                results.Add(this.RootNode);
                this.SelectAllLines(results);
            }
            else
            {
                this.SelectAllLines(CurrentSelectedNodes);
            }

            this.NodeSelectedChanged?.Invoke(CurrentSelectedNodes);
        }

        /// <summary>
        /// Makes node the only selected node, unfolding its ancestors first, then scrolls it into
        /// view. Null is ignored.
        /// </summary>
        public void SelectNode(MindBaseNode node)
        {
            if (node == null)
            {
                return;
            }

            // 逐级展开必需的节点
            MindBaseNode tmpNode = node.ParentNode;
            var foldChanged = false;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                // Every folded ancestor up to the root is unfolded, and the map renders once
                // afterwards rather than per ancestor.
                while (tmpNode != null)
                {
                    if (tmpNode.Folded || tmpNode.NodeModel.IsFolded == true)
                    {
                        foldChanged = true;
                        tmpNode.UnfoldSelf();
                    }

                    tmpNode = tmpNode.ParentNode;
                }
            }, needTrack: false);

            if (foldChanged)
            {
                Render();
            }

            // If the node is already the sole selection, it is selected again and the method
            // returns, with no change event and no scroll.
            if (CurrentSelectedNodes.Count == 1 && CurrentSelectedNodes.Contains(node))
            {
                node.Select();
                return;
            }
            else
            {
                foreach (var item in CurrentSelectedNodes)
                {
                    item.UnSelect();
                }

                CurrentSelectedNodes = new List<MindBaseNode>();
                node.Select();
                CurrentSelectedNode = node;
                CurrentSelectedNodes.Add(node);
                this.NodeSelectedChanged?.Invoke(CurrentSelectedNodes);
            }


            // Scrolling runs on a background task after a 10 ms wait, so SelectNode returns before
            // the scroll happens.
            Task.Run(() =>
            {
                Thread.Sleep(10);
                //滚动到可现实位置
                this.ScrollNodeToVisibleRect(node);
            });
        }

        /// <summary>
        /// Finds the control for the model in the node tree and selects it; nothing happens if none
        /// matches.
        /// </summary>
        public void SelectNode(NodeModel nodeModel)
        {
            var node = this.RootNode.GetNodeByModel(nodeModel);
            if (node != null)
            {
                this.SelectNode(node);
            }
        }

        /// <summary>
        /// Records node as the node being edited and starts editing unless it already is, then
        /// takes keyboard focus. The node's control is removed from the map and added again with
        /// false before editing starts.
        /// </summary>
        public void EditNode(MindNormalNode node, bool isTableInit = false, bool showPopup = false)
        {
            CurrentEditNode = node;

            this.RemoveNode(node);
            this.AddNode(node, false);

            if (!node.IsEditing)
            {
                node.StartEdting(isTableInit, showPopup);
            }
            SetFocus();
        }

        /// <summary>
        /// Ends the current edit, clears the associate-text state by sending null info and an empty
        /// string, closes the formula keyboard and clears CurrentEditNode. Does nothing when no
        /// node is being edited.
        /// </summary>
        public void EndEditNode(bool needFocus = true)
        {
            if (CurrentEditNode == null)
            {
                return;
            }

            CurrentEditNode.EndEdting(needFocus);
            this.ProgressAssociateTextEvent?.Invoke(CurrentEditNode, null, "");

            //任何编辑公式的地方都可以触发这个事件
            this.CloseFormulaKeyboard();

            CurrentEditNode = null;
        }

        /// <summary>
        /// Puts unsaved copies of the topmost selected nodes on the paste board, with their
        /// brackets. An empty list returns before the paste board is cleared, so the old contents
        /// stay.
        /// </summary>
        public void CopyNode(List<MindBaseNode> nodes)
        {
            if (nodes.Count == 0)
            {
                return;
            }

            PasteBoard.DefaultPasteBoard().ClearNodeModel();
            List<MindBaseNode> topNodes = GetTopNodes(nodes);
            // The copies are ordered by X in line or free layout and by Y otherwise, so a paste
            // keeps their on-screen order.
            if (MapModel.LayoutType == PageLayoutType.Line || MapModel.isFreelayout)
            {
                topNodes = topNodes.OrderBy(s => s.Location.X).ToList();
            }
            else
            {
                topNodes = topNodes.OrderBy(s => s.Location.Y).ToList();
            }

            var allModel = new List<NodeModel>();
            foreach (var node in topNodes)
            {
                allModel.Add(node.NodeModel);
            }

            NodeRepository repository = new NodeRepository(DatabaseType);
            Dictionary<string, string> oldNewGuids = new Dictionary<string, string>();
            // oldNewGuids collects the old-to-new identifier mapping, which CopyBrackets uses to
            // point copied brackets at the copied nodes.
            var copyModels = repository.CopyNodeModelsWithoutSave(allModel, ref oldNewGuids);
            PasteBoard.DefaultPasteBoard().AddNodeModels(copyModels);

            CopyBrackets(nodes, topNodes, copyModels, oldNewGuids);
        }

        /// <summary>
        /// Maps each node to its top node within CurrentSelectedNodes, not within nodes, and drops
        /// nodes for which none is found.
        /// </summary>
        private List<MindBaseNode> GetTopNodes(List<MindBaseNode> nodes)
        {
            List<MindBaseNode> topNodes = new List<MindBaseNode>();
            foreach (MindBaseNode node in nodes)
            {
                var topNode = node.GetTopNodeFromNodeList(CurrentSelectedNodes);
                if (topNode != null)
                {
                    topNodes.Add(topNode);
                }
            }

            return topNodes;
        }

        /// <summary>
        /// Copies before deleting, so the models are on the paste board by the time the nodes are
        /// removed.
        /// </summary>
        public void CutNode(List<MindBaseNode> nodes)
        {
            CopyNode(nodes);
            DeleteNode(nodes);
        }
    }
}
