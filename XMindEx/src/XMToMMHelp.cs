/*
 * Converts a deserialized XMindModel into an MMMapExportModel tree. XMMToM runs a fixed sequence:
 * attached topics are copied recursively under a root export node, and detached topics are
 * appended to the root's children as floating nodes. The whole tree is then flattened in pre-order
 * into one list, which is used to attach summary brackets and relationship lines by matching
 * identifiers. Brackets and connectors are first gathered on each node's BracketList and
 * ConnectorList, then serialized to JSON strings in bracketData and connectorData. Last, the
 * root's StructureClass picks the page layout and axis spacing.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Constant.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using ELLEDEX.Business.Model.Extension;

namespace XMindEx
{
    /// <summary>
    /// Holds no state; every call builds fresh lists, so separate conversions share no data.
    /// </summary>
    public static class  XMToMMHelp
    {
        /// <summary>
        /// 解析出一个XMind地图
        /// </summary>
        /// <param name="xMindModel"></param>
        /// <returns></returns>
        public static MMMapExportModel XMMToMM(XMindModel xMindModel)
        {
            // The root export node takes the root topic's id and title. lineColor is null when the
            // topic has no style or no properties; what textColor becomes in that case depends on
            // ListFromColor.
            MMNodeExportModel rootNodeModel = new MMNodeExportModel()
            {
                identifier = xMindModel.RootTopic.Id,
                lineColor = xMindModel.RootTopic.Style?.StyleProperties?.line_tapered,
                textColor = (xMindModel.RootTopic.Style?.StyleProperties?.Fo_Color).ListFromColor(),
                nodeType = (int)MMNodeType.Root,
                alignment = 3,
                text = xMindModel.RootTopic.Title
            };
            // Collects every source topic visited, starting with the root; AnalysisCommonNode and
            // XMindChildNodeAnalysis append to it as they descend.
            List<XMindNodeModel> allXMNodes = new List<XMindNodeModel>();
            //根节点加入到allXMNodes中去
            allXMNodes.Add(xMindModel.RootTopic);
            //解析出所有挂载在根节点上的节点。需要递归进行解析。核心的中心思想树递归遍历。注意补全信息：所有节点的type和其他必要信息
            AnalysisCommonNode(xMindModel, rootNodeModel, allXMNodes);
            //解析该地图的浮动节点，信息存在跟节点中
            AnalysisFloatingTheme(xMindModel, rootNodeModel);
            // Flattening must come after both tree-building calls, so that floating nodes and
            // their descendants are in allMMNode. AnalysisSummary and AnalysisContact find nodes
            // only through this list.
            List<MMNodeExportModel> allMMNode = new List<MMNodeExportModel>();
            allMMNode.Add(rootNodeModel);
            //获取所有已经建立关系的节点
            GetAllChildrenNodes(rootNodeModel, ref allMMNode);
            //添加解析概要属性
            AnalysisSummary(xMindModel, allXMNodes, rootNodeModel, allMMNode);
            //添加解析联系线
            AnalysisContact(xMindModel, allMMNode);

            

            // Defaults used when StructureClass matches none of the cases below: classical layout
            // with spacing 30 on X and 10 on Y.
            int layoutType = (int)PageLayoutType.Classical;
            double theXAxisSpacingValue = 30;
            double theYAxisSpacingValue = 10;
            #region 转换格式
            // The substring tests run in this order, so the first match wins; for example, a class
            // containing both "logic" and "fishbone" gets Logic.
            if (xMindModel.RootTopic.StructureClass.Contains("org-chart"))
            {
                // Org-chart swaps the default spacing to 10 on X and 30 on Y.
                layoutType = (int)PageLayoutType.Vertical;
                theXAxisSpacingValue = 10;
                theYAxisSpacingValue = 30;
            }
            else if (xMindModel.RootTopic.StructureClass.Contains("logic"))
            {
                layoutType = (int)PageLayoutType.Logic;
            }
            else if (xMindModel.RootTopic.StructureClass.Contains("fishbone"))
            {
                // For fishbone, "rightHeaded" in the class gives FishHeadRight; any other fishbone
                // class gives FishHeadLeft.
                if (xMindModel.RootTopic.StructureClass.Contains("rightHeaded"))
                {
                    layoutType = (int)PageLayoutType.FishHeadRight;
                }
                else
                {
                    layoutType = (int)PageLayoutType.FishHeadLeft;
                }
            }
            #endregion
            // The map carries the whole export tree through rootNodeModel. Child file lists, label
            // point and floating position are left null, and the map-level line type is None.
            MMMapExportModel mMMapExportModel = new MMMapExportModel()
            {
                identifier = xMindModel.Id,
                rootNodeId = xMindModel.RootTopic.Id,
                name = xMindModel.Title,
                skinIndex = 0,
                isFolded = false,
                fileType = FileType.Normal,
                layoutType = layoutType,
                lineType = LmapLineType.None,
                theXAxisSpacingValue = theXAxisSpacingValue,
                theYAxisSpacingValue = theYAxisSpacingValue,
                childsIdentifiers = null,
                childFileModels = null,
                rootNodeModel = rootNodeModel,
                lableNodePoint = null,
                floatingThemePosition = null,
                isFloatingTheme = false,
                type = StyleType.Map
            };

            return mMMapExportModel;
        }
        //解析地图的浮动节点，树的放射线结构为什么还有浮动节点存在？因为某些节点不需要放射，它已经独立成为一个节点树。
        private static void AnalysisFloatingTheme(XMindModel xMindModel, MMNodeExportModel rootNodeModel)
        {
            // Children?.Detached is null when either level is missing, and then there are no
            // floating nodes to add.
            if (xMindModel.RootTopic.Children?.Detached == null)
            {
                return;
            }
            foreach (var item in xMindModel.RootTopic.Children.Detached)
            {
                // Position X and Y are strings joined with a comma; for example, "120" and "-40"
                // give "120,-40".
                MMNodeExportModel floatingNode = new MMNodeExportModel() 
                { 
                    isFloatingTheme = true, 
                    floatingThemePosition = item.Position.X+","+ item.Position.Y, 
                    identifier =item.Id, 
                    lineColor =item.Style?.StyleProperties?.line_tapered ,  
                    textColor = (item.Style?.StyleProperties?.Fo_Color).ListFromColor(),
                    nodeType=(int)MMNodeType.Main,
                    alignment=3,
                    text=item.Title
                };
                //浮动节点连接到根节点
                rootNodeModel.children.Add(floatingNode);
                // Descendants of a floating node are recorded in a fresh list rather than in
                // allXMNodes, so they appear only in the export tree.
                XMindChildNodeAnalysis(ref floatingNode, item, new List<XMindNodeModel>());
            }
        }
        //连接节点的递归方法，
        private static void AnalysisCommonNode(XMindModel xMindModel, MMNodeExportModel rootNodeModel, List<XMindNodeModel> allXMNodes)
        {
            // Returns early when the root has no Children object or no attached list.
            if (xMindModel.RootTopic.Children?.Attached == null)
            {
                return;
            }
            foreach (var item in xMindModel.RootTopic.Children.Attached)
            {
                allXMNodes.Add(item);
                // Nodes at every level set identifier, and deeper nodes also set
                // testUniqueIdentifier. Only nodes with identifier set can be found by
                // relationships and summaries.
                MMNodeExportModel mMNodeExportModel = new MMNodeExportModel() 
                { 
                    identifier = item.Id,
                    lineColor=item.Style?.StyleProperties?.line_tapered,
                    textColor=(item.Style?.StyleProperties?.Fo_Color).ListFromColor(),
                    nodeType=(int)MMNodeType.Main,
                    alignment=3,
                    text=item.Title,
                };
                // The child is added to its parent before recursing, so sibling order in the
                // export tree matches source order.
                rootNodeModel.children.Add(mMNodeExportModel);
                XMindChildNodeAnalysis(ref mMNodeExportModel, item,allXMNodes);
            }
        }
        /// <summary>
        /// 解析联系线
        /// </summary>
        /// <param name="xMindModel"></param>
        /// <param name="allMMNode"></param>
        private static void AnalysisContact(XMindModel xMindModel,List<MMNodeExportModel> allMMNode)
        {
            // Both ends are looked up in the flattened list. With duplicate identifiers, List.Find
            // takes the first one in pre-order, and a relationship is skipped if either end is not
            // found. Bracket nodes are not in this list, so they cannot be line ends.
            foreach (var item in xMindModel.Relationships)
            {
                //开始节点
                MMNodeExportModel begin = allMMNode.Find(x => x.identifier == item.End1Id);
                MMNodeExportModel end = allMMNode.Find(x => x.identifier == item.End2Id);
                if (begin!=null && end!=null)
                {
                    // Every line gets the same fixed look: a solid curve with a round start cap
                    // and a forward arrow at the end. Only the title, end id and control points
                    // vary per relationship, and Angle and Amount of the control points are not
                    // read.
                    ConnectLineModel connectLineModel = new ConnectLineModel()
                    {
                        lineText=item.Title,
                        type=LmapLineType.CurveLine,
                        dashType= LmapLineDashType.Solid,
                        fCap= LmapLineHeadType.Round,
                        eCap= LmapLineHeadType.ForwardArrow,
                        eID=item.End2Id,
                        ctrlP1=new System.Windows.Vector(item.ControlPoints.Point0.X,item.ControlPoints.Point0.Y),
                        ctrlP2 = new System.Windows.Vector(item.ControlPoints.Point1.X, item.ControlPoints.Point1.Y),
                    };
                    // The line is stored on its start node, and eID records the node it ends at.
                    begin.ConnectorList.Add(connectLineModel);
                }
            }
            // Runs for every node in the flattened list, including nodes that received no line.
            foreach (var item in allMMNode)
            {
                item.connectorData = JsonConvert.SerializeObject(item.ConnectorList);
            }
        }
        /// <summary>
        /// 概要属性
        /// </summary>
        private static void AnalysisSummary(XMindModel xMindModel, List<XMindNodeModel> allXMNodes, MMNodeExportModel rootNodeModel, List<MMNodeExportModel> allMMNode)
        {
            #region 根节点下的概要
            // Root summaries are handled here because the root is not in the attached lists walked
            // by AnalysisSummaryOfChildNodes.
            if (xMindModel.RootTopic?.Summaries != null)
            {
                foreach (var item in xMindModel.RootTopic?.Summaries)
                {
                    // The summary's topic is found in the root's Children.Summary list by matching
                    // TopicId.
                    XMindNodeModel xMindNodeModel = xMindModel.RootTopic.Children.Summary.Find(x => x.Id == item.TopicId);
                    // The bracket node takes the summary record's Id rather than the topic's, and
                    // has Sub type. The next call copies the summary topic's attached children
                    // under it.
                    MMNodeExportModel node = new MMNodeExportModel()
                    {
                        identifier = item.Id,
                        text = xMindNodeModel.Title,
                        nodeType = (int)MMNodeType.Sub,
                        alignment=3
                    };
                    XMindChildNodeAnalysis(ref node, xMindNodeModel, allXMNodes);
                    // Drops the first and last characters of Range and splits the rest at the
                    // comma into start and end. For example, "(1,3)" gives "1,3", Location 1 and
                    // Length 3-1+1 = 3, so the end index is inclusive.
                    string[] strSplit = item.Range.Substring(1, item.Range.Length - 2).Split(',');
                    int length = int.Parse(strSplit[1]) - int.Parse(strSplit[0]) + 1;
                    BracketModel bracket = new BracketModel()
                    {
                        nodeIndexRange = new Range() 
                        { 
                            Location = int.Parse(strSplit[0]),                           
                            Length = length
                        },
                        subNodeId = item.Id,
                        attachedNodeId = item.TopicId
                    };
                    // The bracket and its node go into the root's two lists in matching order.
                    // Bracket nodes are kept out of children, so they never enter allMMNode.
                    rootNodeModel.BracketList.Add(bracket);
                    rootNodeModel.bracketNodes.Add(node);
                }
            }
            #endregion
            #region  将概要属性添加进去
            //解析概要的子节点
            AnalysisSummaryOfChildNodes(xMindModel.RootTopic.Children?.Attached, allMMNode);
            // bracketData is serialized after the child summaries are added, so it includes
            // their brackets.
            foreach (var item in allMMNode)
            {
                item.bracketData = JsonConvert.SerializeObject(item.BracketList);
            }
            #endregion
        }
        /// <summary>
        /// 解析概要属性节点
        /// </summary>
        private static void AnalysisSummaryOfChildNodes(List<XMindNodeModel> xMindNodes,List<MMNodeExportModel> allMMNode)
        {
            // A null list ends this branch of the recursion.
            if (xMindNodes!=null)
            {
                foreach (var item in xMindNodes)
                {
                    #region 概要属性
                    if (item.Summaries != null)
                    {
                        // Each summary on this topic becomes one bracket plus one bracket node on
                        // the export node that has the topic's id.
                        foreach (var summary in item.Summaries)
                        {
                            // The bracket node takes the summary id.
                            MMNodeExportModel node = new MMNodeExportModel()
                            {
                                identifier = summary.Id,
                                text = item.Children.Summary.Find(x => x.Id == summary.TopicId).Title,
                                nodeType = (int)MMNodeType.Sub,
                                alignment=3
                            };                            
                            // Parsed the same way as root summaries, with an inclusive end; for
                            // example, "(0,0)" covers a single node with Length 1.
                            string[] strSplit = summary.Range.Substring(1, summary.Range.Length - 2).Split(',');
                            int length = int.Parse(strSplit[1]) - int.Parse(strSplit[0]) + 1;
                            BracketModel bracket = new BracketModel()
                            {
                                nodeIndexRange = new Range()
                                {
                                    Location = int.Parse(strSplit[0]),
                                    Length = length
                                },
                                subNodeId = summary.Id,
                                attachedNodeId = summary.TopicId
                            };
                            // If no node has the owner's identifier, the bracket is dropped
                            // without error.
                            allMMNode.Find(x=>x.identifier==item.Id)?.BracketList?.Add(bracket);
                            // Unlike root summaries, this bracket node gets no children copied
                            // from its summary topic.
                            allMMNode.Find(x => x.identifier == item.Id)?.bracketNodes.Add(node);
                        }
                    }
                    #endregion
                    // Recurses only into attached children, so summaries inside floating subtrees
                    // or inside summary topics do not become brackets here.
                    AnalysisSummaryOfChildNodes(item.Children?.Attached, allMMNode);

                }
            }

        }
        //解析xmNode的子节点，同时将解析子节点的所有子节点加入到allXMNodes中
        private static void XMindChildNodeAnalysis(ref MMNodeExportModel mMNode, XMindNodeModel xMindNodeModel, List<XMindNodeModel> allXMNodes)
        {
            // A null Children or Attached makes the lifted comparison false, as does an empty
            // list, so leaf topics stop the recursion.
            if (xMindNodeModel.Children?.Attached?.Count > 0)
            {
                foreach (var item in xMindNodeModel.Children.Attached)
                {
                    allXMNodes.Add(item);
                    // Nodes built here have Sub type, one level below the Main nodes created by
                    // AnalysisCommonNode.
                    MMNodeExportModel mMNodeExportModel = new MMNodeExportModel() 
                    { 
                        identifier = item.Id,
                        testUniqueIdentifier=item.Id,
                        lineColor = item.Style?.StyleProperties?.line_tapered,
                        textColor = (item.Style?.StyleProperties?.Fo_Color).ListFromColor(),
                        nodeType = (int)MMNodeType.Sub,
                        alignment = 3,
                        text = item.Title 
                    };
                    // Depth-first: each child's whole subtree is built before the next sibling is
                    // visited.
                    mMNode.children.Add(mMNodeExportModel);
                    XMindChildNodeAnalysis(ref mMNodeExportModel, item, allXMNodes);
                }
            }
        }
        //将rootNode树放射的所有子节点放入ListNode集合中去
        private static void GetAllChildrenNodes(MMNodeExportModel mMNodeExportModel,ref List<MMNodeExportModel> ListNode)
        {
            // Pre-order walk in which each node is added before its descendants; the caller adds
            // the root first. For example, root with children A (child A1) and B gives [root, A,
            // A1, B].
            foreach (var item in mMNodeExportModel.children)
            {
                ListNode.Add(item);
                GetAllChildrenNodes(item, ref ListNode);               
            }
        }
    }
}
