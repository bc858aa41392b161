/*
 * Changes line colour, thickness and end caps for the whole map or for the selected lines, and
 * works out the line style a node or line actually draws with. It also builds bracket ranges from
 * the selected nodes, copies and pastes brackets with their nodes, pastes images from the system
 * clipboard, and starts connector creation. Map-wide changes first set the value on RootNode
 * inside an undoable transaction. A second transaction then clears any per-node overrides, so
 * descendants fall back to the root value through the Get* resolvers. Bracket creation runs from
 * the selection through GetBracketModelBySelectNodes, then buildSameLevelBracketModel, then
 * NewBracket, and finally AddBracketNode.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.Mind.FormulaLib.Controls;
using MM.UI.Commons.Tip;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Clipboard = System.Windows.Clipboard;
using ELLEDEX.MapLibrary.Layout;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        /// <summary>
        /// 修改导图上所有选中节点的线条颜色。
        /// </summary>
        /// <param name="lineColor"></param>
        public void LineColorChanged(string lineColor)
        {
            // Without a root there is nothing to colour, and every later step reads
            // RootNode.NodeModel.
            if (RootNode == null) return;
            // When lines are selected, only those lines are recoloured, and the root value and
            // node overrides are left as they are.
            if (this.CurrentSelectedLines != null && CurrentSelectedLines.Count > 0)
            {
                this.ChangeSelectLineColor(lineColor);
                return;
            }
            else
            {
                // In colour mode every line under the root's children goes through
                // RecursionSelectAllLines, and ChangeSelectLineColor then recolours whatever
                // CurrentSelectedLines holds. The root-level path below is skipped.
                if (Skin.isColorMode)  //彩虹线，需要选择所有连线
                {
                    RecursionSelectAllLines(RootNode.ChildNodes);
                    ChangeSelectLineColor(lineColor);
                    return;
                }
            }

            // Captured before the transaction so that the undo closure can restore the exact
            // previous root colour.
            string oldType = RootNode.NodeModel.LineColor;
            // Flowchart roots skip this shortcut because their child lines are recoloured
            // separately through ChangeAllLineColor. Picking the same colour again therefore still
            // reaches the children.
            if ((oldType == lineColor) && !(RootNode is FlowChartNode))
            {
                return;
            }

            this.RunUndoTransection(() =>
            {
                if (RootNode is FlowChartNode)
                {
                    // For flowchart maps, every direct child of the root also gets the colour
                    // through its own undoable SetAllLineColorWithUndo, before the root value
                    // changes.
                    ChangeAllLineColor(lineColor, true, false);
                }

                // Both the do and the undo action raise MapChanged, so listeners see the root
                // colour change in both directions.
                this.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    RootNode.SetLineColor(null, lineColor);
                    MapChanged.Invoke(this.MapModel);
                },
                () =>
                {
                    RootNode.SetLineColor(null, oldType);
                    MapChanged.Invoke(this.MapModel);
                });
            }, needSaveData: true, needRefreshMap: true);
            // Descendants that carry their own "LineColor" are gathered after the root change.
            // Each one is then reset to an empty string, which GetLineColor treats as unset
            // through IsNullOrEmpty, so it inherits again.
            List<MindBaseNode> listNodes = new List<MindBaseNode>();
            RootNode.AllChildHasCustomType("LineColor", listNodes);
            if (listNodes.Any())  //有线条要修改
            {
                string defType = "";
                this.RunUndoTransection(() =>
                {
                    foreach (var item in listNodes)
                    {
                        item.SetLineColorUndo(null, defType);
                    }
                }, needSaveData: true, needRefreshMap: true);
            }
        }

        /// <summary>
        /// 修改导图上全部线条颜色。
        /// </summary>
        /// <param name="lineColor"></param>
        private void ChangeAllLineColor(string lineColor, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            // Only a flowchart root is handled here. For any other root this method does nothing.
            FlowChartNode flowChartNode = RootNode as FlowChartNode;

            if (flowChartNode != null)
            {
                foreach (var item in flowChartNode.ChildNodes)
                {
                    item.SetAllLineColorWithUndo(lineColor);
                }
            }
        }

        public void ChangeSelectLineColor(string lineColor)
        {
            // Each selected line is recoloured through the node it is attached to, so that node
            // records the per-line undo. The map is not refreshed here.
            var allLines = this.CurrentSelectedLines;
            if (allLines != null && allLines.Count > 0)
            {

                this.RunUndoTransection(() =>
                {
                    foreach (var line in allLines)
                    {
                        // The line is passed along so the colour applies to that single line and
                        // not to the node's whole line set.
                        line.AttachedNode.SetLineColorUndo(line, lineColor);
                    }
                }, needSaveData: true, needRefreshMap: false);
            }
        }

        /// <summary>
        /// 修改线条粗细。
        /// </summary>
        /// <param name="lineThickness">线条粗细</param>
        public void LineThicknessChanged(MMLineThickness lineThickness)
        {
            if (RootNode == null) return;

            // Only the root's own thickness is compared. Descendant overrides are cleared below
            // even when the root value is unchanged, unless this early return fires.
            MMLineThickness oldType = RootNode.NodeModel.LineThickness;
            if (oldType == lineThickness)
            {
                return;
            }

            // The root thickness change is registered as a do/undo pair, and both halves raise
            // MapChanged.
            this.RunUndoTransection(() =>
            {
                this.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    RootNode.SetLineThickness(null, lineThickness);
                    MapChanged.Invoke(this.MapModel);
                },
                () =>
                {
                    RootNode.SetLineThickness(null, oldType);
                    MapChanged.Invoke(this.MapModel);
                });
            }, needSaveData: true, needRefreshMap: true);
            // Nodes with a custom "LineThickness" are reset to MMLineThickness.Default.
            // GetLineThickness treats that value as "use the root's thickness", so they follow the
            // new root value.
            List<MindBaseNode> listNodes = new List<MindBaseNode>();
            RootNode.AllChildHasCustomType("LineThickness", listNodes);
            if (listNodes.Any())  //有线条要修改
            {
                MMLineThickness defType = MMLineThickness.Default;
                this.RunUndoTransection(() =>
                {
                    foreach (var item in listNodes)
                    {
                        item.SetLineThicknessUndo(null, defType);
                    }
                }, needSaveData: true, needRefreshMap: true);
            }
        }

        /// <summary>
        /// 修改线条端头。
        /// </summary>
        /// <param name="lineCapTypes">线头类型</param>
        public void LineCapChanged(LineCapType[] lineCapTypes)
        {
            if (RootNode == null) return;

            // The current root caps are packed in front/end order, matching the order of
            // lineCapTypes and of the arrays GetLineCaps returns.
            LineCapType[] oldType = new LineCapType[2] { RootNode.NodeModel.FrontLineCap, RootNode.NodeModel.EndLineCap };
            // If both ends are unchanged, no transaction is created.
            if (MindBaseNode.isEqualCap(oldType, lineCapTypes))
            {
                return;
            }

            this.RunUndoTransection(() =>
            {
                this.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    RootNode.SetLineCaps(null, lineCapTypes);
                    MapChanged.Invoke(this.MapModel);
                },
                () =>
                {
                    RootNode.SetLineCaps(null, oldType);
                    MapChanged.Invoke(this.MapModel);
                });
            }, needSaveData: true, needRefreshMap: true);
            List<MindBaseNode> listNodes = new List<MindBaseNode>();
            RootNode.AllChildHasCustomType("LineCap", listNodes);
            if (listNodes.Any())  //有线条要修改
            {
                // This is a fresh two-element array, so both entries hold the LineCapType zero
                // value. Every overriding node receives the same array instance.
                LineCapType[] defType = new LineCapType[2];
                this.RunUndoTransection(() =>
                {
                    foreach (var item in listNodes)
                    {
                        item.SetLineCapsWithUndo(null, defType);
                    }
                }, needSaveData: true, needRefreshMap: true);
            }
        }

        /// <summary>
        /// 获得根节点的线条颜色。
        /// </summary>
        /// <returns></returns>
        public string GetLineColor(MindBaseNode node = null, MindLine line = null)
        {
            // With no node given, the root's style is resolved.
            if (node == null)
            {
                node = RootNode;
            }
            if (node != null)
            {
                // A line with a non-normal LineID uses its own stored colour first. Without one it
                // takes the root colour on flowchart nodes, and the skin's line colour otherwise,
                // without ever reaching the node's own colour below.
                if (line != null && line.LineID != MindLine.NormalID)
                {
                    LineBaseModel baseModel = line.GetLineData();
                    if (baseModel != null && !string.IsNullOrEmpty(baseModel.color))
                    {
                        return baseModel.color;
                    }
                    else
                    {
                        if ((node is FlowChartNode) && !string.IsNullOrEmpty(RootNode.NodeModel.LineColor))
                        {
                            return RootNode.NodeModel.LineColor;
                        }
                        return ELLEDEX.Infrastructure.Utils.ColorRgbaToString(Skin.lineColor);
                    }
                }
                // A node's own colour wins next. An empty string counts as no colour.
                if (!string.IsNullOrEmpty(node.NodeModel.LineColor))  //子节点有自己的线条颜色
                {
                    return node.NodeModel.LineColor;
                }
                else  //子节点随主节点而改变色系
                {
                    // In colour mode the palette entry is chosen by MainNodeColorNumber modulo the
                    // palette size. For example, 6 colours and number 8 give index 2, and 8 modulo
                    // 6 is 2. The Count > 0 check avoids a division by zero.
                    if (Skin.isColorMode && Skin.ColorGroup.Count > 0)
                    {
                        int index = node.MainNodeColorNumber % (Skin.ColorGroup.Count);
                        return ELLEDEX.Infrastructure.Utils.ColorRgbaToString(Skin.ColorGroup[index]);
                    }
                }
            }
            // Last fallbacks are the root's colour and then the skin's default line colour. The
            // skin colour is always returned when there is no root.
            if (RootNode != null && !string.IsNullOrEmpty(RootNode.NodeModel.LineColor))
            {
                return RootNode.NodeModel.LineColor;
            }
            return ELLEDEX.Infrastructure.Utils.ColorRgbaToString(Skin.lineColor);
        }

        /// <summary>
        /// Only node data decides the type. UseParent and a missing root both yield
        /// MapModel.LineType directly, so intermediate ancestors are never consulted.
        /// </summary>
        public MMLineType GetLineType(MindBaseNode node = null, MindLine line = null)
        {
            if (node == null)
            {
                node = RootNode;
            }
            if (node == null)
            {
                return MapModel.LineType;
            }
            if (node.NodeModel.LineType == MMLineType.UseParent)
            {
                return MapModel.LineType;
            }
            return node.NodeModel.LineType;
        }

        public double GetLineThicknessIndexValue(MindBaseNode node = null, MindLine line = null)
        {
            // The resolved thickness enum is turned into a numeric drawing value by the shared
            // BaseLineHelper instance.
            return BaseLineHelper.ShareInstance().GetLineThicknessIndexValue(this.GetLineThickness(node, line));
        }

        public MMLineThickness GetLineThickness(MindBaseNode node = null, MindLine line = null)
        {
            if (node == null)
            {
                node = RootNode;
            }
            if (node == null)
            {
                return MMLineThickness.Default;
            }
            // A line's own stored thickness is used only when it is zero or more. A negative value
            // means "unset", so resolution falls through to the node.
            if (line != null && line.LineID != MindLine.NormalID)
            {
                LineBaseModel baseModel = line.GetLineData();
                if (baseModel != null && baseModel.thickness >= 0)
                {
                    return (MMLineThickness)baseModel.thickness;
                }
            }
            MMLineThickness lineThickness = node.NodeModel.LineThickness;
            // Default on the node means "inherit from the root". The root's value is returned as
            // is, even if it is also Default.
            if ((lineThickness == MMLineThickness.Default) && (RootNode != null))
            {
                lineThickness = RootNode.NodeModel.LineThickness;
            }
            return lineThickness;
        }

        public LineCapType[] GetLineCaps(MindBaseNode node = null, MindLine line = null)
        {
            if (node == null)
            {
                node = RootNode;
            }
            // Both ends start as Silent. That value is returned when there is no node at all.
            LineCapType[] caps = { LineCapType.Silent, LineCapType.Silent };
            if (node == null)
            {
                return caps;
            }
            if (line != null && line.LineID != MindLine.NormalID)
            {
                LineBaseModel baseModel = line.GetLineData();
                // Line-level caps are used only when both ends are stored, meaning both are zero
                // or more. If just one is stored, both ends are resolved from the nodes.
                if (baseModel != null && baseModel.fCap >= 0 && baseModel.eCap >= 0)
                {
                    caps[0] = (LineCapType)baseModel.fCap;
                    caps[1] = (LineCapType)baseModel.eCap;
                    return caps;
                }
            }
            // Each end is resolved on its own. A node with a front cap set and the end cap left at
            // Default yields its own front cap and the root's end cap.
            if (node.NodeModel.FrontLineCap != LineCapType.Default)
            {
                caps[0] = node.NodeModel.FrontLineCap;
            }
            else
            {
                if (RootNode != null)
                {
                    caps[0] = RootNode.NodeModel.FrontLineCap;
                }
            }
            if (node.NodeModel.EndLineCap != LineCapType.Default)
            {
                caps[1] = node.NodeModel.EndLineCap;
            }
            else
            {
                if (RootNode != null)
                {
                    caps[1] = RootNode.NodeModel.EndLineCap;
                }
            }
            return caps;
        }

        /// <summary>
        /// 添加附注节点。
        /// </summary>
        /// <param name="attachNode">附属节点。</param>
        /// <param name="bracketNode">附注节点。</param>
        private void AddBracketNode(MindBaseNode attachNode, MindBracketNode bracketNode)
        {
            try
            {
                // A null bracket node and flowchart maps are ignored silently. NewBracket still
                // renders afterwards.
                if (bracketNode == null)
                {
                    return;
                }
                if (IsFlowChart())
                {
                    return;
                }
                NodeModel subNodeModel = bracketNode.NodeModel;

                // The bracket's node model takes its custom style from the attached node before it
                // is added, so its appearance matches at creation time.
                InitNodeCustomStyleFromParent(subNodeModel, attachNode, true);

                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    // needSaveData is false because the do action saves the attached node's data
                    // itself. The undo action deletes the same control through targetNode.
                    this.RunUndoTransection(() =>
                    {
                        MindBaseNode targetNode = bracketNode;
                        this.MapModel.UndoMG.RunAndRegisterUndoAction(
                        () =>
                        {
                            AddNodeControl(ref targetNode, null);
                            attachNode.SaveData();
                        }
                        , () =>
                        {
                            DeleteNode(ref targetNode);
                        });
                    }, needSaveData: false, needRefreshMap: true);

                    // The new bracket node is selected once the undoable add has run inside the
                    // data transaction.
                    SelectNode(bracketNode);
                }
                , null, true);
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so callers receive no failure signal.
                Logger.LogException("add image node error！", ex);
            }
        }

        #region 复制附注

        /// <summary>
        /// 复制附注
        /// </summary>
        /// <param name="nodes"></param>
        private void CopyBrackets(List<MindBaseNode> nodes, List<MindBaseNode> realNodes, List<NodeModel> copyNodes, Dictionary<string, string> idPairs)
        {
            // Builds a dictionary from a key string to the BracketModel for each existing bracket
            // that should travel with the copied nodes, then hands it to the default pasteboard.
            if (brackets != null && brackets.Any())
            {
                Dictionary<string, BracketModel> bracketDic = new Dictionary<string, BracketModel>();
                foreach (var child in brackets)
                {
                    MindBracket bracket = child as MindBracket;
                    if (bracket != null)
                    {
                        MindBaseNode attachedNode = bracket.AttachedNode;
                        // These are the sibling nodes that the bracket's Range covers under its
                        // attached node.
                        List<MindBaseNode> childNodes = attachedNode.GetChildNodeByRange(bracket.Range, false);
                        bool include = true;
                        foreach (var node in childNodes)
                        {
                            // A bracket is copied only if every node it covers is in the copied
                            // list.
                            if (!nodes.Contains(node))
                            {
                                include = false;
                            }
                        }
                        //附注的附属节点在复制的节点列表中，则复制附注
                        //但是如果附注的附属节点是复制节点的祖先节点，即复制的子树中包含附注的附属节点，则不需要复制
                        //例如：将节点A到节点D复制粘贴，并且D下有附注，附注的附属节点就是A（ABCD成一条线），这时候就不需要复制了
                        for (MindBaseNode ancestor = attachedNode; ancestor != null; ancestor = ancestor.ParentNode)
                        {
                            // If the attached node or any of its ancestors is itself a copied
                            // root, the bracket already comes along inside that subtree and must
                            // not be added a second time.
                            if (realNodes.Contains(ancestor))
                            {
                                include = false;
                            }
                        }
                        if (include)
                        {
                            List<NodeModel> newChildNodes = new List<NodeModel>();
                            foreach (var node in childNodes)
                            {
                                string oldId = node.NodeModel.identifier;
                                // The indexer throws KeyNotFoundException if a covered node has no
                                // entry in idPairs. That exception is not caught here.
                                string newId = idPairs[oldId];
                                NodeModel copyNode = copyNodes.Find(p => p.identifier == newId);
                                // If any covered node has no copied model, the whole bracket is
                                // skipped rather than copied partially.
                                if (copyNode == null)
                                {
                                    include = false;
                                    break;
                                }
                                else
                                {
                                    newChildNodes.Add(copyNode);
                                }
                            }
                            if (include)
                            {
                                // Keys come from GetChildsStr over the copied models. If two
                                // brackets produce the same string, Dictionary.Add throws.
                                string str = GetChildsStr(newChildNodes);
                                bracketDic.Add(str, bracket.BracketModel);
                            }
                        }
                    }
                }
                // The dictionary is stored even when it is empty, provided the map has brackets.
                PasteBoard.DefaultPasteBoard().AddBracketModel(bracketDic);
            }
        }

        private void PasteBracketModel(Dictionary<string, BracketModel> bracketDic, List<NodeModel> nodeModels, MindBaseNode targetNode, Dictionary<string, string> idPairs)
        {
            // An empty dictionary means no brackets were copied, and nothing happens.
            if (bracketDic.Count > 0)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    targetNode.UnfoldSelf(false, true);

                    this.RunUndoTransection(() =>
                    {
                        foreach (var pair in bracketDic)
                        {
                            // PasteBracketModel splits the key on commas and uses only its first
                            // id to locate the bracket's position among the pasted children.
                            List<string> ids = pair.Key.Split(',').ToList();
                            BracketModel bracketModel = pair.Value;
                            string oldFirstId = ids.FirstOrDefault();
                            if (!string.IsNullOrEmpty(oldFirstId))
                            {
                                // idPairs must contain the first id, or the indexer throws. If the
                                // mapped id is not among targetNode's direct children, the bracket
                                // is skipped.
                                string newId = idPairs[oldFirstId];
                                var pastedChild = targetNode.ChildNodes.Find(p => ((MMNodeBase)p.NodeModel).identifier == newId);
                                if (pastedChild != null)
                                {
                                    int firstIndex = targetNode.ChildNodes.IndexOf(pastedChild);
                                    // The target is looked up again in the tree by identifier, as
                                    // the inline note explains, and the bracket is pasted onto
                                    // that instance.
                                    MindBaseNode targetNode1 = RootNode.GetNodeFromNodeTree(targetNode.NodeModel.Identifier);//如果添加附注的图片节点，重新获取一次图片节点
                                    BracketModel newBracketModel = bracketModel.Clone(true);
                                    int count = newBracketModel.nodeIndexRange.Length;
                                    // The copied range keeps its length but starts at the pasted
                                    // first child's index. A 3-node bracket whose first child
                                    // lands at index 4 becomes Range(4, 3).
                                    newBracketModel.nodeIndexRange = new Range(firstIndex, count);
                                    targetNode1.PasteBracket(newBracketModel);
                                }
                            }
                        }
                    }, needSaveData: true, needRefreshMap: true);
                }, null, false);
            }
        }

        #endregion

        #region 粘贴系统剪切板的图片

        private bool PasteSystemClipBoradImage(MindBaseNode targetNode)
        {
            // Clipboard images are considered only when the internal pasteboard has nothing valid
            // to paste, so internal copies take priority.
            if (PasteBoard.DefaultPasteBoard().VaildPasteType == CurrentVaildPasteType.None)
            {
                try
                {
                    BitmapSource bitSource = Clipboard.GetImage();
                    var dataObject = Clipboard.GetDataObject();
                    // A bitmap from Clipboard.GetImage that is an InteropBitmap becomes one image
                    // node directly.
                    if (bitSource is InteropBitmap)
                    {
                        targetNode.UnfoldSelf(false);
                        NewImageNode(targetNode, bitSource);
                        return true;
                    }
                    else if (dataObject.GetDataPresent(DataFormats.FileDrop)) // 文件格式
                    {
                        var files = dataObject.GetData(DataFormats.FileDrop) as string[];
                        // For dropped files, each non-empty path becomes its own image node. The
                        // method reports true once the list is non-empty, even though individual
                        // paths may be skipped.
                        if (files != null && files.Count() > 0)
                        {
                            foreach (string file in files)
                            {
                                if (!string.IsNullOrEmpty(file))
                                {
                                    // The using statement covers the following if block, so the
                                    // loaded bitmap is disposed after its compressed copy has been
                                    // turned into a node.
                                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(file))
                                    if (bitmap != null)
                                    {
                                        // The bitmap goes through CompressBitmapToLessNumMB with a
                                        // limit argument of 2 before it is converted to a WPF
                                        // image.
                                        var newBitmap = NodeRepository.CompressBitmapToLessNumMB(bitmap, 2);
                                        var bitImage = ConvertImageToBitmapImage(newBitmap);
                                        targetNode.UnfoldSelf(false);
                                        NewImageNode(targetNode, bitImage);
                                    }
                                }
                            }
                            return true;
                        }
                    }
                    else
                    {
                        // Other clipboard formats are only logged, and the method returns false.
                        Logger.LogWarn("The data in system clipboard is not Bitmap or FileDrop format !",null);
                    }
                }
                catch (Exception ex)
                {
                    // If a file cannot be loaded as a bitmap, the exception lands here and returns
                    // false. Image nodes already created for earlier files stay in place.
                    Logger.LogException("从剪切板粘贴图片节点时出错", ex);
                    return false;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// 删除节点内的线条文本。
        /// </summary>
        private void DeleteLineText(LineTextBox lineText)
        {
            // Text is cleared only when it is not being edited and belongs to a line. SaveText
            // then persists the empty text.
            if (lineText != null && !lineText.OnEditing && lineText.AttachedLine != null)
            {
                lineText.Text = "";
                lineText.SaveText();
            }
        }

        /// <summary>
        /// 此方面应该放在MapContainer内的，但是由于导图内的一些方法要调用但是MapContainer无法调用，因而就在此构造方法中暂时这样添加。
        /// </summary>
        public void NewFloatTheme()
        {
            // Only the cursor changes here. No theme node is created in this method.
            Cursor = FloatThemeCursor;
        }

        /// <summary>
        /// 创建连接线。
        /// </summary>
        public void CreateNewConnector()
        {
            if (CurrentSelectedNodes != null)
            {
                // With more than two nodes selected, connector creation is refused and the cursor
                // is left unchanged.
                if (CurrentSelectedNodes.Count > 2)
                {
                    return;
                }
                if (CurrentSelectedNodes.Count == 2)
                {
                    try
                    {
                        // With exactly two selected, the first node connects to the second
                        // immediately.
                        CurrentSelectedNodes[0].NewConnectLine(CurrentSelectedNodes[1]);
                        return;
                    }
                    catch (Exception exc)
                    {
                        // After a failure the code falls through to cursor mode below, with
                        // _preCreateConnector set to 0.
                        MindMessageBox.ShowError("创建关系线失败！", null);
                        Logger.LogException("创建关系线出现异常！", exc);
                    }
                }
            }
            // Records how many nodes are still to be picked: 2 with no selection, 1 with one
            // selected node. The connect cursor signals that picking mode is on.
            _preCreateConnector = 2 - (CurrentSelectedNodes == null ? 0 : CurrentSelectedNodes.Count);
            Cursor = ConnectCursor;
        }

        /// <summary>
        /// 创建附注
        /// </summary>
        public void CreateNewBracket()
        {
            RunUndoTransection(() =>
            {
                // The models and attach nodes are computed inside the undo transaction, so all
                // brackets created below belong to it.
                GetBracketModelBySelectNodes(out List<BracketModel> bracketModels, out List<MindBaseNode> attachNodes);
                List<NodeModel> nodeModels = attachNodes.ConvertAll(p => p.NodeModel);
                // With nothing selected there are no attach nodes, and the transaction body ends.
                if (!attachNodes.Any())
                {
                    return;
                }
                // The nodes are registered in the file-modify check pool before any bracket is
                // added.
                List<NodeModel> preModifiedNodes = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModels(nodeModels);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.MapModel, preModifiedNodes);

                foreach (var attachNode in attachNodes)
                {
                    List<BracketModel> models = bracketModels.FindAll(p => p.attachedNodeId == attachNode.NodeModel.identifier);
                    // No computed model means the attach node itself was selected, which is the
                    // case for the root. The bracket then covers all of its children starting at
                    // index 0.
                    if (models == null || !models.Any())
                    {
                        var nodes = attachNode.ChildNodes;
                        bool isLeft = false;
                        // For the root in a bidirectional layout, the range covers RightChildren
                        // when there are any, and LeftChildren otherwise.
                        if (attachNode.ParentNode == null && this.MapModel.LayoutType == PageLayoutType.BidirectinalImaging)
                        {
                            var leftChildren = attachNode.RightChildren;
                            if (leftChildren != null && leftChildren.Any())
                            {
                                nodes = leftChildren;
                                isLeft = true;
                            }
                            else
                            {
                                nodes = attachNode.LeftChildren;
                            }
                        }
                        if (nodes != null && nodes.Any())
                        {
                            Range range = new Range(0, nodes.Count());
                            if (!CanCreateBracket(attachNode, range))
                            {
                                // A range that CanCreateBracket rejects ends the whole lambda.
                                // Remaining attach nodes and the final modify-state check are
                                // skipped.
                                return;
                            }
                            if (isLeft)
                            {
                                BracketModel model = createBracketModel(range, attachNode);
                                NewBracket(attachNode, model);
                            }
                            else
                            {
                                BracketModel model = createBracketModel(range, attachNode);
                                NewBracket(attachNode, model);
                            }
                        }
                    }
                    else
                    {
                        foreach (BracketModel model in models)
                        {
                            if (model != null)
                            {
                                if (!CanCreateBracket(attachNode, model.nodeIndexRange))
                                {
                                    // As above, one rejected model stops the creation of every
                                    // later bracket in this call.
                                    return;
                                }
                                NewBracket(attachNode, model);
                            }
                        }
                    }
                }

                // Only local-data maps re-check file modification state after the brackets are
                // added.
                if (DatabaseType == DatabaseType.LocalData)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(this.MapModel);
                }
            }, needSaveData: true, needRefreshMap: false);
        }

        /// <summary>
        /// 获取当前范围符合条件的范围取值。
        /// </summary>
        /// <param name="bracketModels"></param>
        /// <param name="attachNodes"></param>
        private void GetBracketModelBySelectNodes(out List<BracketModel> bracketModels, out List<MindBaseNode> attachNodes)
        {
            // Both outputs are always assigned, and they stay empty when nothing is selected.
            bracketModels = new List<BracketModel>();
            attachNodes = new List<MindBaseNode>();

            if (CurrentSelectedNodes == null)
            {
                return;
            }

            if (!CurrentSelectedNodes.Any())
            {
                return;
            }
            List<MindBaseNode> allSelectNodes = CurrentSelectedNodes.ToList();
            List<MindBaseNode> deleteNodes = new List<MindBaseNode>();
            //记录 父亲节点 - 属于父亲节点的直接孩子节点
            Dictionary<MindBaseNode, List<MindBaseNode>> parent_child = new Dictionary<MindBaseNode, List<MindBaseNode>>();
            // Selected nodes are grouped by parent. A node without a parent becomes an attach node
            // itself. A node whose parent is also selected is dropped, because the parent's own
            // bracket covers it. Every other node joins its parent's group, and that parent
            // becomes an attach node once.
            foreach (var node in allSelectNodes)
            {
                var parent = node.ParentNode;
                if (parent == null)
                {
                    attachNodes.Add(node);
                }
                else if (allSelectNodes.Contains(parent))
                {
                    deleteNodes.Add(node);
                }
                else if (parent_child.Keys.Contains(parent))
                {
                    parent_child[parent].Add(node);
                }
                else
                {
                    List<MindBaseNode> value = new List<MindBaseNode>();
                    value.Add(node);
                    parent_child.Add(parent, value);
                    attachNodes.Add(parent);
                }
            }

            if (deleteNodes.Any())
            {
                deleteNodes.ForEach(n => allSelectNodes.Remove(n));
            }

            // In a bidirectional layout each parent's child order is refreshed first, because the
            // indices read below depend on it. Failures are logged and bracket building continues.
            if (this.MapModel.LayoutType == PageLayoutType.BidirectinalImaging)
            {
                try
                {
                    foreach (var pair in parent_child)
                    {
                        MindBaseNode parent = pair.Key;
                        this.UpdateRootChildsOrder(parent);
                    }
                }
                catch (Exception ex)
                {
                    ELLEDEX.Infrastructure.Log.Logger.LogException("双向导图生成摘要异常！", ex);
                }
            }

            foreach (var pair in parent_child)
            {
                // Each parent's selected children are split into contiguous runs by logic index,
                // and each run becomes one model.
                List<BracketModel> tempbracketModels = buildSameLevelBracketModel(pair.Value, IndexType.LogicIndex);
                bracketModels.AddRange(tempbracketModels);
            }
        }

        private List<BracketModel> buildSameLevelBracketModel(List<MindBaseNode> childs, IndexType indexType)
        {
            List<BracketModel> bracketModels = new List<BracketModel>();

            // childs must be non-empty, because First() and Last() throw on an empty list.
            var orderChilds = childs.OrderBy(p => p.GetNodeIndexAt(indexType)).ToList();

            int sIndex = orderChilds.First().GetNodeIndexAt(indexType);
            int eIndex = orderChilds.Last().GetNodeIndexAt(indexType);

            Range range = new Range(sIndex, 1);
            int j = 1;
            int count = orderChilds.Count;
            // Walks the sorted indices, extending the current run while they are consecutive.
            // Indices 1, 2, 4, 5 and 7 give Range(1, 2), Range(4, 2) and Range(7, 1).
            for (int i = sIndex + 1; i <= eIndex && j < count; ++j, ++i)
            {
                var child = orderChilds[j];
                int index = child.GetNodeIndexAt(indexType);
                if (i < index)
                {
                    //添加当前的片段
                    var tempParent = child.ParentNode;
                    BracketModel model = createBracketModel(range, tempParent);
                    bracketModels.Add(model);

                    //初始化开始片段
                    range = new Range(index, 1);
                    // The expected index is moved to this child's index. The loop's ++i then
                    // expects the next consecutive index.
                    i = index;
                }
                else if (i == index)
                {
                    range.Length++;
                }
            }
            // The run still open when the loop ends is emitted here, attached to the parent of the
            // last child.
            BracketModel lastModel = createBracketModel(range, orderChilds.Last().ParentNode);
            bracketModels.Add(lastModel);

            return bracketModels;
        }

        private BracketModel createBracketModel(Range range, MindBaseNode attachNode)
        {
            // Every new model uses the default bracket type and refers to its attach node by
            // identifier.
            BracketModel model = new BracketModel()
            {
                nodeIndexRange = range,
                type = MMBracketType.Def,
                attachedNodeId = attachNode.NodeModel.identifier,
            };
            return model;
        }

        /// <summary>
        /// 添加附注。
        /// </summary>
        /// <param name="attachNode">附属节点。</param>
        /// <param name="braketModel">附注数据。</param>
        /// <param name="subNodeModel">附注节点数据。</param>
        public void NewBracket(MindBaseNode attachNode, BracketModel braketModel, NodeModel subNodeModel = null)
        {
            // The control is built from the bracket model and the optional node model, then added
            // through AddBracketNode.
            MindBracketNode bracketNode = createBracketNode(attachNode, braketModel, subNodeModel);

            AddBracketNode(attachNode, bracketNode);

            // Rendering around the attach node happens even when AddBracketNode returned early.
            RenderWithFocusNode(attachNode);
        }
    }
}
