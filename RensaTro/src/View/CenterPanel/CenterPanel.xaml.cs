/*
 * Hosts the mind-map canvas inside a scroll viewer and connects it to the surrounding UI: zoom
 * controls, formula panel, formula-association popup, message boxes, print and export dialogs, and
 * the fold and file-navigation buttons. The constructor subscribes to mindMap, the formula panel
 * and the Prism event aggregator. Most handlers then end node editing, show or hide the formula
 * panel, or open a dialog. Zoom state is kept in three places that must stay in sync: _ZoomValue
 * (bound to the scale box), _CurrentScale (the base for ZoomIn and ZoomOut) and Scale (the scale
 * transform and mindMap.Scale). A formula-brush mode is entered through EnterFormulationBrushMode
 * and ends on the next map left mouse up; meanwhile it copies stored styling onto normal, non-root
 * nodes as they are selected.
 */
using RensaTro.View.Formula;
using RensaTro.View.Other;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.Constant.Enums;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ELLEDEX.Mind.FormulaLib.Visuals;
using ELLEDEX.Tracker;
using MM.UI.Commons.Util;
using System.Windows.Media.Imaging;
using MM.LatexAssociation;
using MM.UI.Commons.Tip;
using MM.UI.Commons;
using RensaTro.View.Controls;
using RensaTro.View.Print;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Link;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;

namespace RensaTro.View.CenterPanel;

public partial class CenterPanel : Grid, INotifyPropertyChanged
{
    public delegate void AppearanceAttributeChange(bool bEnable);

    public delegate void DeleWork();

    public delegate void FoldedDeleWork(bool folded);

    public delegate void SetAlignDeleWork(bool show);

    /// <summary>
    /// Raised by the left fold button with the new folded state, after LeftViewFolded has been
    /// toggled.
    /// </summary>
    public event FoldedDeleWork FoldLeftView;

    public event FoldedDeleWork FoldRightView;

    /// <summary>
    /// Raised with the result of mindMap.IsNodesPosAlignEnable on every selection change.
    /// </summary>
    public event SetAlignDeleWork ShowAlign;

    /// <summary>
    /// Raised with the result of mindMap.IsNodesSpaceSameEnable on every selection change, after
    /// _equalSpaceEnable is updated.
    /// </summary>
    public event SetAlignDeleWork ShowSpace;

    /// <summary>
    /// Raised by the previous-file button after the click is recorded; NextFileEvent is raised the
    /// same way by the next-file button.
    /// </summary>
    public event DeleWork PreFileEvent;

    public event DeleWork NextFileEvent;
    public event DeleWork MapChanged;
    public event DeleWork RegHotkeyEvent;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region ZoomValue

    /// <summary>
    /// Backing field of ZoomValue. Writing it directly skips the button state, the notification and
    /// the recentring that the setter does.
    /// </summary>
    public double _ZoomValue;
    /// <summary>
    /// When false, the ZoomValue setter only records the value, updates the buttons and notifies.
    /// UpdateZoomValue clears it because Scale has already been applied by then, so rescaling and
    /// scrolling again would repeat work.
    /// </summary>
    private bool isUpdateUI = true;

    public double ZoomValue
    {
        get
        {
            return _ZoomValue;
        }
        set
        {
            // An equal value does nothing, so assigning the current zoom raises no PropertyChanged
            // and does not move the view.
            if (_ZoomValue != value)
            {
                var nextScale = value;
                var lastScale = _ZoomValue;


                _ZoomValue = value;
                // _CurrentScale follows every accepted value, so the next ZoomIn or ZoomOut steps
                // from here, including values picked in the scale box.
                _CurrentScale = _ZoomValue;
                OnPropertyChanged("ZoomValue");

                // The buttons are disabled at the limits 0.2 and 4 inclusive and enabled again as
                // soon as the value is inside them.
                if (_ZoomValue <= _MinScale)
                {
                    this.ZoomOutBtn.IsEnabled = false;
                }
                else
                {
                    this.ZoomOutBtn.IsEnabled = true;
                }

                if (_ZoomValue >= _MaxScale)
                {
                    this.ZoomInBtn.IsEnabled = false;
                }
                else
                {
                    this.ZoomInBtn.IsEnabled = true;
                }
                if (isUpdateUI)
                {
                    // The centre must be read before Scale changes, because the scroll offsets are
                    // still in lastScale pixels. Example: offset 300, viewport width 800 and
                    // lastScale 1 give a centre x of 700 map units. At nextScale 2,
                    // KeepCenterPointWhileZoom scrolls to 700*2-400 = 1000, so the same map point
                    // stays in the middle of the view.
                    var center = GetMapCenterPoint(lastScale);
                
                    Scale = _ZoomValue;
                
                    KeepCenterPointWhileZoom(center, nextScale);   
                }
            }
        }
    }

    #endregion
    
    /// <summary>
    /// Refreshed on every QueryContinueDrag while it is non-null.
    /// </summary>
    private System.Windows.Documents.AdornerLayer mAdornerLayer;

    private RensaTro.View.Other.DragDropAdorner m_adorner;

    /// <summary>
    /// Last value passed to EnableEqual, that is, whether equal spacing is available for the
    /// current selection.
    /// </summary>
    private bool _equalSpaceEnable = false;

    public CenterPanel()
    {
        // InitializeComponent must run first because everything below uses named XAML elements.
        InitializeComponent();
        this.PreviewMouseDown += CenterPanel_PreviewMouseDown;
        this.PreviewMouseMove += CenterPanel_PreviewMouseMove;
        this.QueryContinueDrag += CenterPanel_QueryContinueDrag;
        this.PreviewMouseUp += CenterPanel_PreviewMouseUp;

        // The scale box lists MindMapUtils.MapScaleTexts; ComboBox_DropDownClosed parses the
        // picked text back into ZoomValue.
        this.mapScaleBox.DataContext = MindMapUtils.MapScaleTexts;

        mindMap.IsStudentVersion = WPFUtil.CurrentAppType() == WPFUtil.AppType.VersionFree;
        loadingCircle.Visibility = Visibility.Collapsed;

        // DataContext is the panel itself, so XAML bindings can reach ZoomValue, LeftViewFolded
        // and RightViewFolded, which raise PropertyChanged.
        this.DataContext = this;

        // mindMap receives the same scroll viewer whose offsets this panel reads for zoom centring
        // and for the view area.
        this.mindMap.ScrollView = this.scroll;

        this.mindMap.RenderFinished += new MindMap.NoArgsMapEventHandle(MindMap_RenderFinished);

        this.mindMap.NodeDoubleClick += new MindMap.NodeEventHandle(MindMap_NodeDoubleClick);
        this.mindMap.NodeFormulaInsert += new MindMap.NodeEventHandle(MindMap_NodeFormulaInsert);
		this.mindMap.NodeTableInsert += new MindMap.NodeEventHandle(MindMap_NodeTableInsert);
		this.mindMap.NodeLinkInsert += new MindMap.NodeEventHandle(MindMap_NodeLinkInsert);
		this.mindMap.NodeLinkEdit += new MindMap.NodeEventHandle(MindMap_NodeLinkEdit);

        this.mindMap.OpenFormulaKeyboardEvent += new MindMap.NoArgsMapEventHandle(MindMap_OpenFormulaKeyboard);
        this.mindMap.CloseFormulaKeyboardEvent += new MindMap.NoArgsMapEventHandle(MindMap_CloseFormulaKeyboard);
        this.mindMap.SizeChanged += MindMap_SizeChanged;

        this.mindMap.MapLeftMouseDown += MindMap_MapLeftMouseDown;
        this.mindMap.MapLeftMouseUp += MindMap_MapMouseUpEvent;
        this.mindMap.MapRightMouseDown += MindMap_MapRightMouseDown;
        this.mindMap.NodeFoldMouseUp += MindMap_NodeFoldMouseUp;
        this.mindMap.NodeUnFoldMouseUp += MindMap_NodeUnFoldMouseUp;
        //选择变化通知
        this.mindMap.NodeSelectedChanged += MindMap_NodeSelectedChanged;
        this.mindMap.CreatedNewNode += MindMap_CreatedNewNode;

        this.mindMap.DeleTipShow += MindMap_DeleTipShow;
        this.mindMap.WarningInfoShow += MindMap_WarningInfoShow;
        this.mindMap.ErrorInfoShow += MindMap_ErrorInfoShow;
        this.mindMap.NoticeInfoShow += MindMap_NoticeInfoShow;
        this.mindMap.ExportPDFTipShow += MindMap_ExportPDFTipShow;
        this.mindMap.NoticeInfoShow_New += MindMap_NoticeInfoShow_New;
        this.mindMap.ShowLoading += MindMap_ShowLoading;
        this.mindMap.HideLoading += MindMap_HideLoading;
        this.mindMap.ShowPreview += EnterPreviewModel;
        this.mindMap.HidePreview += LeavePreviewModel;
        this.mindMap.PrintNodeEvent += MindMap_PrintNodeEvent;
        this.mindMap.ProgressAssociateTextEvent += MindMap_ProgressAssociateTextEvent;
        this.mindMap.SendEventToAssociateFormEvent += MindMap_SendEventToAssociateFormEvent;
        this.mindMap.Drop += MindMap_Drop;
        this.mindMap.MapChanged += MindMap_MapChanged;
        this.mindMap.MouseWheel += MindMap_MouseWheel;

        this.mindMap.MapExportImageEvent += MindMap_ExportImageEvent;

        // MindMessageNotice asks this panel where to place its windows; see
        // ShareInstance_GetWindowPos.
        MindMessageNotice.shareInstance.GetWindowPos += ShareInstance_GetWindowPos;

        FormulaPanelView.CloseFormulaPanelInvoker += OnCloseFormulaPanelInvoked;
        FormulaPanelView.LatexOutputInvoker += OnLatexOutputInvoked;
        FormulaPanelView.ActiveNodeFocusInvoker += NodeFocusInvoked;

        // The bool payload of FormulaModeChangeEvent becomes the showMessage argument of
        // UpdateFormulaModeSign.
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Subscribe(UpdateFormulaModeSign);
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendAssoStateEvent>().Subscribe(SetAssociateForm);

        this.scroll.PreviewMouseWheel += Scroll_PreviewMouseWheel;
        this.scroll.ScrollChanged += Scroll_ScrollChanged;

        // Starts with the formula panel hidden (unless it is fixed) and with the mode label
        // matching the stored formula mode, without showing a message.
        this.ShowFormulaPanelView(false);
        this.UpdateFormulaModeSign();
        Utils.WatchKeyboardLanguage();
    }

    /// <summary>
    /// Zoom limits. _CurrentScale is the base for the next step up or down and starts at 1.
    /// </summary>
    private readonly double _MaxScale = 4;
    private double _MinScale = 0.2;
    private double _CurrentScale = 1;

    /// <summary>
    /// Ctrl plus the wheel zooms one step per event, whatever the size of the delta: a positive
    /// delta zooms in, and zero or negative zooms out. Marking the event handled keeps the scroll
    /// viewer from also scrolling.
    /// </summary>
    private void MindMap_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            e.Handled = true;
            if (e.Delta > 0)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }
        }
    }

    /// <summary>
    /// Set by EnterFormulationBrushMode. While it is true, MindMap_NodeSelectedChanged copies the
    /// styling in FormulationArg onto the selected nodes.
    /// </summary>
    private bool IsFormulationBrushMode;
    /// <summary>
    /// Declared dynamic, so its members (attribute, fontAligm, borderColor, borderShape,
    /// nodeBackColor) are bound at run time. A missing member throws when
    /// MindMap_NodeSelectedChanged reads it.
    /// </summary>
    private dynamic FormulationArg;

    /// <summary>
    /// Brush mode lasts one click: the next left mouse up on the map leaves it, drops the stored
    /// styling and removes any cursor override.
    /// </summary>
    private void MindMap_MapMouseUpEvent()
    {
        if (this.IsFormulationBrushMode)
        {
            this.IsFormulationBrushMode = false;
            this.FormulationArg = null;
            Mouse.OverrideCursor = null;
        }
    }

    /// <summary>
    /// Returns a top-left position in WPF units that centres the window horizontally over this
    /// panel, with its top 5 pixels above the panel's top edge. A window with automatic (NaN) size
    /// is treated as 188 by 50. Example at 96 DPI with ActualWidth 1000 and width 188: the centre
    /// is the screen point for x 500, so the left edge is 94 units to its left.
    /// </summary>
    private Point ShareInstance_GetWindowPos(Window win)
    {
        double width = win.Width;
        double height = win.Height;

        if (Double.IsNaN(width) || double.IsNaN(height))
        {
            width = 188;
            height = 50;
        }

        Point center = this.PointToScreen(new Point(this.ActualWidth / 2, height / 2));

        // PointToScreen gives device pixels; dividing by DPI/96 converts them to WPF units. For
        // example, 144 DPI gives a factor of 1.5.
        double xScale = SystemHandler.DpiX / 96.0;
        double yScale = SystemHandler.DpiY / 96.0;

        double topLeftX = center.X - width / 2;
        double topLeftY = center.Y - height / 2 - 5;

        return new Point(topLeftX / xScale, topLeftY / xScale);
    }

    /// <summary>
    /// Loading another map resyncs the zoom controls with the current Scale, without rescaling.
    /// </summary>
    void MindMap_MapChanged(MapModel mapModel)
    {
        InitZoomData();
    }

    /// <summary>
    /// Takes Scale as the new step base and pushes it into ZoomValue with recentring turned off.
    /// </summary>
    public void InitZoomData()
    {
        _CurrentScale = Scale;
        UpdateZoomValue();
    }

    private void CenterPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// While a drag is running, the adorner layer is updated on each query so that its adorners are
    /// redrawn.
    /// </summary>
    void CenterPanel_QueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
    {
        if (this.mAdornerLayer != null)
        {
            this.mAdornerLayer.Update();
        }
    }

    void CenterPanel_PreviewMouseMove(object sender, MouseEventArgs e)
    {
    }

    void MindMap_Drop(object sender, DragEventArgs e)
    {
    }

    void CenterPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    void EnableAlign(bool IsEnabled)
    {
        ShowAlign?.Invoke(IsEnabled);
    }

    /// <summary>
    /// Stores the flag in _equalSpaceEnable before notifying listeners through ShowSpace.
    /// </summary>
    void EnableEqual(bool IsEnabled)
    {
        _equalSpaceEnable = IsEnabled;
        ShowSpace?.Invoke(IsEnabled);
    }

    /// <summary>
    /// Called with the new selection. In brush mode, each selected normal non-root node receives
    /// only the text attributes that differ from its own. Unchanged attributes produce no change
    /// entry.
    /// </summary>
    void MindMap_NodeSelectedChanged(List<MindBaseNode> selectedNodes)
    {
        if (this.IsFormulationBrushMode)
        {
            foreach(var item in selectedNodes)
            {
                if (item is MindNormalNode node && !item.IsRootNode())
                {
                    var font = node.Font;
                    double fontSize = node.FontSize;
                    var ForegroundColor = node.BackColor;
                    var BackgroundColor = node.TextColor;
                    var Alignment = node.TextAlignment;
                    var BorderColor = node.BorderColor;
                    var BorderShape = node.NodeModel.BorderType;
                    // orgAttr holds the node's current text attributes. Each check below compares
                    // one of them with the stored brush attribute; on a difference it copies the
                    // value into attr and records its AttributeChangeType for
                    // SetWholeAttribute_FormulaBrush.
                    var orgAttr = node.GetCustomAttribute(true);
                    var attr = new CustomAttribute() ;

                    List<AttributeChangeType> changeTypes = new List<AttributeChangeType>();
                    if (this.FormulationArg.attribute.FontName != orgAttr.FontName)
                    {
                        attr.FontName = this.FormulationArg.attribute.FontName;
                        changeTypes.Add(AttributeChangeType.FontName);
                    }

                    if (this.FormulationArg.attribute.IsBold != orgAttr.IsBold)
                    {
                        attr.IsBold = this.FormulationArg.attribute.IsBold;
                        changeTypes.Add(AttributeChangeType.IsBold);
                    }

                    if (this.FormulationArg.attribute.IsItalic != orgAttr.IsItalic)
                    {
                        attr.IsItalic = this.FormulationArg.attribute.IsItalic;
                        changeTypes.Add(AttributeChangeType.IsItalic);
                    }

                    if (this.FormulationArg.attribute.FontSize != orgAttr.FontSize)
                    {
                        attr.FontSize = this.FormulationArg.attribute.FontSize;
                        changeTypes.Add(AttributeChangeType.FontSize);
                    }

                    if (this.FormulationArg.attribute.ForegroundColor != orgAttr.ForegroundColor)
                    {

                        // An empty or null brush colour is written as #00000000, which is fully
                        // transparent ARGB, instead of being left empty.
                        if(String.IsNullOrEmpty(this.FormulationArg.attribute.ForegroundColor))
                        {
                            attr.ForegroundColor = "#00000000";
                        }
                        else
                        {
                            attr.ForegroundColor = this.FormulationArg.attribute.ForegroundColor;
                        }
                        changeTypes.Add(AttributeChangeType.ForegroundColor);
                    }

                    if (this.FormulationArg.attribute.BackgroundColor != orgAttr.BackgroundColor)
                    {
                        if(String.IsNullOrEmpty(this.FormulationArg.attribute.BackgroundColor) )
                        {
                            attr.BackgroundColor = "#00000000";
                        }
                        else
                        {
                            attr.BackgroundColor = this.FormulationArg.attribute.BackgroundColor;
                        }

                        changeTypes.Add(AttributeChangeType.BackgroundColor);
                    }

                    // fontAligm is cast to int for CustomAttribute.Alignment.
                    if (this.FormulationArg.fontAligm != Alignment)
                    {
                        attr.Alignment =(int) this.FormulationArg.fontAligm;
                        changeTypes.Add(AttributeChangeType.Alignment);
                    }

                    if (this.FormulationArg.borderColor != BorderColor)
                    {
                        attr.BorderColor = this.FormulationArg.borderColor.ToString();
                    }

                    if (this.FormulationArg.attribute.IsUnderline != orgAttr.IsUnderline)
                    {
                        attr.IsUnderline = this.FormulationArg.attribute.IsUnderline;
                        changeTypes.Add(AttributeChangeType.IsUnderline);
                    }

                    if (this.FormulationArg.attribute.IsStrikeThrough != orgAttr.IsStrikeThrough)
                    {
                        attr.IsStrikeThrough = this.FormulationArg.attribute.IsStrikeThrough;
                        changeTypes.Add(AttributeChangeType.IsStrikeThrough);
                    }

                    // Border colour, border shape and node back colour each go through their own
                    // undo-aware setter, separate from the text attributes applied together below.
                    if (this.FormulationArg.borderColor != BorderColor)
                    {
                        node.SetBorderColorWithUndo(this.FormulationArg.borderColor);
                    }

                    if (this.FormulationArg.borderShape != BorderShape)
                    {
                        node.SetBorderTypeWithUndo(this.FormulationArg.borderShape);
                    }

                    if (this.FormulationArg.nodeBackColor != ForegroundColor)
                    {
                        node.SetBackColorWithUndo(this.FormulationArg.nodeBackColor);
                    }
                    // Called even when changeTypes is empty, for example when the node already
                    // matches the brush.
                    node.SetWholeAttribute_FormulaBrush(attr, changeTypes);
                }
            }
        }

        // Runs on every selection change, in brush mode or not. Alignment and equal-spacing
        // availability are recomputed by mindMap for the new selection and raised through
        // ShowAlign and ShowSpace.
        bool IsEnabled = mindMap.IsNodesPosAlignEnable();
        EnableAlign(IsEnabled);
        bool EqualEnable = mindMap.IsNodesSpaceSameEnable();
        EnableEqual(EqualEnable);
    }

    /// <summary>
    /// A null node is ignored. Otherwise the print window opens modally, so this handler returns
    /// only after it closes.
    /// </summary>
    void MindMap_PrintNodeEvent(MindBaseNode node)
    {
        if (node != null)
        {
            PrintWindow printWindow = new PrintWindow(this.mindMap, node);
            printWindow.ShowDialog();
        }
    }

    /// <summary>
    /// Only message is displayed, in a timed box with 1500 as its duration argument; info is not
    /// shown.
    /// </summary>
    void MindMap_NoticeInfoShow(string info, string message)
    {
        MMMessageBox.Show(message, 1500);
    }

    /// <summary>
    /// Returns the user's answer to the localized question about exporting with or without a
    /// watermark.
    /// </summary>
    MM.UI.Commons.Tip.MindMessageResult MindMap_ExportPDFTipShow()
    {
        return MM.UI.Commons.Tip.MindMessageBox.ShowQuestion(LanguageHelper.GetValue("NoWatermarkPdfExport"), LanguageHelper.GetValue("WatermarkExport"), LanguageHelper.GetValue("DiscountToOpenVIP"), LanguageHelper.GetValue("ContainWatermarkExport"));
    }

    /// <summary>
    /// 隔了mindmap层响应外部快捷键消息
    /// </summary>
    /// <param name="e"></param>
    /// <returns></returns>
    bool MindMap_SendEventToAssociateFormEvent(System.Windows.Input.KeyEventArgs e)
    {
        // Acts only while the association window is active. Returns true when a key was consumed
        // there and false otherwise.
        var formulaAssociateWindow = FormulaAssociateWindow.GetInstance();
        if (formulaAssociateWindow.IsActived())
        {
            var hotKey = 0;
            // Ctrl with 1 to 9 picks the candidate of that number (hotKey 1 to 9). The inner chain
            // ends in an empty else, so the next else-if binds to the Ctrl test. PageUp (10) and
            // PageDown (11) therefore count only without Ctrl and mark the event handled, and
            // Escape hides the window.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                if (Keyboard.IsKeyDown(Key.D1))
                    hotKey = 1;
                else if (Keyboard.IsKeyDown(Key.D2))
                    hotKey = 2;
                else if (Keyboard.IsKeyDown(Key.D3))
                    hotKey = 3;
                else if (Keyboard.IsKeyDown(Key.D4))
                    hotKey = 4;
                else if (Keyboard.IsKeyDown(Key.D5))
                    hotKey = 5;
                else if (Keyboard.IsKeyDown(Key.D6))
                    hotKey = 6;
                else if (Keyboard.IsKeyDown(Key.D7))
                    hotKey = 7;
                else if (Keyboard.IsKeyDown(Key.D8))
                    hotKey = 8;
                else if (Keyboard.IsKeyDown(Key.D9)) hotKey = 9;
                else
                {
                }
            else if (Keyboard.IsKeyDown(Key.PageUp))
            {
                hotKey = 10;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.PageDown))
            {
                hotKey = 11;
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.Escape))
            {
                formulaAssociateWindow.HideForm();
                return true;
            }

            // Ctrl plus a digit returns true without setting e.Handled; only PageUp and PageDown
            // mark the event handled.
            if (hotKey > 0)
            {
                formulaAssociateWindow.OnResponseHotkey(hotKey);
                return true;
            }
        }

        return false;
    }

    ELLEDEX.Mind.FormulaLib.Data.LatexInfo MindMap_ProgressAssociateTextEvent(MindNormalNode node, AssociateTextInfo text, string structLatex)
    {
        return ProgressAssociateText(node, text, structLatex);
    }


    void MindMap_CloseFormulaKeyboard()
    {
        this.ShowFormulaPanelView(false);
    }

    void MindMap_OpenFormulaKeyboard()
    {
        this.ShowFormulaPanelView(true);
    }

    /// <summary>
    /// Preview mode swaps the formula-mode bar for the preview border; LeavePreviewModel swaps them
    /// back.
    /// </summary>
    void EnterPreviewModel()
    {
        this.borderPreviewModel.Visibility = Visibility.Visible;
        this.FormulaModeBar.Visibility = Visibility.Collapsed;
    }

    void LeavePreviewModel()
    {
        this.borderPreviewModel.Visibility = Visibility.Collapsed;
        this.FormulaModeBar.Visibility = Visibility.Visible;
    }

    void MindMap_HideLoading()
    {
        this.loadingCircle.Visibility = Visibility.Collapsed;
    }

    void MindMap_ShowLoading()
    {
        this.loadingCircle.Visibility = Visibility.Visible;
    }

    void MindMap_WarningInfoShow(string info, string message)
    {
        MM.UI.Commons.Tip.MindMessageBox.ShowQuestion(info, message, LanguageHelper.GetValue("Sure"));
    }

    void MindMap_ErrorInfoShow(string info, string message)
    {
        MM.UI.Commons.Tip.MindMessageBox.ShowError(info, message, LanguageHelper.GetValue("Sure"));
    }

    /// <summary>
    /// Shows a notice window and moves it to the top centre of this panel, converting device pixels
    /// to WPF units separately per axis. Example at 96 DPI with ActualWidth 1200 and window width
    /// 300: the left edge is the screen x of 600 minus 150.
    /// </summary>
    Window MindMap_NoticeInfoShow_New(string info, string message)
    {
        Window win = MindMessageNotice.ShowInfo(info, message);

        Point center = this.PointToScreen(new Point(this.ActualWidth / 2, win.Height / 2));

        double xScale = SystemHandler.DpiX / 96.0;
        double yScale = SystemHandler.DpiY / 96.0;

        double topLeftX = center.X - win.Width / 2;
        double topLeftY = center.Y - win.Height / 2 - 5;

        win.Left = topLeftX / xScale;
        win.Top = topLeftY / yScale;

        return win;
    }

    /// <summary>
    /// Returns the user's answer to the localized delete confirmation.
    /// </summary>
    MindMessageResult MindMap_DeleTipShow()
    {
        return MM.UI.Commons.Tip.MindMessageBox.ShowQuestion(LanguageHelper.GetValue("DeleteSelectedNode"), LanguageHelper.GetValue("UndoableRecoveryDeletion"));
    }

    /// <summary>
    /// The getter reads ScaleX only. The setter keeps ScaleX, ScaleY and mindMap.Scale equal, so
    /// zoom is always uniform.
    /// </summary>
    public double Scale
    {
        get => this.scaleTransform.ScaleX;
        set
        {
            this.scaleTransform.ScaleX = value;
            this.scaleTransform.ScaleY = value;
            this.mindMap.Scale = value;
        }
    }

    /// <summary>
    /// Sets scale 1 directly, without recentring, and then syncs ZoomValue, _CurrentScale and the
    /// buttons.
    /// </summary>
    public void UnZoom()
    {
        this.Scale = 1.0;
        UpdateZoomValue();
    }

    /// <summary>
    /// Steps up from _CurrentScale. SetZoomState assigns ZoomValue, which rescales and recentres
    /// the view, and UpdateZoomValue then resyncs it with Scale.
    /// </summary>
    public void ZoomIn()
    {
        SetZoomState(true);
        UpdateZoomValue();
    }

    public void ZoomOut()
    {
        SetZoomState(false);
        UpdateZoomValue();
    }

    /// <summary>
    /// Copies Scale into ZoomValue with isUpdateUI false. The setter then updates _CurrentScale,
    /// the buttons and PropertyChanged, but does not rescale or scroll again. The flag must be
    /// restored afterwards, or later zoom changes would stop keeping the view centred.
    /// </summary>
    void UpdateZoomValue()
    {
        isUpdateUI = false;
        ZoomValue = Scale;
        isUpdateUI = true;
    }

    /// <summary>
    /// The next step comes from MindMapUtils.GetLargerMapScale or GetSmallerMapScale applied to
    /// _CurrentScale. Assigning ZoomValue then applies it with isUpdateUI true.
    /// </summary>
    void SetZoomState(bool zoomIn)
    {
        double cur_scale = _CurrentScale;
        double nextScale = 1;
        if (zoomIn)
        {
            nextScale = MindMapUtils.GetLargerMapScale(_CurrentScale);
            if (nextScale <= _MinScale)
            {
                nextScale = _MinScale;
                ZoomInBtn.IsEnabled = false;
            }
        }
        else
        {
            nextScale = MindMapUtils.GetSmallerMapScale(_CurrentScale);
            if (nextScale >= _MaxScale)
            {
                nextScale = _MaxScale;
                this.ZoomOutBtn.IsEnabled = false;
            }
        }

        _CurrentScale = nextScale;
        ZoomValue = _CurrentScale;
    }

    /// <summary>
    /// Converts the viewport centre to unscaled map coordinates. Scroll offsets are in scaled
    /// pixels, so dividing by scale gives map units. Example: offset 200 and viewport width 600 at
    /// scale 2 give x = (200+300)/2 = 250.
    /// </summary>
    Point GetMapCenterPoint(double scale)
    {
        var x = (scroll.HorizontalOffset + scroll.ViewportWidth/2)/ scale; 
        var y = (scroll.VerticalOffset + scroll.ViewportHeight/2) / scale; 
        
        return new Point(x, y);
    }

    /// <summary>
    /// Scrolls so that the map point center, scaled by nextScale, sits in the middle of the
    /// viewport. ScrollViewer keeps offsets within its scrollable range, so near the map edges the
    /// point cannot be exactly centred.
    /// </summary>
    void KeepCenterPointWhileZoom(Point center, double nextScale)
    {
        var offsetX = center.X * nextScale - scroll.ViewportWidth / 2;
        var offsetY = center.Y * nextScale - scroll.ViewportHeight / 2;
        
        LogScroll(1);
        
        scroll.ScrollToHorizontalOffset(offsetX);
        scroll.ScrollToVerticalOffset(offsetY);

    }
    
    void LogScroll(double ratio) {
        var content_view_pos = new Point(scroll.HorizontalOffset / Scale + scroll.ViewportWidth / 2, 
            scroll.VerticalOffset / Scale + scroll.ViewportHeight / 2);
    }

    /// <summary>
    /// Sets the on/off label suffix and checks or unchecks the switch from FormulaConfiger's
    /// FormulaMode. showMessage adds a timed, localized notice.
    /// </summary>
    void UpdateFormulaModeSign(bool showMessage = false)
    {
        if (FormulaConfiger.GetInstance().FormulaMode)
        {
            this.FormulaModeStateLabel.Text = " - 已开启";
            this.FormulaSwitchButton.IsChecked = true;
            if (showMessage)
            {
                MMMessageBox.Show(@LanguageHelper.GetValue("FormulaModeOpen"), 1000);
            }
        }
        else
        {
            this.FormulaModeStateLabel.Text = " - 已关闭";
            this.FormulaSwitchButton.IsChecked = false;
            if (showMessage)
            {
                MMMessageBox.Show(@LanguageHelper.GetValue("FormulaModeClose"), 1000);
            }
        }
    }

    /// <summary>
    /// Visible part of the map in unscaled map coordinates, updated on every scroll change.
    /// </summary>
    Rect viewArea;

    /// <summary>
    /// Example: scale 2, HorizontalOffset 400 and ViewportWidth 1000 give X 200 and Width 500. With
    /// mindMap.ActualWidth 300, X then moves left by (500-300)/2 = 100, to 100. A Scale of zero
    /// skips the update to avoid dividing by zero, but node images are still reloaded.
    /// </summary>
    void Scroll_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        var reciprocal = this.Scale;
        if (reciprocal != 0)
        {
            this.viewArea.X = this.scroll.HorizontalOffset / reciprocal;
            this.viewArea.Y = this.scroll.VerticalOffset / reciprocal;
            this.viewArea.Width = this.scroll.ViewportWidth / reciprocal;
            this.viewArea.Height = this.scroll.ViewportHeight / reciprocal;

            var actualWidth = mindMap.ActualWidth;
            var actualHeight = mindMap.ActualHeight;

            this.viewArea.X -= (viewArea.Width - actualWidth) / 2;
            this.viewArea.Y -= (viewArea.Height - actualHeight) / 2;
        }

        this.mindMap.loadNodeImage(null);
    }

    /// <summary>
    /// Only events raised by the scroll viewer itself are handled. Shift turns the wheel into
    /// horizontal scrolling, two lines per event: up goes left and down goes right. The event is
    /// marked handled so that no vertical scroll follows.
    /// </summary>
    void Scroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        if(sender != this.scroll)
        {
            return;
        }

        if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
        {
            if(e.Delta > 0)
            {
                this.scroll.LineLeft();
                this.scroll.LineLeft();
            }
            else
            {
                this.scroll.LineRight();
                this.scroll.LineRight();
            }
            e.Handled = true;
        }
        else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
        {
            if (e.Delta > 0)
            {
                if(this.ZoomValue.Equals(0.2))
                {
                    this.ZoomIn();
                }
            }
        }        
    }

    #region 键盘快捷键

    /// <summary>
    /// Null nodes are ignored. Otherwise editing starts through StartEdting(false) and the new-node
    /// button is hidden.
    /// </summary>
    public void EnterEditingState(MindNormalNode node, Point location)
    {
        if (node != null)
        {
            node.StartEdting(false);

            this.mindMap.HideNewBtn();
        }
    }

    #endregion

    /// <summary>
    /// Clears Fixed first, because ShowFormulaPanelView does not hide a fixed panel.
    /// </summary>
    void OnCloseFormulaPanelInvoked()
    {
        this.FormulaPanelView.Fixed = false;
        this.ShowFormulaPanelView(false);
    }

    /// <summary>
    /// Latex from the formula panel goes into the node being edited, with movefor passed through.
    /// Nothing happens when no node is being edited.
    /// </summary>
    void OnLatexOutputInvoked(string latex,int movefor)
    {
        if (this.mindMap.CurrentEditNode != null)
        {
            this.mindMap.CurrentEditNode.InsertLatex(latex, movefor, default(Range), false);
        }
    }

    /// <summary>
    /// Returns keyboard focus to the map, but only while a node is being edited.
    /// </summary>
    void NodeFocusInvoked()
    {
        if (this.mindMap.CurrentEditNode != null)
        {
            this.mindMap.SetFocus();
        }
    }

    /// <summary>
    /// Placeholder that association latex may contain. ProgressAssociateText replaces it with the
    /// typed text wrapped in the recovered braces.
    /// </summary>
    private static String m_structHolder = "$$StructBox$$";

    private static int replaceInt = 0x2b1a;

    private static char replaceChar = (char)replaceInt;

    /// <summary>
    /// Builds candidates for the text being typed and either returns one to insert at once or shows
    /// the association window. Returns null unless isFraction is set and the first candidate has
    /// latex; in that case that candidate is returned and no window is shown.
    /// </summary>
    public ELLEDEX.Mind.FormulaLib.Data.LatexInfo ProgressAssociateText(MindNormalNode node, AssociateTextInfo textInfo, string structLatex)
    {
        ELLEDEX.Mind.FormulaLib.Data.LatexInfo firstLatexInfo = null;

        string associateText = "";
        bool isFraction = false;

        if (textInfo != null)
        {
            associateText = textInfo.AssociateText;
            isFraction = textInfo.isFraction;
        }

        List<Associate> associates = new List<Associate>();

        if (!String.IsNullOrEmpty(associateText))
        {
            // During live typing, text that does not end in a space and is not a replacement is
            // narrowed to its last space-separated word; for example, "x frac" becomes "frac".
            // Text ending in a space produces no candidates, and the window is then hidden below.
            if (associateText[associateText.Length - 1] != ' ' && !textInfo.isReplace)
            {
                string[] kws = associateText.Split(' ');
                if (kws.Length > 0)
                    associateText = kws[kws.Length - 1];

                // Walks up the ancestors until one whose text contains 向量 is found; isVector is
                // then passed to the lookup.
                var model = node.NodeModel?.Parent;

                bool isVector = false;

                while (model != null && !isVector)
                {
                    string v_text = model.Text;
                    if (!string.IsNullOrEmpty(v_text) && v_text.Contains("向量")) isVector = true;
                    model = model.Parent;
                }

                // Candidates are looked up only while association is switched on. A lookup
                // exception is logged and leaves the list empty.
                if (FormulaAssociateWindow.GetInstance().IsAssociateOpened)
                {
                    string keyword = string.Copy(associateText);
                    try
                    {
                        associates = AssociateManager.ShareInstance().AssociaText(keyword, isVector);
                    }
                    catch (Exception e)
                    {
                        ELLEDEX.Infrastructure.Log.Logger.LogException("ProgressAssociateText", e);
                    }
                }
            }
            else if (textInfo.isReplace)
            {
                if (textInfo.ReplaceLatexs != null)
                {
                    foreach (var replaceLatex in textInfo.ReplaceLatexs)
                    {
                        Associate asso = Associate.NewAssociate();
                        asso.keyword = textInfo.OriginText;
                        asso.latex = replaceLatex;
                        asso.TextRange = new Range(0, textInfo.OriginText.Length);
                        asso.movefor = 0;

                        associates.Add(asso);
                    }
                }
                else
                {
                    Associate asso = Associate.NewAssociate();
                    asso.keyword = textInfo.OriginText;
                    asso.latex = textInfo.AssociateText;
                    asso.TextRange = new Range(0, textInfo.OriginText.Length);
                    asso.movefor = 0;

                    associates.Add(asso);
                }
            }
        }

        if (associates.Count > 0)
        {
            string leftBraceAdd = "";
            string rightBraceAdd = "";

            // LeftGroupLossCount and RightGroupLossCount add that many braces; for example, 2 and
            // 1 give {{ + OriginText + }. The result replaces the structLatex argument.
            for (int i = 0; i < textInfo.LeftGroupLossCount; i++)
            {
                leftBraceAdd += "{";
            }

            for (int i = 0; i < textInfo.RightGroupLossCount; i++)
            {
                rightBraceAdd += "}";
            }

            List<Associate> nAssociate = new List<Associate>();

            structLatex = leftBraceAdd + textInfo.OriginText + rightBraceAdd;

            // counter counts every candidate, including those with empty latex, which are dropped.
            // So a first candidate without latex rules out the fraction shortcut.
            int counter = 0;
            foreach (Associate asso in associates)
            {
                asso.isStruct = false;
                if (!String.IsNullOrEmpty(asso.latex))
                {
                    // In a structural candidate, the placeholder is replaced by the rebuilt
                    // structLatex. Its TextRange keeps its start, and its length is recomputed
                    // from the lengths of the original text, the keyword and the placeholder.
                    if (asso.latex.Contains(m_structHolder))
                    {
                        string newLatex = asso.latex.Replace(m_structHolder, structLatex);

                        asso.latex = newLatex;

                        asso.isStruct = true;

                        int ofset = asso.TextRange.Location;
                        asso.TextRange = new Range(ofset, textInfo.OriginText.Length + associateText.Length - m_structHolder.Length - ofset);
                    }

                    // & on two bools evaluates both sides but gives the same result as &&.
                    if (counter == 0 & isFraction)
                    {
                        asso.ClearReplaceChar();
                        //需要融合分数
                        firstLatexInfo = new ELLEDEX.Mind.FormulaLib.Data.LatexInfo();
                        firstLatexInfo.Latex = asso.latex;
                        firstLatexInfo.ReplaceRange = new Range(asso.TextRange.Location, asso.TextRange.Length);
                        firstLatexInfo.MoveFor = asso.movefor;
                        return firstLatexInfo;
                    }
                    else
                    {
                        nAssociate.Add(asso);
                    }
                }
                counter++;
            }

            // The remaining candidates go to the association window; if none of them have latex,
            // the window is hidden.
            if (nAssociate.Count > 0)
                FormulaAssociateWindow.GetInstance().ShowForm(node, nAssociate, mindMap.IsStudentVersion);
            else
                this.SetAssociateForm(false);
        }
        else
        {
            this.SetAssociateForm(false);
        }

        return firstLatexInfo;
    }

    /// <summary>
    /// Only false has an effect, hiding the association window; true is ignored.
    /// </summary>
    public void SetAssociateForm(bool state)
    {
        if (!state)
        {
            RensaTro.View.Formula.FormulaAssociateWindow.GetInstance().HideForm();
        }
    }

    /// <summary>
    /// The change runs inside mindMap.KeepNodePositionAction with the edited node. Showing always
    /// works. Hiding is skipped while the panel is Fixed and uses Hidden, which keeps the panel's
    /// layout space.
    /// </summary>
    public void ShowFormulaPanelView(bool show)
    {
        this.mindMap.KeepNodePositionAction(() =>
        {
            if (show)
            {
                this.FormulaPanelView.Visibility = Visibility.Visible;
            }                
            else if (this.FormulaPanelView.Fixed == false)
            {
                this.FormulaPanelView.Visibility = Visibility.Hidden;
            }
                
        }, this.mindMap.CurrentEditNode);
    }

    /// <summary>
    /// New normal nodes go straight into editing through their map. The second argument is true
    /// when the node has table entries. Nodes without a map are left as they are.
    /// </summary>
    void MindMap_CreatedNewNode(MindBaseNode node)
    {
        if(node is MindNormalNode)
        {
             MindNormalNode newNode = node as MindNormalNode;

            bool IsNotEmpty = newNode.NodeModel.TableInfos != null && newNode.NodeModel.TableInfos.Count > 0;
            if (node.Map == null)
                 return;
            node.Map.EditNode(newNode, IsNotEmpty, false);
           
        }
    }
    
    
    /// <summary>
    /// Left clicks on the map, right clicks and fold or unfold clicks all end editing and hide the
    /// formula panel.
    /// </summary>
    private void MindMap_MapLeftMouseDown()
    {
        this.mindMap.EndEditNode();
        this.ShowFormulaPanelView(false);
    }

    /// <summary>
    /// arg is kept as dynamic and read on later selection changes; see MindMap_NodeSelectedChanged.
    /// </summary>
    public void EnterFormulationBrushMode(object arg)
    {
        this.IsFormulationBrushMode = true;
        this.FormulationArg = arg;
    }

    void MindMap_MapRightMouseDown()
    {
        this.mindMap.EndEditNode();
        this.ShowFormulaPanelView(false);
    }

    void MindMap_NodeUnFoldMouseUp()
    {
        this.mindMap.EndEditNode();
        this.ShowFormulaPanelView(false);
    }

    void MindMap_NodeFoldMouseUp()
    {
        this.mindMap.EndEditNode();
        this.ShowFormulaPanelView(false);
    }

    /// <summary>
    /// Keeps the background page the same Width and Height as mindMap.
    /// </summary>
    void MindMap_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        this.bgPage.Width = this.mindMap.Width;
        this.bgPage.Height = this.mindMap.Height;
    }

    /// <summary>
    /// Normal nodes enter editing, after a localized notice when Utils.GetIsPrompted is true, and
    /// the start of editing is logged. Image nodes with content open in a modal image browser.
    /// </summary>
    void MindMap_NodeDoubleClick(MindBaseNode node)
    {
         if (node is MindNormalNode editNode)
         {
             if (Utils.GetIsPrompted())
             {
                 MM.UI.Commons.Tip.MindMessageBox.ShowQuestion(LanguageHelper.GetValue("Infomation"), LanguageHelper.GetValue("TheCurrentLanguageIsNotSupported"), LanguageHelper.GetValue("Sure"));
             }

             Point Location = editNode.Location;
             this.mindMap.HideNewBtn();
             this.mindMap.EditNode(editNode, false, true);
             SelfBuiltWarehouseDataUpload.NodeEditDataUpload("开始编辑", "双击节点");
         }
         else
         {
             if (node is MindImageNode imageNode)
             {
                 BitmapSource image = imageNode.ContentImage;
                 if (image != null)
                 {
                     new ImageBrowser(image).ShowDialog();
                 }
             }
         }
    }

    /// <summary>
    /// Opens the node for editing, clears the selection and inserts an empty formula through the
    /// undo-aware path.
    /// </summary>
    void MindMap_NodeFormulaInsert(MindBaseNode node)
    {
        if (node is MindNormalNode)
        {
             Point Location = node.Location;
             MindNormalNode editNode = node as MindNormalNode;
             this.mindMap.HideNewBtn();
             this.mindMap.EditNode(editNode, false, false);
             editNode.TextEditor.ClearSelectionState(true);
             editNode.TextEditor.InsertFormulaWithUndo(new ELLEDEX.Mind.FormulaLib.Data.LatexInfo());
        }
    }

    /// <summary>
    /// Same sequence as the formula insert, but inserts a table.
    /// </summary>
    void MindMap_NodeTableInsert(MindBaseNode node)
    {
        if (node is MindNormalNode)
        {
	
            Point Location = node.Location;
            MindNormalNode editNode = node as MindNormalNode;
            this.mindMap.HideNewBtn();
            this.mindMap.EditNode(editNode, false, false);
            editNode.TextEditor.ClearSelectionState(true);
            editNode.TextEditor.InsertTableWithRevert();
        }
    }

    /// <summary>
    /// Opens the link window for the node with no existing link.
    /// </summary>
    void MindMap_NodeLinkInsert(MindBaseNode node)
    {
        if (node is MindNormalNode)
        {
		
            MindNormalNode editNode = node as MindNormalNode;
            this.mindMap.HideNewBtn();
            LinkNodeAssociateWindow.GetInstance().ShowWithNode(editNode, null);
        }
    }

    /// <summary>
    /// Inside a table, the active cell's editor is used. Selected links are preferred, then the
    /// link at the insertion point, and exactly one is required; otherwise a localized message is
    /// shown. A conversion error shows that message together with the exception text.
    /// </summary>
    void MindMap_NodeLinkEdit(MindBaseNode node)
    {
        if (node is MindNormalNode)
        {
            MindNormalNode editNode = node as MindNormalNode;
            var editor = editNode.TextEditor;
            if (editor.ActiveVisual is VisualTable visual)
            {
                editor = visual.ActiveCell.Editor;
            }
            var infos = editor.GetSelectionLink();
            if (infos == null || infos.Count <= 0) infos = editor.GetInsertLink();
            if (infos != null && infos.Count == 1)
            {
                try
                {
                    LinkModel model = Convertor.ConvertLinkInfoToLinkModel(infos[0]);
                    LinkNodeAssociateWindow.GetInstance().ShowWithNode(editNode, model);
                }
                catch (Exception ex)
                {
                    HandyControl.Controls.MessageBox.Show(LanguageHelper.GetValue("TargetNotEdited") + ": " + ex.ToString());
                }
            }
            else
            {
                HandyControl.Controls.MessageBox.Show(LanguageHelper.GetValue("TargetNotEdited"));
            }
        }
    }

    private void MindMap_RenderFinished()
    {
    }

    #region 延用原样式

    bool _leftFolded = false;

    bool _rightFolded = false;

    /// <summary>
    /// The setters always notify, even when the value does not change.
    /// </summary>
    public bool LeftViewFolded
    {
        get => this._leftFolded;
        set
        {
            this._leftFolded = value;
            OnPropertyChanged("LeftViewFolded");
        }
    }

    public bool RightViewFolded
    {
        get => this._rightFolded;
        set
        {
            this._rightFolded = value;
            OnPropertyChanged("RightViewFolded");
        }
    }

    /// <summary>
    /// Each fold button records a click, flips its flag and raises its fold event with the new
    /// state.
    /// </summary>
    private void fileListFoldBtn_Click(object sender, RoutedEventArgs e)
    {
        TrackManager.Instance.RecordClickEvent(GetType().Name, "画布左折叠按钮");
        this.LeftViewFolded = !this.LeftViewFolded;
        this.FoldLeftView?.Invoke(LeftViewFolded);
    }

    private void rightViewFoldBtn_Click(object sender, RoutedEventArgs e)
    {
        TrackManager.Instance.RecordClickEvent(GetType().Name, "画布右折叠按钮");
        this.RightViewFolded = !RightViewFolded;
        this.FoldRightView?.Invoke(RightViewFolded);
    }

    private void PreFileBtn_Click(object sender, RoutedEventArgs e)
    {
        TrackManager.Instance.RecordClickEvent(GetType().Name, "画布上一个文件");
        PreFileEvent?.Invoke();
    }

    private void NextFileBtn_Click(object sender, RoutedEventArgs e)
    {
        TrackManager.Instance.RecordClickEvent(GetType().Name, "画布下一个文件");
        NextFileEvent?.Invoke();
    }

    #endregion

    private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
    {
        this.ZoomOut();
    }

    private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
    {
        this.ZoomIn();
    }

    /// <summary>
    /// The FormulaMode check makes this do nothing when the mode is already on, so a check in that
    /// state publishes nothing. Otherwise the change is published with true, which
    /// UpdateFormulaModeSign takes as showMessage.
    /// </summary>
    private void Checker1_Checked(object sender, RoutedEventArgs e)
    {
        if (!FormulaConfiger.GetInstance().FormulaMode)
        {
            FormulaConfiger.GetInstance().FormulaMode = true;

            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
            TrackManager.Instance.RecordOpenFormula(GetType().Name);
        }
    }

    /// <summary>
    /// Mirror of Checker1_Checked for turning the mode off. The payload is also true, so
    /// UpdateFormulaModeSign shows its closing notice.
    /// </summary>
    private void Checker1_Unchecked(object sender, RoutedEventArgs e)
    {
        if (FormulaConfiger.GetInstance().FormulaMode)
        {
            FormulaConfiger.GetInstance().FormulaMode = false;
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);

            TrackManager.Instance.RecordCloseFormula(GetType().Name);
        } 
    }

    private void FormulaHelpBtn_Click(object sender, RoutedEventArgs e)
    {
        TrackManager.Instance.RecordClickEvent(GetType().Name, "使用公式帮助");
        LatexHelpWindow.ShowLatexHelp();
    }
    
    public bool FreeLayoutEnable
    {
        protected get => this._freeLayoutEnable;
        set => this._freeLayoutEnable = value;
    }

    public event AppearanceAttributeChange FreeLayoutChanged;

    protected bool _freeLayoutEnable;

    private void ComboBox_DropDownClosed(object sender, EventArgs e)
    {
        // A scale picked from the list, such as "150%", becomes ZoomValue 1.5; the setter rescales
        // and keeps the view centre.
        if (mapScaleBox.SelectedItem is string scaleText && Int32.TryParse(scaleText.Replace("%", ""), out int value))
        {
            ZoomValue = value / 100d;
        }
        // Published even when the text does not parse, so it is sent after every close of the
        // list.
        EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
    }

    /// <summary>
    /// The export preview opens modally with the node, the default file name and the clipboard
    /// flag.
    /// </summary>
    private void MindMap_ExportImageEvent(MindBaseNode mindBaseNode, string defFileName, bool IsPasteToClipboard)
    {
        ExportPicturePreviewWindow w = new ExportPicturePreviewWindow(mindBaseNode, defFileName, IsPasteToClipboard);
        w.ShowDialog();
    }
}
