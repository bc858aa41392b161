/*
 * Models one node of a mind map or flow chart as a drawable object and keeps it in step with its
 * persisted NodeModel. Each node links to ParentNode and an ordered ChildNodes list, with
 * LeftChildren and RightChildren splitting a root's children into two sides, and it owns Brackets
 * whose bracket nodes hold further subtrees, so most lookups, renders and removals recurse first
 * through children and then through bracket nodes. Position flows from DefaultPosition plus an
 * optional RelativePostion into Location, and CalculateTotalSize and calculateContentRect then
 * derive Size and ContentRect, which the fold, submap, go-to-main-map and formula buttons are
 * placed against. Edits change NodeModel and call SaveData inside DataInstanceManager
 * transactions, and most are wrapped in paired do and undo actions registered on the map's UndoMG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Forms;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using System.IO;
using System.Windows.Media.Effects;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;

namespace ELLEDEX.MapLibrary.Node
{
    /// <summary>
    /// Abstract base shared by the concrete node kinds; subclasses supply the start and end points
    /// used to draw the branch line and decide how a skin change is applied.
    /// </summary>
    public abstract class MindBaseNode : MindVisual
    {
        /// <summary>
        /// Gap added below the content when icons are stacked under it; CalculateTotalSize reads it
        /// only when MarkStyle is 1.
        /// </summary>
        protected static readonly double MarkIconMargin = 4;
        /// <summary>
        /// Fixed at 2, so CalculateTotalSize takes its last branch and lays content, icons and
        /// comment side by side; the 0 and 1 branches stack icons under the content instead.
        /// </summary>
        protected static readonly int MarkStyle = 2;

        /// <summary>
        /// Side length of the submap and go-to-main-map buttons, also used as their offset when
        /// configSubmapBtn_GotoMainBtnLocation places them.
        /// </summary>
        protected static readonly double foldBtnSize = 13;
        /// <summary>
        /// Side length of the fold button; ConfigGeometry halves the button width into its corner
        /// radius, so a 14 wide button gets radius 7 and is drawn as a circle.
        /// </summary>
        protected static readonly double foldBtnSize2 = 14;

        /// <summary>
        /// Width and height of the formula button; formulaHeight also sets how far above the
        /// content the button sits in configFormulaBtnLocation.
        /// </summary>
        static readonly double formulaWidth = 15;
        static readonly double formulaHeight = 15;

        /// <summary>
        /// Lower bounds for the measured content size; CalculateTotalSize raises any smaller
        /// measurement to 50 wide and 20 high before adding icons and borders.
        /// </summary>
        protected static readonly double _minWidth = 50;
        protected static readonly double _minHeight = 20;
        protected static readonly double _BorderRadius = 5;
        /// <summary>
        /// Margin added on every side of ContentRect to form the hover rectangle returned by
        /// GetHoverRect.
        /// </summary>
        protected static double _hoverGap = 3d;

        //解决在某些情况下，当用户拖拽节点时，这里递归设置相对位置出现错误或者退出。
        static bool isChanging = false;

        #region Fields

        /// <summary>
        /// Page number printed in the jump label that RenderInContext draws when NeedCut is set.
        /// </summary>
        public int PrintPageIndex;
        public bool DisableRender;
        public MindBaseNode LeftChild;
        public MindBaseNode RightChild;
        /// <summary>
        /// Last child used as a drag reference; SetDefaultLastDragNode resets it to the final entry
        /// of ChildNodes or null when there are none.
        /// </summary>
        internal MindBaseNode LastDragChild;
        /// <summary>
        /// Full ordered list of child views; indexes into it are the TotalIndex values that bracket
        /// ranges and NodeIndex refer to.
        /// </summary>
        public List<MindBaseNode> ChildNodes;
        /// <summary>
        /// Subsets of ChildNodes for the two sides of a root node; ValidateSubNodes rebuilds both
        /// from the model's RightNodeIDs and LeftNodeIDs, and GetNodeIndex reports -1 for a side
        /// list that does not hold the node.
        /// </summary>
        public List<MindBaseNode> RightChildren;
        public List<MindBaseNode> LeftChildren;
        /// <summary>
        /// Upward link used by most tree walks; for a bracket node GetRootNode and UpdateLineType
        /// climb through GetAttachNode instead of this field.
        /// </summary>
        public MindBaseNode ParentNode;
        /// <summary>
        /// Free numeric weight kept on the view; nothing in this class reads it.
        /// </summary>
        public double Weight;
        /// <summary>
        /// Measured content size after clamping to the minimums; while either dimension is 0 the
        /// button placement methods skip recalculating the layout.
        /// </summary>
        internal Size m_contentSize;
        /// <summary>
        /// Icon and comment extents that CalculateTotalSize adds beside or under the content
        /// depending on MarkStyle.
        /// </summary>
        internal Size m_iconsSize;
        internal Size m_commentSize;
        public double SubAngle = Math.PI * 2;
        public double SubRadius = 10d;

        #endregion

        #region Abstract

        public abstract Point GetDrawLineStartPoint();
        public abstract Point GetDrawLineEndPoint();
        public abstract void SetSkinInfo(SkinInfo skinInfo, PageLayoutType oldPageLayoutType, PageLayoutType newPageLayoutType, SkinChangeMode skinChange);

        #endregion

        #region Properties

        /// <summary>
        /// 的数据
        /// </summary>
        public NodeLevelPath NodePath { get; set; }
        /// <summary>
        /// 是否选中状态
        /// </summary>
        public bool Selected { get; set; }
        /// <summary>
        /// 鼠标是否悬停
        /// </summary>
        public bool Hovered { get; set; }
        /// <summary>
        /// 主题节点的颜色序号，用来寻找对应的主题颜色数据
        /// </summary>
        public int MainNodeColorNumber
        {
            // Getter returns the cached number; the setter below writes it through to NodeModel so
            // it is persisted with the next SaveData.
            get
            {
                return _mainNodeColorNumber;
            }

            set
            {
                _mainNodeColorNumber = value;
                // Keeping the model in step means a later SaveData or PasteModel sees the same
                // colour index as the view.
                NodeModel.MainNodeColorNumber = _mainNodeColorNumber;
            }
        }
        /// <summary>
        /// 节点左上角坐标      ?((left, top) )
        /// </summary>
        public Point DefaultPosition
        {
            // Layout-computed top-left position before any user offset is applied; Location is
            // derived from it in setLocation.
            get
            {
                return _defaultPosition;
            }
            set
            {
                // anchor to pixel
                _defaultPosition = new Point((int)value.X, (int)value.Y);
                // Location must be recomputed before calculateContentRect, because that method
                // moves ContentRect to the current Location; reversing the order would leave the
                // content rectangle at the old position.
                setLocation();
                calculateContentRect();
            }
        }
        /// <summary>
        /// Optional user offset in whole pixels; its meaning depends on the layout mode, see
        /// setLocation, and null means the node sits exactly at DefaultPosition.
        /// </summary>
        public Point? RelativePostion
        {
            get
            {
                return _relativePostion;
            }
            set
            {
                // Coordinates are truncated toward zero, so (10.8, -3.6) is stored as (10, -3);
                // null clears the offset.
                if (value.HasValue)
                {
                    var pos = value.Value;
                    _relativePostion = new Point((int)pos.X, (int)pos.Y);
                }
                else
                {
                    _relativePostion = null;
                }
                // Same recompute order as DefaultPosition: Location first, then ContentRect
                // follows it.
                setLocation();
                calculateContentRect();
            }
        }
        /// <summary>
        /// Walks the whole ChildNodes subtree depth first and asks each image node to load its
        /// picture by identifier; this node itself and nodes under brackets are not visited.
        /// </summary>
        internal void LoadAllChildrenImageByID()
        {  
            if (this.ChildNodes != null && this.ChildNodes.Count > 0)
            {
                
                foreach (MindBaseNode childNode in this.ChildNodes)
                {
                    if (childNode as MindImageNode != null)
                    {
                        (childNode as MindImageNode).LoadImageWithID();
                    }                    
                    childNode.LoadAllChildrenImageByID();
                }
            }

        }

        //根据默认位置，和相对偏移，计算实际位置
        void setLocation()
        {
            // Three cases: no offset gives Location = DefaultPosition; free layout treats the
            // offset as an absolute position; otherwise the offset is added to DefaultPosition.
            // For default (100, 50) and offset (10, -5) a normal layout yields (110, 45) while
            // free layout yields (10, -5).
            if (_relativePostion != null)
            {
                var pos = _relativePostion.Value;
                if (FreeLayoutHelper.FreeLayoutEnable)
                {
                    // In free layout the stored offset already is the absolute position, so
                    // DefaultPosition is ignored.
                    _location = new Point((int)pos.X, (int)pos.Y);
                }
                else
                {
                    _location = new Point((int)(pos.X + _defaultPosition.X), (int)(pos.Y + _defaultPosition.Y));
                }
            }
            else
            {
                _location = new Point((int)_defaultPosition.X, (int)_defaultPosition.Y);

            }
        }
        /// <summary>
        /// 子节点发生位置变化，导致该节点相对父节点的位置发生变化。
        /// </summary>
        public bool HasChangeIndex { get; set; }
        /// <summary>
        /// 节点实际位置
        /// </summary>
        public Point Location { get { return _location; } }

        /// <summary>
        /// 节点中心位置
        /// </summary>
        public Point Center { get { return new Point(_location.X + Width / 2d, _location.Y + Height / 2d); } }
        public double SubTotleArc = 0d;

        /// <summary>
        /// 根据自由布局风格，恢复节点或子树的相对位置为初始时默认状态。
        /// </summary>
        void UpdateLocationWithFreeLayoutStyle(bool firstChange)
        {
            // Outside free layout the offset is cleared but NodeModel.RelativeLocation is left as
            // stored, so a later switch back with firstChange false can restore it.
            if (!ELLEDEX.MapLibrary.Layout.FreeLayoutHelper.FreeLayoutEnable)
            {
                RelativePostion = null;
                return;
            }

            // On the first switch the current Location becomes the absolute position; since free
            // layout reads the offset as absolute, the node does not jump, and the value is
            // persisted immediately.
            if (firstChange)
            {
                RelativePostion = this.Location;
                NodeModel.RelativeLocation = this.Location;
                SaveData();
            }
            else
            {
                // restore RelativePosition from database.
                RelativePostion = NodeModel.RelativeLocation;
            }
        }

        /// <summary>
        /// Applies the free-layout position rule to this node and then to every descendant through
        /// ChildNodes.
        /// </summary>
        public void UpdateLocationWithFreeLayoutStyleRecursive(bool firstChange)
        {
            UpdateLocationWithFreeLayoutStyle(firstChange);
            if (ChildNodes != null)
            {
                // 如果是自由布局，并且是第一次变成自由布局，是折叠的节点下的自由布局子节点不保存相对位置信息。
                foreach (var childNode in ChildNodes)
                {
                    // Children of a folded node receive false, so on the first switch they restore
                    // model positions instead of capturing their current, hidden locations.
                    childNode.UpdateLocationWithFreeLayoutStyleRecursive(firstChange && !Folded);
                }
            }
        }

        /// <summary>
        /// 校验子节点数据, 如果返回 false, 则需要加载子节点数据
        /// </summary>
        /// <returns></returns>
        internal bool VaildateChildNodeCollection()
        {
            if (this.NodeModel != null)
            {
                // Null lists count as zero so a node without children compares cleanly.
                var childIDCount = NodeModel.ChildIds == null ? 0 : NodeModel.ChildIds.Count;
                var childNodeCount = ChildNodes == null ? 0 : ChildNodes.Count;
                // More views than ids: views whose model is missing or whose identifier is no
                // longer in ChildIds are dropped. With ids {a, b} and views a, b, c, only c is
                // removed.
                if (childIDCount < childNodeCount)
                {
                    if (childIDCount == 0)
                    {
                        // No ids left at all, so the whole view list is replaced by an empty one.
                        ChildNodes = new List<MindBaseNode>();

                    }
                    else
                    {
                        // Enumerates a copy because removing from ChildNodes while iterating it
                        // directly would throw.
                        foreach (var childnode in ChildNodes.ToList())
                        {
                            if (childnode.NodeModel == null || !NodeModel.ChildIds.Contains(childnode.NodeModel.identifier))
                            {
                                ChildNodes.Remove(childnode);
                            }
                        }
                    }
                }
                else if (childIDCount > childNodeCount)
                {
                    // Fewer views than ids means some children were never built, which the caller
                    // handles by loading them.
                    return false;
                }
                // Equal counts are accepted without comparing ids; the fold button is then synced
                // with the model's children.
                CheckHasChildren();
                return true;
            }
            // Without a model there is nothing to compare against, so the caller is told to load.
            return false;
        }

        /// <summary>
        /// Copies each node's current offset, including a null one, into its model and saves it,
        /// recursing through ChildNodes.
        /// </summary>
        void SaveRelativePositionRecursive(bool ignoreFoldedNode)
        {
            NodeModel.RelativeLocation = this.RelativePostion;

            SaveData();

            // A folded node is still saved itself; only its descendants are skipped when
            // ignoreFoldedNode is set.
            if ((ignoreFoldedNode && Folded) || ChildNodes == null)
            {
                return;
            }
            foreach (var childNode in ChildNodes)
            {
                childNode.SaveRelativePositionRecursive(ignoreFoldedNode);
            }
        }

        /// <summary>
        /// 保存子节点相对位置
        /// </summary>
        public void SaveAllChildrenRelativePosition(bool ignoreFoldedNode)
        {
            // Runs the whole recursive save as one transaction change action so the per-node saves
            // are grouped together.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                SaveRelativePositionRecursive(ignoreFoldedNode);
            });
        }

        /// <summary>
        /// 节点外部可视区域（包括花边效果）
        /// </summary>
        public Size Size { get; set; }
        /// <summary>
        /// 节点外部矩形 2013-8-6
        /// </summary>
        public double R { get; set; }
        /// <summary>
        /// 节点内容矩形
        /// </summary>
        public Rect ContentRect { get; set; }
        /// <summary>
        /// 节点外部可视区域宽度
        /// </summary> 
        public double Width { get { return this.Size.Width; } }
        /// <summary>
        /// 节点外部可视区域高度
        /// </summary>
        public double Height { get { return this.Size.Height; } }
        /// <summary>
        /// 节点外部可视区域左边线   items[0].X    
        /// </summary>
        public double Left { get { return this.Location.X; } }
        /// <summary>
        /// 节点外部可视区域上边线  items[0].Y
        /// </summary>
        public double Top { get { return this.Location.Y; } }
        /// <summary>
        /// Right edge of the content rectangle, X plus Width.
        /// </summary>
        public double ContentRight
        {
            get
            {
                return this.ContentRect.X + this.ContentRect.Width;
            }
        }
        /// <summary>
        /// Bottom edge of the content rectangle, Y plus Height.
        /// </summary>
        public double ContentBottom
        {
            get
            {
                return this.ContentRect.Y + this.ContentRect.Height;
            }
        }

        /// <summary>
        /// 节点外部可视区域右边线
        /// </summary>
        public double Right { get { return this.Location.X + Width; } }
        /// <summary>
        /// 节点外部可视区域下边线
        /// </summary>
        public double Bottom { get { return this.Location.Y + Height; } }
        /// <summary>
        /// 节点是否折叠
        /// </summary>
        public bool Folded
        {
            get
            {
                return m_folded;
            }
            set
            {
                // The stored value is overwritten with false for a node whose model has no parent
                // id and which is not a bracket node, so a root cannot be folded through this
                // setter.
                m_folded = value;
                if (NodeModel != null && string.IsNullOrEmpty(NodeModel.ParentId) && !(this is MindBracketNode))
                    m_folded = false;
            }
        }
        /// <summary>
        /// 节点是否包含子地图
        /// </summary>
        public bool ContainSubmap
        {
            get
            {
                // True when at least one content map model is attached to the node; NodeModel has
                // to be set before this is read.
                if (NodeModel.ContentMapModels != null && NodeModel.ContentMapModels.Count > 0)
                    return true;
                return false;
            }
        }

        //节点是关联节点，且是关联地图的根节点
        public bool CanGotoMainMap
        {
            get
            {
                // True only when the node's map was reached from a source node and this node is
                // that map's root, which is the case where a jump back to the main map is offered.
                if (NodeModel.MapModel.SourceNodeModel != null && NodeModel.MapModel.RootNodeId.Equals(NodeModel.Identifier))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Set by CheckCanInsertFormula; true while this node is the map's current edit node.
        /// </summary>
        bool CanInsertFormula { get; set; }

        /// <summary>
        /// 判断节点是否在移动状态
        /// </summary>
        public bool Moving { get; set; }

        /// <summary>
        /// 判断是否需要裁剪
        /// </summary>
        public bool NeedCut { get; set; }

        #endregion properties

        #region Variable
        #region property source
        /// <summary>
        /// Persisted data behind the view; most setters write here first and then call SaveData.
        /// </summary>
        public NodeModel NodeModel { get; set; }
        public SkinInfo Skin { get; set; }
        public MindMap Map { get; set; }
        /// <summary>
        /// Padding added around the content by CalculateTotalSize for rounded and default borders,
        /// X on each side horizontally and Y on each side vertically.
        /// </summary>
        public Point margin { get; set; }

        public LayoutPostionUtil LayoutPosiUtil { get; set; }
        public int Level { get; set; }

        /// <summary>
        /// 地图结构类型（来源于地图或者列表形式）
        /// </summary>
        public PageLayoutType LayoutType
        {
            get
            {
                // Flow chart maps report FlowLayout whatever layout the map stores; without a
                // model or map model the default enum value 0 is returned.
                if (NodeModel?.MapModel != null)
                {
                    if (NodeModel.MapModel.ItemType == ELLEDEX.Constant.Enums.MMItemType.FlowChart)
                        return ELLEDEX.Constant.Enums.PageLayoutType.FlowLayout ;
                    else
                        return NodeModel.MapModel.LayoutType;
                }
                return 0;
            }
        }
        #endregion property source

        /// <summary>
        /// Rounds before truncating, and Math.Round uses banker's rounding, so 2.5 becomes 2, 3.5
        /// becomes 4 and 2.6 becomes 3.
        /// </summary>
        public static Point MakePoint(double x, double y)
        {
            x = Math.Round(x);
            y = Math.Round(y);
            return new Point((int)x, (int)y);
        }

        /// <summary>
        /// Backing field for FoldedBtn; ConfigGeometry works on this field directly.
        /// </summary>
        VisualButton m_foldBtn;
        /// <summary>
        /// 只有子节点数量大于0的时候才会显示
        /// </summary>
        public VisualButton FoldedBtn
        {
            get
            {
                return m_foldBtn;
            }
            set
            {
                m_foldBtn = value;
            }
        }

        /// <summary>
        /// 只有子地图
        /// </summary>
        public VisualButton SubmapBtn
        {
            get;
            set;
        }

        /// <summary>
        /// 节点公式按钮
        /// </summary>
        public VisualButton FormulaBtn { get; set; }

        public VisualButton GotoMainMapBtn
        {
            get;
            set;
        }

        /// <summary>
        /// Side of the node the fold button sits on; the jump label in RenderInContext uses the
        /// same side.
        /// </summary>
        public FoldBtnPosition FoldBtnPosition
        {
            get
            {
                return _foldBtnPosition;
            }
            set
            {
                _foldBtnPosition = value;
                // Changing the side repositions the button at once through configFoldBtnLocation.
                configFoldBtnLocation();
            }
        }
        #endregion
        #region Icon
        /// <summary>
        /// Icon shapes copied from the map on the first ConfigGeometry call with a map; they are
        /// null until then, including while the constructor creates buttons.
        /// </summary>
        System.Windows.Media.Geometry shrink_icon_geometry;
        System.Windows.Media.Geometry enlarge_icon_geometry;
        System.Windows.Media.Geometry submap_icon_geometry;
        System.Windows.Media.Geometry formula_icon_geometry;
        System.Windows.Media.Geometry gotoMainMap_icon_geometry;
        #endregion
        #region position && size
        /// <summary>
        /// Final drawn position produced by setLocation; the geometry properties Left, Top, Right,
        /// Bottom and Center read from it.
        /// </summary>
        protected Point _location;
        Point _defaultPosition;
        Point? _relativePostion;
        FoldBtnPosition _foldBtnPosition;
        #endregion
        #region property
        bool m_folded;
        int _mainNodeColorNumber = 0;
        #endregion

        #region relative position

        /// <summary>
        /// Shifts the stored offset by offset and optionally persists it; annotation nodes never
        /// move this way and a node without an offset only logs an error. For example (10, 20)
        /// shifted by (5, -3) becomes (15, 17).
        /// </summary>
        public void UpdateRelativePositionWithOffset(Point offset, bool needSaveData = false, int ignoreDistance = 10)
        {
            if (NodeModel.NodeType == MMNodeType.Annotation)
            {
                return;
            }
            if (!RelativePostion.HasValue)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogError("出错了，节点相对坐标无值", null);
                return;
            }

            var pos = RelativePostion.Value;
            pos = new Point(pos.X + offset.X, pos.Y + offset.Y);
            // Assigning through the property truncates to whole pixels and recomputes Location and
            // ContentRect.
            RelativePostion = pos;
            if (needSaveData)
            {
                NodeModel.RelativeLocation = RelativePostion;
                SaveData();
            }
        }

        /// <summary>
        /// Shrinks offset in place so that the offset plus it does not go below 0 on either axis.
        /// With offset (10, 4) and a move of (-15, -2), X becomes -10 and Y stays -2, landing at
        /// (0, 2).
        /// </summary>
        internal void CheckIfOffsetIsOutBorder(ref Point offset)
        {
            if (!RelativePostion.HasValue)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogError("出错了，节点相对坐标无值", null);
                return;
            }

            var pos = RelativePostion.Value;
            if (pos.X + offset.X < 0d)
            {
                offset.X = -pos.X;
            }
            if (pos.Y + offset.Y < 0d)
            {
                offset.Y = -pos.Y;
            }
        }

        /// <summary>
        /// Sets the offset to dragStart plus offset rather than adding to the current value, so
        /// repeated calls during one drag do not compound: start (40, 40) with a total movement of
        /// (12, -8) always gives (52, 32).
        /// </summary>
        public void UpdateRelativePositionWithDrag(Point offset, Point dragStart, bool needSaveData = false, int ignoreDistance = 10)
        {
            // An existing offset is still required even though it is replaced, which keeps nodes
            // without one out of dragging.
            if (!RelativePostion.HasValue)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogError("出错了，节点相对坐标无值", null);
                return;
            }

            var pos = new Point(dragStart.X + offset.X, dragStart.Y + offset.Y);
            RelativePostion = pos;
            if (needSaveData)
            {
                NodeModel.RelativeLocation = RelativePostion;
                SaveData();
            }
        }

        /// <summary>
        /// Moves every descendant's offset by offset and saves each one; descendants are handled
        /// before their parent child.
        /// </summary>
        public void UpdateAllChildrenRelaPositionWithOffset(Point offset, List<MindBaseNode> movedNodes = null)
        {
            if (ChildNodes != null && ChildNodes.Count > 0)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.UpdateAllChildrenRelaPositionWithOffset(offset, movedNodes);
                    // Nodes in movedNodes are not shifted again, but their descendants still are
                    // because the recursive call above runs for every child.
                    if (movedNodes == null || !movedNodes.Contains(childNode))
                    {
                        childNode.UpdateRelativePositionWithOffset(offset, true, 10);
                    }
                }
            }
        }

        /// <summary>
        /// Registers a change of this node's offset as one undoable action; the old value is
        /// captured before running so undo can restore it and persist it.
        /// </summary>
        public void UpdateRelativePositionWithUndo(Point? relativePosition)
        {
            Point? oldRelativePostion = RelativePostion;
            Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                RelativePostion = relativePosition;
                NodeModel.RelativeLocation = RelativePostion;
                SaveData();
            },
            () =>
            {
                RelativePostion = oldRelativePostion;
                NodeModel.RelativeLocation = RelativePostion;
                SaveData();
            });
        }

        public void ClearRelativePostionRecursive()
        {
            // Clears offsets for this node and its whole ChildNodes subtree, each as its own undo
            // action; the root keeps its offset because it has no parent.
            if (ParentNode != null)
            {
                UpdateRelativePositionWithUndo(null);
            }
            if (ChildNodes != null && ChildNodes.Count > 0)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.ClearRelativePostionRecursive();
                }
            }
        }

        #endregion

        #region node tree

        /// <summary>
        /// Returns this node first and then every node below it; with ignoreHiddenNode true, nodes
        /// under a folded node are left out while the folded node itself stays in.
        /// </summary>
        public List<MindBaseNode> GetAllNodes(bool ignoreHiddenNode = false)
        {
            List<MindBaseNode> nodes = new List<MindBaseNode>();
            nodes.Add(this);
            GetAllChildNodes(nodes, ignoreHiddenNode);
            return nodes;
        }

        /// <summary>
        /// Appends all direct children before recursing, so for A with children B and C, where B
        /// has D, the order is A, B, C, D.
        /// </summary>
        void GetAllChildNodes(List<MindBaseNode> nodes, bool ignoreHiddenNode = false)
        {
            if (ignoreHiddenNode && Folded)
            {
                return;
            }
            if (ChildNodes != null)
            {
                nodes.AddRange(ChildNodes);
                foreach (var childNode in ChildNodes)
                {
                    childNode.GetAllChildNodes(nodes, ignoreHiddenNode);
                }
            }
            // Bracket nodes and everything under them are added after the normal children.
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    MindBracketNode bracketNode = bracket?.BracketNode;
                    if (bracketNode != null)
                    {
                        nodes.AddRange(bracketNode.GetAllNodes(ignoreHiddenNode));
                    }
                }
            }
        }

        public MindBaseNode GetNodeByModel(NodeModel nodeModel)
        {
            return GetNodeByModelIdentifier(nodeModel.Identifier);
        }

        /// <summary>
        /// Depth-first search by model identifier: this node, then each child's subtree, then
        /// bracket nodes; an empty or null identifier returns null at once.
        /// </summary>
        public MindBaseNode GetNodeByModelIdentifier(string Identifier)
        {
            if (string.IsNullOrEmpty(Identifier))
            {
                return null;
            }
            if (NodeModel.Identifier.Equals(Identifier))
            {
                return this;
            }
            foreach (var child in ChildNodes)
            {
                var node = child.GetNodeByModelIdentifier(Identifier);
                if (node != null)
                {
                    return node;
                }
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    if (bracketNode != null)
                    {
                        // The bracket node itself is checked before searching inside it.
                        if (bracketNode.NodeModel.identifier == Identifier)
                        {
                            return bracketNode;
                        }
                        var node = bracketNode.GetNodeByModelIdentifier(Identifier);
                        if (node != null)
                        {
                            return node;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Climbs to the top of the tree, switching to GetAttachNode at bracket nodes so a node
        /// inside a bracket resolves to the same root as its owner; a node with no parent returns
        /// itself.
        /// </summary>
        internal MindBaseNode GetRootNode()
        {
            MindBaseNode parent = ParentNode;
            MindBracketNode thisBracketNode = this as MindBracketNode;
            if (thisBracketNode != null)
            {
                parent = thisBracketNode.GetAttachNode();
            }
            MindBaseNode root = this;
            while (parent != null)
            {
                root = parent;
                MindBracketNode bracketNode = parent as MindBracketNode;
                if (bracketNode != null)
                {
                    parent = bracketNode.GetAttachNode();
                }
                else
                {
                    parent = parent.ParentNode;
                }
            }
            return root;
        }

        /// <summary>
        /// Collects children whose TotalIndex lies in the half-open range Location to End; a range
        /// outside ChildNodes yields an empty list. Location 1 and End 3 gives ChildNodes[1] and
        /// ChildNodes[2].
        /// </summary>
        public List<MindBaseNode> GetChildNodeByRange(Range range, bool bracketNode = false)
        {
            List<MindBaseNode> nodes = new List<MindBaseNode>();
            if (ChildNodes != null && ChildNodes.Count > 0 && range.End <= ChildNodes.Count && range.Location >= 0)
            {
                for (int i = range.Location; i < range.End; i++)
                {
                    nodes.Add(ChildNodes[i]);
                }
                // Optionally adds bracket nodes, and their descendants, of brackets nested
                // strictly inside the range.
                if (bracketNode)
                {
                    var brackets = GetBracketInRange(range);
                    foreach (var bracket in brackets)
                    {
                        nodes.Add(bracket.BracketNode);
                        bracket.BracketNode.GetAllChildNodes(nodes, false);
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// True only for a non-bracket node that is the top of its tree and whose model type is
        /// Normal.
        /// </summary>
        public bool IsRootNode()
        {
            if (this is MindBracketNode)
            {
                return false;
            }
            var root = GetRootNode();
            if (root != this)
            {
                return false;
            }
            if (root.NodeModel.NodeType != MMNodeType.Normal)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when the direct parent is the root; bracket nodes and the root itself return false.
        /// </summary>
        public bool IsRootChild()
        {
            if (this is MindBracketNode)
            {
                return false;
            }
            if (ParentNode == null)
            {
                return false;
            }
            return ParentNode.IsRootNode();
        }

        /// <summary>
        /// True when the parent has no parent of its own and is not a bracket node, which makes the
        /// node a first-level branch.
        /// </summary>
        public bool IsMainNode()
        {
            if (NodeModel != null && ParentNode != null && ParentNode.ParentNode == null && !(ParentNode is MindBracketNode))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for a bracket node and for any node below one, found by climbing ParentNode links.
        /// </summary>
        public bool IsBracketNode()
        {
            if (this is MindBracketNode)
            {
                return true;
            }
            for (var parent = ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent is MindBracketNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the nearest bracket node at or above this node, or null when there is none on
        /// the ParentNode chain.
        /// </summary>
        public MindBaseNode getBracketNode()
        {
            if (this is MindBracketNode)
            {
                return this;
            }
            for (var parent = ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent is MindBracketNode)
                {
                    return parent;
                }
            }
            return null;
        }

        #endregion
        #region constructor
        public MindBaseNode(NodeModel nodeModel, SkinInfo skin)
        {
            // Runs the DefaultPosition setter, which already computes Location and ContentRect
            // before the lists exist; the fold button is still null at that point.
            DefaultPosition = new Point(0, 0);
            ChildNodes = new List<MindBaseNode>();
            LeftChildren = new List<MindBaseNode>();
            RightChildren = new List<MindBaseNode>();

            NodePath = new NodeLevelPath(this);
            // A node whose model has no parent id or no parent, and which is not a bracket node,
            // has its stored fold flag cleared before the flag is read.
            if (String.IsNullOrEmpty(nodeModel.ParentId) || nodeModel.Parent == null)
            {
                if (nodeModel.isBracketNode == false)
                    nodeModel.IsFolded = false;
            }
            NodeModel = nodeModel;
            //确保跟节点不会被折叠，以防加载折叠数据。
            Folded = nodeModel.IsFolded;
            Skin = skin;

            // A fold button is created only for nodes with child models that are either non-root
            // or bracket nodes; the icon geometries are still null here and are filled in by
            // ConfigGeometry.
            if (nodeModel.Children.Count > 0)
            {
                if (!String.IsNullOrEmpty(nodeModel.ParentId) || nodeModel.isBracketNode == true)
                {
                    FoldedBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize2, foldBtnSize2)), shrink_icon_geometry, enlarge_icon_geometry, MindMap.VisualButtonBrush, Folded);
                    FoldedBtn.Tag = this;
                }
            }

            // Submap and go-to-main-map buttons depend on data already in the model, so they are
            // created up front and tagged with their node.
            if (ContainSubmap)
            {
                SubmapBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize, foldBtnSize)), submap_icon_geometry, null, MindMap.SubmapBtnForeBrush, false);
                SubmapBtn.BackColor = MindMap.SubmapBtnBackBrush;
                SubmapBtn.Tag = this;
            }

            if (CanGotoMainMap)
            {
                GotoMainMapBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize, foldBtnSize)), submap_icon_geometry, null, MindMap.VisualButtonBrush, false);
                GotoMainMapBtn.Tag = this;
            }

            if (CanInsertFormula)
            {
                FormulaBtn = new VisualButton(new Rect(new Point(0, 0), new Size(formulaWidth, formulaHeight)), submap_icon_geometry, null, MindMap.VisualButtonBrush, false);
                FormulaBtn.Tag = this;
            }
        }
        #endregion constructor

        #region icon VisualButton

        /// <summary>
        /// Starts as an empty list; CalculateTotalSize tests it for null only in the MarkStyle 1
        /// branch.
        /// </summary>
        public List<IconVisual> IconVisualBox { get; set; } = new List<IconVisual>();
        #endregion

        #region configure
        /// <summary>
        /// when the node insert to somewhere, the last child need to be reset.
        /// </summary>
        public void SetDefaultLastDragNode()
        {
            if (ChildNodes != null && ChildNodes.Count > 0)
                LastDragChild = ChildNodes.Last();
            else
                LastDragChild = null;
        }

        /// <summary>
        /// 设置节点相对于上一级节点的默认偏移
        /// </summary>
        public virtual void UpdateDefaultWidth()
        {
            // The base version only recurses through children; subclasses add their own width
            // handling.
            if (ChildNodes != null)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.UpdateDefaultWidth();
                }
            }
        }
        /// <summary>
        /// Starts or skips image loading depending on whether each image node overlaps preloadArea,
        /// and only while the node is attached to a visual parent.
        /// </summary>
        public void LoadNodeImage(Rect preloadArea)
        {
            if (this.VisualParent != null)
            {
                MindImageNode currentNode = this as MindImageNode;
                if (currentNode != null)
                {
                    Rect currentRect = new Rect(currentNode.Location, currentNode.Size);
                    // A node entering the area, or one whose image has not loaded yet, starts an
                    // asynchronous load; the flag is then set so the next pass skips it.
                    if (preloadArea.IntersectsWith(currentRect))
                    {
                        if (!currentNode.ImageIsInVisualArea || !currentNode.GetImageLoadedState())
                        {
                            currentNode.LoadImageAsync(false);
                        }
                        currentNode.ImageIsInVisualArea = true;
                    }
                    else
                    {
                        // Leaving the area clears the flag, so coming back into view triggers a
                        // new load.
                        currentNode.ImageIsInVisualArea = false;
                    }
                }
            }

            foreach (var childNode in this.ChildNodes)
            {
                childNode.LoadNodeImage(preloadArea);
            }

            // Inside brackets the walk continues with the bracket node's children, not the bracket
            // node itself.
            if (this.Brackets != null)
            {
                foreach(var mindBracket in this.Brackets)
                {
                    foreach (var node in mindBracket.BracketNode.ChildNodes)
                    {
                        node.LoadNodeImage(preloadArea);
                    }
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous load for this node and every node below it through ChildNodes,
        /// regardless of visibility.
        /// </summary>
        public void LoadAllNodeImage()
        {
            MindImageNode thisImageNode = this as MindImageNode;
            if (thisImageNode != null)
            {
                thisImageNode.LoadImageAsync(false);
            }

            foreach (var childNode in this.ChildNodes)
            {
                childNode.LoadAllNodeImage();
            }
        }

        /// <summary>
        /// Keeps the fold button in step with the model: a node with child models that has a parent
        /// id or is a bracket node gets one created if missing and registered with the map; any
        /// other node loses it.
        /// </summary>
        protected void CheckHasChildren()
        {
            if (NodeModel.Children.Count > 0)
            {
                if (!String.IsNullOrEmpty(NodeModel.ParentId) || NodeModel.isBracketNode == true)
                {
                    if (FoldedBtn == null)
                    {
                        FoldedBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize2, foldBtnSize2)), shrink_icon_geometry, enlarge_icon_geometry, MindMap.VisualButtonBrush, Folded);
                    }
                    if (Map != null)
                    {
                        // Registered again on every call, and tagged with this node so click
                        // handling can find it.
                        Map.AddVisualCtrl(FoldedBtn);
                    }
                    FoldedBtn.Tag = this;
                    return;
                }
            }

            // No children, or a root: the button is unregistered from the map before the reference
            // is dropped.
            if (Map != null && FoldedBtn != null)
            {
                Map.RemoveVisualCtrl(FoldedBtn);
            }
            FoldedBtn = null;
        }

        public void CheckHasSubmap()
        {
            // Same create-or-remove pattern as CheckHasChildren, driven by whether the model has
            // content maps.
            if (ContainSubmap)
            {
                if (SubmapBtn == null)
                {
                    SubmapBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize, foldBtnSize)), submap_icon_geometry, null, MindMap.SubmapBtnForeBrush, false);
                    SubmapBtn.BackColor = MindMap.SubmapBtnBackBrush;
                }
                if (Map != null)
                {
                    Map.AddVisualCtrl(SubmapBtn);
                }
                SubmapBtn.Tag = this;
            }
            else
            {
                if (Map != null && SubmapBtn != null)
                {
                    Map.RemoveVisualCtrl(SubmapBtn);
                }
                SubmapBtn = null;
            }
        }

        public void CheckCanGotoMainMap()
        {
            // Creates and registers the go-to-main-map button when CanGotoMainMap holds, otherwise
            // unregisters and drops it.
            if (CanGotoMainMap)
            {
                if (GotoMainMapBtn == null)
                {
                    GotoMainMapBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize, foldBtnSize)), submap_icon_geometry, null, MindMap.VisualButtonBrush, false);
                }
                if (Map != null)
                {
                    Map.AddVisualCtrl(GotoMainMapBtn);
                }
                GotoMainMapBtn.Tag = this;
            }
            else
            {
                if (Map != null && GotoMainMapBtn != null)
                {
                    Map.RemoveVisualCtrl(GotoMainMapBtn);
                }
                GotoMainMapBtn = null;
            }
        }

        public void CheckCanInsertFormula()
        {
            // Reads the package channel from the application settings and parses it as an enum
            // member name; a missing setting or an unknown name makes this throw.
            var channel = System.Configuration.ConfigurationManager.AppSettings["PacakgeChannel"].ToString();
            var packageChannel = (GoogleAnalysis.Shared.DataServicesPlatform)Enum.Parse(typeof(GoogleAnalysis.Shared.DataServicesPlatform), channel);
            // For that one channel the method returns before touching the formula button, leaving
            // it as it was.
            if (packageChannel == GoogleAnalysis.Shared.DataServicesPlatform.MacAppStore)
                return;

            if (Map == null)
                return;

            // The formula button follows editing focus: it exists only while this node is the
            // map's current edit node.
            CanInsertFormula = Map.CurrentEditNode == this;
            if (CanInsertFormula)
            {
                if (FormulaBtn == null)
                {
                    FormulaBtn = new VisualButton(new Rect(new Point(0, 0), new Size(formulaWidth, formulaHeight)), submap_icon_geometry, null, MindMap.VisualButtonBrush, false);
                }
                Map.AddVisualCtrl(FormulaBtn);
                FormulaBtn.Tag = this;
            }
            else
            {
                // Unregistered only when a button exists, then the reference is cleared either
                // way.
                if(FormulaBtn!=null)
                Map.RemoveVisualCtrl(FormulaBtn);

                FormulaBtn = null;
            }
        }

        /// <summary>
        /// Computes the node's outer size from the content size plus icons and comment, scaled by
        /// the border shape, and sets ContentRect to that size at Location.
        /// </summary>
        public Size CalculateTotalSize(Size contentSize)
        {
            //计算时不能对位置进行累加
            Size size = new Size(0, 0);
            // Clamps the measurement to at least 50 by 20 and stores it for later button
            // placement; a content size of 80 by 10 is stored as 80 by 20.
            m_contentSize = new Size(Math.Max(_minWidth, contentSize.Width), Math.Max(_minHeight, contentSize.Height));

            double wedth = m_contentSize.Width + m_iconsSize.Width + m_commentSize.Width;
            double height = Math.Max(m_contentSize.Height, m_iconsSize.Height);

            if (MindBaseNode.MarkStyle == 0)
            {
                //17-04-19 考虑 图标新样式横竖排列
                wedth = Math.Max(m_contentSize.Width, m_iconsSize.Width);
                height = m_contentSize.Height + m_iconsSize.Height;
            }
            else if (MindBaseNode.MarkStyle == 1)
            {
                wedth = Math.Max(m_contentSize.Width, m_iconsSize.Width);
                if (IconVisualBox != null)
                {
                    height = m_contentSize.Height + MindBaseNode.MarkIconMargin;
                }
            }
            else
            {
                // With MarkStyle 2 the parts sit side by side: content 80 by 20, icons 20 by 16
                // and no comment give width 100 and height 20.
                wedth = m_contentSize.Width + m_iconsSize.Width + m_commentSize.Width;
                height = Math.Max(m_contentSize.Height, m_iconsSize.Height);
            }

            var borderType = GetBorderType();
            switch (borderType)
            {
                case MMBorderType.RoundedRectangle:
                    // With margin (6, 4) the 100 by 20 example becomes 112 by 28.
                    size = new Size(wedth + margin.X * 2, height + margin.Y * 2);
                    break;
                case MMBorderType.Octagon:
                    {
                        double sqrt2 = Math.Sqrt(2.0);
                        // Scales both sides by the square root of two, so 100 by 20 becomes about
                        // 141.4 by 28.3.
                        size = new Size(wedth * sqrt2, height * sqrt2);
                    }
                    break;
                case MMBorderType.Ellipse:
                    // A square whose side is the diagonal of the inner box: 100 by 20 gives about
                    // 101.98 on each side.
                    double r = Math.Sqrt(wedth * wedth + height * height);
                    size = new Size(r, r);
                    break;
                case MMBorderType.FishBone:
                    {
                        double r6 = Math.Sqrt(wedth * wedth + height * height);
                        // Same diagonal, scaled by the fishbone layout factor and raised to its
                        // minimum size.
                        r6 *= FishBoneLayoutHelper.SizeScale;
                        r6 = Math.Max(FishBoneLayoutHelper.SizeMin, r6);
                        size = new Size(r6, r6);
                    }
                    break;
                case MMBorderType.RoundedRectangleExtended:
                    // Width grows by the height minus twice margin.Y: 100 by 20 with margin Y 4
                    // gives 112 by 28.
                    size = new Size(wedth + height - (margin.Y * 2), height + margin.Y * 2);
                    break;
                case MMBorderType.Parallelogram:
                    {
                        double sqrt22 = 2;
                        // Both sides are doubled, so 100 by 20 becomes 200 by 40.
                        size = new Size(wedth * sqrt22, height * sqrt22);
                    }
                    break;
                case MMBorderType.Paper:
                    {
                        // Adds a tenth of the width, capped at 120, to the height: 100 by 20
                        // becomes 100 by 30, and any width of 120 or more adds 12.
                        double sqrt22 = Math.Min(wedth, 120);
                        size = new Size(wedth, height + sqrt22 * 0.1);
                    }
                    break;
                default:
                    // Unknown border types are sized like the rounded rectangle.
                    size = new Size(wedth + margin.X * 2, height + margin.Y * 2);
                    break;
            }
            // The rectangle starts at Location; calculateContentRect moves it again whenever
            // Location changes.
            ContentRect = new Rect(Location, size);
            return size;
        }

        protected virtual MMBorderType GetBorderType()
        {
            // Fishbone layouts override the stored border: the root uses the fishbone shape and
            // every other node a rounded rectangle; without a map the stored type is used.
            var type = NodeModel.BorderType;
            if (Map == null)
                return type;

            if (BaseLayoutHelper.isFishBone(this))
            {
                if (IsRootNode())
                {
                    type = MMBorderType.FishBone;
                }
                else
                {
                    type = MMBorderType.RoundedRectangle;
                }
            }
            return type;
        }

        /// <summary>
        /// Hook that calculateContentRect calls after every content move; the base does nothing.
        /// </summary>
        protected virtual void ConfigTrackArea()
        {
        }

        /// <summary>
        /// Decides whether a fold button may exist: an existing button or a non-free layout always
        /// allows one; in free layout it is refused for ignored child-line layouts and in print
        /// mode, and otherwise allowed when folded or hovered.
        /// </summary>
        public virtual bool IsCreateFoldBtn()
        {
            if (FoldedBtn == null)
            {
                if (!Map.MapModel.isFreelayout)
                {
                    return true;
                }

                // 怎么获取自由布局下的折叠按钮或单支线布局的折叠按钮
                if (BaseLayoutHelper.IgnoreChildLineLayout(this))
                {
                    return false;
                }

                // currently not create in print mode
                if (Map.LayoutHelper.IsPrintMode)
                    return false;

                if (m_folded)
                    return true;

                if (!Hovered)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// 根据设置的折叠状态 和  鼠标状态获得是否需要展示折叠按钮
        /// </summary>
        /// <returns></returns>
        public bool NeedShowFoldBtn()
        {
            // Shown only when allowed and the node is hovered, selected or folded. In free layout
            // a selected, unfolded, unhovered node without a button stays hidden, because
            // IsCreateFoldBtn refuses it.
            return IsCreateFoldBtn() && (Hovered == true || this.Selected == true || this.Folded == true);
        }

        /// <summary>
        /// Copies icon shapes from the map once, then applies them to whichever buttons exist and
        /// refreshes them.
        /// </summary>
        public void ConfigGeometry()
        {
            if (Map != null)
            {
                // The null-coalescing copy keeps the first geometry seen, so a later change on the
                // map is not picked up by this node.
                shrink_icon_geometry = shrink_icon_geometry ?? Map.Shrink_icon_geometry;
                enlarge_icon_geometry = enlarge_icon_geometry ?? Map.Enlarge_icon_geometry;
                submap_icon_geometry = submap_icon_geometry ?? Map.Submap_icon_geometry;
                gotoMainMap_icon_geometry = gotoMainMap_icon_geometry ?? Map.GotoMainMap_icon_geometry;
                formula_icon_geometry = formula_icon_geometry ?? Map.Formula_icon_geometry;
            }

            if (m_foldBtn != null)
            {
                m_foldBtn.CornerRadius = m_foldBtn.Size.Width / 2.0;
                m_foldBtn.DefaultGeometry = shrink_icon_geometry;
                m_foldBtn.CheckedGeometry = enlarge_icon_geometry;
                var needShow = NeedShowFoldBtn();
                // Applies the folded state and visibility together so the icon and its display
                // match NeedShowFoldBtn.
                m_foldBtn.SetCheckState(Folded, needShow);
            }
            if (SubmapBtn != null)
            {
                SubmapBtn.DefaultGeometry = submap_icon_geometry;
                SubmapBtn.Render(true);
            }
            if (FormulaBtn != null)
            {
                FormulaBtn.DefaultGeometry = formula_icon_geometry;
                FormulaBtn.Render(true);
            }
            if (GotoMainMapBtn != null)
            {
                GotoMainMapBtn.CornerRadius = GotoMainMapBtn.Size.Width / 2.0;
                GotoMainMapBtn.DefaultGeometry = gotoMainMap_icon_geometry;
                GotoMainMapBtn.Render(true);
            }
        }

        /// <summary>
        /// 渲染子节点
        /// </summary>
        public virtual void Render(bool renderEditor = true)
        {
            // Each placement call may recompute Size and ContentRect from the stored content size,
            // so buttons are positioned before geometry and lines are refreshed.
            configFoldBtnLocation();

            configSubmapBtn_GotoMainBtnLocation();

            configFormulaBtnLocation();

            ConfigGeometry();

            // Reconciles attached line views with the model before drawing; only connect lines
            // that the map currently holds are rendered.
            configConnectLine();
            if (AttachLines != null)
            {
                foreach (var line in AttachLines)
                {
                    if (line is MindConnectLine && Map?.ContainLine(line) == true)
                    {
                        line.Render(null);
                    }
                }
            }
            // Brackets of a folded node stay undrawn, matching its hidden children.
            if (!Folded)
            {
                RenderAllBracket();
            }
        }

        /// <summary>
        /// 只选择一级子节
        /// </summary>
        /// <param name="ignoreFolded"></param>
        /// <returns></returns>
        public List<MindBaseNode> SelectAllNodes(bool ignoreFolded = false)
        {
            List<MindBaseNode> nodes = new List<MindBaseNode>();

            if (Map.IsFlowChart() == false || IsRootNode() == false)
            {
                Select();
                nodes.Add(this);
            }

            if (ignoreFolded && Folded)
                return nodes;

            foreach (var child in ChildNodes)
            {
                nodes.AddRange(child.SelectAllNodes(ignoreFolded));
            }
            // If this node has a child bracket ,the bracket children is also rendered, but all children of this node are traversed above.
            // bracket end nodes will be added duplicately, so check here.

            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    if (bracket == null)
                        continue;

                    MindBracketNode bracketNode = bracket?.BracketNode;
                    if (bracketNode != null)
                    {
                        nodes.AddRange(bracketNode.SelectAllNodes(ignoreFolded));
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// 渲染本节点到指定的context中
        /// </summary>
        /// <param name="context"></param>
        /// <param name="bAttachLine">是否渲染附属线条</param>
        public virtual void RenderLineInContext(DrawingContext context, bool bAttachLine = true)
        {

            if (AttachLines != null & bAttachLine)
            {
                foreach (var line in AttachLines)
                {
                    // Skips connect lines here and lines whose owning node is a floating theme;
                    // flow chart lines also get their label drawn.
                    if (line is MindConnectLine == false && line.AttachedNode.NodeModel.IsFloatingTheme == false)//流程图线条
                    {
                        line.RenderInContext(context, null, false);
                        var flowLine = line as FlowChartLine;
                        //流程图时候 需要把文字加到这里
                        if (flowLine != null)
                        {
                            flowLine.LineText.RenderInContext(context);
                        }
                    }
                }
            }

            if (!Folded && !NeedCut)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.RenderLineInContext(context, true);
                }

                // If this node has a child bracket ,the bracket children is also rendered, but all children of this node are traversed above.
                // bracket end nodes will be added duplicately, so check here.
                if (this.Brackets != null && this.Brackets.Any())
                {
                    foreach (var bracket in this.Brackets)
                    {
                        // The bracket shape is drawn before the lines of its bracket node's
                        // subtree.
                        bracket?.RenderInContext(context);
                        MindBracketNode bracketNode = bracket?.BracketNode;
                        if (bracketNode != null)
                        {
                            bracketNode.RenderLineInContext(context, true);
                        }
                    }
                }
            }
        }

        // 只输出这个范围里面的连接线
        public virtual void RenderConnectorInContext(List<MindBaseNode> allRenderNodes, DrawingContext context, bool bAttachLine = true)
        {

            if (AttachLines != null & bAttachLine)
            {
                foreach (var line in AttachLines)
                {
                    if (line is MindConnectLine)
                    {
                        if (Map?.ContainLine(line) == true && allRenderNodes?.Count > 0)
                        {
                            var lineData = line.GetLineData();
                            // A line without data or without an end identifier is never drawn
                            // here.
                            if (lineData != null && !string.IsNullOrEmpty(lineData.eID) && 
                                allRenderNodes.Find(s=>s.NodeModel.identifier.Equals(lineData.eID)) != null)
                            {
                                line.RenderInContext(context, null, true);
                                line.LineText.RenderInContext(context);
                            }
                        }
                    }
                }
            }

            if (!Folded && !NeedCut)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.RenderConnectorInContext(allRenderNodes, context, true);
                }

                if (this.Brackets != null && this.Brackets.Any())
                {
                    foreach (var bracket in this.Brackets)
                    {
                        MindBracketNode bracketNode = bracket.BracketNode;
                        if (bracketNode != null)
                        {
                            bracketNode.RenderConnectorInContext(allRenderNodes, context, true);
                        }
                    }
                }
            }
        }

        //渲染节点到给定 context
        public virtual void RenderInContext(DrawingContext context, bool bShapeShadow = true, bool renderFoldBtn = true)
        {
            ConfigGeometry();
            var isForceRenderSelf = false;
            // A folded node always gets its fold button drawn, even when the caller asked not to
            // draw fold buttons.
            if (renderFoldBtn || Folded)
            {
                isForceRenderSelf = true;
            }
            if (NeedShowFoldBtn() & isForceRenderSelf)
            {
                if (FoldedBtn != null)
                {
                    configFoldBtnLocation();
                    FoldedBtn.RenderInContext(context, Folded);
                }
                else
                {//手动展开父节点的时候  这里的条件成立
                    // No button yet but children exist, so a button is made on the spot for
                    // non-root or bracket nodes and drawn at its computed location.
                    if (ChildNodes.Count > 0)
                    {
                        // 根节点折叠按钮不显示
                        if (ParentNode != null || this is MindBracketNode)
                        {
                            FoldedBtn = new VisualButton(new Rect(new Point(0, 0), new Size(foldBtnSize2, foldBtnSize2)), shrink_icon_geometry, enlarge_icon_geometry, MindMap.VisualButtonBrush, Folded);
                            configFoldBtnLocation();
                            FoldedBtn.RenderInContext(context, Folded);
                        }
                    }
                }
            }

            configSubmapBtn_GotoMainBtnLocation();
            if (SubmapBtn != null)
            {
                SubmapBtn.RenderInContext(context, false);
            }

            if (GotoMainMapBtn != null)
            {
                GotoMainMapBtn.RenderInContext(context, false);
            }

            //如果头部空间不足，显示跳转编码到下一页
            if (this.NeedCut)
            {
                var materialDrawer = NodeRender.GetInstance().MaterialDrawer;
                var typeface = NodeRender.GetInstance().DefaultDrawer.Typeface;
                FormattedText formattedText = new FormattedText("跳至页码" + PrintPageIndex.ToString(), System.Globalization.CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, typeface, 12, System.Windows.Media.Brushes.White);
                // Text size is rounded down and padded: 12 more pixels of width give 6 on each
                // side, and 6 more of box height give 3 above and below, matching the text start
                // at X + 6 and Y + 3.
                double height = (int)formattedText.Height + 1;
                double width = (int)formattedText.Width + 1 + 12d;
                double boxHeight = height + 6;

                Rect rect = default(Rect);
                if (Map != null)
                {
                    switch (_foldBtnPosition)
                    {
                        case FoldBtnPosition.Left:
                            // Vertically centred on the content: a 30 high content with a 22 high
                            // box gives Y = top - (22 - 30) / 2 = top + 4.
                            rect = new Rect((int)(ContentRect.Location.X - width), (int)(ContentRect.Location.Y - (boxHeight - ContentRect.Height) / 2), width, boxHeight);
                            break;
                        case FoldBtnPosition.Right:
                            rect = new Rect((int)ContentRect.Right, (int)(ContentRect.Location.Y - (boxHeight - ContentRect.Height) / 2), width, boxHeight);
                            break;
                        case FoldBtnPosition.Bottom:
                            // Below the content, 2 pixels down, centred horizontally in the same
                            // way.
                            rect = new Rect((int)(ContentRect.Location.X - (width - ContentRect.Width) / 2), (int)(ContentRect.Bottom + 2), width, boxHeight);
                            break;
                        default:
                            rect = new Rect((int)(ContentRect.Location.X - (width - ContentRect.Width) / 2), (int)(ContentRect.Bottom + 2), width, boxHeight);
                            break;
                    }
                }

                // Guidelines snap the label's edges to device pixels.
                context.PushGuidelineSet(GenerateGuidelines(rect.Location, rect.Size));
                // Dark grey at alpha 200 of 255; freezing makes the brush read-only before use.
                var brush = new SolidColorBrush(Color.FromArgb(((byte)(200)), ((byte)(51)), ((byte)(51)), ((byte)(51))));
                if (brush.CanFreeze)
                    brush.Freeze();

                materialDrawer.DrawRoundedRectangle(rect, boxHeight / 2, brush, null, context);

                var textStartPoint = new Point(rect.X + 6, rect.Y + 3);
                context.DrawText(formattedText, textStartPoint);
            }
            if (!Folded && !NeedCut)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.RenderInContext(context, bShapeShadow);
                }

                // If this node has a child bracket ,the bracket children is also rendered, but all children of this node are traversed above.
                // bracket end nodes will be added duplicately, so check here.
                if (this.Brackets != null && this.Brackets.Any())
                {
                    foreach (var bracket in this.Brackets)
                    {
                        bracket?.RenderInContext(context);
                        MindBracketNode bracketNode = bracket?.BracketNode;
                        if (bracketNode != null)
                        {
                            bracketNode.RenderInContext(context, bShapeShadow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Renders this node and then, unless folded, each child subtree; bracket subtrees are
        /// drawn by Render through RenderAllBracket only.
        /// </summary>
        public virtual void RenderRecursive()
        {
            Render();
            if (ChildNodes.Count > 0 && !Folded)
            {
                foreach (var childNode in ChildNodes)
                {
                    childNode.RenderRecursive();
                }
            }
        }

        public virtual void OnClick()
        {
            return;
        }

        public virtual void Select()
        {
            Selected = true;
        }

        public virtual void UnSelect()
        {
            Selected = false;
        }
        /// <summary>
        /// 节点在节点面板或地图中呈现选中状态
        /// </summary>
        public virtual void Hover()
        {
            Hovered = true;
        }
        /// <summary>
        /// 节点在节点面板或地图中呈现非选中状态
        /// </summary>
        public virtual void UnHover()
        {
            Hovered = false;
        }

        /// <summary>
        /// Inserts node as a child at nodeIndex, links its parent, optionally rebalances root
        /// sides, shifts bracket ranges and syncs the fold button; any exception is logged and not
        /// rethrown.
        /// </summary>
        public void AddChildNode(MindBaseNode node, NodeIndex nodeIndex, bool needCheck = true)
        {
            try
            {
                if (ChildNodes == null)
                {
                    ChildNodes = new List<MindBaseNode>();
                }
                if (LeftChildren == null)
                {
                    LeftChildren = new List<MindBaseNode>();
                }
                if (RightChildren == null)
                {
                    RightChildren = new List<MindBaseNode>();
                }
                // The parent link is set before the insert so later index lookups on node already
                // see this parent.
                node.ParentNode = this;
                if (nodeIndex != null)
                {
                    // An out-of-range TotalIndex appends: with 3 children, index 5 or -1 both add
                    // at the end.
                    if (nodeIndex.TotalIndex >= 0 && nodeIndex.TotalIndex < ChildNodes.Count)
                    {
                        ChildNodes.Insert(nodeIndex.TotalIndex, node);
                    }
                    else
                    {
                        ChildNodes.Add(node);
                    }
                    // Only a root records the side position here, and only on the right;
                    // ValidateSubNodes rebuilds both sides from the model when needCheck is true.
                    if (ParentNode == null)
                    {
                        if (nodeIndex.RightIndex >= 0 && nodeIndex.RightIndex < RightChildren.Count)
                        {
                            RightChildren.Insert(nodeIndex.RightIndex, node);
                        }
                        else
                        {
                            RightChildren.Add(node);
                        }
                    }
                }
                else
                {
                    ChildNodes.Add(node);
                }
                if (needCheck)
                {
                    ValidateSubNodes();
                }
                // Bracket ranges are shifted after the insert, then the fold button is synced
                // because the node may have just gained its first child.
                UpdateBracketRange(node, nodeIndex, true);
                CheckHasChildren();
            }
            catch (Exception ee)
            {
                Infrastructure.Log.Logger.LogException("添加子节点时出错！", ee);
            }
        }

        /// <summary>
        /// Keeps bracket ranges aligned with child indexes when a child is added or removed, and on
        /// an add reattaches brackets that were detached while their single node was dragged.
        /// </summary>
        public void UpdateBracketRange(MindBaseNode node, NodeIndex nodeIndex, bool isRangeAdd)
        {
            if (this.Brackets != null && this.Brackets.Any())
            {
                // Iterates a copy because a single-node bracket can be removed from Brackets
                // inside the loop.
                foreach (var bracket in this.Brackets.ToList())
                {
                    if (nodeIndex == null)
                    {
                        // A null index is treated as an append at the current end of ChildNodes.
                        nodeIndex = new NodeIndex(-1, -1, ChildNodes.Count);
                    }

                    Range range = bracket.Range;
                    int newIndex = nodeIndex.TotalIndex;

                    // Within a bracket the range grows or shrinks by one node; a bracket covering
                    // Location 2, Length 3 that gains a child inside it becomes Length 4.
                    if (bracket.IsBracketRangeContainIndex(newIndex))
                    {
                        if (isRangeAdd)
                        {
                            range.Length += 1;
                        }
                        else
                        {
                            range.Length -= 1;
                        }
                        bracket.ApplyRange(range);
                    }
                    else if (newIndex <= bracket.Range.Location)
                    {
                        if (isRangeAdd)
                        {
                            range.Location += 1;
                        }
                        else if (range.Length == 1)
                        {
                            //拖拽多选节点时 括号绑定的节点需要从childIds(新增绑定枝干时，从重绑定Map中获取括号绑定的枝干节点) 中移除而不是Brackets中移除
                            if (!this.Map.DraggingBrackets.Values.Contains(bracket))
                            {
                                var nodes = GetChildNodeByRange(bracket.Range);
                                if (nodes != null && nodes.Any())
                                {
                                    var removedNode = nodes.First();
                                    var removedNodeId = removedNode.NodeModel.identifier;
                                    if (node.NodeModel.identifier == removedNodeId)
                                    {
                                        if (!this.Map.DraggingBrackets.Keys.Contains(removedNodeId))
                                        {
                                            this.Map.DraggingBrackets.Add(removedNodeId, bracket);
                                        }

                                        Brackets.Remove(bracket);
                                        NodeModel.BracketData.Remove(bracket.BracketModel);
                                        SaveData();
                                    }
                                    else
                                    {
                                        // A different node was removed before the bracket, so the
                                        // bracket moves one place left.
                                        range.Location -= 1;
                                    }
                                }

                            }
                        }
                        else if (range.Length > 1)
                        {
                            // For a wider bracket, removing its first node shrinks it, and the
                            // start moves left when it is above 0.
                            if (newIndex == bracket.Range.Location)
                            {
                                range.Length -= 1;
                            }
                            if (bracket.Range.Location > 0)
                            {
                                range.Location -= 1;
                            }
                        }
                        bracket.ApplyRange(range);
                    }
                }
            }

            // Parked brackets are reattached to the node receiving the child; each one's start
            // becomes the position of its node's identifier in this model's ChildIds, or 0 when
            // absent, keeping its length.
            if (isRangeAdd)
            {
                //增加的情況只可能在 child add時
                if (this.Map.DraggingBrackets.Any())
                {
                    if (this.Brackets == null)
                    {
                        this.Brackets = new List<MindBracket>();
                    }
                    var brackets = this.Map.DraggingBrackets;
                    this.Brackets.AddRange(brackets.Values);
                    foreach (var brackiPair in brackets)
                    {
                        MindBracket currentBracket = brackiPair.Value;
                        currentBracket.AttachedNode = this;
                        var index = NodeModel.ChildIds.IndexOf(brackiPair.Key);
                        if (index < 0)
                        {
                            index = 0;
                        }
                        currentBracket.Range = new ELLEDEX.Business.Model.Basic.Range(index, currentBracket.Range.Length);
                        BracketModel tmpModel = currentBracket.BracketModel;
                        // The bracket model is rebound to this node and appended to its bracket
                        // data before saving, so the persisted data matches the views.
                        tmpModel.attachedNodeId = NodeModel.identifier;
                        this.NodeModel.BracketData.Add(tmpModel);
                    }
                    SaveData();
                }
                // Cleared after every add, so parked brackets are attached at most once.
                this.Map.DraggingBrackets.Clear();
            }
        }

        /// <summary>
        /// Returns the brackets of child's parent whose half-open range holds the child's
        /// TotalIndex, with their ranges; a bracket at Location 2 with End 5 covers indexes 2, 3
        /// and 4.
        /// </summary>
        public Dictionary<MindBracket, Range> GetBracketsbyChildNode(MindBaseNode child)
        {
            var ret = new Dictionary<MindBracket, Range>();
            if (child == null)
                return ret;

            MindBaseNode parent = child.ParentNode;
            if (parent == null || parent.Brackets == null)
                return ret;

            List<MindBracket> brackets = parent.Brackets;
            int index = child.GetNodeIndex().TotalIndex;

            foreach (var bracket in brackets)
            {
                Range range = bracket.Range;
                if (index >= range.Location && index < range.End)
                {
                    ret.Add(bracket, range);
                }
            }
            return ret;
        }

        /// <summary>
        /// 主要用于从Json数据中加载左右子节点
        /// </summary>
        public void ValidateSubNodes()
        {
            if (ChildNodes == null || ChildNodes.Count == 0)
                return;

            if (NodeModel.Parent != null)
                return;

            LeftChildren = new List<MindBaseNode>();
            RightChildren = new List<MindBaseNode>();

            bool needSave = false;
            List<string> identifierList = new List<string>();
            List<string> removeNodeList = new List<string>();

            // Duplicates within each side list are removed, keeping the first occurrence and
            // order.
            List<string> rightChildIds = NodeModel.RightNodeIDs.Distinct().ToList();
            if (rightChildIds.Count != NodeModel.RightNodeIDs.Count)
            {
                NodeModel.RightNodeIDs = new System.Collections.ObjectModel.ObservableCollection<string>(rightChildIds);
                needSave = true;
            }

            List<string> leftChildIds = NodeModel.LeftNodeIDs.Distinct().ToList();
            if (leftChildIds.Count != NodeModel.LeftNodeIDs.Count)
            {
                NodeModel.LeftNodeIDs = new System.Collections.ObjectModel.ObservableCollection<string>(leftChildIds);
                needSave = true;
            }

            foreach (var identifier in NodeModel.RightNodeIDs)
            {
                if (!NodeModel.ChildIds.Contains(identifier))
                {
                    removeNodeList.Add(identifier);
                }

                // An identifier listed on both sides is kept on the right and dropped from the
                // left.
                if (NodeModel.LeftNodeIDs.Contains(identifier)) //只有在左侧节点或者右侧节点里存储了重复的节点，才会出现这种情况
                {
                    identifierList.Add(identifier);
                }
            }


            foreach (var childmodel in NodeModel.LeftNodeIDs)
            {
                // Identifiers that are no longer children are dropped from both side lists.
                if (!NodeModel.ChildIds.Contains(childmodel))
                {
                    removeNodeList.Add(childmodel);
                }
            }

            foreach (var identifier in identifierList)
            {
                NodeModel.LeftNodeIDs.Remove(identifier);
                needSave = true;
            }

            foreach (var identifier in removeNodeList)
            {
                NodeModel.LeftNodeIDs.Remove(identifier);
                NodeModel.RightNodeIDs.Remove(identifier);
                needSave = true;
            }

            //分拆数据
            //判断左右子节点数据个数和总的孩子节点数据个数。
            //如果不相同，分拆数据
            if (NodeModel.LeftNodeIDs.Count + NodeModel.RightNodeIDs.Count != NodeModel.ChildIds.Count)
            {
                foreach (var childmodel in NodeModel.ChildIds)
                {
                    if (!NodeModel.LeftNodeIDs.Contains(childmodel) && !NodeModel.RightNodeIDs.Contains(childmodel))
                    {
                        // The right side is filled to two first; after that a child goes left
                        // while the right side is larger, else right. Right [a, b] and left []
                        // with new c, d, e gives c left, d left, e right.
                        if (NodeModel.RightNodeIDs.Count >= 2)
                        {
                            if (NodeModel.RightNodeIDs.Count > NodeModel.LeftNodeIDs.Count)
                            {
                                NodeModel.LeftNodeIDs.Add(childmodel);
                            }
                            else
                            {
                                NodeModel.RightNodeIDs.Add(childmodel);
                            }
                        }
                        else
                        {
                            NodeModel.RightNodeIDs.Add(childmodel);
                        }
                        needSave = true;
                    }
                }
            }


            if (needSave)
            {
                // Saves in one transaction; on database maps whose modify priority is still
                // ModifiyTypeNo, both priorities and the modify time are also updated.
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        if (NodeModel.MapModel != null)
                        {
                            if (NodeModel.MapModel.ModifyPriority == ModifyPriority.ModifiyTypeNo)
                            {
                                NodeModel.MapModel.ModifyPriority = ModifyPriority.ModifiyAddNode;
                                NodeModel.MapModel.FileModifyPriority = ModifyPriority.ModifiyAddNode;
                                NodeModel.MapModel.ModifyTime = ELLEDEX.Infrastructure.Utils.GetCurrentTimeStamp();
                            }
                        }
                    }
                });
            }

            // Views are listed in model order; identifiers without a matching child view are
            // skipped.
            foreach (var identifier in NodeModel.RightNodeIDs)
            {
                var child = ChildNodes.Find(s => s.NodeModel.Identifier.Equals(identifier));
                if (child != null)
                {
                    RightChildren.Add(child);
                }
            }

            foreach (var identifier in NodeModel.LeftNodeIDs)
            {
                var child = ChildNodes.Find(s => s.NodeModel.Identifier.Equals(identifier));
                if (child != null)
                {
                    LeftChildren.Add(child);
                }
            }
        }
        /// <summary>
        /// Removes node from this node's child lists and adjusts bracket ranges; errors are logged
        /// and rethrown.
        /// </summary>
        public void RemoveChildNode(MindBaseNode node)
        {
            try
            {
                // The index is read while the node is still in the list, so bracket ranges are
                // adjusted by its old position.
                NodeIndex index = node.GetNodeIndex();
                UpdateBracketRange(node, index, false);
                ChildNodes.Remove(node);
                LeftChildren.Remove(node);
                RightChildren.Remove(node);
                CheckHasChildren();
            }
            catch (Exception ee)
            {
                Infrastructure.Log.Logger.LogException("移除子节点时出错！", ee);
                throw;
            }
        }

        /// <summary>
        /// Removes the node with the given identifier from anywhere below this node and takes its
        /// whole subtree off the map; errors are logged and rethrown.
        /// </summary>
        public void RemoveChildNode(string id)
        {
            try
            {
                foreach (var child in ChildNodes)
                {
                    if (child.NodeModel.Identifier.Equals(id))
                    {
                        child.Selected = false;
                        // Returning right after the removal matters because ChildNodes was just
                        // changed, and continuing the foreach over it would throw.
                        RemoveChildNode(child);
                        child.RemoveFromMapRecusive();
                        return;
                    }
                }
                // Not a direct child, so every child searches its own subtree.
                foreach (var child in ChildNodes)
                {
                    child.RemoveChildNode(id);
                }
                CheckHasChildren();
            }
            catch (Exception ee)
            {
                Infrastructure.Log.Logger.LogException("移除子节点时出错！", ee);
                throw;
            }
        }

        /// <summary>
        /// 从Map中移除本节点
        /// </summary>
        public virtual void RemoveFromMap()
        {
            Map?.RemoveNode(this);
        }

        /// <summary>
        /// Removes a bracket from the map along with the visuals of its bracket node's children
        /// and, recursively, of brackets nested in that bracket node.
        /// </summary>
        public virtual void RemoveBracketFromMap(MindBracket bracket)
        {
            Map?.RemoveBracketFromMap(bracket);

            MindBracketNode bracketNode = bracket?.BracketNode;
            if (bracketNode != null)
            {
                foreach (var child in bracketNode.ChildNodes)
                {
                    child.RemoveFromMapRecusive();
                }
                var brackets = bracketNode.Brackets;
                if (brackets != null)
                {
                    foreach (var br in brackets)
                    {
                        RemoveBracketFromMap(br);
                    }
                }
            }
        }

        /// <summary>
        /// 递归的从Map中移除本节点以及本节点的子节点。
        /// </summary>
        public virtual void RemoveFromMapRecusive()
        {
            RemoveFromMap();
            foreach (var childNode in ChildNodes)
            {
                childNode.RemoveFromMapRecusive();
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    RemoveBracketFromMap(bracket);
                }
            }
        }

        /// <summary>
        /// Hides every descendant and bracket while keeping this node visible, then hides the map's
        /// new-node button; setFoldState uses it when folding.
        /// </summary>
        public virtual void RemoveAllChildrenFromMap()
        {
            foreach (var childNode in ChildNodes)
            {
                childNode.RemoveFromMapRecusive();
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    RemoveBracketFromMap(bracket);
                }
            }

            if (Map != null)
            {
                Map.HideNewBtn();
            }
        }

        /// <summary>
        /// Same as RemoveFromMapRecusive but walks the given nodes instead of ChildNodes; this
        /// node's brackets are still all removed.
        /// </summary>
        public virtual void RemoveFromMapRecusive(List<MindBaseNode> nodes)
        {
            RemoveFromMap();
            foreach (var childNode in nodes)
            {
                childNode.RemoveFromMapRecusive();
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    RemoveBracketFromMap(bracket);
                }
            }
        }

        public virtual void RemoveAllChildrenFromMap(List<MindBaseNode> nodes)
        {
            foreach (var childNode in nodes)
            {
                childNode.RemoveFromMapRecusive();
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    RemoveBracketFromMap(bracket);
                }
            }

            if (Map != null)
            {
                this.Map.HideNewBtn();
            }
        }

        /// <summary>
        /// 当节点只有一个子节点 并且是括号范围的起点时 获取该节点
        /// </summary>
        /// <returns></returns>
        public MindBracket GetOnlyOneBracketChild()
        {
            if (this.ParentNode != null)
            {
                if (this.ParentNode.Brackets != null)
                {
                    var brackets = this.ParentNode.Brackets;
                    int index = this.GetNodeIndex().TotalIndex;
                    MindBracket bracket = brackets.Find(p => p.Range.Location == index);
                    if (bracket != null && bracket.Range.Length == 1)
                    {
                        return bracket;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Reconciles attached lines and then adds each one to the map unless its owning node is a
        /// floating theme.
        /// </summary>
        public virtual void ShowConnectLine()
        {
            configConnectLine();
            if (AttachLines != null)
            {
                foreach (var line in AttachLines)
                {
                    if (line.AttachedNode.NodeModel.IsFloatingTheme == false)
                    {
                        Map?.AddLine(line, true);
                    }
                }
            }
        }
        /// <summary>
        /// Reconciles attached lines and then removes each of them from the map.
        /// </summary>
        public virtual void HideConnectLine()
        {
            configConnectLine();
            if (AttachLines != null)
            {
                foreach (var line in AttachLines)
                {
                    Map?.RemoveLine(line);
                }
            }
        }

        public virtual void Show()
        {
            Map?.AddNode(this, true);
        }

        public virtual void ShowChildren()
        {
            foreach (var childNode in ChildNodes)
            {
                childNode.Show();
            }
        }

        /// <summary>
        /// Shows each child and descends only into children that are not folded, then restores this
        /// node's brackets.
        /// </summary>
        public virtual void ShowAllChildren()
        {
            foreach (var childNode in ChildNodes)
            {
                childNode.Show();
                if (!childNode.Folded)
                {
                    childNode.ShowAllChildren();
                }
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    AddBracketToMap(bracket);
                }
            }

            // A single-node bracket on the parent that wraps just this node is also shown again.
            var bracketParent = this.GetOnlyOneBracketChild();
            if (bracketParent != null)
            {
                AddBracketToMap(bracketParent);
            }
        }

        /// <summary>
        /// Adds the bracket visual to the map; when the bracket has a bracket node, this node's
        /// children are shown as well.
        /// </summary>
        public virtual void AddBracketToMap(MindBracket bracket)
        {
            Map?.AddBracketToMap(bracket);

            MindBracketNode bracketNode = bracket?.BracketNode;
            if (bracketNode != null)
            {
                foreach (var node in ChildNodes)
                {
                    node.Show();
                    if (!node.Folded)
                    {
                        node.ShowAllChildren();
                    }
                }
            }
        }

        /// <summary>
        /// Needs a measured content size; recomputes Size and ContentRect from it and then moves
        /// the fold button, since Size decides where the button goes.
        /// </summary>
        public void configFoldBtnLocation()
        {
            if (FoldedBtn != null && m_contentSize.Width > 0 && m_contentSize.Height > 0)
            {
                Size = CalculateTotalSize(m_contentSize);
                calculateContentRect();
                calculateFoldBtnLocation();
            }
        }

        /// <summary>
        /// Recomputes the layout and places the submap button on the content's top-right corner and
        /// the go-to-main-map button centred above the content; a map is needed when the submap
        /// button exists.
        /// </summary>
        public void configSubmapBtn_GotoMainBtnLocation()
        {
            if (SubmapBtn != null || GotoMainMapBtn != null)
            {
                if (m_contentSize.Width > 0 && m_contentSize.Height > 0)
                {
                    Size = CalculateTotalSize(m_contentSize);
                    calculateContentRect();

                    if (SubmapBtn != null)
                    {
                        // Removing before adding keeps the button registered once no matter how
                        // often this runs.
                        Map.RemoveVisualCtrl(SubmapBtn);
                        Map.AddVisualCtrl(SubmapBtn);

                        // Right edge minus the button size puts the button inside the corner:
                        // content right 212 gives X 199.
                        SubmapBtn.Location = new Point(ContentRect.Right - foldBtnSize, ContentRect.Top);
                    }
                    if (GotoMainMapBtn != null)
                    {
                        // Content left 100 and width 112 give X = 100 + Round(49.5) = 150 under
                        // banker's rounding, and Y sits one button size above the top.
                        GotoMainMapBtn.Location = new Point(ContentRect.Left + Math.Round((ContentRect.Width - foldBtnSize) / 2), ContentRect.Top - foldBtnSize);
                    }
                }
            }
        }

        /// <summary>
        /// Places the formula button above the content, shifted left by margin.X and 2 pixels
        /// higher than its own height.
        /// </summary>
        public void configFormulaBtnLocation()
        {
            if (FormulaBtn != null)
            {
                if (m_contentSize.Width > 0 && m_contentSize.Height > 0)
                {
                    Size = CalculateTotalSize(m_contentSize);
                    calculateContentRect();

                    FormulaBtn.Location = new Point(ContentRect.Left - margin.X, ContentRect.Top - formulaHeight - 2);
                }
            }
        }

        /// <summary>
        /// Makes the attached line views match the model: connect lines are created or
        /// re-registered when their end node is on the map, views of deleted lines are removed, and
        /// a normal branch line is ensured for every non-root node.
        /// </summary>
        public virtual void configConnectLine()
        {
            if (AttachLines == null || AttachLines.Count == 0)
                AttachLines = new List<MindLine>();

            var lineDatas = NodeModel.ConnectLineDatas;
            foreach (var cl in lineDatas)
            {
                var lineId = cl.getID();
                var line = GetAttachLine(lineId);
                // No view yet: one is created only if the end node resolves and is on the map;
                // otherwise the data waits until it is.
                if (line == null)
                {
                    var endNode = GetConnectLineEndNode(lineId);
                    if (endNode != null && Map.ContainNode(endNode))
                    {
                        line = new MindConnectLine(this, cl);
                        AttachLines.Add(line);
                        Map.AddLine(line, true);
                    }
                    continue;
                }
                var node = GetConnectLineEndNode(line.LineID);
                // The end node is gone or hidden, so the view leaves the map but stays in
                // AttachLines for later reuse.
                if (node == null || !Map.ContainNode(node))
                {
                    Map.RemoveLine(line);
                    continue;
                }
                if (!Map.ContainLine(line))
                {
                    Map.AddLine(line, false);
                }
            }

            // 根节点或已有本支线时不再添加本支线
            bool hasNormalLine = ParentNode == null;
            // Walking backwards lets RemoveAt drop entries without shifting ones not yet visited.
            for (int i = AttachLines.Count - 1; i >= 0; i--)
            {
                MindLine ml = AttachLines[i];
                if (ml.LineID == MindLine.NormalID)
                {
                    hasNormalLine = true;
                    continue;
                }
                // Views whose data was removed from the model are deleted and unregistered.
                if (!NodeModel.HasConnectLineData(ml.LineID))
                {
                    ml.Delete(false);
                    AttachLines.RemoveAt(i);
                    Map.RemoveLine(ml);
                }
            }

            if (!hasNormalLine)
            {
                var lineModel = new MindLine(this, MindLine.NormalID);
                AttachLines.Add(lineModel);
                Map.AddLine(lineModel, true);
            }
        }

        /// <summary>
        /// Makes sure a non-root node has its normal branch line in AttachLines without registering
        /// anything with the map.
        /// </summary>
        public virtual void PrintConnectLine()
        {
            if (AttachLines == null)
                AttachLines = new List<MindLine>();

            if (ParentNode != null)
            {
                MindLine ml = AttachLines.Find(s => s.LineID == MindLine.NormalID);
                if (ml == null)
                {
                    var lineModel = new MindLine(this, MindLine.NormalID);
                    AttachLines.Add(lineModel);
                }
            }
        }

        /// <summary>
        /// Positions the fold button against the outer box: left or right edges vertically centred,
        /// or 1 pixel below and horizontally centred. With Location (100, 40), Width 112, Height 28
        /// and a 14 pixel button on the right it lands at (212, 47).
        /// </summary>
        protected void calculateFoldBtnLocation()
        {
            switch (_foldBtnPosition)
            {
                case FoldBtnPosition.Left:
                    FoldedBtn.Location = new Point(Location.X - FoldedBtn.Size.Width, Location.Y + Math.Round((Height - FoldedBtn.Size.Height) / 2));
                    break;
                case FoldBtnPosition.Right:
                    FoldedBtn.Location = new Point(Location.X + Width, Location.Y + Math.Round((Height - FoldedBtn.Size.Height) / 2));
                    break;
                case FoldBtnPosition.Bottom:
                    FoldedBtn.Location = new Point(Location.X + Math.Round((Width - FoldedBtn.Size.Width) / 2), Location.Y + 1 + (Height));
                    break;
                // Any other position leaves the button where it was.
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves ContentRect to the current Location while keeping its size, then lets subclasses
        /// update their tracking area.
        /// </summary>
        public void calculateContentRect()
        {
            if (FoldedBtn == null)
            {
                ContentRect = new Rect(Location, ContentRect.Size);
            }
            else
            {
                Point location = new Point(0, 0);
                // Every fold button position results in the same content origin.
                switch (_foldBtnPosition)
                {
                    case FoldBtnPosition.Left:
                        location = new Point(Location.X, Location.Y);
                        break;
                    case FoldBtnPosition.Right:
                        location = new Point(Location.X, Location.Y);
                        break;
                    case FoldBtnPosition.Bottom:
                        location = new Point(Location.X, Location.Y);
                        break;
                    default:
                        location = new Point(Location.X, Location.Y);
                        break;
                }

                ContentRect = new Rect(location, ContentRect.Size);
            }
            ConfigTrackArea();
        }

        /// <summary>
        /// 类型：0：主题 1：分支 2：子节点 3：批注 4:标识点
        /// </summary>
        public int GetNodeType()
        {
            int retVal = 0;
            var parent = NodeModel.Parent;
            // The loop stops at 2, so a great-grandchild of the root still reports 2.
            while (parent != null && retVal < 2)
            {
                ++retVal;
                parent = parent.Parent;
            }
            if (this.NodeModel.NodeType == ELLEDEX.Constant.Enums.MMNodeType.Annotation)
            {
                retVal = 3;
            }
            else if (NodeModel.isBracketNode)
            {
                retVal = 4;
            }
            else
            {
                parent = this.NodeModel.Parent;
                if (parent != null && parent.isBracketNode)
                {
                    retVal = 2;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Counts every model ancestor with no cap; the root is 0.
        /// </summary>
        public int GetNodeLevel()
        {
            int retVal = 0;
            var parent = NodeModel.Parent;
            while (parent != null)
            {
                ++retVal;
                parent = parent.Parent;
            }
            return retVal;
        }

        /// <summary>
        /// Walks preceding siblings from right to left and returns the first non-zero path number,
        /// or the first sibling's value, even 0, when none is found earlier.
        /// </summary>
        public int GetFrontNodePathNum(int index)
        {
            int retVal = 0;
            while (index > 0)
            {
                --index;
                MindBaseNode node = ParentNode.ChildNodes[index];
                int nodeType = GetNodeType();
                if (nodeType != 4 && nodeType != 3)
                {
                    if (node.NodePath.PathNum != 0 || index <= 0)
                    {
                        retVal = node.NodePath.PathNum;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Numbers this node among its siblings and formats the number for its strategy level;
        /// annotations, bracket nodes and nodes that need no path return an empty string.
        /// </summary>
        public string GetNodePath()
        {
            string retVal = "";
            int pathNum;
            if (NeedNodePath())
            {
                int nodeType = GetNodeType();
                if (nodeType == 4 || nodeType == 3)
                {
                    return retVal;
                }
                else if (ParentNode is MindImageNode && this.Level < 4)
                {
                    this.NodePath.StrategyLevel = 4;
                }
                else
                {
                    this.NodePath.StrategyLevel = this.Level;
                }
                int index = ParentNode.ChildNodes.IndexOf(this);

                int preNodePathNum = GetFrontNodePathNum(index);

                // The number follows the nearest numbered earlier sibling: if the previous
                // numbered sibling has 2, this node becomes 3.
                this.NodePath.PathNum = preNodePathNum + 1;
            }
            else
            {
                return retVal;
            }

            pathNum = this.NodePath.PathNum;
            if (this.NodePath.StrategyLevel < 4)
            {
                retVal = this.NodePath.LevelPath;
            }
            else if (this.NodePath.StrategyLevel == 4)
            {
                // Level 4 yields full-width parentheses around the number, level 5 only a closing
                // one.
                retVal = "（" + pathNum + "）";
            }
            else if (this.NodePath.StrategyLevel == 5)
            {
                retVal = pathNum + "）";
            }
            else if (this.NodePath.StrategyLevel == 6)
            {
                // Level 6 maps 1 to "a" through character code 97; 26 gives "z", and 27 falls
                // outside the range so only the closing parenthesis remains.
                retVal = ConvertDecimalToChar(pathNum + 97 - 1) + "）";
            }
            else if (this.NodePath.StrategyLevel == 7)
            {
                // Level 7 uses lowercase Roman numerals; levels above 7 produce an empty string.
                string str = ConvertDecimalToRoman(pathNum);
                retVal = str + "）";
            }
            else
                return "";

            return retVal;
        }

        /// <summary>
        /// Greedy conversion that subtracts the largest value that still fits: 14 becomes "x" then
        /// "iv", and 1994 becomes "mcmxciv"; 0 or negative numbers give an empty string.
        /// </summary>
        public static string ConvertDecimalToRoman(int number)
        {
            int[] values = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
            String[] strs = new string[] { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
            int count = 0;
            string str = "";
            //使用循环逆推出该数是由多少个基础数累减而得的
            while (number > 0)
            {
                //累减—>次数count累加
                while (number >= values[count])
                {
                    number -= values[count];
                    str += strs[count];
                }
                //转换下个基本数
                count++;
            }
            return str;
        }

        public static string ConvertDecimalToChar(int number)
        {
            // Accepts only lowercase letter codes 97 to 122; 99 returns "c" and anything else an
            // empty string.
            if (number >= 97 && number <= 122)
            {
                ASCIIEncoding _Encoding = new ASCIIEncoding();
                byte[] b = new byte[] { (byte)(number) };
                return _Encoding.GetString(b);
            }
            else
                return "";
        }

        /// <summary>
        /// 是否需要显示层级槽
        /// </summary>
        /// <returns></returns>
        private bool NeedNodePath()
        {
            if (ParentNode == null || this.NodeModel.NodeType == ELLEDEX.Constant.Enums.MMNodeType.Annotation
                || NodeModel.NodeType == ELLEDEX.Constant.Enums.MMNodeType.Image)
            {
                return false;
            }
            else if (ChildNodes.Count == 0)
            {
                foreach (var node in ParentNode.ChildNodes)
                {
                    if (node.ChildNodes.Count > 0)
                        return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断这个节点是否是二级父节点
        /// </summary>
        /// <returns></returns>
        public bool IsGrandParentNode()
        {
            if (ChildNodes != null && ChildNodes.Any())
            {
                foreach (var childNode in ChildNodes)
                {
                    if (childNode.ChildNodes != null && childNode.ChildNodes.Any())
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Folds this node inside one transaction, recording the model's pre-change state for
        /// modification tracking first.
        /// </summary>
        public void FoldSelf(bool needRefreshMap = true, bool needSaveData = true, bool forceFolded = false)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

                // A root can only be folded through forceFolded, which hides its children without
                // changing Folded; otherwise setFoldState is used.
                if (this.ParentNode == null && !(this is MindBracketNode) && forceFolded)
                {
                    setRootNodeFoldState(true, needRefreshMap);
                }
                else
                {
                    setFoldState(true, needRefreshMap, needSaveData);
                }

                // Database maps also get their file modify state updated.
                if (this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                }
            });
        }

        /// <summary>
        /// Unfolds this node like FoldSelf, then asks the map to load images for it; exceptions are
        /// logged inside the transaction action.
        /// </summary>
        public void UnfoldSelf(bool needRefreshMap = true, bool needSaveData = true, bool forceFolded = false)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                try {
                    var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

                    if (this.ParentNode == null && !(this is MindBracketNode) && forceFolded)
                    {
                        setRootNodeFoldState(false, needRefreshMap);
                    }
                    else
                    {
                        setFoldState(false, needRefreshMap, needSaveData);
                    }

                    if (this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }

                    this.Map?.loadNodeImage(this);
                } catch (Exception e) {
                    Infrastructure.Log.Logger.LogException("展开节点出错！", e);
                }
            });
       }

        /// <summary>
        /// Both branches fold this node and all descendants with the same arguments.
        /// </summary>
        public void FoldAllChildren(bool needRefreshMap = true, bool needSaveData = true)
        {
            if (needSaveData)
            {
                setAllChildrenFoldState(true, needRefreshMap, needSaveData);//save data and modify undo stack
            }
            else
            {
                setAllChildrenFoldState(true, needRefreshMap, needSaveData);//ignore modified operation (e.g. changeLayoutType or loaddata)
            }
        }

        public void UnFoldAllChildren(bool needRefreshMap = true, bool needSaveData = true)
        {
            if (needSaveData)
            {
                setAllChildrenFoldState(false, needRefreshMap, needSaveData);//save data and modify undo stack
            }
            else
            {
                setAllChildrenFoldState(false, needRefreshMap, needSaveData);//ignore modified operation (e.g. changeLayoutType or loaddata)
            }
        }

        /// <summary>
        /// Applies a fold state, hides or shows the children on the map when it changes, and
        /// optionally persists and re-renders.
        /// </summary>
        private void setFoldState(bool fold,bool needRefreshMap = true, bool needSaveData = true)
        {
            // A non-bracket root is coerced to unfolded whatever was requested.
            if (this.ParentNode == null && !(this is MindBracketNode))
            {
                fold = false;
            }

            if (Folded != fold)
            {
                Folded = fold;
                if (fold)
                {
                    // Folding only removes visuals; unfolding also re-renders the map so the
                    // restored children get positions.
                    RemoveAllChildrenFromMap();
                }
                else
                {
                    ShowAllChildren();
                    Map.Render();
                }
            }
            
            // do not save to DB during layout changing
            if (needSaveData)
            {
                // The current state is saved even when nothing changed above.
                NodeModel.IsFolded = Folded;
                SaveData();
            }
            if (needRefreshMap)
            {
                Map.RenderWithFocusNode(this);
            }   
        }

        /// <summary>
        /// 主体节点折叠不处理连接线
        /// </summary>
        /// <param name="fold"></param>
        /// <param name="needRefreshMap"></param>
        private void setRootNodeFoldState(bool fold, bool needRefreshMap = true)
        {
            if (fold)
            {
                RemoveAllChildrenFromMap();
            }
            else
            {
                ShowAllChildren();
            }   
            if (needRefreshMap)
            {
                Map.RenderWithFocusNode(this);
            }
        }

        /// <summary>
        /// 当用户点击折叠按钮时，展开或者折叠子节点
        /// </summary>
        /// <param name="fold"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needSaveData"></param>
        private void setAllChildrenFoldState(bool fold, bool needRefreshMap = true, bool needSaveData = true)
        {
            if(ChildNodes.Count > 0)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    foreach (var childNode in ChildNodes) //需要先折叠子节点
                    {
                        // Descendants are handled first with refreshing off. For A over B over C,
                        // C is a leaf and is skipped, B then folds, and A folds last with the
                        // caller's refresh flag.
                        childNode.setAllChildrenFoldState(fold, false, needSaveData);
                    }
                    if (this.ParentNode != null) //主支线都重绘
                    {
                        setFoldState(fold, needRefreshMap, needSaveData);
                    }
                    else if(ParentNode == null && needRefreshMap)  //主支线都不重绘
                    {
                        Map.RenderWithFocusNode(this);
                    }
                });
            }
        }

        /// <summary>
        /// 从对数据库的操作抽象出来，用于节点的加载，折叠状态在数据加载的过程中单独处理。
        /// 如果先折叠了，再加载其他的折叠状态时，会出现错误。
        /// </summary>
        public void UnFoldState()
        {
            if (NodeModel.Parent != null)
            {
                Folded = false;
            }
            foreach (var childNode in ChildNodes)
            {
                childNode.UnFoldState();
            }
        }

        /// <summary>
        /// 在加载数据库数据的过程中，重加载折叠属性。
        /// </summary>
        public void ReloadFoldState()
        {
            if (NodeModel.Parent != null)
            {
                setFoldState(NodeModel.IsFolded, false, false);
            }

            foreach (var childNode in ChildNodes)
            {
                childNode.ReloadFoldState();
            }
        }

        /// <summary>
        /// Hover rectangle extended downward by the width of the map's new-node button.
        /// </summary>
        public virtual Rect GetInterfaceRect()
        {
            Rect rect = GetHoverRect();
            return new Rect(rect.Location, new Size(rect.Width, rect.Height + this.Map.GetNewBtnSize().Width));
        }

        public virtual Rect GetTotalRect()
        {
            return this.ContentRect;
        }

        /// <summary>
        /// Reorders this node within its current parent; any other target parent returns without
        /// changes.
        /// </summary>
        public void MoveToParentNode(MindBaseNode targetParentNode, NodeIndex nodeIndex, bool needSaveData = true)
        {
            if (targetParentNode != ParentNode)
            {
                return;
            }

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (needSaveData)
                {
                    // The stored order is moved before the view, inside the same transaction.
                    NodeRepository nodeRepos = new NodeRepository(this.Map.DatabaseType);
                    nodeRepos.MoveToParentModel(targetParentNode.NodeModel, nodeIndex,false, this.NodeModel);
                }

                ParentNode.InsertChildNodeAtIndex(this, nodeIndex, needSaveData);
               
            });

            // Marks the node as moved among its siblings.
            HasChangeIndex = true;
        }


        /// <summary>
        /// 节点拖拽返回操作时使用，目标节点是该节点。
        /// </summary>
        /// <param name="node"></param>
        /// <param name="nodeIndex"></param>
        void InsertChildNodeAtIndex(MindBaseNode node, NodeIndex nodeIndex, bool needCheck)
        {
            RemoveChildNode(node);
            AddChildNode(node, nodeIndex, needCheck);
        }

        /// <summary>
        /// 修改Parent节点信息，并且修改数据库相应数据
        /// </summary>
        public void ChangeParent(NodeModel Parent, NodeIndex nodeIndex, MindBaseNode targetNode = null, bool IsFloatingTheme = false)
        {
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                try
                {
                    if (Parent == null)
                    {
                        return;
                    }

                    NodeRepository nodeRepository = new NodeRepository(this.Map.DatabaseType);
                    // Views are looked up from the map root by identifier, so the method works
                    // wherever this node sits.
                    MindBaseNode thisNode = this.Map.RootNode.GetNodeFromNodeTree(this.NodeModel.Identifier);
                    MindBaseNode oldParentNode = this.Map.RootNode.GetNodeFromNodeTree(this.NodeModel.ParentId);
                    MindBaseNode targetParentNode = this.Map.RootNode.GetNodeFromNodeTree(Parent.Identifier);

                    if (targetNode != null)
                        targetNode.NodeModel.IsFloatingTheme = false;
                    if (thisNode != null && oldParentNode != null)
                    {
                        //使用update剪切脑图数据库
                        nodeRepository.RemoveSubModel(thisNode.NodeModel, thisNode.NodeModel.Parent);
                        nodeRepository.AddSubModel(thisNode.NodeModel, nodeIndex, Parent);

                        isChanging = true;

                        // The view is removed by identifier, the old parent's drag reference is
                        // reset, and the view is added to the target.
                        oldParentNode.RemoveChildNode(thisNode.NodeModel.Identifier);
                        oldParentNode.SetDefaultLastDragNode();
                        targetParentNode.AddChildNode(thisNode, nodeIndex);
                    }

                    isChanging = false;

                    // The target is unfolded in both the view and the model so the moved node is
                    // visible.
                    targetParentNode.Folded = false;
                    targetParentNode.NodeModel.IsFolded = false;
                    
                    if (thisNode != null)
                    {
                        thisNode.NodeModel.IsFloatingTheme = IsFloatingTheme;
                    }
                    targetParentNode.ShowAllChildren();

                    // 拖拽引起的父节点的改变如何正确的改变节点颜色？
                    MindNormalNode thisNormalNode = this as MindNormalNode;
                    // Normal nodes take their colour again for the new position; in colour mode
                    // the whole subtree is reloaded as well.
                    if (thisNormalNode != null)
                    {
                        // 这里及时重设结点颜色
                        thisNormalNode.configColorInfo(SkinChangeMode.UseSkin);

                        if (Skin.isColorMode == true && thisNormalNode.ChildNodes.Count > 0)
                        {
                            // 当子节点的颜色主题跟着主节点变化的时候，及时更新子节点的颜色主题。
                            thisNormalNode.ReloadNode(thisNormalNode);
                        }
                    }
                    else
                    {
                        MindImageNode thisImageNode = this as MindImageNode;
                        if (thisImageNode != null)
                        {
                            thisImageNode.ConfigResizingAdorner();
                        }
                    }
                }
                catch (Exception ee)
                {
                    Infrastructure.Log.Logger.LogException("改变父节点出错！", ee);
                }
            });
        }

        /// <summary>
        /// Reapplies skin colours to every normal node below normalNode; a non-normal child is
        /// skipped and so is everything under it, because the recursive call returns on null.
        /// </summary>
        public void ReloadConfigColorInfo(MindNormalNode normalNode)
        {
            if (normalNode == null)
            {
                return;
            }

            if (normalNode.ChildNodes.Count > 0)
            {
                foreach (var node in normalNode.ChildNodes)
                {
                    MindNormalNode normalChildNode = node as MindNormalNode;
                    normalChildNode?.configColorInfo(SkinChangeMode.UseSkin);

                    ReloadConfigColorInfo(normalChildNode);
                }
            }
        }


        /// <summary>
        /// 判断这个节点是否是一个节点集合中的Top节点
        /// </summary>
        /// <param name="nodes">待判断的节点集合</param>
        /// <returns>这个节点是否是一个节点集合中的Top节点,不是返回Null；是则返回节点本身</returns>
        public MindBaseNode GetTopNodeFromNodeList(List<MindBaseNode> nodes)
        {
            MindBaseNode top = GetTopNodeFromNodeList(nodes, this.ParentNode, this);
            return top;
        }

        private MindBaseNode GetTopNodeFromNodeList(List<MindBaseNode> nodes, MindBaseNode parentNode, MindBaseNode currentNode)
        {
            if (parentNode != null)
            {
                if (nodes.Contains(parentNode))
                {
                    return null;
                }
                else
                {
                    return GetTopNodeFromNodeList(nodes, parentNode.ParentNode, currentNode);
                }
            }
            return currentNode;
        }

        /// <summary>
        /// 拷贝新创建的节点到指定的父节点.
        /// 首先，递归的拷贝参数节点model及其子节点model以及子地图數據；然后添加到地图中
        /// </summary>
        /// <param name="Model">需要拷贝的节点model</param>
        /// <returns></returns>
        public MindBaseNode PasteModel(NodeModel newModel)
        {
            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);

            MapModel newMapModel = this.NodeModel.MapModel;
            newModel.MapModel = this.NodeModel.MapModel;
            newModel.MapId = this.NodeModel.MapId;
            newModel.ParentId = this.NodeModel.Identifier;
            newModel.Parent = this.NodeModel;
            // A pasted main theme takes the root's current child count as its colour index, so a
            // root with 4 children gives 4; other nodes inherit this node's index.
            if (newModel.NodeType == MMNodeType.MainTheme)
            {
                newModel.MainNodeColorNumber = GetRootNode().ChildNodes.Count;
            }
            else
            {
                newModel.MainNodeColorNumber = this.NodeModel.MainNodeColorNumber;
            }
            if (newModel.Children.Count > 0)
            {
                // Only the model's direct children are given the same index.
                foreach (var childModel in newModel.Children)
                {
                    childModel.MainNodeColorNumber = newModel.MainNodeColorNumber;
                }
            }
            DataInstanceManager.BeginTransaction();
            try
            {
                NodeRepository nodeRepository = new NodeRepository(Map.DatabaseType);
                MapRepository mapRepository = new MapRepository(Map.DatabaseType);
                // Child map models under the pasted model are added to this map and saved one by
                // one.
                var models = nodeRepository.GetAllChildMapModels(newModel);
                foreach (var model in models)
                {
                    mapRepository.AddSubModel(model, false, newMapModel);
                    mapRepository.SaveData(model);
                }

                // Waits for the node load to finish before continuing the transaction.
                var node = Map.LoadNodeData(newModel, true, false).Result;
                if (models.Count != 0)
                    mapRepository.SaveToDatabase(newMapModel);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });
                nodeRepository.SaveData(newModel);

                DataInstanceManager.EndTransaction();
                // The parent link is set on the view here; inserting it into ChildNodes is left to
                // the caller.
                node.ParentNode = this;
                return node;
            }
            catch (Exception)
            {
                // The transaction is ended before null is returned.
                DataInstanceManager.EndTransaction();
            }

            return null;
        }

        /// <summary>
        /// 拷贝括号及其绑定的节点到本节点.
        /// </summary>
        /// <param name="bracketModel">需要拷贝的括号model</param>
        public void PasteBracket(BracketModel bracketModel)
        {
            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);

            NodeRepository nodeRepository = new NodeRepository(Map.DatabaseType);
            var model = bracketModel.SubNode;
            var newModel = nodeRepository.CopyNodeModel(model, false, false, true);
            newModel.MapModel = this.NodeModel.MapModel;
            newModel.MapId = this.NodeModel.MapId;
            bracketModel.SubNode = newModel;
            bracketModel.subNodeId = newModel.identifier;
            try
            {
                DataInstanceManager.BeginTransaction();
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

                Map.NewBracket(this, bracketModel, newModel);

                DataInstanceManager.EndTransaction();
            }
            catch (Exception)
            {
                DataInstanceManager.EndTransaction();
            }
        }

        /// <summary>
        /// 反向粘贴节点:移除1.model 2.map内对应的node
        /// </summary>
        /// <param name="model"></param>
        public void UnpasteModel(NodeModel newModel, bool fresh)
        {
            NodeModel oldParentNodeModel = this.NodeModel.Parent;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {              
                if (oldParentNodeModel != null)
                {
                    var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(oldParentNodeModel);
                    FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(oldParentNodeModel?.MapModel, new List<NodeModel>() { oldModelNode });
                }

                NodeRepository nodeRepository = new NodeRepository(Map.DatabaseType);
                MapRepository mapRepository = new MapRepository(Map.DatabaseType);
                var childMaps = nodeRepository.GetAllChildMapModels(newModel);
                //删除嵌套图数据
                var oldMapModel = newModel.MapModel;
                foreach (var model in childMaps)
                {
                    mapRepository.DeleteSubModel(model, false,false,oldMapModel);
                }

                nodeRepository.Delete(newModel.Parent, newModel);

                //保证TFS中和内存数据一致
                this.RemoveChildNode(newModel.Identifier);

                mapRepository.SaveData(oldMapModel);

                //脑图脑图 保证undo操作所在脑图文件的修改状态
                if (oldParentNodeModel != null && Map != null)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(oldParentNodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                }
            });

            //保证map重新加载的时候不可再反向粘贴
            if (fresh)
                this.Map.RenderWithFocusNode(this);
        }

        /// <summary>
        /// Creates nodes from the system clipboard: a bitmap gives one image node, text gives text
        /// nodes, and dropped files give one image node per non-empty path. Returns true when
        /// handled.
        /// </summary>
        public bool PasetNodeBySystemClipBoard()
        {
            // Annotations cannot take children; the warning counts as handled, so true is
            // returned.
            if (NodeModel.NodeType == ELLEDEX.Constant.Enums.MMNodeType.Annotation)
            {
                if (Map != null)
                {
                    Map.ShowWarning("操作失败", "无法粘贴至标注节点");
                }
                return true;
            }

            // Clipboard data is read only when the paste board accepts all types; otherwise, like
            // an unknown format or an exception, the result is false.
            if (PasteBoard.DefaultPasteBoard().VaildPasteType == CurrentVaildPasteType.All)
            {
                try
                {
                    System.Windows.Forms.IDataObject iD = System.Windows.Forms.Clipboard.GetDataObject();
                    if (iD.GetDataPresent(System.Windows.Forms.DataFormats.Bitmap))
                    {
                        System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)iD.GetData(System.Windows.DataFormats.Bitmap);
                        BitmapImage bitmapImage = BitmapToBitmapImage(bitmap);
                        Map.NewImageNode(this, bitmapImage);

                        return true;
                    }
                    else if (iD.GetDataPresent(System.Windows.Forms.DataFormats.Text))
                    {
                        var pasteText = iD.GetData(System.Windows.DataFormats.Text) as string;
                        Map.NewMultiTextNodesByParagraph(this, pasteText);

                        return true;
                    }
                    else if (iD.GetDataPresent(System.Windows.DataFormats.FileDrop))
                    {
                        string[] filenames = (string[])iD.GetData(System.Windows.DataFormats.FileDrop);
                        // An empty file list falls through to the final false.
                        if (filenames != null && filenames.Length > 0)
                        {
                            foreach (string filename in filenames)
                            {
                                if (!string.IsNullOrEmpty(filename))
                                {
                                    BitmapImage bi = new BitmapImage(new Uri(filename, UriKind.RelativeOrAbsolute));
                                    if (bi != null)
                                    {
                                        Map.NewImageNode(this, bi);
                                    }
                                }
                            }

                            return true;
                        }
                    }
                    else
                    {
                        Infrastructure.Log.Logger.LogWarn("The data in system clipboard is not Bitmap or FileDrop or Text format !");
                    }
                }
                catch (Exception e)
                {
                    Infrastructure.Log.Logger.LogException("Paste Node from clipboard exception catched!", e);
                }
            }

            return false;
        }

        /// <summary>
        /// Re-encodes a drawing bitmap as PNG into a memory stream and uses that stream as the
        /// image source.
        /// </summary>
        public BitmapImage BitmapToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            System.IO.MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        /// <summary>
        /// Returns this node's index in each of its parent's lists, with -1 where it is absent:
        /// third in ChildNodes and second on the right gives (-1, 1, 2). A root returns null.
        /// </summary>
        public Business.Model.Node.NodeIndex GetNodeIndex()
        {
            if (ParentNode == null)
            {
                return null;
            }

            int leftIndex = -1, rightIndex = -1, totalIndex = -1;
            if (ParentNode.LeftChildren.Contains(this))
            {
                leftIndex = ParentNode.LeftChildren.IndexOf(this);
            }

            if (ParentNode.RightChildren.Contains(this))
            {
                rightIndex = ParentNode.RightChildren.IndexOf(this);
            }
            totalIndex = ParentNode.ChildNodes.IndexOf(this);

            return new Business.Model.Node.NodeIndex(leftIndex, rightIndex, totalIndex);
        }

        /// <summary>
        /// Picks one part of the index; any type other than Total or Left returns the right index,
        /// and a root returns -1.
        /// </summary>
        public int GetNodeIndexAt(ELLEDEX.Constant.Enums.IndexType indexType)
        {
            var index = GetNodeIndex();
            if (index == null)
            {
                return -1;
            }

            if (indexType == ELLEDEX.Constant.Enums.IndexType.Total)
            {
                return index.TotalIndex;
            }
            else if (indexType == IndexType.Left)
            {
                return index.LeftIndex;
            }
            else
            {
                return index.RightIndex;
            }
        }



        /// <summary>
        /// 判断给定的node,是否在当前节点的子树中
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public bool NodeTreeContainNode(MindBaseNode node)
        {
            foreach (var childnode in ChildNodes)
            {
                if (childnode == node)
                {
                    return true;
                }
                else if (childnode.NodeTreeContainNode(node))
                {
                    return true;
                }
            }
            if (BracketSubTreeContainNode(node))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 搜索所有节点中是否包含 括号直接绑定的子节点
        /// </summary>
        /// <param name="targetNode"></param>
        /// <returns></returns>
        private bool BracketSubTreeContainNode(MindBaseNode targetNode)
        {
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    if (bracketNode == targetNode)
                    {
                        return true;
                    }
                    else if (bracketNode.NodeTreeContainNode(targetNode))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// 从当前节点的节点树中获取指定的节点对象
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public MindBaseNode GetNodeFromNodeTree(string identifier)
        {
            if (this.NodeModel.Identifier.Equals(identifier))
            {
                return this;
            }
            foreach (var child in ChildNodes)
            {
                var node = child.GetNodeFromNodeTree(identifier);
                if (node != null)
                {
                    return node;
                }
            }
            if (this.Brackets != null)
            {
                foreach (var bracket in this.Brackets)
                {
                    var bracketNode = bracket.BracketNode.GetNodeFromNodeTree(identifier);
                    if (bracketNode != null)
                    {
                        return bracketNode;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// ContentRect grown by 3 on each side: 112 by 28 at (100, 40) becomes 118 by 34 at (97,
        /// 37).
        /// </summary>
        public virtual Rect GetHoverRect()
        {
            return getBorderRect(MindBaseNode._hoverGap);
        }

        /// <summary>
        /// 保存相关数据
        /// </summary>
        public virtual void SaveData()
        {
            NodeRepository repository = new NodeRepository(this.Map.DatabaseType);
            repository.SaveToDatabase(this.NodeModel);
        }

        /// <summary>
        /// Clears custom appearance on this node and its direct children only.
        /// </summary>
        public void ClearAllCustomAppearance()
        {
            ClearCustomAppearance();
            foreach (var n in ChildNodes)
                n.ClearCustomAppearance();
        }

        #region gradient

        /// <summary>
        /// Resets colours and font name to null, font style and size to 0, and alignment to centre.
        /// </summary>
        private void ClearCustomAppearance()
        {
            this.NodeModel.BackColor = null;
            this.NodeModel.BorderColor = null;
            this.NodeModel.TextColor = null;
            this.NodeModel.FontName = null;
            this.NodeModel.FontStyle = 0;
            this.NodeModel.FontSize = 0;
            this.NodeModel.Alignment = MMTextAlignment.Center;
        }

        #endregion

        protected Rect getBorderRect(double gap)
        {
            return Rect.Inflate(ContentRect, gap, gap);
        }

        /// <summary>
        /// Places guidelines half a pixel outside each edge so lines drawn on those edges snap to
        /// whole device pixels.
        /// </summary>
        protected GuidelineSet GenerateGuidelines(Point location, Size size)
        {
            return new GuidelineSet()
            {
                GuidelinesX =
                    {
                     location.X - 0.5,
                     location.X + size.Width + 0.5
                    },
                GuidelinesY =
                    {
                     location.Y - 0.5,
                     location.Y + size.Height + 0.5
                    }
            };
        }

        /// <summary>
        /// 节点是否具有自定义的样式信息
        /// </summary>
        /// <returns></returns>
        public virtual bool HasCustomSkinInfo()
        {
            if (this.NodeModel.LineType != MMLineType.UnKnown)
            {
                return true;
            }
            if (this.NodeModel.IsCustomCapType())
            {
                return true;
            }
            if (this.NodeModel.IsCustomPosType())
            {
                return true;
            }
            if (!string.IsNullOrEmpty(this.NodeModel.LineColor))
            {
                return true;
            }
            if (this.NodeModel.LineThickness != MMLineThickness.Default)
            {
                return true;
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    if (bracket.HasCustomSkinInfo())
                    {
                        return true;
                    }
                }
            }
            if (this.AttachLines != null && this.AttachLines.Any())
            {
                foreach (var line in this.AttachLines)
                {
                    if (line.HasCustomSkinInfo())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Resets each custom line setting through the undo-registering setters, then clears
        /// bracket and attached line styling.
        /// </summary>
        public virtual void ClearCustomSkinInfo()
        {           
            if (this.NodeModel.LineType != MMLineType.UnKnown)
            {
                this.SetLineTypeUndo(MMLineType.UnKnown, false);
            }
            if (this.NodeModel.IsCustomCapType())
            {
                LineCapType[] lineCaps = new LineCapType[] { LineCapType.NoCap, LineCapType.NoCap };
                this.SetLineCapsWithUndo(null, lineCaps, false);
            }
            if (this.NodeModel.IsCustomPosType())
            {
                this.SetFrontLinePosWithUndo(null, PointInNodeType.SmartJudge, false);
                this.SetEndLinePosWithUndo(null, PointInNodeType.SmartJudge, false);
            }
            if (!string.IsNullOrEmpty(this.NodeModel.LineColor))
            {
                this.SetLineColorUndo(null, null, false);
            }
            if (this.NodeModel.LineThickness != MMLineThickness.Default)
            {
                this.SetLineThicknessUndo(null, MMLineThickness.Default, false);
            }
            if (this.Brackets != null && this.Brackets.Any())
            {
                foreach (var bracket in this.Brackets)
                {
                    bracket.ClearCustomSkinInfo();

                    // Bracket colour is reset through the map so it is undoable as well.
                    Map.SetBracketColorWithUndo(bracket, null);
                }
            }
            
            if (this.AttachLines != null && this.AttachLines.Any())
            {
                foreach (var line in this.AttachLines)
                {
                    line.ClearCustomSkinInfo();
                }
            }
        }

        /// <summary>
        /// 是否其节点树里某个节点具有自定义的样式信息
        /// </summary>
        /// <returns></returns>
        public virtual bool ChildHasCustomSkinInfo()
        {
            if (HasCustomSkinInfo())
            {
                return true;
            }
            foreach (var node in this.ChildNodes)
            {
                if (node.ChildHasCustomSkinInfo())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 是否地图包含某个节点的某一类型字段不是初始状态
        /// </summary>
        /// <returns></returns>
        protected virtual bool HasCustomType(string strTypeName)
        {
            if (strTypeName == "LineCap")
            {
                if (this.NodeModel.IsCustomCapType())
                {
                    return true;
                }
            }
            else if (strTypeName == "LineColor")
            {
                if (!string.IsNullOrEmpty(this.NodeModel.LineColor))
                {
                    return true;
                }
            }
            else if (strTypeName == "LineThickness")
            {
                if (this.NodeModel.LineThickness != MMLineThickness.Defalut)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 是否包含某个节点的某一类型字段不是初始状态
        /// </summary>
        /// <returns></returns>
        public virtual void AllChildHasCustomType(string strTypeName, List<MindBaseNode> listNodes)
        {
            if (Map.RootNode != this && HasCustomType(strTypeName))
            {
                listNodes.Add(this);
            }

            foreach (var node in this.ChildNodes)
            {
                node.AllChildHasCustomType(strTypeName, listNodes);
            }
        }

        /// <summary>
        /// 节点的描述信息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string text = NodeModel.Text;
            if (!String.IsNullOrEmpty(text))
            {
                text = text.Replace("\r\n", " ");
            }
            else
            {
                text = "";
            }

            if (this.IsRootNode())
            {
                text = "[Root]" + text;
            }

            text = String.Format("[{0}]\"{1}\"", this.GetType().Name, text);
            if (ChildNodes != null && ChildNodes.Count > 0)
            {
                text += String.Format(",ChildNodes:{0}", ChildNodes.Count);
            }
            return text;
        }

        /// <summary>
        /// Description followed by the content rectangle.
        /// </summary>
        public string DebugString()
        {
            return String.Format("\"{0}\" - [{1}]", this, ContentRect);
        }

        /// <summary>
        /// Builds a text node view for a model; image models return null and go through the
        /// overload taking an image.
        /// </summary>
        public static MindBaseNode createNodeFromModel(MapModel mapModel, NodeModel nodeModel, SkinInfo skin, bool shouldLoad = true)
        {
            MindBaseNode node = null;
            if (nodeModel.NodeType == MMNodeType.Image)
            {
                return null;
            }

            if(mapModel.ItemType == MMItemType.MindMap)
                node = new MindNormalNode(nodeModel, skin, shouldLoad, false);
            else
                node = new FlowChartNode(nodeModel, skin, shouldLoad, false);
            return node;
        }

        /// <summary>
        /// Builds an image node view; non-image models return null.
        /// </summary>
        public static MindBaseNode createNodeFromModel(MapModel mapModel, NodeModel nodeModel, SkinInfo skin, System.Windows.Media.Imaging.BitmapSource image,bool isDefault = true)
        {
            MindBaseNode node = null;
            if (nodeModel.NodeType != MMNodeType.Image)
            {
                return null;
            }

            if (mapModel.ItemType == MMItemType.MindMap)
                node = new MindImageNode(nodeModel, skin, image, isDefault);
            else
                node = new FlowChartImageNode(nodeModel, skin, image, isDefault);

            return node;
        }

        #region Bracket
        /// <summary>
        /// May be null; UpdateBracketRange creates it when a parked bracket is reattached.
        /// </summary>
        public List<MindBracket> Brackets { get; set; }

        /// <summary>
        /// 移除与传入的bracketNode绑定的bracket
        /// </summary>
        /// <param name="bracketNode"></param>
        public void RemoveBracketByNode(MindBracketNode bracketNode)
        {
            if (bracketNode == null)
                return;

            MindBracket bracket = bracketNode.AttachBracket;
            RemoveBracket(bracket);
        }

        /// <summary>
        /// 移除指定的bracket
        /// </summary>
        /// <param name="mindBracket"></param>
        public void RemoveBracket(MindBracket mindBracket)
        {
            try
            {
                if(mindBracket == null)
                    return;

                if (Brackets != null)
                {
                    Brackets.Remove(mindBracket);
                }
            }
            catch (Exception ee)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("移除子节点时出错！", ee);
                throw;
            }
        }

        /// <summary>
        /// Removes the bracket from the list of whatever node it is attached to, which need not be
        /// this node.
        /// </summary>
        public void RemoveBracketFromAttachNode(MindBracket mindBracket)
        {
            try
            {
                if (mindBracket == null)
                    return;

                var attachedNode = mindBracket.AttachedNode;
                if(attachedNode != null && attachedNode.Brackets != null)
                    attachedNode.Brackets.Remove(mindBracket);
            }
            catch (Exception ee)
            {
                ELLEDEX.Infrastructure.Log.Logger.LogException("移除子节点时出错！", ee);
                throw;
            }
        }

        //渲染括号
        public void RenderAllBracket()
        {
            if (Brackets == null)
            {
                return;
            }
            foreach (MindBracket bracket in Brackets)
            {
                if (bracket != null)
                {
                    bracket.Render();
                }
            }
        }

        //获取括号
        public MindBracket GetBracket(string bracketID)
        {
            if (Brackets == null)
            {
                return null;
            }
            foreach (MindBracket bracket in Brackets)
            {
                if (bracket.ID == bracketID)
                {
                    return bracket;
                }
            }
            return null;
        }

        //根据范围返回该范围内括号
        private List<MindBracket> GetBracketInRange(Range range)
        {
            List<MindBracket> retBracketList = new List<MindBracket>();
            if (Brackets == null)
            {
                return retBracketList;
            }
            foreach (MindBracket bracket in Brackets)
            {
                var bracketRange = bracket.Range;
                if (range.ContainsRange(bracketRange))
                {
                    if (!range.Equals(bracketRange))
                    {
                        retBracketList.Add(bracket);
                    }
                }
            }
            return retBracketList;
        }

        #endregion

        #region Attached Line

        /// <summary>
        /// Line views hanging off this node, kept in step with the model by configConnectLine.
        /// </summary>
        public List<MindLine> AttachLines { get; protected set; } = new List<MindLine>();

        /// <summary>
        /// Effective line type resolved by UpdateLineType, falling back through parents and the
        /// map.
        /// </summary>
        public ELLEDEX.Constant.Enums.MMLineType LineType { get; set; } = ELLEDEX.Constant.Enums.MMLineType.UnKnown;

        /// <summary>
        /// Returns the first attached line with the given ID, or null.
        /// </summary>
        public MindLine GetAttachLine(int lineID)
        {
            if (AttachLines == null)
            {
                return null;
            }
            foreach (var attachLine in AttachLines)
            {
                if (attachLine.LineID == lineID)
                {
                    return attachLine;
                }
            }
            return null;
        }

        public bool RemoveAttachLine(int lineID)
        {
            var attachLine = GetAttachLine(lineID);
            if (attachLine == null)
            {
                return false;
            }
            return RemoveAttachLine(attachLine);
        }

        /// <summary>
        /// Returns false for a line not attached here; otherwise unregisters it from the map before
        /// dropping it.
        /// </summary>
        public bool RemoveAttachLine(MindLine line)
        {
            if (!AttachLines.Contains(line))
                return false;

            Map.RemoveLine(line);
            AttachLines.Remove(line);
            return true;
        }

        #endregion

        #region FlowChartLine

        /// <summary>
        /// 查找根节点上是否存在以此节点为末节点的 流程图连接线
        /// </summary>
        /// <returns></returns>
        public List<MindLine> AllEndAttachFlowChartLines()
        {
            List<MindLine> allEndLines = new List<MindLine>();

            var rootNode = GetRootNode();
            if (rootNode == null)
                return allEndLines;

            foreach (var attachLine in rootNode.AttachLines)
            {
                if (rootNode.GetFlowChartLineEndNode(attachLine.LineID) == this)
                {
                    allEndLines.Add(attachLine);
                }
            }

            foreach (var node in rootNode.ChildNodes)
            {
                foreach (var attachLine in node.AttachLines)
                {
                    if (node.GetFlowChartLineEndNode(attachLine.LineID) == this)
                    {
                        allEndLines.Add(attachLine);
                    }
                }
            }

            return allEndLines;
        }

        /// <summary>
        /// 查找指定范围内是否存在以此节点为末节点的 流程图连接线
        /// </summary>
        /// <returns></returns>
        public List<MindLine> AllEndAttachConnectorLines()
        {
            List<MindLine> allEndLines = new List<MindLine>();

            var rootNode = GetRootNode();
            if (rootNode == null)
                return allEndLines;
            rootNode.FindConnectorEndLines(this, allEndLines);
            return allEndLines;
        }

        /// <summary>
        /// 查看子节点是否存在以node 为末节点的连接线
        /// </summary>
        /// <param name="node"></param>
        void FindConnectorEndLines(MindBaseNode node, List<MindLine> allEndLines)
        {
            // Checks this node's lines, then children, then bracket subtrees.
            if (AttachLines != null)
            {
                foreach (var attachLine in AttachLines)
                {
                    if (GetConnectLineEndNode(attachLine.LineID) == node)
                    {
                        allEndLines.Add(attachLine);
                    }
                }
            }
            if (ChildNodes != null)
            {
                foreach (var child in ChildNodes)
                {
                    child.FindConnectorEndLines(node, allEndLines);
                }
            }
            if (Brackets != null)
            {
                foreach (var bracket in Brackets)
                {
                    MindBracketNode bracketNode = bracket.BracketNode;
                    if (bracketNode != null)
                    {
                        bracketNode.FindConnectorEndLines(node, allEndLines);
                    }
                }
            }
        }

        /// <summary>
        /// 获取流程图线条对应的线条数据
        /// </summary>
        /// <param name="lineID"></param>
        /// <returns></returns>
        public FlowChartLineModel GetFlowChartLineData(int lineID)
        {
            return NodeModel.GetFlowChartLineData(lineID, true);
        }

        /// <summary>
        /// 获取连接线对应的线条数据
        /// </summary>
        /// <param name="lineID"></param>
        /// <returns></returns>
        public ConnectLineModel GetConnectLineData(int lineID)
        {
            return NodeModel.GetConnectLineModel(lineID, true);
        }

        /// <summary>
        /// 获取本支线下 指定 id 线条对应的结束节点
        /// </summary>
        /// <param name="lineID">线条ID(1-8)</param>
        /// <returns>结束节点</returns>
        public MindBaseNode GetFlowChartLineEndNode(int lineID)
        {
            var flowLineModel = GetFlowChartLineData(lineID);
            if (flowLineModel == null)
            {
                return null;
            }

            if (String.IsNullOrEmpty(flowLineModel.eID))
            {
                return null;
            }

            var rootNode = GetRootNode();
            if (rootNode == null)
                return null;

            return rootNode.GetNodeByModelIdentifier(flowLineModel.eID);
        }
        /// <summary>
        /// 获取本支线下 指定 id 线条对应的结束节点
        /// </summary>
        /// <param name="lineID">线条ID(1-8)</param>
        /// <returns>结束节点</returns>
        public MindBaseNode GetConnectLineEndNode(int lineID)
        {
            var flowLineModel = GetConnectLineData(lineID);
            if (flowLineModel == null)
            {
                return null;
            }

            if (String.IsNullOrEmpty(flowLineModel.eID))
            {
                return null;
            }

            var rootNode = GetRootNode();
            if (rootNode == null)
                return null;

            return rootNode.GetNodeByModelIdentifier(flowLineModel.eID);
        }

        /// <summary>
        /// 生成一条流程图线，末端点待定
        /// </summary>
        /// <param name="pt">末端点位置坐标</param>
        /// <param name="fPos">起始点位置</param>
        /// <returns>新添加的线条</returns>
        public MindLine NewFlowChartLine(Point pt, PointInNodeType fPos)
        {
            FlowChartLineModel lineModel = new FlowChartLineModel();
            lineModel.fPos = (int)fPos;
            lineModel.ePos = (int)PointInNodeType.Position;
            lineModel.ePoint = pt;
            SetLineDataWithUndo(lineModel);

            return GetAttachLine(lineModel.getID());
        }

        /// <summary>
        /// 生成一条连接线， 但是目标节点已知
        /// </summary>
        /// <param name="endNode">结束节点</param>
        /// <returns>新添加的线条</returns>
        public MindLine NewConnectLine(MindBaseNode endNode)
        {
            ConnectLineModel lineModel = new ConnectLineModel();
            var offsets = MindConnectLine.GetInitControlOffsetPoints(this, endNode, null);
            lineModel.ctrlP1 = offsets[0];
            lineModel.ctrlP2 = offsets[1];
            lineModel.eID = endNode.NodeModel.Identifier;
            SetLineDataWithUndo(lineModel, needCheckModifyState: true);

            return GetAttachLine(lineModel.getID());
        }

        /// <summary>
        /// 生成一条连接线， 末端点待定
        /// </summary>
        /// <returns>新添加的线条</returns>
        public MindLine NewConnecttLine(Point pt, PointInNodeType fPos)
        {
            ConnectLineModel lineModel = new ConnectLineModel();
            SetLineDataWithUndo(lineModel);

            return GetAttachLine(lineModel.getID());
        }

        /// <summary>
        /// 删除节点进行前做的处理
        /// 流程图-连接线--包括节点的操作
        /// </summary>
        public virtual void willDelete()
        {
            foreach (var line in AllEndAttachConnectorLines())
            {
                line.AttachedNode.RemoveConnectLineDataWithUndo(line.LineID, true, false, true);
            }

            if (ParentNode?.Brackets != null)
            {
                var nodes = new List<MindBaseNode>();

                foreach (var br in ParentNode.Brackets)
                {
                    if (br == null)
                        continue;

                    var rangeNodes = ParentNode.GetChildNodeByRange(br.Range);
                    if (rangeNodes.Count == 1 && rangeNodes[0] == this)
                    {
                        nodes.Add(br.BracketNode);
                    }
                }
                // The map's delete is called whenever the parent has brackets, even when no
                // bracket node was collected.
                this.Map.DeleteNode(nodes, false, null);
            }
        }
        #endregion

        /// <summary>
        /// 设置线条数据, 不包含撤销
        /// </summary>
        /// <param name="newLineData"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        /// <returns></returns>
        public bool SetLineData(LineBaseModel newLineData, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            try
            {
                var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

                // The pre-change snapshot is taken before the data is replaced.
                this.NodeModel.ReplaceLineData(newLineData);

                if (needRefreshMap)
                {//刷新界面的时候数据还没有写入数据库。
                    int id = newLineData.getID();
                    foreach (var line in AttachLines)
                    {
                        if (line.LineID == id && line.LineText != null)
                        {
                            line.LineText.RefreshLineText(newLineData);
                        }
                    }
                    // 从需要刷新的节点开始刷新
                    this.Map.RenderWithFocusNode(this);
                }

                if (needSaveData)
                {
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        this.SaveData();

                        if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                        }
                    });
                }
            }
            catch (Exception ee)
            {
                Infrastructure.Log.Logger.LogException("线条数据出现异常", ee);
            }

            return true;
        }

        /// <summary>
        /// 设置线条，包含撤销
        /// </summary>
        /// <param name="newLineData"></param>
        /// <param name="needCheckModifyState"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="DragNewLine"></param>
        public void SetLineDataWithUndo(LineBaseModel newLineData, bool needCheckModifyState = true, bool needRefreshMap = true, bool DragNewLine = false)
        {
            // Does nothing when the map has no undo manager.
            if (Map.MapModel.UndoMG != null)
            {
                // The previous data is read before any change so undo can restore it.
                var oldLineData = GetOldModelWithNewModel(newLineData);

                if (DragNewLine)
                {
                    if (newLineData is FlowChartLineModel)
                    {
                        FlowChartLineModel newFlowLineData = newLineData as FlowChartLineModel;
                        FlowChartLineModel oldFlowLineData = NodeModel.GetFlowChartLineData(newLineData.getID(), false);

                        SetLineData(newLineData, true, needRefreshMap, needCheckModifyState);
                        oldFlowLineData.copyFrom(newFlowLineData);
                    }
                    else if (newLineData is ConnectLineModel)
                    {
                        ConnectLineModel newConnectLineData = newLineData as ConnectLineModel;
                        ConnectLineModel oldConnectLineData = NodeModel.GetConnectLineModel(newLineData.getID(), false);

                        SetLineData(newLineData, true, needRefreshMap, needCheckModifyState);
                        oldConnectLineData.copyFrom(newConnectLineData);
                    }
                }
                else
                {
                    Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        SetLineData(newLineData, true, needRefreshMap, needCheckModifyState);
                    },
                    () =>
                    {
                        // Undo restores the previous data, or removes the line entirely when there
                        // was none, meaning the line was new.
                        if (oldLineData != null)
                        {
                            SetLineData(oldLineData, true, needRefreshMap, needCheckModifyState);
                        }
                        else
                        {
                            RemoveLineData(newLineData.getID(), needRefreshMap: needRefreshMap, needCheckModifyState: needCheckModifyState);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 移除已有线条数据, 不包含撤销操作
        /// </summary>
        /// <param name="lineID"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        /// <returns></returns>
        public bool RemoveLineData(int lineID, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            this.NodeModel.RemoveLineData(lineID);

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 移除已有线条数据，包含撤销操作
        /// </summary>
        /// <param name="lineID"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        public void RemoveFlowLineDataWithUndo(int lineID, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                var oldLineData = NodeModel.GetFlowChartLineData(lineID, true);
                RemoveLineDataWithUndo(oldLineData, needSaveData, needRefreshMap, needCheckModifyState);
            }
        }

        public void RemoveConnectLineDataWithUndo(int lineID, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                var oldLineData = NodeModel.GetConnectLineModel(lineID, true);
                RemoveLineDataWithUndo(oldLineData, needSaveData, needRefreshMap, needCheckModifyState);
            }
        }

        /// <summary>
        /// Registers removing a line with an undo that puts the old data back; missing data does
        /// nothing.
        /// </summary>
        private void RemoveLineDataWithUndo(LineBaseModel oldLineData, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (oldLineData == null)
            {
                return;
            }

            int lineID = oldLineData.getID();
            Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
            {
                RemoveLineData(lineID, true, needRefreshMap, needCheckModifyState);
            },
            () =>
            {
                SetLineData(oldLineData, true, needRefreshMap, needCheckModifyState);
            });
        }

        /// <summary>
        /// 移动线条到其他节点，包含撤销操作
        /// </summary>
        /// <param name="newLineData"></param>
        /// <param name="newNode"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        public void MoveLineDataWithUndo(LineBaseModel newLineData, MindBaseNode newNode, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                var oldLineData = GetOldModelWithNewModel(newLineData);

                if (oldLineData == null)
                {
                    return;
                }

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    RemoveLineData(newLineData.getID(), true, false, needCheckModifyState);
                    newNode.SetLineData(newLineData, true, needRefreshMap, needCheckModifyState);
                },
                () =>
                {
                    SetLineData(oldLineData, true, false, needCheckModifyState);
                    newNode.RemoveLineData(oldLineData.getID(), true, needRefreshMap, needCheckModifyState);
                });
            }
        }

        /// <summary>
        /// Resolves the effective line type in order: the node's own type, the parent's stored
        /// type, the parent's resolved type, a bracket node's attach node, and finally the map's
        /// type, Straight when there is no map model. A node and parent both unknown whose parent
        /// resolved to Curve gets Curve.
        /// </summary>
        internal void UpdateLineType()
        {
            LineType = MMLineType.UnKnown;

            if (NodeModel.LineType != MMLineType.UnKnown)
            {
                LineType = NodeModel.LineType;
            }
            else if (ParentNode != null)
            {
                LineType = ParentNode.NodeModel.LineType;
                if (LineType == MMLineType.UnKnown)
                {
                    LineType = ParentNode.LineType;
                }
            }
            else if (this is MindBracketNode)
            {
                var bracketnode = this as MindBracketNode;
                var attachnode = bracketnode.GetAttachNode();
                if (attachnode != null)
                {
                    LineType = attachnode.LineType;
                }
            }

            if (LineType == MMLineType.UnKnown)
            {
                LineType = SkinLineType();
            }
        }

        /// <summary>
        /// Resolves this node first so its direct children inherit the new value.
        /// </summary>
        public void UpdateAllNodeLineType()
        {
            UpdateLineType();
            if (ChildNodes != null)
            {
                foreach (var child in ChildNodes)
                {
                    child.UpdateLineType();
                }
            }
        }

        /// <summary>
        /// Map-wide line type, or Straight when the model or map model is missing.
        /// </summary>
        private MMLineType SkinLineType()
        {
            if (NodeModel != null && NodeModel.MapModel != null)
            {
                return NodeModel.MapModel.LineType;
            }
            return MMLineType.Straight;
        }
        /// <summary>
        /// 设置线条样式 不包含撤销
        /// </summary>
        /// <param name="lineType"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        /// <returns></returns>
        public bool SetLineType(ELLEDEX.Constant.Enums.MMLineType lineType, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (NodeModel.LineType == lineType)
            {
                return false;
            }
            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.LineType = lineType;
            UpdateAllNodeLineType();

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// Finds the bracket model in this node's bracket data by sub node identifier, sets its
        /// type, refreshes and optionally saves; returns false when not found.
        /// </summary>
        public bool SetBracketType(BracketModel bracketModel, MMBracketType bracketType, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            var brackets = this.NodeModel.BracketData;
            if (brackets == null)
                return false;

            var bracket = brackets.Find(p => { return p.subNodeId == bracketModel.subNodeId; });

            if (bracket == null)
                return false;

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            bracket.type = bracketType;

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置括号的粗细
        /// </summary>
        /// <param name="bracketModel"></param>
        /// <param name="thickness"></param>
        /// <param name="needSaveData"></param>
        /// <param name="needRefreshMap"></param>
        /// <param name="needCheckModifyState"></param>
        /// <returns></returns>
        public bool SetBracketThickness(BracketModel bracketModel, MMLineThickness thickness, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            var brackets = this.NodeModel.BracketData;
            if (brackets == null)
                return false;

            var bracket = brackets.Find(p => { return p.subNodeId == bracketModel.subNodeId; });

            if (bracket == null)
                return false;

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            bracket.thickness = thickness;

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        public bool SetBracketColor(BracketModel bracketModel, string bracketColor, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            // An empty colour, no bracket data or no matching bracket returns false.
            if (string.IsNullOrEmpty(bracketColor))
                return false;

            var brackets = this.NodeModel.BracketData;
            if (brackets == null)
                return false;

            var bracket = brackets.Find(p => { return p.subNodeId == bracketModel.subNodeId; });

            if (bracket == null)
                return false;

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        #region private

        /// <summary>
        /// 获取旧线条数据
        /// </summary>
        /// <param name="newLineData"></param>
        /// <returns></returns>
        private LineBaseModel GetOldModelWithNewModel(LineBaseModel newLineData)
        {
            LineBaseModel oldLineData = null;
            if (newLineData is FlowChartLineModel)
            {
                oldLineData = NodeModel.GetFlowChartLineData(newLineData.getID(), true);
            }
            else if (newLineData is ConnectLineModel)
            {
                oldLineData = NodeModel.GetConnectLineModel(newLineData.getID(), true);
            }
            return oldLineData;
        }

        /// <summary>
        /// 获取线条数据
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private LineBaseModel GetLineModel(MindLine line)
        {
            LineBaseModel oldLineData = null;
            if (line is FlowChartLine)
            {
                oldLineData = NodeModel.GetFlowChartLineData(line.LineID, true);
            }
            else if (line is MindConnectLine)
            {
                oldLineData = NodeModel.GetConnectLineModel(line.LineID, true);
            }
            return oldLineData;
        }

        /// <summary>
        /// 获取本节点所有线条数据，该节点下所有子节点都会存放到数组第一个
        /// </summary>
        /// <returns></returns>
        private List<FlowChartLineModel> GetAllFlowChartLineModel()
        {
            return NodeModel.GetAllFlowChartLineData(true);
        }

        #endregion

        #region 批量操作

        /// <summary>
        /// Registers a node line type change with undo, capturing the old type first; an unchanged
        /// type is not registered.
        /// </summary>
        public void SetLineTypeUndo(MMLineType lineType, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                MMLineType undoLineType = NodeModel.LineType;
                if (undoLineType == lineType)
                {
                    return;
                }
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    SetLineType(lineType, needCheckModifyState);
                },
                () =>
                {
                    SetLineType(undoLineType, needCheckModifyState);
                });
            }
        }

        /// <summary>
        /// 设置线条颜色 不包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineColor">颜色</param>
        /// <param name="needSaveData">是否需要保存到数据库</param>
        /// <param name="needRefreshMap">是否需要刷新当前UI界面</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public bool SetLineColor(MindLine line, string lineColor, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (NodeModel.LineColor == lineColor)
            {
                return false;
            }

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.LineColor = lineColor;

            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置线条颜色， 包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineColor">目标颜色</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public void SetLineColorUndo(MindLine line, string lineColor, bool needCheckModifyState = true)
        {
            if (line != null && line.LineID != MindLine.NormalID)
            {
                LineBaseModel lineModel = GetLineModel(line);
                if (lineModel == null)
                {
                    return;
                }

                if (lineModel.color == lineColor)
                {
                    return;
                }

                lineModel.color = lineColor;
                if (lineModel is FlowChartLineModel)
                {
                    SetLineDataWithUndo(lineModel as FlowChartLineModel, needCheckModifyState);
                }
                else if (lineModel is ConnectLineModel)
                {
                    SetLineDataWithUndo(lineModel as ConnectLineModel, needCheckModifyState);
                }
            }
            else
            {
                if (Map.MapModel.UndoMG != null)
                {
                    string undoLine = NodeModel.LineColor;
                    if (undoLine == lineColor)
                    {
                        return;
                    }
                    Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        SetLineColor(line, lineColor, needCheckModifyState, true, true);
                    },
                    () =>
                    {
                        SetLineColor(line, undoLine, needCheckModifyState, true, true);
                    });
                }
            }
        }

        /// <summary>
        /// Recolours each flow chart line of this node whose colour differs, one undo action per
        /// line.
        /// </summary>
        public void SetAllLineColorWithUndo(string lineColor, bool needCheckModifyState = true)
        {
            var lines = GetAllFlowChartLineModel();
            if (lines == null || !lines.Any())
            {
                return;
            }
            foreach (var lineModel in lines)
            {
                if (lineModel != null && lineModel.color != lineColor)
                {
                    lineModel.color = lineColor;
                    SetLineDataWithUndo(lineModel, needCheckModifyState, true, false);
                }
            }
        }

        /// <summary>
        /// 设置线条宽度 不包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineThickness">线条宽度</param>
        /// <param name="needSaveData">是否需要保存到数据库</param>
        /// <param name="needRefreshMap">是否需要刷新当前UI界面</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public bool SetLineThickness(MindLine line, MMLineThickness lineThickness, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (NodeModel.LineThickness == lineThickness)
            {
                return false;
            }

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.LineThickness = lineThickness;
            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置线条宽度，包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineThickness">线条宽度</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public void SetLineThicknessUndo(MindLine line, MMLineThickness lineThickness, bool needCheckModifyState = true)
        {
            if (line != null && line.LineID != MindLine.NormalID)
            {
                LineBaseModel lineModel = GetLineModel(line);
                if (lineModel == null)
                {
                    return;
                }

                if (lineModel.thickness == (int)lineThickness)
                {
                    return;
                }

                lineModel.thickness = (int)lineThickness;
                if (lineModel is FlowChartLineModel)
                {
                    SetLineDataWithUndo(lineModel as FlowChartLineModel, needCheckModifyState);
                }
                else if (lineModel is ConnectLineModel)
                {
                    SetLineDataWithUndo(lineModel as ConnectLineModel, needCheckModifyState);
                }
            }
            else
            {
                if (Map.MapModel.UndoMG != null)
                {
                    MMLineThickness undoLineThickness = NodeModel.LineThickness;
                    if (undoLineThickness == lineThickness)
                    {
                        return;
                    }
                    Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        SetLineThickness(line, lineThickness, needCheckModifyState, true, true);
                    },
                    () =>
                    {
                        SetLineThickness(line, undoLineThickness, needCheckModifyState, true, true);
                    });
                }
            }
        }

        /// <summary>
        /// 设置线条接入点 不包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="frontLinePos">接入点</param>
        /// <param name="needSaveData">是否需要保存到数据库</param>
        /// <param name="needRefreshMap">是否需要刷新当前UI界面</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public bool SetFrontLinePos(MindLine line, PointInNodeType frontLinePos, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (NodeModel.FrontLinePos == frontLinePos)
            {
                return false;
            }

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.FrontLinePos = frontLinePos;
            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();
                    // 当内部状态改变时，保证当前操作节点 是 要操作文件的修改状态
                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置线条接出点 不包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="endLinePos">接出点</param>
        /// <param name="needSaveData">是否需要保存到数据库</param>
        /// <param name="needRefreshMap">是否需要刷新当前UI界面</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public bool SetEndLinePos(MindLine line, PointInNodeType endLinePos, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (NodeModel.EndLinePos == endLinePos)
            {
                return false;
            }

            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.EndLinePos = endLinePos;
            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    // 当内部状态改变时，保证当前操作节点 是 要操作文件的修改状态
                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置线条接入点， 包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="frontLinePos">接入点</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public void SetFrontLinePosWithUndo(MindLine line, PointInNodeType frontLinePos, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                PointInNodeType undoFrontLinePos = NodeModel.FrontLinePos;
                if (undoFrontLinePos == frontLinePos)
                {
                    return;
                }
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    SetFrontLinePos(line, frontLinePos, needCheckModifyState, true, true);
                },
                () =>
                {
                    SetFrontLinePos(line, undoFrontLinePos, needCheckModifyState, true, true);
                });
            }
        }

        /// <summary>
        /// 设置线条接出点，包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="endLinePos">接出点</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public void SetEndLinePosWithUndo(MindLine line, PointInNodeType endLinePos, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                PointInNodeType undoEndLinePos = NodeModel.EndLinePos;
                if (undoEndLinePos == endLinePos)
                {
                    return;
                }
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    SetEndLinePos(line, endLinePos, needCheckModifyState, true, true);
                },
                () =>
                {
                    SetEndLinePos(line, undoEndLinePos, needCheckModifyState, true, true);
                });
            }
        }

        /// <summary>
        /// Compares the first two entries of each array, start cap and end cap; both arrays need at
        /// least two entries.
        /// </summary>
        public static bool isEqualCap(LineCapType[] lineCaps1, LineCapType[] lineCaps2)
        {
            if ((lineCaps1[0] == lineCaps2[0]) && (lineCaps1[1] == lineCaps2[1]))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 设置线条两端特效 无撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineCaps">特效</param>
        /// <param name="needSaveData">是否需要保存到数据库</param>
        /// <param name="needRefreshMap">是否需要刷新当前UI界面</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public bool SetLineCaps(MindLine line, LineCapType[] lineCaps, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            var oldModelNode = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(this.NodeModel?.MapModel, new List<NodeModel>() { oldModelNode });

            NodeModel.FrontLineCap = lineCaps[0];
            NodeModel.EndLineCap = lineCaps[1];
            // 从需要刷新的节点开始刷新
            if (needRefreshMap)
            {
                this.Map.RenderWithFocusNode(this);
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    this.SaveData();

                    // 当内部状态改变时，保证当前操作节点 是 要操作文件的修改状态
                    if (needCheckModifyState && this.Map != null && this.Map.DatabaseType == DatabaseType.DataBase)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(this.NodeModel?.MapModel, this.Map.DatabaseType, ModifyPriority.ModifiyNodeContent);
                    }
                });
            }
            return true;
        }

        /// <summary>
        /// 设置线条两端特效， 包含撤销
        /// </summary>
        /// <param name="line">当前操作的节点或线条（null：节点；其他：线条）</param>
        /// <param name="lineCaps">目标特效</param>
        /// <param name="needCheckModifyState">是否需要修改历史记录（保存时判断是否需要保存到TFS）</param>
        public void SetLineCapsWithUndo(MindLine line, LineCapType[] lineCaps, bool needCheckModifyState = true)
        {
            if (line != null && line.LineID != MindLine.NormalID)
            {
                LineBaseModel lineModel = GetLineModel(line);
                if (lineModel == null)
                {
                    return;
                }

                if (lineModel.fCap == (int)lineCaps[0] && lineModel.eCap == (int)lineCaps[1])
                {
                    return;
                }
                lineModel.fCap = (int)lineCaps[0];
                lineModel.eCap = (int)lineCaps[1];
                if (lineModel is FlowChartLineModel)
                {
                    SetLineDataWithUndo(lineModel as FlowChartLineModel, needCheckModifyState);
                }
                else if (lineModel is ConnectLineModel)
                {
                    SetLineDataWithUndo(lineModel as ConnectLineModel, needCheckModifyState);
                }
            }
            else
            {
                if (Map.MapModel.UndoMG != null)
                {
                    LineCapType[] undoLineCaps = new LineCapType[] { NodeModel.FrontLineCap, NodeModel.EndLineCap };
                    if (isEqualCap(undoLineCaps, lineCaps))
                    {
                        return;
                    }
                    Map.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        SetLineCaps(line, lineCaps, needCheckModifyState);
                    },
                    () =>
                    {
                        SetLineCaps(line, undoLineCaps, needCheckModifyState);
                    });
                }
            }
        }

        /// <summary>
        /// 更新节点下的线条偏移
        /// </summary>
        /// <param name="allSelectedNodes"></param>
        /// <param name="offset"></param>
        public void UpdateLineOffset(List<MindBaseNode> allSelectedNodes, Vector offset)
        {
            var lineDatas = NodeModel.GetAllLineData();
            if (lineDatas != null && lineDatas.Count > 0)
            {
                foreach (var lineModel in lineDatas)
                {
                    bool isContainEModelInSelectedGroup = false;
                    if (string.IsNullOrEmpty(lineModel.eID))
                    {
                        isContainEModelInSelectedGroup = true;
                    }
                    else
                    {
                        // With a single selected node the end node is never treated as moving
                        // along.
                        if (allSelectedNodes != null && allSelectedNodes.Count > 1 &&
                           (allSelectedNodes.Find(s => s.NodeModel.identifier.Equals(lineModel.eID)) != null))
                        {
                            isContainEModelInSelectedGroup = true;
                        }
                    }
                    if (isContainEModelInSelectedGroup)
                    {
                        NodeModel.UpdateLineDataOffsetForLineModel(lineModel, offset);
                    }
                    else
                    {
                        // A connector from A to an unselected B keeps its end, so only a start
                        // pinned to a Position follows A.
                        if (lineModel.fPos == (int)PointInNodeType.Position)
                        {
                            lineModel.fPoint += offset;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
