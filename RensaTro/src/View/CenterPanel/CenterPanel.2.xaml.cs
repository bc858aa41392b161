/*
 * Hosts the mind map inside a scroll viewer under a scale transform and turns the map's events
 * into dialogs, notices, the formula keyboard panel and the formula-association popup. Zoom runs
 * from the buttons through ZoomIn or ZoomOut to SetZoomState, which picks the next step from
 * _CurrentScale and assigns ZoomValue. The ZoomValue setter refreshes the button states and, while
 * isUpdateUI is true, applies Scale and keeps the map point at the viewport centre in place.
 * UpdateZoomValue clears isUpdateUI for a moment so the shown value can follow Scale without
 * scaling again. Text typed in a node goes through ProgressAssociateText, which either returns a
 * fraction result directly or fills the shared FormulaAssociateWindow; folding, file navigation
 * and align/space availability are handed to the host through events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RensaTro.View.Controls;
using RensaTro.View.Formula;
using RensaTro.View.Other;
using RensaTro.View.Print;
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Tracker.Manager;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Visuals;
using MM.UI.Commons;
using MM.UI.Commons.Tip;
using ELLEDEX.Business.Model.Map;
using System.Windows.Documents;
using ELLEDEX.Business.Model.Events;
using Microsoft.Practices.Prism.Events;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Mind.Editor.Commons;
using ELLEDEX.Infrastructure.Utils;
using ELLEDEX.Mind.Editor.Formula.Adorner;
using MM.UI.Commons.Util;
using MM.LatexAssociation;
using ELLEDEX.MapLibrary.Map;

namespace RensaTro.View.CenterPanel
{
    /// <summary>
    /// ViewCenterPanel.xaml 的交互逻辑
    /// </summary>
    public partial class CenterPanel : Grid, INotifyPropertyChanged
    {
        #region protected Attributes
        /// <summary>
        /// Needed for XAML bindings, since the constructor makes this panel its own DataContext.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name is the WPF convention for "all properties changed", so a bare call
        /// refreshes every binding on this panel.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region WPF

        #region Properties
        /// <summary>
        /// Stays null until the constructor assigns the unfolded left icon.
        /// </summary>
        private BitmapImage _leftFoldIcon = null;
        /// <summary>
        /// Raised only by the previous/next file buttons; this panel keeps no file list, so
        /// subscribers do the navigation.
        /// </summary>
        public event DeleWork PreFileEvent, NextFileEvent;
        /// <summary>
        /// Raised by the fold button handlers after the toggle, carrying the new folded state.
        /// </summary>
        public event FoldedDeleWork FoldLeftView, FoldRightView;
        /// <summary>
        /// Raised from MindMap_NodeSelectedChanged with whether the current selection allows
        /// alignment (ShowAlign) or equal spacing (ShowSpace).
        /// </summary>
        public event SetAlignDeleWork ShowAlign, ShowSpace;
        public event DeleWork MapChanged;
        /// <summary>
        /// The setter writes the image straight into the leftFoldIcon element and also notifies, so
        /// both the named element and any binding get the new icon.
        /// </summary>
        public BitmapImage LeftFoldPath
        {
            get { return _leftFoldIcon; }
            set
            {
                _leftFoldIcon = value;
                leftFoldIcon.Source = _leftFoldIcon;
                OnPropertyChanged("LeftFoldPath");
            }
        }

        private BitmapImage _rightFoldIcon = null;
        /// <summary>
        /// Same pattern as LeftFoldPath, driving the rightFoldIcon element.
        /// </summary>
        public BitmapImage RightFoldPath
        {
            get { return _rightFoldIcon; }
            set
            {
                _rightFoldIcon = value;
                rightFoldIcon.Source = _rightFoldIcon;
                OnPropertyChanged("RightFoldPath");
            }
        }

        /// <summary>
        /// Public backing field; assigning it directly skips the setter, so the buttons,
        /// _CurrentScale and the transform are not updated.
        /// </summary>
        public double _ZoomValue = 1.0;
        /// <summary>
        /// Shown zoom factor. The setter ignores an equal value, keeps _CurrentScale in step so the
        /// next ZoomIn/ZoomOut starts from the shown value, sets both button states against the
        /// bounds and, unless UpdateZoomValue is running, rescales the map around the viewport
        /// centre.
        /// </summary>
        public double ZoomValue
        {
            get { return _ZoomValue; }
            set
            {
                if (_ZoomValue != value)
                {
                    // Despite the names, lastScale holds the new value and scale the old one: the
                    // old factor locates the centre, the new one repositions it.
                    double lastScale = value;
                    double scale = _ZoomValue;
                    _ZoomValue = value;
                    _CurrentScale = _ZoomValue;
                    this.OnPropertyChanged("ZoomValue");
                    //回最小
                    if (_ZoomValue <= _MinScale)
                    {
                        // At or below _MinScale (0.2) zooming out is disabled, so a value of
                        // exactly 0.2 already greys out ZoomOutBtn.
                        this.ZoomOutBtn.IsEnabled = false;
                    }
                    else
                    {
                        this.ZoomOutBtn.IsEnabled = true;
                    }
                    //回最大
                    if (_ZoomValue >= _MaxScale)
                    {
                        // At or above _MaxScale (4) zooming in is disabled.
                        this.ZoomInBtn.IsEnabled = false;
                    }
                    else
                    {
                        this.ZoomInBtn.IsEnabled = true;
                    }

                    // isUpdateUI is false only inside UpdateZoomValue, where Scale already has the
                    // value and only the shown number and buttons must change.
                    if (isUpdateUI)
                    {
                        // 获取缩放之前的脑图中点
                        var scaleCenterPoint = GetMapCenterPoint(scale);

                        //测试缩放
                        Scale = _ZoomValue;



                        // 将脑图中点保持在中央
                        KeepCenterPointWhileZoom(scaleCenterPoint, lastScale);
                    }
                }
            }
        }

        #endregion


        public enum MapScaleType
        {
            small,
            middle,
            big
        }

        /// <summary>
        /// Gate read by the ZoomValue setter; toggled only by UpdateZoomValue.
        /// </summary>
        bool isUpdateUI = true;
        /// <summary>
        /// Upper and lower zoom bounds used by the ZoomValue setter and SetZoomState.
        /// </summary>
        readonly double _MaxScale = 4;
        double _MinScale = 0.2;
        /// <summary>
        /// Last applied zoom step; SetZoomState asks MindMapUtils for the neighbouring step from
        /// this value.
        /// </summary>
        double _CurrentScale = 1;

        public delegate void SetAlignDeleWork(bool show);
        public delegate void DeleWork();
        public delegate void FoldedDeleWork(bool folded);
        #endregion

        #region Event Handle
        public event DeleWork RegHotkeyEvent;

        /// <summary>
        /// Wires every map, formula panel, scroll and shared-singleton event to this panel, then
        /// sets the initial state: formula panel hidden, both side views unfolded, formula mode
        /// sign in step with the configuration.
        /// </summary>
        public CenterPanel()
        {
            InitializeComponent();

            this.PreviewMouseDown += CenterPanel_PreviewMouseDown;
            this.PreviewMouseMove += CenterPanel_PreviewMouseMove;
            this.QueryContinueDrag += CenterPanel_QueryContinueDrag;
            this.PreviewMouseUp += CenterPanel_PreviewMouseUp;

            // The scale box lists the texts provided by MindMapUtils.MapScaleTexts.
            mapScaleBox.DataContext = MindMapUtils.MapScaleTexts;
            // The student flag is later passed to FormulaAssociateWindow.ShowForm.
            mindMap.IsStudentVersion = (WPFUtil.CurrentAppType() == WPFUtil.AppType.student);
            loadingCircle.Visibility = Visibility.Hidden;
            // Makes bindings in the XAML resolve against LeftFoldPath, RightFoldPath, ZoomValue
            // and the other properties of this panel.
            this.DataContext = this;

            // The map gets the scroll viewer it sits in, so it can work with the visible region
            // itself.
            mindMap.ScrollView = this.scroll;
            mindMap.RenderFinished += MindMap_RenderFinished;
            mindMap.NodeDoubleClick += MindMap_NodeDoubleClick;
            mindMap.NodeFormulaInsert += MindMap_NodeFormulaInsert;
            mindMap.NodeTableInsert += MindMap_NodeTableInsert;
            mindMap.NodeLinkInsert += MindMap_NodeLinkInsert;
            mindMap.NodeLinkEdit += MindMap_NodeLinkEdit;
            mindMap.OpenFormulaKeyboardEvent += MindMap_OpenFormulaKeyboard;
            mindMap.CloseFormulaKeyboardEvent += MindMap_CloseFormulaKeyboard;
            this.mindMap.SizeChanged += MindMap_SizeChanged;
            this.mindMap.MapLeftMouseDown += MindMap_MapLeftMouseDown;
            this.mindMap.MapRightMouseDown += MindMap_MapRightMouseDown;
            this.mindMap.NodeFoldMouseUp += MindMap_NodeFoldMouseUp;
            this.mindMap.NodeUnFoldMouseUp += MindMap_NodeUnFoldMouseUp;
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

            // Preview
            this.mindMap.ShowPreview += EnterPreviewModel;
            this.mindMap.HidePreview += LeavePreviewModel;

            this.mindMap.PrintNodeEvent += MindMap_PrintNodeEvent;
            this.mindMap.ProgressAssociateTextEvent += MindMap_ProgressAssociateTextEvent;
            this.mindMap.SendEventToAssociateFormEvent += MindMap_SendEventToAssociateFormEvent;

            this.mindMap.Drop += MindMap_Drop;

            this.mindMap.MapChanged += MindMap_MapChanged;
            // Lets the shared message notice ask this panel where its window should appear.
            MindMessageNotice.shareInstance.GetWindowPos += ShareInstance_GetWindowPos;


            FormulaPanelView.CloseFormulaPanelInvoker += OnCloseFormulaPanelInvoked;
            FormulaPanelView.LatexOutputInvoker += OnLatexOutputInvoked;
            FormulaPanelView.ActiveNodeFocusInvoker += NodeFocusInvoked;

            // UpdateFormulaModeSign takes the event's bool payload as showMessage, so every
            // publish also refreshes the label and toggle.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Subscribe(UpdateFormulaModeSign);
            // The payload goes to SetAssociateForm, where only false has an effect (hiding the
            // popup).
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendAssoStateEvent>().Subscribe(SetAssociateForm);

            // Shift+wheel handling and visible-area tracking both live on the scroll viewer.
            scroll.PreviewMouseWheel += Scroll_PreviewMouseWheel;
            scroll.ScrollChanged += Scroll_ScrollChanged;

            // Starts hidden unless the panel is already marked Fixed.
            ShowFormulaPanelView(false);

            // Fold icons are pack-relative resources inside the RensaTro assembly, loaded once and
            // reused by the fold setters.
            leftFoldedImage = new BitmapImage(new Uri(@"/RensaTro;component/Resource/Img/view_open_l@2x.png", UriKind.Relative));
            leftUnFoldImage = new BitmapImage(new Uri(@"/RensaTro;component/Resource/Img/view_close_l@2x.png", UriKind.Relative));

            rightUnFoldImage = new BitmapImage(new Uri(@"/RensaTro;component/Resource/Img/view_close_r@2x.png", UriKind.Relative));
            rightFoldedImage = new BitmapImage(new Uri(@"/RensaTro;component/Resource/Img/view_open_r@2x.png", UriKind.Relative));

            // Going through the properties pushes the icons into the image elements and notifies
            // bindings.
            this.LeftFoldPath = leftUnFoldImage;
            this.RightFoldPath = rightUnFoldImage;

            // Called without a message so start-up only syncs the label and toggle with
            // FormulaConfiger.
            UpdateFormulaModeSign();
        }

        /// <summary>
        /// Returns the screen position for a notice window so that it is centred horizontally over
        /// this panel near its top. A window with NaN (auto) width or height is treated as 188 by
        /// 50. PointToScreen yields device pixels and both coordinates are divided by the DpiX/96
        /// factor; e.g. at 192 DPI (factor 2) with the device point (1000, 60) and a 188x50 window,
        /// left = (1000 - 94) / 2 = 453 and top = (60 - 25 - 5) / 2 = 15.
        /// </summary>
        private Point ShareInstance_GetWindowPos(Window win)
        {
            var winWidth = win.Width;
            var winHeight = win.Height;
            if (double.IsNaN(winWidth) || double.IsNaN(winHeight))
            {
                winWidth = 188;
                winHeight = 50;
            }
            var parentCenterPoint = this.PointToScreen(new Point(this.ActualWidth / 2, winHeight / 2));

            var dpi = SystemHandler.DpiX / 96.0;
            var dpiY = SystemHandler.DpiY / 96.0;
            var left = (parentCenterPoint.X - (winWidth) / 2);
            var top = parentCenterPoint.Y - winHeight / 2 - 5;
            return new Point(left / dpi, top / dpi);
        }

        /// <summary>
        /// A new map may come with its own Scale, so the zoom bookkeeping is rebuilt from the
        /// transform.
        /// </summary>
        private void MindMap_MapChanged(MapModel mapModel)
        {
            InitZoomData();
        }

        /// <summary>
        /// 初始化缩放比例相关数据
        /// </summary>
        public void InitZoomData()
        {
            //重置当前比例
            _CurrentScale = this.Scale;
            //设置当前比例值
            UpdateZoomValue();
        }

        private void CenterPanel_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Runs repeatedly during a drag, keeping the drag adorner layer redrawn; nothing happens
        /// while mAdornerLayer is null.
        /// </summary>
        private void CenterPanel_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            if (mAdornerLayer != null)
            {
                mAdornerLayer.Update();
            }
        }

        AdornerLayer mAdornerLayer;
        DragDropAdorner m_adorner = null;


        private void CenterPanel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void MindMap_Drop(object sender, DragEventArgs e)
        {
       
        }

        private void CenterPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 设置对齐按钮状态
        /// </summary>
        /// <param name="IsEnabled"></param>
        private void EnableAlign(bool IsEnabled)
        {
            // With no subscriber the state is simply dropped.
            ShowAlign?.Invoke(IsEnabled);
        }

        /// <summary>
        /// Last equal-spacing availability sent to the host.
        /// </summary>
        bool _equalSpaceEnable = false;
        /// <summary>
        /// 设置间距按钮状态
        /// </summary>
        /// <param name="IsEnabled"></param>
        private void EnableEqual(bool IsEnabled)
        {
            // Stored before the event is raised, so a subscriber reading back through this panel
            // sees the new value.
            _equalSpaceEnable = IsEnabled;
            ShowSpace?.Invoke(IsEnabled);
        }

        /// <summary>
        /// 收到所选要素改变的事件，根据所选要素判断对齐、多连接点间距均等的按钮是否高亮
        /// </summary>
        private void MindMap_NodeSelectedChanged(List<ELLEDEX.MapLibrary.Node.MindBaseNode> selectedNodes)
        {
            //等价于 isMutiSelectedResizable
            bool resizableBool = mindMap.IsNodesPosAlignEnable();
            // Availability is computed by the map from its own current selection; the list passed
            // in is not consulted.
            EnableAlign(resizableBool);

            bool isEnabled = mindMap.IsNodesSpaceSameEnable();
            EnableEqual(isEnabled);
        }

        private void MindMap_PrintNodeEvent(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            // A null node is ignored; otherwise a modal print window for that node blocks until it
            // closes.
            if (null != node)
            {
                PrintWindow win = new PrintWindow(mindMap, node);
                win.ShowDialog();
            }
        }

        private void MindMap_NoticeInfoShow(string info, string message)
        {
            // Only the message is shown; the info text is ignored.
            MMMessageBox.Show(message);
        }

        private MM.UI.Commons.Tip.MindMessageResult MindMap_ExportPDFTipShow()
        {
            // The caller receives the MindMessageResult of the two-button question and decides
            // between the two export paths itself.
            return MindMessageBox.ShowQuestion("无水印PDF导出为VIP专属功能", "您也可以免费使用含水印导出，是否立即开通？", "折扣开通VIP", "含水印导出");
        }

        /// <summary>
        /// Gives the association popup first claim on keys while it is active; returns true when
        /// the key was consumed. Live keyboard state is read instead of e.Key, so with Ctrl held
        /// the first top-row digit 1 to 9 found down gives its own index, PageUp gives 10, PageDown
        /// gives 11 and Escape hides the popup. When the popup is inactive or no listed key is down
        /// the result is false and the map handles the key.
        /// </summary>
        bool MindMap_SendEventToAssociateFormEvent(KeyEventArgs e)
        {
            if (FormulaAssociateWindow.GetInstance().IsActived())
            {
                int hotkeyIndex = 0;
                // The digits are tested in order 1 to 9, so if several are down the lowest wins;
                // Ctrl with any other key leaves the index at 0.
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D1))
                    {
                        hotkeyIndex = 1;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D2))
                    {
                        hotkeyIndex = 2;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D3))
                    {
                        hotkeyIndex = 3;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D4))
                    {
                        hotkeyIndex = 4;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D5))
                    {
                        hotkeyIndex = 5;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D6))
                    {
                        hotkeyIndex = 6;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D7))
                    {
                        hotkeyIndex = 7;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D8))
                    {
                        hotkeyIndex = 8;
                    }
                    else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.D9))
                    {
                        hotkeyIndex = 9;
                    }
                }
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageUp))
                {
                    hotkeyIndex = 10;
                    e.Handled = true;
                }
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.PageDown))
                {
                    hotkeyIndex = 11;
                    e.Handled = true;
                }
                else if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Escape))
                {
                    // Escape returns true without setting Handled.
                    FormulaAssociateWindow.GetInstance().HideForm();
                    return true;
                }

                // Zero means no recognised hotkey, so the key falls through to the false return.
                if (hotkeyIndex > 0)
                {
                    FormulaAssociateWindow.GetInstance().OnResponseHotkey(hotkeyIndex);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Puts a given node into text editing and hides the map's new-node button; a null node
        /// does nothing.
        /// </summary>
        public void EnterEditingState(ELLEDEX.MapLibrary.Node.MindNormalNode node, Point location)
        {
            if (null != node)
            {
                node.StartEdting(false);
                this.mindMap.HideNewBtn();
            }
        }

        /// <summary>
        /// Thin adapter so the map can call ProgressAssociateText through its event.
        /// </summary>
        LatexInfo MindMap_ProgressAssociateTextEvent(ELLEDEX.MapLibrary.Node.MindNormalNode node, AssociateTextInfo text, string structLatex)
        {
            return ProgressAssociateText(node, text, structLatex);
        }

        /// <summary>
        /// The panel may stay visible if it is Fixed; see ShowFormulaPanelView.
        /// </summary>
        private void MindMap_CloseFormulaKeyboard()
        {
            ShowFormulaPanelView(false);
        }

        private void MindMap_OpenFormulaKeyboard()
        {
            ShowFormulaPanelView(true);
        }

        /// <summary>
        /// Preview shows the overlay border and hides the formula mode bar; LeavePreviewModel
        /// restores both.
        /// </summary>
        private void EnterPreviewModel()
        {
            borderPreviewModel.Visibility = Visibility.Visible;
            FormulaModeBar.Visibility = Visibility.Hidden;
        }

        private void LeavePreviewModel()
        {
            borderPreviewModel.Visibility = Visibility.Hidden;
            FormulaModeBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The loading indicator is hidden from construction and shown only between ShowLoading and
        /// HideLoading from the map.
        /// </summary>
        private void MindMap_HideLoading()
        {
            loadingCircle.Visibility = Visibility.Hidden;
        }

        private void MindMap_ShowLoading()
        {
            loadingCircle.Visibility = Visibility.Visible;
        }

        #region 消息提醒统一处理
        /// <summary>
        /// 提示
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        private void MindMap_WarningInfoShow(string info, string message)
        {
            // Reuses the question box with a single confirm button; no result goes back to the
            // map.
            MindMessageBox.ShowQuestion(info, message, "确定", null, null);
        }

        /// <summary>
        /// 错误提示
        /// </summary>
        /// <param name="info"></param>
        /// <param name="message"></param>
        private void MindMap_ErrorInfoShow(string info, string message)
        {
            MindMessageBox.ShowError(info, message, "确定", null, null);
        }

        /// <summary>
        /// 通知
        /// </summary>
        private Window MindMap_NoticeInfoShow_New(string info,string message)
        {
            // Shows the notice and then places it centred horizontally over the panel using the
            // window's real size; Left is divided by the DpiX/96 factor and Top by the DpiY/96
            // factor to turn device pixels into window units.
            var win = MindMessageNotice.ShowInfo(info, message);
            var parentCenterPoint = this.PointToScreen(new Point(this.ActualWidth / 2, win.Height / 2));
            var dpi = SystemHandler.DpiX / 96.0;
            var dpiY = SystemHandler.DpiY / 96.0;
            win.Left = (parentCenterPoint.X - (win.Width) / 2) / dpi;
            win.Top = (parentCenterPoint.Y - (win.Height) / 2 - 5) / dpiY;
            return win;
        }

        private MindMessageResult MindMap_DeleTipShow()
        {
            // The answer decides in the map whether the selected nodes are deleted.
            return MindMessageBox.ShowQuestion("确定要删除所选中的节点吗？", "删除后可撤销恢复");
        }

        #endregion


        #endregion

        #region zoom
        /// <summary>
        /// Scale reads only ScaleX; the setter keeps X and Y equal and passes the value to the map.
        /// It does not touch ZoomValue, so callers sync the shown value with UpdateZoomValue.
        /// </summary>
        public double Scale
        {
            get { return scaleTransform.ScaleX; }
            set
            {
                scaleTransform.ScaleX = value;
                scaleTransform.ScaleY = value;
                this.mindMap.Scale = value;
            }
        }

        /// <summary>
        /// Sets Scale directly, so the shown ZoomValue, _CurrentScale and the buttons are not
        /// refreshed by this call.
        /// </summary>
        public void UnZoom()
        {
            this.Scale = 1;
        }

        /// <summary>
        /// SetZoomState assigns ZoomValue (which rescales around the centre); UpdateZoomValue then
        /// syncs ZoomValue with the applied Scale without scaling again.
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
        /// 调整TextBox的值，但不更新缩放
        /// </summary>
        private void UpdateZoomValue()
        {
            // Clearing the flag makes the ZoomValue setter update only the shown value and
            // buttons; it is restored right after.
            isUpdateUI = false;
            ZoomValue = Scale;
            isUpdateUI = true;
        }

        /// <summary>
        /// 设置缩放比例及文字框相应数值
        /// </summary>
        /// <param name="zoomIn"></param>
        private void SetZoomState(bool zoomIn)
        {
            var currentScale = _CurrentScale;
            var sacle = 1.0;
            if (zoomIn)
            {
                // The next factor comes from MindMapUtils based on _CurrentScale.
                sacle = MindMapUtils.GetLargerMapScale(_CurrentScale);
                if (sacle <= _MinScale)
                {
                    sacle = _MinScale;
                    ZoomInBtn.IsEnabled = false;
                }
            }
            else
            {
                sacle = MindMapUtils.GetSmallerMapScale(_CurrentScale);
                if (sacle >= _MaxScale)
                {
                    sacle = _MaxScale;
                    ZoomOutBtn.IsEnabled = false;
                }
            }
            // Assigning ZoomValue runs its setter with isUpdateUI true, so the buttons are
            // recomputed and the scale is applied around the viewport centre.
            _CurrentScale = sacle;
            ZoomValue = _CurrentScale;
        }

        /// <summary>
        /// 获取该点在脑图中的相对位置 
        /// </summary>
        /// <param name="scale">当前的缩放比例</param>
        private Point GetMapCenterPoint(double scale)
        {
            var scrollHO = scroll.HorizontalOffset;
            var scrollVO = scroll.VerticalOffset;
            var scrollViewPortWidth = scroll.ViewportWidth;
            var scrollViewPortHeight = scroll.ViewportHeight;
            // Dividing by the factor the content has now turns the scaled scroll position of the
            // viewport centre into unscaled map coordinates; the caller must pass the old factor,
            // before Scale changes.
            var x = (scrollHO + scrollViewPortWidth / 2) / scale;
            var y = (scrollVO + scrollViewPortHeight / 2) / scale;
            return new Point(x, y);
        }

        /// <summary>
        /// 通过window的位置大小和相应的缩放比计算出whiteBoard上应该处于视窗中心的位置，设置ScrollViewer的偏移量
        /// </summary>
        /// <param name="center">在脑图中的相对位置 </param>
        private void KeepCenterPointWhileZoom(Point center,double nextScale)
        {
            // tmpV is the horizontal offset and tmpH the vertical one: the map point is scaled by
            // the new factor and half the viewport is subtracted so it lands mid-view; the
            // ScrollViewer limits offsets to its range, so near the map edges the point cannot be
            // fully centred.
            var tmpV = center.X * nextScale - scroll.ViewportWidth / 2;
            var tmpH = center.Y * nextScale - scroll.ViewportHeight / 2;

            LogScroll(1);

            scroll.ScrollToHorizontalOffset(tmpV);
            scroll.ScrollToVerticalOffset(tmpH);
        }

        private void LogScroll(double ratio)
        {
            var horizontalOffset = scroll.HorizontalOffset;
            var verticalOffset = scroll.VerticalOffset;
            var scaleOffsetH = horizontalOffset / Scale + scroll.ViewportWidth / 2;
            var scaleOffsetV = verticalOffset / Scale + scroll.ViewportHeight / 2;
        }
        #endregion

        #region FormulaReplace
        /// <summary>
        /// Reflects the global formula mode in the label and toggle. Setting IsChecked raises
        /// Checked or Unchecked, but those handlers act only when the mode differs, so this does
        /// not loop.
        /// </summary>
        private void UpdateFormulaModeSign(bool showMessage = false)
        {
            if (FormulaConfiger.GetInstance().FormulaMode)
            {
                FormulaModeStateLabel.Text = " - 已开启";
                FormulaSwitchButton.IsChecked = true;
                if (showMessage)
                {
                    MMMessageBox.Show("", 1000);
                }
            }
            else
            {
                FormulaModeStateLabel.Text = " - 已关闭";
                FormulaSwitchButton.IsChecked = false;
                if (showMessage)
                {
                    MMMessageBox.Show("", 1000);
                }

            }
        }
        #endregion

        #region scroll

        /// <summary>
        /// Visible region in unscaled map coordinates, rebuilt on every scroll change.
        /// </summary>
        System.Windows.Rect viewArea = new System.Windows.Rect();

        /// <summary>
        /// 缩放比例改变或滚动条滚动时，触发脑图生成，但这两种情况下，脑图基本不会改动
        /// </summary>
        private void Scroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A zero factor would divide by zero, so the region is then left as it was.
            var scale = Scale;
            if (scale != 0)
            {
                // Example: factor 2, horizontal offset 400 and viewport 800 give X = 200 and Width
                // = 400.
                viewArea.X = scroll.HorizontalOffset / scale;
                viewArea.Y = scroll.VerticalOffset / scale;
                viewArea.Width = scroll.ViewportWidth / scale;
                viewArea.Height = scroll.ViewportHeight / scale;

                var curWidth = mindMap.ActualWidth;
                var curHeight = mindMap.ActualHeight;
                // Shifts by half the gap between the visible width and the map's actual width: a
                // visible width of 400 over a map 300 wide moves X back by 50; a map wider than
                // the view moves X forward.
                viewArea.X -= (viewArea.Width - curWidth) / 2;
                viewArea.Y -= (viewArea.Height - curHeight) / 2;
            }
            // Node images are loaded on every scroll change, including when the factor is zero.
            mindMap.loadNodeImage();
        }

        /// <summary>
        /// Shift+wheel scrolls sideways two lines per notch, left for a positive Delta and right
        /// otherwise, and marks the event handled so no vertical scroll follows; without Shift the
        /// viewer scrolls normally.
        /// </summary>
        private void Scroll_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (sender != scroll)
            {
                return;
            }
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (e.Delta > 0)
                {
                    scroll.LineLeft();
                    scroll.LineLeft();
                }
                else
                {
                    scroll.LineRight();
                    scroll.LineRight();
                }
                e.Handled = true;
            }
        }
        #endregion

        #region FormulaBoard
        /// <summary>
        /// Fixed is cleared first because ShowFormulaPanelView collapses the panel only when Fixed
        /// is false.
        /// </summary>
        private void OnCloseFormulaPanelInvoked()
        {
            //用户手动关时，键盘进入fix状态
            this.FormulaPanelView.Fixed = false;
            ShowFormulaPanelView(false);
        }

        /// <summary>
        /// The LaTeX and its movefor count go to the node being edited; with no node in editing the
        /// output is dropped.
        /// </summary>
        private void OnLatexOutputInvoked(string latex, int movefor)
        {
            // Insert latex code in edited node
            if (null != mindMap.CurrentEditNode)
            {
                mindMap.CurrentEditNode.InsertLatex(latex, movefor);
            }
        }

        /// <summary>
        /// Returns keyboard focus to the map only while a node is being edited, so typing goes on
        /// in that node after using the panel.
        /// </summary>
        private void NodeFocusInvoked()
        {
            if (null != mindMap.CurrentEditNode)
            {
                mindMap.SetFocus();
            }
        }
        #endregion

        #region FormulaAssociate

        private static int replaceInt = 11034;
        private static char replaceChar = (char)replaceInt;
        /// <summary>
        /// Token that candidate LaTeX may contain; ProgressAssociateText replaces it with the
        /// rebuilt structure text.
        /// </summary>
        private static string m_structHolder = "$$StructBox$$";

        /// <summary>
        /// Builds association candidates for what the user typed in a node. Either returns a
        /// LatexInfo at once (fraction case), shows the popup with the candidates, or hides it; the
        /// non-fraction paths return null.
        /// </summary>
        public LatexInfo ProgressAssociateText(ELLEDEX.MapLibrary.Node.MindNormalNode node, AssociateTextInfo textInfo, string structLatex)
        {
            LatexInfo item = null;

            // With a null textInfo the text stays empty, no candidates are built and the popup is
            // hidden.
            string text = "";
            bool isFraction = false;
            if (textInfo != null)
            {
                text = textInfo.AssociateText;
                isFraction = textInfo.isFraction;
            }
            List<Associate> filterList = new List<Associate>();
            if (!string.IsNullOrEmpty(text))
            {
                // Three cases: text not ending in a space and not a replacement searches its last
                // word; a replacement builds candidates from the given LaTeX; text ending in a
                // space builds none and hides the popup.
                if (text[text.Length - 1] != ' ' && !textInfo.isReplace)
                {
                    // Only the last space-separated word is searched, e.g. "a b cd" searches "cd".
                    string[] splitTextes = text.Split(' ');
                    if (splitTextes.Length > 0)
                    {
                        text = splitTextes[splitTextes.Length - 1];
                    }

                    //判断输入向量
                    bool isVectorFormula = false;
                    // Walks up the ancestors until the root or the first node whose text contains
                    // "向量", which switches the search to vector formulas.
                    var parentNodeModel = node.NodeModel?.Parent;
                    while (parentNodeModel != null && !isVectorFormula)
                    {
                        string tmpParentText = parentNodeModel.Text;
                        if (!string.IsNullOrEmpty(tmpParentText) && tmpParentText.Contains("向量"))
                            isVectorFormula = true;
                        parentNodeModel = parentNodeModel.Parent;
                    }

                    // Searching happens only while association is enabled in the window; otherwise
                    // the list stays empty and the popup is hidden.
                    if (FormulaAssociateWindow.GetInstance().IsAssociateOpened)
                    {
                        string searchText = string.Copy(text);
                        // A failing search is logged and leaves the list empty, so the popup is
                        // hidden rather than the edit failing.
                        try
                        {
                            filterList = AssociateManager.ShareInstance().AssociaText(searchText, isVectorFormula);
                        }
                        catch (Exception ff)
                        {
                            Logger.LogException("ProgressAssociateText", ff);
                        }
                    }
                }
                else if(textInfo.isReplace)
                {
                    //替换
                    if(textInfo.ReplaceLatexs!= null)
                    {
                        // One candidate per replacement LaTeX, each set to replace the whole
                        // OriginText from position 0 with no cursor movement.
                        foreach (var latex in textInfo.ReplaceLatexs)
                        {
                            //set up
                            var newAsso = Associate.NewAssociate();
                            newAsso.keyword = textInfo.OriginText;
                            newAsso.latex = latex;
                            newAsso.TextRange = new ELLEDEX.Business.Model.Basic.Range(0, textInfo.OriginText.Length);
                            newAsso.movefor = 0;
                            filterList.Add(newAsso);
                        }
                    }
                    else
                    {
                        //set up
                        var newAsso = Associate.NewAssociate();
                        newAsso.keyword = textInfo.OriginText;
                        newAsso.latex = textInfo.AssociateText;
                        newAsso.TextRange = new ELLEDEX.Business.Model.Basic.Range(0, textInfo.OriginText.Length);
                        newAsso.movefor = 0;
                        filterList.Add(newAsso);
                    }
                }
            }
            // The list can only be non-empty when textInfo was non-null, so the textInfo reads
            // below are covered.
            if (filterList.Count > 0)
            {
                #region 动态关联
                string structHead = "";
                string structTail = "";
                // Braces missing on each side are restored around OriginText: with counts 1 and 2
                // and OriginText "x" the structure text is "{x}}". The structLatex passed in is
                // replaced by this value.
                for (int co = 0; co < textInfo.LeftGroupLossCount; co++)
                {
                    structHead += @"{";
                }
                for (int co = 0; co < textInfo.RightGroupLossCount; co++)
                {
                    structTail += @"}";
                }
                var resultList = new List<Associate>();
                structLatex = structHead + textInfo.OriginText + structTail;

                int index = 0;
                foreach (var model in filterList)
                {
                    model.isStruct = false;
                    if (!string.IsNullOrEmpty(model.latex))
                    {
                        if (model.latex.Contains(m_structHolder))
                        {
                            // The placeholder becomes the structure text, the candidate is marked
                            // as a structure and its range keeps its start while its length is
                            // recomputed from OriginText, the searched word and the placeholder
                            // length.
                            string tmpLatex = model.latex.Replace(m_structHolder, structLatex);
                            model.latex = tmpLatex;
                            model.isStruct = true;
                            var tmploc = model.TextRange.Location;
                            model.TextRange = new ELLEDEX.Business.Model.Basic.Range(tmploc, textInfo.OriginText.Length + text.Length - m_structHolder.Length - tmploc);
                        }
                        // Only the first list entry can take this path; index advances even for
                        // entries with empty LaTeX, so if the first one is empty no later entry
                        // returns directly.
                        if (index == 0 && isFraction)
                        {//分式关联专用
                            // The replace marker is cleared and the result goes straight back to
                            // the map without showing the popup.
                            model.ClearReplaceChar();
                            item = new LatexInfo();
                            item.Latex = model.latex;
                            item.ReplaceRange = new ELLEDEX.Business.Model.Basic.Range(model.TextRange.Location, model.TextRange.Length);
                            item.MoveFor = model.movefor;
                            return item;
                        }
                        else
                        {
                            resultList.Add(model);
                        }
                    }
                    index++;
                }

                // Candidates with empty LaTeX were skipped, so the popup can still end up hidden
                // when the list had entries.
                if (resultList.Count > 0)
                {
                    FormulaAssociateWindow.GetInstance().ShowForm(node, resultList, this.mindMap.IsStudentVersion);
                }
                else
                {
                    SetAssociateForm(false);
                }
                #endregion

            }
            else
            {
                SetAssociateForm(false);
            }
            return item;
        }

        /// <summary>
        /// Only false has an effect, hiding the popup; true returns without showing anything.
        /// </summary>
        public void SetAssociateForm(bool state)
        {
            if (!state)
            {
                FormulaAssociateWindow.GetInstance().HideForm();
                return;
            }
        }

        /// <summary>
        /// The visibility change runs inside the map's KeepNodePositionAction together with the
        /// node being edited. Hiding respects Fixed, so a fixed panel stays up, and uses Collapsed
        /// so the panel gives back its layout space.
        /// </summary>
        public void ShowFormulaPanelView(bool show)
        {
            mindMap.KeepNodePositionAction(() =>
            {
                if (show)
                {
                    this.FormulaPanelView.Visibility = Visibility.Visible;
                }
                else
                {
                    if (!FormulaPanelView.Fixed)
                    {
                        this.FormulaPanelView.Visibility = Visibility.Collapsed;
                    }
                }
            }, mindMap.CurrentEditNode);
        }




        #endregion

        #region Map
        /// <summary>
        /// A newly created normal node goes straight into editing through its own map; other node
        /// kinds and nodes without a map are left alone.
        /// </summary>
        private void MindMap_CreatedNewNode(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                ELLEDEX.MapLibrary.Node.MindNormalNode normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;

                // A null TableInfos makes the comparison false, so fromTable is true only when
                // table data exists.
                var fromTable = normal.NodeModel.TableInfos?.Count > 0 ? true : false;

                if (null == node.Map)
                {
                    return;
                }

                node.Map.EditNode(normal, fromTable);
            }
        }

        /// <summary>
        /// Clicking empty map space, like the right click and fold handlers below, ends node
        /// editing and hides the formula panel unless it is Fixed.
        /// </summary>
        private void MindMap_MapLeftMouseDown()
        {
            mindMap.EndEditNode();
            this.ShowFormulaPanelView(false);
        }

        private void MindMap_MapRightMouseDown()
        {
            mindMap.EndEditNode();
            this.ShowFormulaPanelView(false);
        }

        private void MindMap_NodeUnFoldMouseUp()
        {
            mindMap.EndEditNode();
            this.ShowFormulaPanelView(false);
        }

        private void MindMap_NodeFoldMouseUp()
        {
            mindMap.EndEditNode();
            this.ShowFormulaPanelView(false);
        }

        /// <summary>
        /// Follows the map's explicit Width and Height rather than the actual size, so a NaN (auto)
        /// size passes through to the background page.
        /// </summary>
        private void MindMap_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            bgPage.Width = this.mindMap.Width;
            bgPage.Height = this.mindMap.Height;
        }

        /// <summary>
        /// Double-clicking a normal node starts editing; an image node opens a modal image browser
        /// when it has an image; other kinds do nothing.
        /// </summary>
        private void MindMap_NodeDoubleClick(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                var normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;
                var textLocation = normal.Location;

                this.mindMap.HideNewBtn();
                mindMap.EditNode(normal, false, true);
            }
            else if (node is ELLEDEX.MapLibrary.Node.MindImageNode)
            {
                var imageNode = node as ELLEDEX.MapLibrary.Node.MindImageNode;
                var imgSource = imageNode.ContentImage;
                if (null != imgSource)
                {
                    ImageBrowser browse = new ImageBrowser(imgSource);
                    browse.ShowDialog();
                }

            }
        }

        /// <summary>
        /// Editing must start before the insert so the node has an active text editor; the
        /// selection is cleared so the empty formula is inserted at the caret as an undoable step.
        /// </summary>
        private void MindMap_NodeFormulaInsert(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                var normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;
                var textLocation = normal.Location;

                this.mindMap.HideNewBtn();
                mindMap.EditNode(normal, false, false);
                normal.TextEditor.ClearSelectionState();
                normal.TextEditor.InsertFormulaWithUndo(new LatexInfo(), false, false);

            }
        }


        /// <summary>
        /// Same order as the formula insert: start editing, clear the selection, then insert a
        /// table that can be reverted.
        /// </summary>
        private void MindMap_NodeTableInsert(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                ELLEDEX.MapLibrary.Node.MindNormalNode normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;
                var textLocation = normal.Location;

                this.mindMap.HideNewBtn();
                mindMap.EditNode(normal, false, false);

                normal.TextEditor.ClearSelectionState();
                normal.TextEditor.InsertTableWithRevert();
            }

        }

        /// <summary>
        /// Opens the shared link window for the node without entering text editing.
        /// </summary>
        private void MindMap_NodeLinkInsert(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                ELLEDEX.MapLibrary.Node.MindNormalNode normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;
                this.mindMap.HideNewBtn();
                LinkNodeAssociateWindow.GetInstance().ShowWithNode(normal);
            }
        }

        /// <summary>
        /// Editing needs exactly one link. When the editor's active visual is a table, the active
        /// cell's editor is used; the selection's links are tried first and then the link at the
        /// insertion point. No link or several links show a message, and a failing conversion shows
        /// the exception text.
        /// </summary>
        private void MindMap_NodeLinkEdit(ELLEDEX.MapLibrary.Node.MindBaseNode node)
        {
            if (node is ELLEDEX.MapLibrary.Node.MindNormalNode)
            {
                ELLEDEX.MapLibrary.Node.MindNormalNode normal = node as ELLEDEX.MapLibrary.Node.MindNormalNode;
                var editor = normal.TextEditor;
                if (editor.ActiveVisual is ELLEDEX.Mind.FormulaLib.Visuals.VisualTable tableVisual)
                {
                    editor = tableVisual.ActiveCell.Editor;
                }
                var linkInfos = editor.GetSelectionLink();
                if (linkInfos == null || linkInfos.Count <= 0)
                {
                    linkInfos = editor.GetInsertLink();
                }

                if (linkInfos != null && linkInfos.Count == 1)
                {
                    try
                    {
                        var info = linkInfos[0];
                        var model = info.ConvertLinkInfoToLinkModel();
                        LinkNodeAssociateWindow.GetInstance().ShowWithNode(normal, model);
                    }
                    catch (Exception e2)
                    {
                        HandyControl.Controls.MessageBox.Show("目标无法被编辑: " + e2.ToString());
                    }
                }
                else
                {
                    HandyControl.Controls.MessageBox.Show("目标无法被编辑");
                }
            }
        }

        private void MindMap_RenderFinished()
        {
        }
        #endregion
        #region ViewFold
        #region left
        /// <summary>
        /// The setter only swaps the icon; FoldLeftView is raised by the button handler, so setting
        /// this from code does not tell the host.
        /// </summary>
        public bool LeftViewFolded
        {
            get { return _leftFolded; }
            set
            {
                _leftFolded = value;
                if (_leftFolded)
                {
                    LeftFoldPath = leftFoldedImage;
                }
                else
                {
                    LeftFoldPath = leftUnFoldImage;
                }
            }
        }
        #endregion

        #region right
        /// <summary>
        /// Same as LeftViewFolded for the right side; FoldRightView is raised only by
        /// rightViewFoldBtn_Click.
        /// </summary>
        public bool RightViewFolded
        {
            get { return _rightFolded; }
            set
            {
                _rightFolded = value;
                if (_rightFolded)
                {
                    RightFoldPath = rightFoldedImage;
                }
                else
                {
                    RightFoldPath = rightUnFoldImage;
                }
            }
        }
        #endregion

        bool _leftFolded = false;
        bool _rightFolded = false;

        BitmapImage leftFoldedImage;
        BitmapImage leftUnFoldImage;
        BitmapImage rightFoldedImage;
        BitmapImage rightUnFoldImage;

        /// <summary>
        /// Toggles first so the event carries the new folded state.
        /// </summary>
        private void fileListFoldBtn_Click(object sender, RoutedEventArgs e)
        {
            LeftViewFolded = !LeftViewFolded;
            FoldLeftView?.Invoke(LeftViewFolded);
        }

        private void rightViewFoldBtn_Click(object sender, RoutedEventArgs e)
        {
            RightViewFolded = !RightViewFolded;
            FoldRightView?.Invoke(RightViewFolded);
        }
        #endregion

        /// <summary>
        /// Navigation is left to the host through PreFileEvent; the next-file button does the same
        /// with NextFileEvent.
        /// </summary>
        private void PreFileBtn_Click(object sender, RoutedEventArgs e)
        {
            PreFileEvent?.Invoke();
        }

        private void NextFileBtn_Click(object sender, RoutedEventArgs e)
        {
            NextFileEvent?.Invoke();
        }

        /// <summary>
        /// Zoom buttons go through ZoomOut and ZoomIn so the step, button states and centring stay
        /// consistent.
        /// </summary>
        private void ZoomOutBtn_Click(object sender, RoutedEventArgs e)
        {
            ZoomOut();
        }

        private void ZoomInBtn_Click(object sender, RoutedEventArgs e)
        {
            ZoomIn();
        }

        /// <summary>
        /// Acts only when the mode is off, which stops the loop with UpdateFormulaModeSign setting
        /// IsChecked. Publishing true reaches the constructor's subscription as showMessage, and
        /// the change is recorded by the tracking manager.
        /// </summary>
        private void Checker1_Checked(object sender, RoutedEventArgs e)
        {
            if (!FormulaConfiger.GetInstance().FormulaMode)
            {
                FormulaConfiger.GetInstance().FormulaMode = true;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
                GoogleTrackManager.Instance.RecordOpenFormula();
            }
        }

        /// <summary>
        /// Mirror of Checker1_Checked; it also publishes true, so the subscriber again refreshes
        /// the sign with showMessage set.
        /// </summary>
        private void Checker1_Unchecked(object sender, RoutedEventArgs e)
        {
            if (FormulaConfiger.GetInstance().FormulaMode)
            {
                FormulaConfiger.GetInstance().FormulaMode = false;
                EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
                GoogleTrackManager.Instance.RecordCloseFormula();
            }
        }

        private void FormulaHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            LatexHelpWindow.ShowLatexHelp();
        }

        /// <summary>
        /// Public setter with a protected getter; the value is only stored, and nothing in this
        /// panel reads it.
        /// </summary>
        public bool FreeLayoutEnable
        {
            protected get
            {
                return _freeLayoutEnable;
            }
            set
            {
                _freeLayoutEnable = value;
            }
        }

        protected bool _freeLayoutEnable = false;
        public delegate void AppearanceAttributeChange(bool bEnable);
        public event AppearanceAttributeChange FreeLayoutChanged;

        /// <summary>
        /// The scale drop-down closing triggers a SetFocusEvent publish; giving focus back is left
        /// to its subscribers.
        /// </summary>
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SetFocusEvent>().Publish(true);
        }
    }
}
