/*
 * Implements the core state and setup of a WPF mind-map and flowchart canvas: drawing layers,
 * selection, edit and drag state, cursors, and the events it raises to its host. The constructor
 * wires mouse, keyboard and lifecycle handlers and subscribes to four event-aggregator events:
 * icon selection, associated-text insertion, focus requests and image-URI updates. Flowchart shape
 * creation is a small mode. EnterCreateFlowChartNode sets the border type and cursor,
 * CreateFlowChartNodebyUid places a node at the mouse, and ExitCreateFlowChartNode clears the
 * mode. Free-layout toggling goes through the map's undo manager, and each toggle re-lays the tree
 * out from RootNode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.visual;
using ELLEDEX.MapLibrary.Visualize;
using MM.UI.Commons;
using Microsoft.Practices.Prism.Events;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap : IKeyboardOwner
    {
        #region 常量定义

        private const double MarginWidth = 300;
        private const double MarginHeight = 150;
        private const double _newBtnSize = 13;
        private const double LineGap = 6;
        public readonly Geometry Shrink_icon_geometry;
        public readonly Geometry Enlarge_icon_geometry;
        public readonly Geometry Formula_icon_geometry;
        public readonly Geometry Submap_icon_geometry;
        public readonly Geometry GotoMainMap_icon_geometry;
        public readonly Geometry New_Node_icon_geometry;
        public readonly Geometry New_Label_icon_geometry;
        public readonly Geometry Chart_New_Node_geometry;
        public readonly Geometry Chart_New_Line_geometry;
        #endregion

        #region 属性

        /// <summary>
        /// Multi-selection of connection lines; starts empty, not null, so callers can add to it
        /// right away.
        /// </summary>
        public List<Line.MindLine> CurrentSelectedLines { get; set; } = new List<Line.MindLine>();

        public MindLine CurrentSelectedLine { get; set; }

        public LineTextBox CurrentSelectedLineText { get; set; }

        public LineTextBox CurrentHoverLineText { get; set; }

        public MindBracket CurrentHoverBracket { get; set; }

        public MapModel MapModel { get; set; }
        public NodeModel FocusNodeModel { get; set; }
        public SkinInfo Skin { get; set; }
        public bool IMEActived;
        public bool IsTeacher { get; set; }
        public MindBaseNode CurrentHoveredNode { get; set; }
        public MindLine CurrentHoveredLine { get; set; }

        public List<MindBaseNode> CurrentSelectedNodes { get; set; }

        MindBaseNode CurrentSelectedNode { get; set; }

        public MindNormalNode CurrentEditNode { get; set; }
        public DatabaseType DatabaseType { get; set; }

        public bool IsStudentVersion;
        public ScrollViewer ScrollView { get; set; }
        /// <summary>
        /// Ratio of the system horizontal DPI to 96, set in the constructor; for example, 144 DPI
        /// gives 1.5.
        /// </summary>
        double m_scaleX = 1.0;
        double m_scaleY = 1.0;
        /// <summary>
        /// Zoom factor that GetViewRect divides by to turn scroll offsets into map coordinates; it
        /// must stay non-zero there.
        /// </summary>
        public double Scale { get; set; } = 1;

        public bool NeedResetCursor { get; set; }
        public MindBaseNode RootNode;
        BaseLayoutHelper _layoutHelper;
        /// <summary>
        /// A single free-layout helper is kept for the whole life of the control and reused each
        /// time free layout is switched on.
        /// </summary>
        readonly FreeLayoutHelper freeLayoutHelper = new FreeLayoutHelper();

        public BaseLayoutHelper LayoutHelper
        {
            get
            {
                return _layoutHelper;
            }
        }

        /// <summary>
        /// Starts empty.
        /// </summary>
        string TaskID = "";

        DrawingVisual BecomeChildTip;
        DrawingVisual LineLayer;
        DrawingVisual BracketLayer;
        public DrawingVisual ChartCtrlLayer;
        public DrawingVisual TextLayer;
        public DrawingVisual NodeLayer;
        public DrawingVisual ConnectorLayer;
        public DrawingVisual TopLayer;
        public Geometry Icon_chart_node_add;
        public FlowChartCtrlManager FlowChartManager;
        /// <summary>
        /// Counter that ClearConnectorPreview counts down; the connector preview is only cleared
        /// once this reaches zero or the check is skipped.
        /// </summary>
        private int _preCreateConnector;
        SolidColorBrush backBrush;

        private bool m_isFreeLayout = false;

        private bool isRendered;
        private MapModel _mapModelWhileMouseDown;
        private List<DrawingVisual> visuals;
        private List<DrawingVisual> lines;
        private List<DrawingVisual> brackets;

        public BitmapImage DefaultImage { get; set; }

        #endregion

        #region 光标
        /// <summary>
        /// Each cursor is built from a cursor resource when the control is constructed, and the
        /// second argument is true.
        /// </summary>
        Cursor RoundRectCursor = new Cursor(UIUtil.LoadCursorResource(null, "roundrect.cur"), true);

        Cursor OvalCursor = new Cursor(UIUtil.LoadCursorResource(null, "oval.cur"), true);

        Cursor DiamondCursor = new Cursor(UIUtil.LoadCursorResource(null, "diamond.cur"), true);

        Cursor DocCursor = new Cursor(UIUtil.LoadCursorResource(null, "doc.cur"), true);

        Cursor ConnectCursor = new Cursor(UIUtil.LoadCursorResource(null, "connect.cur"), true);

        Cursor FloatThemeCursor = new Cursor(UIUtil.LoadCursorResource(null, "connect.cur"), true);
        #endregion

        #region 事件

        #region 界面状态更改事件
        public event NoArgsMapEventHandle RenderFinished;

        public event NoArgsMapEventHandle MapMouseDownEvent;

        public event NoArgsMapEventHandle RefreshUndoBtnState;

        public event NoArgsMapEventHandle MapLeftMouseUp;

        public event NoArgsMapEventHandle ShowLoading;

        public event NoArgsMapEventHandle HideLoading;

        public event NoArgsMapEventHandle ShowPreview;

        public event NoArgsMapEventHandle HidePreview;

        public event ShowVIPEventHandle ShowVIPPage;

        public event ImageExportHandle ImageExportWithoutVIP;

        // 图片导入事件
        public event ImageImportHandle ImageImportHandler;

        public event InfoTipDele WarningInfoShow;

        public event InfoTipDele ErrorInfoShow;

        public event InfoTipDele NoticeInfoShow;

        public event InfoTipDele ShowTip;

        public event InfoTipDele_New NoticeInfoShow_New;

        public event MessageBoxDele DeleTipShow;

        public event NoticeTipsShow ExportPDFTipShow;
        #endregion

        public event NoArgsMapEventHandle MapLeftMouseDown;

        public event NoArgsMapEventHandle MapRightMouseDown;

        public event NoArgsMapEventHandle NodeFoldMouseUp;

        public event NoArgsMapEventHandle NodeUnFoldMouseUp;

        public event NoArgsMapEventHandle OpenFormulaKeyboardEvent;

        public event NoArgsMapEventHandle CloseFormulaKeyboardEvent;

        public event NodeEventHandle NodeDoubleClick;

        public event NodeEventHandle NodeFormulaInsert;

        public event NodeEventHandle NodeTableInsert;

        public event NodeEventHandle NodeLinkInsert;

        public event NodeEventHandle NodeLinkEdit;

        public event NodeEventHandle CreatedNewNode;

        public event NodeEventHandle DragToNodeEvent;

        public event NodeEventHandle PrintNodeEvent;

        public event NodeLinkEventHandle NodeLinkGotoEvent;

        public event NodeModelEventHandle GotoMainMapEvent;

        public event NodeModelEventHandle NewSubmapEvent;

        public event NodeModelEventHandle UploadImageEvent;

        public event NoArgsMapEventHandle ReFetchImageEvent;

        public event BoolMapEventHandle FreeLayoutStateChangedEvent;

        public event BoolMapEventHandle TableActiveChanged;

        public event MutiNodesEventHandle NodeSelectedChanged;

        public event MapModelArgEventHandle MapChanged;

        public event MapModelArgEventHandle GotoMap;

        public event NoArgsMapEventHandle SkinChanged;

        public event NoArgsMapEventHandle MemoryClear;

        public event MapModelArgsEventHandle MoveFileNodeInto;
        public event MapDelEventHandle DeleteFileNode;

        public event MapModelArgEventHandle MoveChildIntoSubmapEvent;

        public event FormulaAssociateEventHandle ProgressAssociateTextEvent;

        public event SendEventHandle SendEventToAssociateFormEvent;

        public event MapExportImageHandle MapExportImageEvent;
        #endregion

        public MindMap()
        {
            // DPI factors are read once here, so a DPI change after construction is not reflected
            // in m_scaleX or m_scaleY.
            SnapsToDevicePixels = true;
            Focusable = true;
            KeyboardHandler = new WpfKeyboardHandler(this);
            PresentationSource.AddSourceChangedHandler(this, PresentationSourceChangedHandler);
            FocusVisualStyle = null;
            DraggingNodes = new List<MindBaseNode>();
            DraggingBrackets = new Dictionary<string, MindBracket>();
            visuals = new List<DrawingVisual>();
            lines = new List<DrawingVisual>();
            brackets = new List<DrawingVisual>();
            CurrentSelectedNodes = new List<MindBaseNode>();
            m_scaleX = SystemHandler.DpiX / 96.0;
            m_scaleY = SystemHandler.DpiY / 96.0;
            Loaded += MindMap_Loaded;
            MouseLeftButtonDown += MindMap_MouseLeftButtonDown;
            MouseMove += MindMap_MouseMove;
            MouseLeftButtonUp += MindMap_MouseLeftButtonUp;
            PreviewKeyDown += MindMap_KeyDown;
            PreviewKeyUp += MindMap_PreviewKeyUp;
            MouseRightButtonDown += MindMap_MouseRightButtonDown;
            MouseRightButtonUp += MindMap_MouseRightButtonUp;
            Unloaded += MindMap_Unloaded;
            DragToNodeEvent += MindMap_DragToNodeEvent;
            // FindResource throws if a key is missing, so every icon resource must exist in scope
            // when the control is constructed; the "as" cast only turns a non-Geometry value into
            // null.
            Shrink_icon_geometry = this.FindResource("icon-shrink") as Geometry;
            Enlarge_icon_geometry = this.FindResource("icon-enlarge") as Geometry;
            New_Label_icon_geometry = this.FindResource("icon-node_note") as Geometry;
            New_Node_icon_geometry = this.FindResource("icon-node_add_new") as Geometry;
            Formula_icon_geometry = this.FindResource("Icon_formula_insert") as Geometry;
            Submap_icon_geometry = this.FindResource("icon_submap_icon") as Geometry;
            GotoMainMap_icon_geometry = this.FindResource("icon_gotoMainMap_icon") as Geometry;
            Chart_New_Node_geometry = this.FindResource("icon_chart_node_add") as Geometry;
            Chart_New_Line_geometry = this.FindResource("icon_visualLineConnect") as Geometry;
            // Layer visuals are created and added in a fixed order: background, lines, chart
            // controls, nodes, connectors, text, brackets and top. Later code draws into these
            // fields, so each must exist before any render.
            backgroundVisual = new DrawingVisual();
            LineLayer = new DrawingVisual();
            ConnectorLayer = new DrawingVisual();
            NodeLayer = new DrawingVisual();
            ChartCtrlLayer = new DrawingVisual();
            BecomeChildTip = new DrawingVisual();
            BracketLayer = new DrawingVisual();
            TextLayer = new DrawingVisual();
            TopLayer = new DrawingVisual();
            AddVisual(backgroundVisual);
            AddVisual(LineLayer);
            AddVisual(ChartCtrlLayer);
            AddVisual(NodeLayer);
            AddVisual(ConnectorLayer);
            AddVisual(TextLayer);
            AddVisual(BracketLayer);
            AddVisual(TopLayer);
            // The buttons are created with an empty Rect after the icon geometries are loaded,
            // because they take those geometries as arguments.
            moreVisualBtn = new VisualButton(new Rect(), New_Label_icon_geometry, New_Label_icon_geometry, VisualButtonBrush);
            newNodeVisualBtn = new VisualButton(new Rect(), New_Node_icon_geometry, New_Node_icon_geometry, VisualButtonBrush);
            toolTipBtn = new VisualButton(new Rect(), VisualButtonBrush);
            ToolTipType = new Typeface("微软雅黑");
            // The flowchart manager receives this control and sets up its chart visuals right
            // away, after the layers above exist.
            FlowChartManager = new FlowChartCtrlManager(this);
            FlowChartManager?.InitChartVisuals();
            DefaultImage = new BitmapImage(new Uri("pack://application:,,,/RensaTro;component/Resource/Img/notice_warn_icon@2x.png", UriKind.RelativeOrAbsolute));
            // Event-aggregator subscriptions. Their handlers may run whenever the matching event
            // is published, so each one guards against missing state such as RootNode or
            // CurrentEditNode.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<IconVisualSelectedEvent>().Subscribe(IconVisualSelected);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<AssociateEvent>().Subscribe(ReadAssociate);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Subscribe(SetFocusToTextEditor);
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<NodeImageURIUpdated>().Subscribe(ReRenderImageNodes);
        }

        /// <summary>
        /// Non-empty while flowchart create mode is active. ExitCreateFlowChartNode uses that to
        /// report whether a mode was cancelled.
        /// </summary>
        public string CurrentCreateUid { get; set; }

        //用鼠标实现指针创建流程图节点
        public void EnterCreateFlowChartNode(string uid)
        {
            // Create mode only applies to flowchart maps. On any other map a pending mode is
            // cleared instead.
            if (!IsFlowChart())
            {
                ExitCreateFlowChartNode();
                return;
            }
            CurrentCreateUid = uid;
            // uid must not be null here, since Equals is called on it. Each known uid sets the
            // border type used by CreateFlowChartNodebyUid and a matching cursor, and any other
            // value leaves the mode.
            if (uid.Equals("chart_rect"))
            {
                _mMBorderType = MMBorderType.BORDER_ROUNDRECTANGLE;
                Cursor = RoundRectCursor;
            }
            else if (uid.Equals("chart_capsule"))
            {
                _mMBorderType = MMBorderType.Border_OVALNODE;
                Cursor = OvalCursor;
            }
            else if (uid.Equals("chart_diamond"))
            {
                _mMBorderType = MMBorderType.BORDER_DIAMOND;
                Cursor = DiamondCursor;
            }
            else if (uid.Equals("chart_doc"))
            {
                _mMBorderType = MMBorderType.BORDER_DOCUMENT;
                Cursor = DocCursor;
            }
            else
            {
                ExitCreateFlowChartNode();
            }
        }

        /// <summary>
        /// Returns true only if a create mode was active, which lets a caller tell whether an
        /// Escape or click just cancelled that mode. The cursor is reset to the arrow in either
        /// case.
        /// </summary>
        public bool ExitCreateFlowChartNode()
        {
            bool hadCreatePlan = false;
            if (!string.IsNullOrEmpty(CurrentCreateUid))
            {
                hadCreatePlan = true;
            }
            CurrentCreateUid = null;
            Cursor = Cursors.Arrow;
            return hadCreatePlan;
        }

        /// <summary>
        /// [zh]获取视图区域 [en]Access to the Visual region
        /// </summary>
        /// <returns></returns>
        public Rect GetViewRect()
        {
            // Scroll offsets and viewport sizes are in screen units, so dividing by Scale gives
            // map units. With HorizontalOffset 600, ViewportWidth 800 and Scale 2, the rect starts
            // at x 300 and is 400 wide. ScrollView must be set before this is called.
            var left = ScrollView.HorizontalOffset / Scale;
            var top = ScrollView.VerticalOffset / Scale;
            var width = ScrollView.ViewportWidth / Scale;
            var height = ScrollView.ViewportHeight / Scale;
            return new Rect(left, top, width, height);
        }

        /// <summary>
        /// The shape comes from _mMBorderType, which the last EnterCreateFlowChartNode call set,
        /// and not from uid; uid is only tested for being non-empty. The node is placed at the
        /// mouse position relative to this control.
        /// </summary>
        public void CreateFlowChartNodebyUid(string uid)
        {
            if (!string.IsNullOrEmpty(uid))
            {
                Point point = Mouse.GetPosition(this);
                NewFlowChartNode(point, _mMBorderType);
            }
        }

        int ShowTipkind;

        MindBaseNode _currentRightClickNode;
        private VisualButton newNodeVisualBtn;
        private VisualButton moreVisualBtn;
        private VisualButton toolTipBtn;
        private Typeface ToolTipType;
        private DrawingVisual selectionSquare;
        private bool isMultiSelecting = false;
        private Point selectionSquareTopLeft;
        MindBaseNode preFoldNode;

        #region 订阅处理

        private void ReRenderImageNodes(List<NodeModel> nodeModels)
        {
            // Nothing is done when the list is empty or no tree has been loaded yet.
            if (nodeModels.Count == 0 || RootNode == null)
            {
                return;
            }

            List<NodeModel> reRenderNodeModels = new List<NodeModel>(nodeModels);
            // 将需要立刻刷新的仅处于可见框中的进行刷新
            var viewRect = GetViewRect();
            // Only image nodes whose bounds intersect the visible rect reload now, with
            // LoadImageAsync(true). For example, with a view of (0,0,800,600), a node at (900,100)
            // of size 100x50 does not intersect and is not reloaded here.
            nodeModels.ForEach(nodeModel =>
            {
                var node = RootNode.GetNodeByModel(nodeModel);
                if (node is MindImageNode imageNode)
                {
                    Rect bound = new Rect(imageNode.Location, imageNode.Size);
                    if (viewRect.IntersectsWith(bound))
                    {
                        imageNode.LoadImageAsync(true);
                        reRenderNodeModels.Remove(nodeModel);
                    }
                }
            });
        }

        /// <summary>
        /// The bool payload is ignored; focus is taken only while a node's text is being edited.
        /// </summary>
        private void SetFocusToTextEditor(bool obj)
        {
            if (CurrentEditNode != null)
            {
                this.SetFocus();
            }
        }

        void InitLayoutHelper()
        {
            // MapModel must be set before this is called. Flowcharts always get the flowchart
            // helper, and every other map gets the helper BaseLayoutHelper picks from the model.
            if (MapModel.ItemType == MMItemType.FLOWCHART)
            {
                _layoutHelper = new FlowChartLayoutHelper();
            }
            else
            {
                _layoutHelper = BaseLayoutHelper.GetLayoutHelper(MapModel);
            }
        }

        // 将选中的ICON拷贝到当前节点
        private void IconVisualSelected(KeyValuePair<IconVisualKindEnum, String> selectIcon)
        {
            // Icons are added only to normal nodes. The add goes through the undo-aware method,
            // and the map is then marked as modified.
            if (CurrentSelectedNode != null)
            {
                var node = CurrentSelectedNode as MindNormalNode;
                if (node != null)
                {
                    node.AddIconVisual_UnDo(selectIcon.Key, selectIcon.Value);
                    node.Map.UpdateMapModifyState();
                }
            }
        }
        private void ReadAssociate(Associate associate)
        {
            if (associate == null)
            {
                return;
            }
            if (this.CurrentEditNode == null)
            {
                return;
            }

            // 对应 FormulaTextEditor 中 需要插入关联知识的 Location，同时还能插入关联知识才进行插入
            Range range = new Range(associate.TextRange.Location, associate.TextRange.Length);
            // Plain text data takes precedence, and the LaTeX form is used only when the text is
            // null or empty.
            if (!string.IsNullOrEmpty(associate.textData))
            {
                this.CurrentEditNode.InsertLatex(associate.textData, associate.movefor, range, true);
            }
            else
            {
                this.CurrentEditNode.InsertLatex(associate.latex, associate.movefor, range, true);
            }
            // Raised after the insertion so listeners see the edit node with the new content.
            ProgressAssociateTextEvent?.Invoke(CurrentEditNode, null, "");
        }
        #endregion

        #region 键盘鼠标相关访问
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            // Typed text goes to the node being edited first; a line label's editor receives it
            // only when no node is in edit mode.
            if (CurrentEditNode != null)
            {
                CurrentEditNode.TextEditor.OnTextInput(e);
            }
            else if (CurrentEditLineTextBox != null)
            {
                CurrentEditLineTextBox.TextEditor.OnTextInput(e);
            }
        }

        private void PresentationSourceChangedHandler(object sender, SourceChangedEventArgs args)
        {
            // A null source means the control has left its window, and the previous source and
            // keyboard registration are kept.
            if (args.NewSource == null)
                return;

            // The cast assumes a Win32 window host, and it throws if the new source is not an
            // HwndSource. The keyboard handler is registered against the new source so routed key
            // events reach it.
            source = (HwndSource)args.NewSource;
            source.CompositionTarget.TransformToDevice.Transform(new Point(1d, 1d));
            KeyboardHandler.RegisterRouteEvent(source);
        }
        HwndSource source;
        public Window sourceWindow;
        WpfKeyboardHandler KeyboardHandler;
        #endregion

        #region 布局属性
        DrawingVisual backgroundVisual;

        bool isDragging;
        #endregion

        #region 方法
        private void MindMap_Loaded(object sender, RoutedEventArgs e)
        {
            //render scroll position
            if (!isRendered && RootNode != null)
            {
                RenderWithInitPoint(new Point());
            }
            else
            {
                initScroll(new Point());
            }
        }

        private void MindMap_Unloaded(object sender, RoutedEventArgs e)
        {
            // The scroll position is saved on unload so it can be restored later.
            RecordScrollLocation();
        }

        void ClearConnectorPreview(bool needCheck = false)
        {
            // With the counter at 2 and needCheck true, a call drops it to 1 and returns, and the
            // next call reaches 0 and clears the preview. Without needCheck, any positive count is
            // reset to 0 and the preview is cleared at once.
            if (_preCreateConnector == 0)
            {
                return;
            }
            _preCreateConnector--;
            if (needCheck && _preCreateConnector > 0)
            {
                return;
            }
            _preCreateConnector = 0;
            // Rendering the preview with an empty Point is the path used here to clear it.
            RenderConnetorPreview(new Point());
        }
        #endregion

        #region 自由布局

        public void UpdateFreeLayoutMode(bool isFreeLayout, bool needRefreshUI = false)
        {
            // Nothing is registered for undo when the mode is unchanged.
            var oldIsFreeLayout = this.m_isFreeLayout;
            if (oldIsFreeLayout != isFreeLayout)
            {
                // Both delegates capture needRefreshUI. Whichever runs first uses the caller's
                // value, and it is then set to true, so every later redo or undo raises
                // FreeLayoutStateChangedEvent and lets the host's toggle follow.
                this.MapModel.UndoMG.RunAndRegisterUndoAction(() =>
                {
                    ChangeFreeLayoutEnable(isFreeLayout);
                    // The model is saved and the modify time bumped on both the do and undo paths,
                    // so either direction counts as a change.
                    SaveData();
                    if (needRefreshUI)
                    {
                        this.FreeLayoutStateChangedEvent?.Invoke(isFreeLayout);
                    }
                    needRefreshUI = true;
                    this.ChangeMapModifyTime(ModifyPriority.MEDIUM_IMPORTANT);
                }, () =>
                {
                    ChangeFreeLayoutEnable(oldIsFreeLayout);
                    SaveData();
                    if (needRefreshUI)
                    {
                        this.FreeLayoutStateChangedEvent?.Invoke(oldIsFreeLayout);
                    }
                    needRefreshUI = true;
                    this.ChangeMapModifyTime(ModifyPriority.MEDIUM_IMPORTANT);
                });
            }
        }

        private void ChangeFreeLayoutEnable(bool enable)
        {
            // The early return also keeps ChangeFreeLayoutEnable idempotent when undo and redo
            // replay the same state.
            if (this.m_isFreeLayout == enable)
            {
                return; // 没变化直接return
            }
            this.setFreeLayoutEnable(enable);

            // The model flag is written after the field, so it always mirrors the state just set.
            this.MapModel.isFreelayout = this.m_isFreeLayout;
            if (this.m_isFreeLayout)
            {
                this._layoutHelper = freeLayoutHelper;
            }
            else
            {
                this.InitLayoutHelper();
            }
            if (RootNode != null)
            {
                // The relayout runs inside KeepNodePositionAction on the root and a data
                // transaction. The recursive update is told to use absolute positions when the
                // root has no stored relative location.
                KeepNodePositionAction(() =>
                {
                    DataInstanceManager.DataTransactionChangeAction(() =>
                    {
                        this.RootNode.UpdateLocationWithFreeLayoutStyleRecursive(!this.RootNode.NodeModel.RelativeLocation.HasValue);
                    }, null, false);
                    this.Render();
                }, RootNode);
            }
        }

        private void setFreeLayoutEnable(bool enable)
        {
            // FreeLayoutHelper.FreeLayoutEnable is set through the type name, so it is static and
            // shared by every MindMap instance; switching one map also changes it for the others.
            this.m_isFreeLayout = enable;
            FreeLayoutHelper.FreeLayoutEnable = this.m_isFreeLayout;
        }


        #endregion

        /// <summary>
        /// Light grey with alpha 100 of 255, about 39% opaque, so content stays visible under the
        /// selection square.
        /// </summary>
        private System.Windows.Media.Brush selectionSquareBrush = new SolidColorBrush(Color.FromArgb(100, 200, 200, 200));

        //待移动的节点及其直接子节点
        public List<MindBaseNode> DraggingNodes { get; private set; } = null;
        /// <summary>
        /// Brackets taking part in a drag, keyed by string.
        /// </summary>
        public Dictionary<string, MindBracket> DraggingBrackets;

        MMBorderType _mMBorderType;
        /// <summary>
        /// Hit-test results reused across calls instead of being reallocated.
        /// </summary>
        List<MindBaseNode> hitNodes = new List<MindBaseNode>();
        List<MindLine> hitLines = new List<MindLine>();

        bool isResizing = false;
        VisualAdorner currentResizeAdnorer;
        private bool m_isEditNodeHit;
        /// <summary>
        /// Set during initial selection.
        /// </summary>
        private bool m_currentInitSelect = false; // 初始化选中

        MindBaseNode m_tempClickNode;
        bool isNewNode = false;

        int pasteNodeSum = 0;
        bool stopNewNode;

        MindBracket CurrentDragBracket;
        Point clickPoint;
        bool isLeftMouseCap;
        private bool m_isEditingLineText = false;

        public LineTextBox CurrentEditLineTextBox;
        ChartVisualButton FlowChartButton;
        MindBaseNode FlowChartParentNode;

        private FlowOrientation _CreatOrient;
        private Point mouseMovePoint = new Point(0, 0);
        Vector DragOffset = new Vector(0, 0);
        Point _dragNodeSourceLocation = new Point();
        LineTextBox DraggingLineText;
        NodeIndex _sourceNodeIndex;
        bool _leftMouseDragWithoutNode = false;
        bool _rightMouseDown = false;
        bool _rightMouseDrag = false;
        bool _rightMouseDragWithNode = false;
        bool _leftMouseDragRootNode = false;

        MindNormalNode resizeNode;
        Point rightClickPoint;
        MindLine DraggingLine;
        LinkInfo m_tempLinkInfo;
        /// <summary>
        /// Timers from System.Threading fire on pool threads, so any UI work from their callbacks
        /// has to be marshalled to the dispatcher.
        /// </summary>
        System.Threading.Timer hideTimer;
        System.Threading.Timer showTimer;
        VisualComment visualComment;

        bool _becomeChildTipHasShown = false;
        MindBaseNode tipShownNode;

        private Point LastMousePoint { get; set; }
    }
}
