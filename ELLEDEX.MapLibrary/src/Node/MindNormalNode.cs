/*
 * Implements a map node that owns a rich text editor and converts its stored NodeModel into
 * editable, drawn content and back again. The constructor resolves colors from per-node overrides
 * or the skin, wires editor events to the map, and loadContent turns the model's formulas, tables,
 * links and text runs into editor data. SaveData and the FormulaInfos, TableInfos and Text setters
 * write that data back into the model. The styling setters share one sequence: register the
 * pre-change model with the file-modify pool, update the field and the model, re-measure through
 * configContentText, render, then save inside DataInstanceManager.DataTransactionChangeAction; the
 * WithUndo wrappers register each setter with Map.MapModel.UndoMG. Size flows from editor
 * measurement into CalculateNodeSizeByEditorSize, which Render and the drag-resize methods rely
 * on, and GetMinNodeWidth reads custom widths keyed by layout name.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Drawer;
using ELLEDEX.MapLibrary.Layout;
using ELLEDEX.MapLibrary.Layout.Utils;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.MapLibrary.Other.visual;
using ELLEDEX.MapLibrary.Visualize;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Mind.FormulaLib.Render;
using ELLEDEX.Mind.FormulaLib.Visuals;
using ELLEDEX.Business.Model.Events;
using ELLEDEX.IncidentReporting;
using ELLEDEX.Infrastructure.Log;
using MM.UI.Commons;
using Microsoft.Practices.Prism;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Documents;
using System.Windows.Controls;
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Table;
using InfrastructureUtils = ELLEDEX.Infrastructure.Utils;

namespace ELLEDEX.MapLibrary.Node
{
    /// <summary>
    /// Node state lives in two places: the bound NodeModel holds what is persisted, and the fields
    /// here plus TextEditor hold what is drawn. Most setters update both, but the editor's run
    /// lists (links, text attributes, colors, mark lines) are copied back into the model only in
    /// SaveData.
    /// </summary>
    public class MindNormalNode : MindBaseNode
    {
        /// <summary>
        /// Resolved brushes for the shape and text; configColorInfo fills them from the model's
        /// stored color strings or, when those are empty, from the skin colors for the node's
        /// level.
        /// </summary>
        private SolidColorBrush _backColor;
        private SolidColorBrush _borderColor;
        private SolidColorBrush _textColor;
        private double _fontSize;
        private string _text;
        /// <summary>
        /// Editor-side copies of the model's formulas and tables; loadContent fills them and
        /// ReadTextEditorContent replaces them through the public setters, which also rewrite the
        /// model.
        /// </summary>
        private List<FormulaInfo> _formulaInfos;
        private List<TableInfo> _tableInfos = new List<TableInfo>();
        /// <summary>
        /// Icons used when MarkStyle is neither 0, 1 nor 2: GetMarkIconsSize sums their widths and
        /// RenderEditor lays them out left to right.
        /// </summary>
        private List<VisualIcon> _markIcons = new List<VisualIcon>();
        /// <summary>
        /// Half the height and half the width of the rectangle GetCaretVisibleRect builds around
        /// the caret, so that rectangle is 40 by 40 with these values.
        /// </summary>
        private double _verticalGap = 20.0;
        private double _horizonGap = 20.0;
        private TextAlignment _textAlignment;
        /// <summary>
        /// Comment icon child that RenderEditor creates when the model has a comment;
        /// HoverCommentIcon tests the pointer against it, and it is null when there is no comment.
        /// </summary>
        private VisualComment CommentVisual;

        /// <summary>
        /// Upper bound for node width: GetMinNodeWidth clamps to it and OnResize ignores any drag
        /// that would go past it.
        /// </summary>
        private int _MaxNodeWidth = 1000;

        #region  公共属性
        public double VerticalGap
        {
            get { return _verticalGap; }
        }
        public double HorizonGap
        {
            get { return _horizonGap; }
        }

        /// <summary>
        /// Setting the back color also updates the editor caret from the new color. When the
        /// constructor calls configColorInfo the editor does not exist yet, so the constructor
        /// applies the caret color itself afterwards.
        /// </summary>
        public SolidColorBrush BackColor
        {
            get { return _backColor; }
            set
            {
                _backColor = value;
                if (TextEditor != null)
                {
                    TextEditor.SetCaretByBackground(value.Color);
                }
            }
        }
        public SolidColorBrush BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }
        /// <summary>
        /// TextColor is pushed to the editor's Foreground as well; FontSize below follows the same
        /// pattern with the editor's FontSize.
        /// </summary>
        public SolidColorBrush TextColor
        {
            get
            {
                return _textColor;
            }
            set
            {
                _textColor = value;
                if (TextEditor != null)
                {
                    TextEditor.Foreground = value;
                }
            }
        }

        /// <summary>
        /// The getter reads NodeModel.Text, while the setter keeps _text and the model in step;
        /// loadContent and ChangeText write _text alone, so the two can differ until this setter
        /// runs.
        /// </summary>
        public string Text
        {
            get { return NodeModel.Text; }
            set
            {
                _text = value;
                NodeModel.Text = _text;
            }
        }

        public double BorderWidth { get; set; }

        /// <summary>
        /// Setting the list also rebuilds NodeModel.FormulaModels from it, one model per formula
        /// holding its LaTeX and index. A null or empty list stores an empty collection, and a
        /// failure during conversion is logged rather than thrown, leaving the model's formulas as
        /// they were.
        /// </summary>
        public List<FormulaInfo> FormulaInfos
        {
            get
            {
                return _formulaInfos;
            }
            set
            {
                _formulaInfos = value;

                //save to nodeModel
                ObservableCollection<Business.Model.Formula.FormulaModel> formulaModels = new ObservableCollection<Business.Model.Formula.FormulaModel>();
                try
                {
                    if ((_formulaInfos != null) && (_formulaInfos.Count > 0))
                    {
                        foreach (FormulaInfo formulaInfo in _formulaInfos)
                        {
                            Business.Model.Formula.FormulaModel formulaModel = new Business.Model.Formula.FormulaModel();
                            formulaModel.formulaLatex = formulaInfo.Latex;
                            formulaModel.formulaLocation = formulaInfo.Index;
                            formulaModels.Add(formulaModel);
                        }
                    }

                    NodeModel.FormulaModels = formulaModels;
                }
                catch (Exception ex)
                {
                    Logger.LogException("公式数据设置失败！", ex);
                }
            }
        }

        /// <summary>
        /// The model receives a new list holding the same TableInfo items, so later adds or removes
        /// on the node's list do not change the model's list; null or empty input stores an empty
        /// list.
        /// </summary>
        public List<TableInfo> TableInfos
        {
            get
            {
                return this._tableInfos;
            }
            set
            {
                this._tableInfos = value;
                try
                {
                    var tableInfos = new List<TableInfo>();
                    if (this._tableInfos?.Count > 0)
                    {
                        tableInfos = new List<TableInfo>(this._tableInfos);
                    }
                    NodeModel.TableInfos = tableInfos;
                }
                catch (Exception ex)
                {
                    Logger.LogException("设置表格数据错误！", ex);
                }
            }
        }

        public List<VisualIcon> MarkIcons
        {
            get
            {
                return _markIcons;
            }
            set
            {
                _markIcons = value;
            }
        }

        /// <summary>
        /// Editor that holds and draws the node's text, formulas and tables; created once in the
        /// constructor and added as a child visual.
        /// </summary>
        public VisualTextEditor TextEditor { get; set; }
        public System.Windows.Media.Typeface Font { get; set; }

        public double FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                _fontSize = value;
                if (TextEditor != null)
                {
                    TextEditor.FontSize = value;
                }
            }
        }

        public TextAlignment TextAlignment
        {
            get
            {
                return _textAlignment;
            }
            set
            {
                _textAlignment = value;
            }
        }

        public int PerferWidth { get; set; }
        /// <summary>
        /// Five-unit-wide strips along the left and right of the content rectangle, in node-local
        /// coordinates, set by ConfigTrackArea.
        /// </summary>
        public Rect LeftEdgeArea { get; private set; }
        public Rect RightEdgeArea { get; private set; }


        /// <summary>
        /// True between StartEdting and EndEdting; GetCaretVisibleRect returns an empty rectangle
        /// while it is false.
        /// </summary>
        public bool IsEditing { get; protected set; }

        /// <summary>
        /// Unicode line separator and paragraph separator; FormatText replaces each with '\n' so
        /// the editor sees ordinary newlines.
        /// </summary>
        private static char[] breakLineCharCollection = new char[] { (char)0x2028, (char)0x2029 };

        #endregion

        #region 关键方法

        /// <summary>
        /// Initialises colors, creates and wires the editor, then loads content unless shouldLoad
        /// is false, in which case loadContent must be called before the node shows any text.
        /// MainNodeColorNumber is copied first because configColorInfo reads it to pick a
        /// color-group entry in color mode.
        /// </summary>
        public MindNormalNode(NodeModel nodeModel, SkinInfo skin, bool shouldLoad = true, bool initWithTable = false)
            : base(nodeModel, skin)
        {
            MainNodeColorNumber = nodeModel.MainNodeColorNumber;
            configColorInfo();
            // The editor is created after configColorInfo, so the color setters above found
            // TextEditor null and skipped it; the next lines and loadContent apply the colors to
            // the editor.
            TextEditor = new VisualTextEditor();

            TextEditor.AssociateNodeType = nodeModel.NodeType;
            TextEditor.SetCaretByBackground(this.BackColor.Color);
            // Editor events route back to this node and to the map: content and caret changes
            // drive re-layout, formula and associate events reach the map's formula keyboard and
            // association form, and SaveDataEvent and EndEditing persist or close editing.
            TextEditor.ContentChanged += TextEditor_ContentChanged;
            TextEditor.CaretPositionChanged += TextEditor_CaretPositionChanged;
            TextEditor.OnContentSelected += TextEditor_OnContentSelected;
            TextEditor.FormulaEditingStateChanged += TextEditor_FormulaEditingStateChanged;
            TextEditor.FormulaModeChanged += TextEditor_FormulaModeChanged;
            TextEditor.OnAssociate += TextEditor_OnAssociate;
            TextEditor.AssociateFormProgressEvent += TextEditor_AssociateFormProgressEvent;
            TextEditor.EndEditing += TextEditor_EndEditing;
            TextEditor.SaveDataEvent += TextEditor_SaveDataEvent;
            TextEditor.ShowErrorMessage += TextEditor_ShowErrorMessage;

            this.Children.Add(TextEditor);

            // margin is the content padding on each side; OnResize and GetMinNodeWidth add twice
            // margin.X, 8 units, to _minWidth to get the lower width bound.
            this.BorderWidth = 0.5;
            this.margin = new Point(4, 4);
            if (shouldLoad)
            {
                loadContent();
            }
        }


        /// <summary>
        /// Saves while the editor stays open. The model as it stood before the change is registered
        /// in the file-modify check pool, the editor content is read back without leaving edit
        /// mode, and then the model is saved and, for file-backed maps, checked for file changes
        /// inside one data transaction; the style setters below repeat this sequence.
        /// </summary>
        private void TextEditor_SaveDataEvent()
        {
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });


            //需要重新取值才能保证样式正确
            ReadTextEditorContent(false);
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                SaveData();
                if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                }
            });
        }


        /// <summary>
        /// Chooses the layout's font size for the node's depth. Flowcharts, nodes without a map
        /// model and maps without a layout helper get FontUtil.DefaultFontSize; otherwise depth is
        /// counted up the parent chain, stopping at 2, with a bracket parent counting one extra
        /// step.
        /// </summary>
        public static double GetDefaultFontSize(NodeModel nodeModel)
        {
            MapModel mapModel = nodeModel.MapModel;
            if (mapModel != null)
            {
                if (mapModel.ItemType == MMItemType.Flowchart)
                {
                    return FontUtil.DefaultFontSize;
                }
                else
                {
                    BaseLayoutHelper layoutHelper = BaseLayoutHelper.GetLayoutHelper(nodeModel.MapModel);
                    if (layoutHelper != null)
                    {
                        // Tracing i: a child of the root takes one step to 1 and stops at the null
                        // parent, giving MainFontSize; a grandchild reaches 2, giving
                        // NormalFontSize; a child of a bracket node gets 1 from the bracket and 1
                        // from the step, also 2. If a bracket is met on the second step, i ends at
                        // 3, no branch below matches and the default size is returned.
                        int i = 0;
                        for (NodeModel parentNodeModel = nodeModel.Parent; parentNodeModel != null && i < 2; parentNodeModel = parentNodeModel.Parent, i++)
                        {
                            if (parentNodeModel.isBracketNode)
                            {
                                i++;
                            }
                        }

                        // i stays 0 only when the node has no parent, so a parentless bracket node
                        // gets BracketFontSize and the root gets RootFontSize.
                        if (i == 0)//root
                        {
                            if (nodeModel.isBracketNode)
                            {
                                return layoutHelper.BracketFontSize;
                            }
                            else
                            {
                                return layoutHelper.RootFontSize;
                            }
                        }
                        else if (i == 1)//main
                        {
                            return layoutHelper.MainFontSize;
                        }
                        else if (i == 2)//normal
                        {
                            return layoutHelper.NormalFontSize;
                        }
                    }
                }
            }
            return FontUtil.DefaultFontSize;
        }

        /// <summary>
        /// Reads the editor's custom text attribute for the selection; ignoreSelectRange is passed
        /// to the editor unchanged.
        /// </summary>
        public CustomAttribute GetCustomAttribute(bool ignoreSelectRange = false)
        {
            return TextEditor.GetCustomAttributeInSelectedRange(ignoreSelectRange);
        }

        /// <summary>
        /// A non-empty selection opens the map's attribute popup at the caret; an empty one closes
        /// the popup.
        /// </summary>
        private void TextEditor_OnContentSelected(VisualTextEditor editor, Point caretLocation, Size caretSize, Business.Model.Basic.Range selectedRange)
        {
            if (selectedRange.Length > 0)
            {
                var customAttribute = editor.GetCustomAttributeInSelectedRange();
                Map.ShowCustomAttributePop(caretLocation, caretSize, customAttribute,
                                           delegate (CustomAttribute attribute, AttributeChangeType changeType)
                                           {
                                               // The popup callback applies the chosen change to
                                               // the editor, then reads the attribute back from the
                                               // selection, so the shared CustomAttributeManager
                                               // instance holds the state after the change rather
                                               // than the popup's input.
                                               editor.updateEditorWithCustomAttribute(attribute, changeType, false);
                                               customAttribute = editor.GetCustomAttributeInSelectedRange();
                                               CustomAttributeManager.ShareInstance().CustomAttribute = customAttribute;
                                           });
            }
            else
            {
                CustomizePopup.Close();
            }
        }

        /// <summary>
        /// Publishes FormulaModeChangeEvent with true through the Prism event aggregator; its
        /// subscribers are outside this class.
        /// </summary>
        private void TextEditor_FormulaModeChanged()
        {
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<FormulaModeChangeEvent>().Publish(true);
        }

        private void TextEditor_ShowErrorMessage(string text)
        {
            if (Map != null)
            {
                Map.ShowWarning("操作失败", text);
            }
        }

        /// <summary>
        /// Each caret move re-sends the editor's composition rectangle to the map and publishes
        /// SendAssoStateEvent with false.
        /// </summary>
        private void TextEditor_CaretPositionChanged()
        {
            //更新编辑状态
            Map?.SetCompositionRect(TextEditor.GetCompositionRect());
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<SendAssoStateEvent>().Publish(false);
        }

        /// <summary>
        /// Ending edit from inside the editor asks the map to end both node editing and line-text
        /// editing.
        /// </summary>
        private void TextEditor_EndEditing()
        {
            Map.EndEditNode();
            this.Map.EndEditLineText();
        }

        /// <summary>
        /// Forwards a key to the map's associate form and returns its answer, or false when the
        /// node has no map.
        /// </summary>
        private bool TextEditor_AssociateFormProgressEvent(KeyEventArgs e)
        {
            if (Map != null)
            {
                return Map.SendHotKeyToAssociateForm(e);
            }
            return false;
        }

        /// <summary>
        /// Asks the map to process associated text for this node and returns the resulting
        /// LatexInfo, or null when there is no map.
        /// </summary>
        private LatexInfo TextEditor_OnAssociate(AssociateTextInfo text)
        {
            if (Map != null)
            {
                return Map.ProgressAssociateText(this, text);
            }

            return null;
        }

        /// <summary>
        /// Opens the map's formula keyboard when formula editing starts and closes it when it ends;
        /// nothing happens without a map.
        /// </summary>
        private void TextEditor_FormulaEditingStateChanged(bool isEditingFormula)
        {
            if (Map != null)
            {
                if (isEditingFormula)
                {
                    Map.OpenFormulaKeyboard();
                }
                else
                {
                    Map.CloseFormulaKeyboard();
                }
            }
        }

        /// <summary>
        /// Runs on every editor content change: the node size is recomputed from the editor size,
        /// then the map is asked to re-render around the editing node and given the new composition
        /// rectangle.
        /// </summary>
        private void TextEditor_ContentChanged()
        {
            CalculateNodeSizeByEditorSize(this.TextEditor.Size);
            bool done = Map.RenderWithEditingNode(this);
            Map?.SetCompositionRect(TextEditor.GetCompositionRect());
            // When the map reports it did not handle the render, the node redraws itself and is
            // scrolled into view, except while the left mouse button is held, so the view is not
            // scrolled during a press-and-drag.
            if (!done)
            {
                Render();
                if (Mouse.LeftButton != MouseButtonState.Pressed)
                {
                    Map.ScrollNodeToVisibleRect(this);
                }
            }
        }
        #endregion

        #region 辅助方法

        /// <summary>
        /// Builds the editor state from NodeModel. Each collection (formulas, tables, links, text
        /// attributes, foreground and background colors, mark lines) is converted in its own try
        /// block, so a failure in one is logged and that collection loads empty or partial while
        /// the others still load. The outer try logs anything else, which can leave the editor
        /// partly configured.
        /// </summary>
        public void loadContent()
        {
            try
            {
                // The layout default size is computed up front but used only when the stored
                // FontSize is below 8.
                double fontSize = GetDefaultFontSize(NodeModel);

                NodeModel nodeModel = NodeModel;

                List<FormulaInfo> formulaInfos = new List<FormulaInfo>();
                try
                {
                    if (nodeModel.FormulaModels != null && nodeModel.FormulaModels.Count > 0)
                    {
                        foreach (Business.Model.Formula.FormulaModel formulaModel in nodeModel.FormulaModels)
                        {
                            string latex = formulaModel.formulaLatex;
                            // Outside a \begin environment every double backslash, which LaTeX
                            // reads as a line break, becomes a backslash and space; the rewritten
                            // text is stored back into the formula model too, so loading changes
                            // the model.
                            if (!latex.Contains(@"\begin"))
                            {
                                latex = latex.Replace(@"\\", @"\ ");
                            }
                            formulaModel.formulaLatex = latex;

                            FormulaInfo formulaInfo = new FormulaInfo(latex, formulaModel.formulaLocation);
                            formulaInfos.Add(formulaInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载公式数据失败！", ex);
                }

                // Tables are copied into a new list, so the node's list and the model's are
                // separate list objects holding the same TableInfo items.
                List<TableInfo> tableInfos = new List<TableInfo>();
                try
                {
                    if (nodeModel.TableInfos?.Count > 0)
                    {
                        tableInfos.AddRange(nodeModel.TableInfos);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("表格数据加载异常", ex);
                }

                List<LinkInfo> linkInfos = new List<LinkInfo>();
                try
                {
                    if (nodeModel.LinkModels != null && nodeModel.LinkModels.Count > 0)
                    {
                        foreach (Business.Model.Link.LinkModel linkModel in nodeModel.LinkModels)
                        {
                            LinkInfo linkInfo = Convertor.ConvertLinkModelToLinkInfo(linkModel);
                            linkInfos.Add(linkInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载节点链接数据到节点编辑器时出错！", ex);
                }

                List<TextAttributeInfo> textAttributeInfos = new List<TextAttributeInfo>();
                try
                {
                    if (nodeModel.TextAttributeModels != null && nodeModel.TextAttributeModels.Count > 0)
                    {
                        foreach (Business.Model.Font.TextAttributeModel textAttributeModel in nodeModel.TextAttributeModels)
                        {
                            TextAttributeInfo textAttributeInfo = Convertor.ConvertTextAttributeModelToTextAttributeInfo(textAttributeModel);
                            textAttributeInfos.Add(textAttributeInfo);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载自定义文本属性数据到节点编辑器时出错！", ex);
                }

                List<FgColorInfo> fgColorInfos = new List<FgColorInfo>();
                try
                {
                    if (nodeModel.FgColorModels != null && nodeModel.FgColorModels.Count > 0)
                    {
                        foreach (Business.Model.Font.FgColorModel fgColorModel in nodeModel.FgColorModels)
                        {
                            // Null entries in the stored color and mark-line collections are
                            // skipped rather than converted.
                            if (fgColorModel != null)
                            {
                                FgColorInfo fgColorInfo = Convertor.ConvertFgColorModelToFgColorInfo(fgColorModel);
                                fgColorInfos.Add(fgColorInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载节点文本自定义前景色数据到节点编辑器时出错！", ex);
                }

                List<BgColorInfo> bgColorInfos = new List<BgColorInfo>();
                try
                {
                    if (nodeModel.BgColorModels != null && nodeModel.BgColorModels.Count > 0)
                    {
                        foreach (Business.Model.Font.BgColorModel bgColorModel in nodeModel.BgColorModels)
                        {
                            if (bgColorModel != null)
                            {
                                BgColorInfo fgColorInfo = Convertor.ConvertBgColorModelToBgColorInfo(bgColorModel);
                                bgColorInfos.Add(fgColorInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载节点文本自定义背景色数据到节点编辑器时出错！", ex);
                }

                List<MarkLineInfo> markLineInfos = new List<MarkLineInfo>();
                try
                {
                    if (nodeModel.MarkLineModels != null && nodeModel.MarkLineModels.Count > 0)
                    {
                        foreach (Business.Model.Font.MarkLineModel markLineModel in nodeModel.MarkLineModels)
                        {
                            if (markLineModel != null)
                            {
                                MarkLineInfo markLineInfo = Convertor.ConvertMarkLineModelToMarkLineInfo(markLineModel);
                                markLineInfos.Add(markLineInfo);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("加载节点文本自定义标线数据到节点编辑器时出错！", ex);
                }

                // Default alignment depends on node type: Label nodes start left-aligned and every
                // other type centered; an unknown enum value falls back to left. LoadTexAligment
                // performs the same mapping for undo.
                switch (nodeModel.Alignment)
                {
                    case MMTextAlignment.Default:
                        if (nodeModel.NodeType == MMNodeType.Label) //文本节点自带
                        {
                            _textAlignment = TextAlignment.Left;
                        }
                        else
                        {
                            _textAlignment = TextAlignment.Center; //最初默认样式在内容居中
                        }
                        break;
                    case MMTextAlignment.AlignLeft:
                        _textAlignment = TextAlignment.Left;
                        break;
                    case MMTextAlignment.AlignRight:
                        _textAlignment = TextAlignment.Right;
                        break;
                    case MMTextAlignment.AlignCenter:
                        _textAlignment = TextAlignment.Center;
                        break;

                    default:
                        _textAlignment = TextAlignment.Left;
                        break;
                }

                _text = nodeModel.Text;
                // Replaces Unicode line and paragraph separators in _text with '\n' before the
                // editor loads it; the model text is not changed here.
                FormatText();

                _formulaInfos = formulaInfos;


                _tableInfos = tableInfos;
                // A stored size below 8 means no custom size: a stored 0 with a layout default of
                // 18 gives FontSize 18 and sets the model's CurrentFontSize to 18. SetFontSize
                // writes 0 for the default size, which this branch then resolves.
                FontSize = nodeModel.FontSize;
                if (FontSize < 8)//如果字体小于8，按照最小尺寸重置
                {
                    FontSize = fontSize;
                    nodeModel.CurrentFontSize = (int)fontSize;
                }

                // A missing or unloadable font name yields null, and the default family is used
                // with the model's FontStyle index.
                Font = LoadTypeFace(nodeModel);
                if (Font == null)
                {
                    Font = FontUtil.CreateTypeface(FontUtil.DefaultFontFamily.Source, NodeModel.FontStyle);
                }

                // Text drawers are cached per typeface in the NodeRender singleton; a new drawer
                // is created and cached only when none matches, and if creation fails the default
                // drawer is used so the editor still gets one.
                NodeRender nodeRender = NodeRender.GetInstance();
                GlyphRunTextDrawer textDrawer = nodeRender.FindTextDrawer(Font);
                if (textDrawer == null)
                {
                    double defaultLineGap = FontUtil.DefaultLineGap;
                    textDrawer = GlyphRunTextDrawer.Create(Font, nodeModel.FontStyle, defaultLineGap);
                    if (textDrawer != null)
                    {
                        nodeRender.AddTextDrawer(textDrawer);
                    }
                    else
                    {
                        textDrawer = nodeRender.DefaultDrawer;
                    }
                }

                // Run lists go to the editor before LoadContent, which receives the text,
                // formulas, tables, drawer and links in one call.
                TextEditor.TextAttributeInfos = textAttributeInfos;
                TextEditor.FgColorInfos = fgColorInfos;
                TextEditor.BgColorInfos = bgColorInfos;
                TextEditor.MarkLineInfos = markLineInfos;
                TextEditor.LoadContent(_text, this._formulaInfos, this._tableInfos, textDrawer, linkInfos);
                // The editor background is transparent so the shape drawn by Render shows through;
                // text color, size and alignment are applied after LoadContent.
                TextEditor.Background = Brushes.Transparent;
                TextEditor.Foreground = TextColor;
                TextEditor.FontSize = FontSize;
                TextEditor.Alignment = _textAlignment;

                // Icons are loaded through Dispatcher.Invoke, which runs synchronously on the
                // node's dispatcher thread; LoadIconByIconData also re-renders through the map and
                // saves.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    LoadMarkIcon();
                }));

                // Measures the content at the minimum node width for the current layout and
                // derives the node size from it.
                configContentText(GetMinNodeWidth(), 0);
            }
            catch (Exception ex)
            {
                Logger.LogException("加载节点内容时出错！", ex);
            }
        }

        #region  Comment
        /// <summary>
        /// Sets the comment through SetComment; a null, empty or whitespace comment also sends a
        /// deletion record through SelfBuiltWarehouseDataUpload.
        /// </summary>
        public void AddComment(string comment)
        {
            SetComment(comment);
            if (string.IsNullOrWhiteSpace(comment))
            {
                SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("注释", "删除", "删除所有文字");
            }

        }

        /// <summary>
        /// Clearing stores null, which GetCommentSize and RenderEditor treat as no comment.
        /// </summary>
        public void RemoveComment()
        {
            SetComment(null);
        }

        #endregion

        /// <summary>
        /// Rebuilds icon visuals only when the model has icon data; with none, no icon visual is
        /// created here.
        /// </summary>
        private void LoadMarkIcon()
        {
            if (NodeModel != null && NodeModel.IconData.Count() > 0)
            {
                LoadIconByIconData();
            }
        }


        /// <summary>
        /// Maps the model's alignment back to a TextAlignment for undo: Default gives Left for
        /// Label nodes and Center otherwise, AlignRight and AlignCenter map directly, and anything
        /// else, including AlignLeft, stays Left.
        /// </summary>
        private TextAlignment LoadTexAligment(NodeModel nodeModel)
        {
            TextAlignment alignment = TextAlignment.Left;
            switch (nodeModel.Alignment)
            {
                case MMTextAlignment.Default:
                    if (nodeModel.NodeType != MMNodeType.Label)
                    {
                        alignment = TextAlignment.Center;
                    }
                    break;
                case MMTextAlignment.AlignRight:
                    alignment = TextAlignment.Right;
                    break;
                case MMTextAlignment.AlignCenter:
                    alignment = TextAlignment.Center;
                    break;
            }
            return alignment;
        }

        /// <summary>
        /// Builds a typeface from the model's FontName and the FontStyle index into that family's
        /// typefaces. Returns null when no name is stored or when loading throws, and the exception
        /// is logged.
        /// </summary>
        private Typeface LoadTypeFace(NodeModel nodeModel)
        {
            Typeface typeface = null;
            try
            {
                if (!string.IsNullOrEmpty(nodeModel.FontName))
                {
                    FontFamily fontFamily = new FontFamily(nodeModel.FontName);
                    if (fontFamily != null)
                    {

                        // An index outside the family's typeface list is reset to 0 in the model
                        // itself; for example FontStyle 5 on a family with 4 typefaces becomes 0.
                        if ((nodeModel.FontStyle >= fontFamily.FamilyTypefaces.Count) || (nodeModel.FontStyle < 0))
                        {
                            nodeModel.FontStyle = 0;
                        }

                        FamilyTypeface fontstyle = fontFamily.FamilyTypefaces[nodeModel.FontStyle];
                        typeface = new Typeface(fontFamily, fontstyle.Style, fontstyle.Weight, fontstyle.Stretch);

                    }
                }
            }
            catch (Exception ex)
            {
                typeface = null;
                Logger.LogException("加载字体时出错！", ex);
            }
            return typeface;
        }

        /// <summary>
        /// Lets the editor lay out its content at minWidth, then raises the result to at least
        /// currentWidth and _minWidth wide and _minHeight high. An editor result of 90 by 18 with
        /// currentWidth 120, _minWidth 60 and _minHeight 30 becomes 120 by 30 before the node size
        /// is derived.
        /// </summary>
        private void configContentText(int minWidth, int currentWidth = 0)
        {
            Size size = TextEditor.DisplayContent(minWidth);
            size = new Size(
                Math.Max(Math.Max(size.Width, currentWidth), _minWidth),
                Math.Max(size.Height, _minHeight)
            );
            CalculateNodeSizeByEditorSize(size);
        }

        /// <summary>
        /// Re-measures at the layout's minimum width before the base class updates its default
        /// width.
        /// </summary>
        public override void UpdateDefaultWidth()
        {
            configContentText(GetMinNodeWidth());
            base.UpdateDefaultWidth();
        }

        /// <summary>
        /// Derives the node's full size from the editor content size plus the icon and comment
        /// sizes, then R as half the diagonal: a 120 by 50 node gives sqrt(14400 + 2500) / 2 = 65.
        /// The edge strips used for resize hit tests are recomputed afterwards from the content
        /// rectangle.
        /// </summary>
        private void CalculateNodeSizeByEditorSize(Size size)
        {
            m_iconsSize = GetMarkIconsSize();
            m_commentSize = GetCommentSize();
            Size = CalculateTotalSize(size);
            R = Math.Sqrt(Math.Pow(Size.Width, 2) + Math.Pow(Size.Height, 2)) / 2;
            ConfigTrackArea();
        }

        /// <summary>
        /// Size of the mark icons beside the text. MarkStyle 0 gives an empty size; styles 1 and 2
        /// sum the widths of IconVisualBox and take the tallest; any other style does the same over
        /// _markIcons and adds MarkIconMargin when the width is positive. Two icons of 20 by 20 and
        /// 40 by 40 under style 1 give 60 by 40.
        /// </summary>
        private Size GetMarkIconsSize()
        {
            double totalWidth = 0.0;
            double maxHeight = 0.0;
            if (MarkStyle != 0)
            {
                //小图标或剪贴画
                if (MarkStyle == 1 || MarkStyle == 2)
                {
                    if (IconVisualBox != null)
                    {
                        foreach (IconVisual icon in IconVisualBox)
                        {
                            totalWidth += icon.Size.Width;
                            maxHeight = Math.Max(maxHeight, icon.Size.Height);
                        }
                    }
                }
                else
                {
                    foreach (VisualIcon icon in _markIcons)
                    {
                        totalWidth += icon.Size.Width;
                        maxHeight = Math.Max(maxHeight, icon.Size.Height);
                    }


                    //marg in
                    if (totalWidth > 0)
                    {
                        totalWidth += MarkIconMargin;
                    }
                }

            }
            return new Size(totalWidth, maxHeight);
        }


        /// <summary>
        /// A node with any comment text reserves a fixed 20 by 20 slot for the comment icon;
        /// otherwise the slot is empty.
        /// </summary>
        private Size GetCommentSize()
        {
            Size CommentSize = new Size(0.0, 0.0);
            if (!string.IsNullOrEmpty(NodeModel.comment))
            {
                CommentSize = new Size(20.0, 20.0);
            }
            return CommentSize;
        }
        /// <summary>
        /// Places 5-unit strips along the left and right edges of ContentRect at full content
        /// height, converted to node-local coordinates by subtracting Location. The local named x
        /// holds the vertical offset of the top edge.
        /// </summary>
        protected override void ConfigTrackArea()
        {
            if (NodeModel != null)
            {
                var width = 5.0;
                double x = ContentRect.Top - Location.Y;
                LeftEdgeArea = new Rect(new Point(ContentRect.Left - Location.X, x), new Size(width, ContentRect.Height));
                RightEdgeArea = new Rect(new Point(ContentRect.Right - width - Location.X, x), new Size(width, ContentRect.Height));

            }
        }

        /// <summary>
        /// Copies the icon data with a new list per kind, so later in-place edits to the lists
        /// inside NodeModel.IconData do not alter the copy.
        /// </summary>
        private List<KeyValuePair<IconVisualKindEnum, List<string>>> DeepCopyIconData()
        {
            List<KeyValuePair<IconVisualKindEnum, List<string>>> copyData = new List<KeyValuePair<IconVisualKindEnum, List<string>>>();
            foreach (KeyValuePair<IconVisualKindEnum, List<string>> data in NodeModel.IconData)
            {
                copyData.Add(new KeyValuePair<IconVisualKindEnum, List<string>>(data.Key, data.Value.ToArray().ToList()));
            }
            return copyData;
        }


        /// <summary>
        /// 添加或删除图标
        /// </summary>
        public void OnIconSelectedChanged(IconVisualKindEnum iconVisualKind, string iconName)
        {
            try
            {

                // Icon changes are made only when the map has an undo manager; without one the
                // call changes nothing.
                if ((Map != null) && (Map.MapModel.UndoMG != null))
                {
                    // The snapshot is taken before the edit because the branches below change
                    // kv.Value in place, and that list is the one held by NodeModel.IconData.
                    var copyData = DeepCopyIconData();
                    // FirstOrDefault over KeyValuePair items returns a default pair with a null
                    // Value when the kind is absent, which is what the null check below tests.
                    KeyValuePair<IconVisualKindEnum, List<string>> kv = NodeModel.IconData.FirstOrDefault(v => v.Key == iconVisualKind);
                    if (kv.Value != null)
                    {
                        // Special rank kinds hold several names and toggle one name at a time; the
                        // kind's entry is removed once its last name is gone.
                        if (VisualRankKindHelper.IsSpecialVisualRankKind(iconVisualKind))
                        {
                            if (!kv.Value.Contains(iconName))
                            {
                                kv.Value.Add(iconName);
                                SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("剪贴画", "添加", "右侧表情列表");
                            }
                            else
                            {
                                kv.Value.Remove(iconName);
                                if (kv.Value.Count == 0)
                                {
                                    NodeModel.IconData.Remove(kv);
                                    SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("剪贴画", "添加", "弹出表情菜单");
                                }
                            }
                        }
                        else if (!kv.Value.Contains(iconName))
                        {
                            kv.Value.Clear();
                            kv.Value.Add(iconName);
                            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("图标", "添加", "右侧表情列表");
                        }
                        else
                        {
                            NodeModel.IconData.Remove(kv);
                            SelfBuiltWarehouseDataUpload.AdditionalItemsDataUpload("图标", "删除", "弹出图标菜单");
                        }
                    }
                    else
                    {
                        // A kind not yet present gets a new entry holding just this name.
                        NodeModel.IconData.Add(new KeyValuePair<IconVisualKindEnum, List<string>>(iconVisualKind, new List<string>() { iconName }));
                    }

                    // Redo puts back a copy of the data as it is after the change and reloads the
                    // visuals. Undo puts back the snapshot taken before the change.
                    var redoData = DeepCopyIconData();
                    // redoData is copied again inside the redo action, so each redo installs fresh
                    // lists and later in-place edits cannot alter the stored snapshot.
                    Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                        () =>
                        {
                            NodeModel.IconData = redoData.Select(d => new KeyValuePair<IconVisualKindEnum, List<string>>(d.Key, d.Value.ToList())).ToList();
                            LoadIconByIconData();
                        },
                        () =>
                        {
                            NodeModel.IconData = copyData;
                            LoadIconByIconData();

                        });
                }

            }
            catch (Exception ex)
            {
                Logger.LogError("添加标记失败", ex);

            }
        }



        /// <summary>
        /// Both undo entry points toggle through OnIconSelectedChanged, so adding and removing go
        /// through the same path with the same arguments.
        /// </summary>
        public void AddIconVisual_UnDo(IconVisualKindEnum iconVisualKind, string iconName)
        {
            OnIconSelectedChanged(iconVisualKind, iconName);
        }

        private void AddIconVisual(IconVisualKindEnum iconVisualKind, string iconName, int? index = null)
        {
            LoadIconByIconData();
        }

        /// <summary>
        /// Stores the comment, resizes and re-renders the node, and saves; the map is marked
        /// modified only when the text actually changed, so setting the same comment again, or null
        /// over null, does not mark it.
        /// </summary>
        private void SetComment(string comment)
        {
            string commentold = NodeModel.comment;
            NodeModel.comment = comment;
            CalculateNodeSizeByEditorSize(this.TextEditor.Size);
            Map.RenderWithFocusNode(this);
            SaveData();
            if (commentold != comment)
            {
                Map.UpdateMapModifyState();
            }
        }
        private void LoadCommentByCommentString()
        {
            CalculateNodeSizeByEditorSize(this.TextEditor.Size);
            Map.RenderWithFocusNode(this);
            SaveData();
        }
        /// <summary>
        /// Rebuilds all icon visuals from NodeModel.IconData. Existing IconVisual children are
        /// collected first and removed afterwards, because removing from Children while enumerating
        /// it would break the enumeration.
        /// </summary>
        private void LoadIconByIconData()
        {
            List<IconVisual> needRemoveIcon = new List<IconVisual>();//移除自己身上的图标
            foreach (Visual element in this.Children)
            {
                IconVisual icon = element as IconVisual;
                if (icon != null)
                {
                    needRemoveIcon.Add(icon);
                }
            }
            foreach (IconVisual icon in needRemoveIcon)
            {
                this.Children.Remove(icon);
            }
            // IconVisualBox is cleared too, so it matches the rebuilt children.
            IconVisualBox.Clear();


            foreach (KeyValuePair<IconVisualKindEnum, List<string>> value in NodeModel.IconData)
            {
                // Normal icons are 20 by 20 and special rank kinds 40 by 40, all placed at the
                // content's top-left corner offset by -1 and -2; RenderEditor draws them later.
                Size size = new Size(20, 20);
                if (VisualRankKindHelper.IsSpecialVisualRankKind(value.Key))
                {
                    size = new Size(40, 40);
                }
                foreach (string ss in value.Value)
                {
                    IconVisual icon = new IconVisual(this, new Rect(new Point(ContentRect.X - 1, ContentRect.Y - 2), size), value.Key, ss);
                    IconVisualBox.Add(icon);
                    this.Children.Add(icon);
                }

            }
            // After rebuilding, the node is resized, the map re-renders around it and the node is
            // saved, so each undo and redo of an icon change also saves.
            CalculateNodeSizeByEditorSize(this.TextEditor.Size);
            Map.RenderWithFocusNode(this);
            SaveData();
        }

        public void RemoveIconVisual_UnDo(IconVisualKindEnum iconVisualKind, string iconName)
        {
            OnIconSelectedChanged(iconVisualKind, iconName);
        }

        private void SetMarkRank(IconVisualKindEnum IconVisualKind, string IconVisualName)
        {
        }

        public void SetRank(IconVisualKindEnum rank, string name)
        {
        }

        /// <summary>
        /// Applies a skin to this node and then to its whole subtree, bracket nodes included,
        /// inside one data transaction. With SkinChangeMode.UseSkin any custom styling on the node
        /// is cleared first, and custom widths are carried over to the new layout. In color mode
        /// the root numbers its children 0, 1, 2 and so on, while any other node passes its own
        /// number to its children, so a branch shares its main node's color index.
        /// </summary>
        public override void SetSkinInfo(SkinInfo skinInfo, PageLayoutType oldPageLayoutType, PageLayoutType newPageLayoutType, SkinChangeMode skinChange)
        {
            this.Skin = skinInfo;
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (skinChange == SkinChangeMode.UseSkin && HasCustomSkinInfo())
                {
                    ClearCustomSkinInfo();
                }

                UpdateCustomWidth(oldPageLayoutType, newPageLayoutType);


                if (skinInfo.isColorMode && ChildNodes.Count > 0)
                {
                    if (IsRootNode())
                    {
                        for (int i = 0; i < ChildNodes.Count; i++)
                        {
                            ChildNodes[i].MainNodeColorNumber = i;
                        }
                    }
                    else
                    {
                        foreach (MindBaseNode nodes in ChildNodes)
                        {
                            nodes.MainNodeColorNumber = this.MainNodeColorNumber;
                        }
                    }

                }
                // Colors are resolved after the numbering above, since configColorInfo reads
                // MainNodeColorNumber; the children recurse afterwards with their numbers already
                // assigned.
                configColorInfo(skinChange);
                foreach (var node in this.ChildNodes)
                {
                    node.SetSkinInfo(skinInfo, oldPageLayoutType, newPageLayoutType, skinChange);
                }

                // Bracket nodes are not among ChildNodes, so each bracket's node receives the skin
                // here.
                if (this.Brackets?.Any() == true)
                {
                    foreach (MindBracket bracket in this.Brackets)
                    {
                        bracket.BracketNode.SetSkinInfo(skinInfo, oldPageLayoutType, newPageLayoutType, skinChange);
                    }
                }
            });
        }

        /// <summary>
        /// 根据更新皮肤时，根据旧皮肤类型和新皮肤类型更新自定义宽度
        /// </summary>
        private void UpdateCustomWidth(PageLayoutType oldPageLayoutType, PageLayoutType newPageLayoutType)
        {
            // Carries a custom width over when the layout type changes. Nothing happens when no
            // custom widths exist, when the layout is unchanged or when the new layout already has
            // its own width; otherwise a positive width stored for the old layout is saved for the
            // new one. For example ClassicalLayout 300 with no HoriLayout entry adds HoriLayout
            // 300.
            if (NodeModel.CustomWidth == null || NodeModel.CustomWidth.Keys.Count == 0)
            {
                return;
            }
            //皮肤类型发生了变化
            if (oldPageLayoutType != newPageLayoutType)
            {
                //之前新的自定义宽度是否存在，存在则不处理
                string oldLayoutName = GetLayoutName(oldPageLayoutType);
                string newLayoutName = GetLayoutName(newPageLayoutType);
                int oldLayoutWidth;
                // TryGetValue leaves 0 when the key is missing, so an absent entry and a stored 0
                // are treated alike.
                NodeModel.CustomWidth.TryGetValue(oldLayoutName, out oldLayoutWidth);
                int newLayoutWidth;
                NodeModel.CustomWidth.TryGetValue(newLayoutName, out newLayoutWidth);
                if (newLayoutWidth > 0)
                {
                    return;
                }

                //之前的有自定义宽度，则使用该宽度作为新的自定义宽度
                if (oldLayoutWidth > 0)
                {
                    // The width is added under the new layout name and saved through a
                    // NodeRepository for the map's database type.
                    NodeRepository nodeRepository = new NodeRepository(this.Map.DatabaseType);
                    nodeRepository.AddCustomWidth(newLayoutName, oldLayoutWidth, NodeModel);
                    nodeRepository.SaveToDatabase(this.NodeModel);
                }
            }
        }

        /// <summary>
        /// Reports whether any per-node styling differs from the skin, checking base styling first,
        /// then font name, style index, font size against the layout default, text color,
        /// alignment, back and border colors and border type; ClearCustomSkinInfo resets the same
        /// items.
        /// </summary>
        public override bool HasCustomSkinInfo()
        {
            if (base.HasCustomSkinInfo()) { return true; }
            if (!string.IsNullOrEmpty(NodeModel.FontName)) { return true; }
            if (NodeModel.FontStyle != 0) { return true; }
            if (NodeModel.IsCustomFontSize(GetDefaultFontSize(NodeModel))) { return true; }
            if (!string.IsNullOrEmpty(NodeModel.TextColor)) { return true; }
            if (NodeModel.IsCustomAlignment()) { return true; }
            if (!string.IsNullOrEmpty(NodeModel.BackColor)) { return true; }
            if (!string.IsNullOrEmpty(NodeModel.BorderColor)) { return true; }
            if (NodeModel.BorderType != MMBorderType.None) { return true; }
            return false;
        }

        /// <summary>
        /// Resets each customized item through its undoable setter with needSaveData false, grouped
        /// between two undo entries that call SaveData: this first one saves on its undo side and
        /// the closing one on its do side, so persistence comes from these bracketing entries
        /// rather than from each setter.
        /// </summary>
        public override void ClearCustomSkinInfo()
        {
            if (Map.MapModel.UndoMG != null)
            {
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                    () =>
                    {
                    },
                    () =>
                    {
                        SaveData();
                    });
            }
            base.ClearCustomSkinInfo();
            if (!string.IsNullOrEmpty(NodeModel.FontName) || NodeModel.FontStyle != 0)
            {
                // Passing null with style 0 sends SetFont down its default-family path, which
                // clears FontName and FontStyle in the model.
                SetFontWithUndo(null, 0, false, true, true);
            }

            if (NodeModel.IsCustomFontSize(GetDefaultFontSize(NodeModel)))
            {
                // A size of 0 is below 8, so SetFontSize stores 0 and uses the layout default.
                SetFontSizeWithUndo(0, false, true, true);
            }

            if (!string.IsNullOrEmpty(NodeModel.TextColor))
            {
                SetTextColorWithUndo(null, false, true, true);
            }

            if (NodeModel.IsCustomAlignment())
            {
                // Justify has no case in SetAlignment and falls to its default branch, which
                // stores MMTextAlignment.Default, so the default alignment for the node type
                // applies again on load.
                SetAlignmentWithUndo(TextAlignment.Justify, false);
            }

            if (!string.IsNullOrEmpty(NodeModel.BackColor))
            {
                SetBackColorWithUndo(null, false, true, true);
            }

            if (!string.IsNullOrEmpty(NodeModel.BorderColor))
            {
                SetBorderColorWithUndo(null, false, true, true);
            }

            if (NodeModel.BorderType != MMBorderType.None)
            {
                SetBorderTypeWithUndo(MMBorderType.None, false, true, true);
            }

            if (Map.MapModel.UndoMG != null)
            {
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                    () =>
                    {
                        SaveData();
                    },
                    () =>
                    {
                    });
            }
        }
        /// <summary>
        /// Resolves border, back and text brushes. A non-empty color string on the model wins; an
        /// empty one takes the skin color for the node's level, and a string that fails to parse
        /// also takes the skin color. The two Ignore flags become false only in the empty-string
        /// branch, and only a false flag lets color mode below replace the back or border color.
        /// Any other failure sets black border and text on white.
        /// </summary>
        internal void configColorInfo(SkinChangeMode skinChange = SkinChangeMode.UseSkin)
        {
            try
            {
                bool backColorIgnore = true;
                bool borderColorIgnore = true;

                string borderColor = NodeModel.BorderColor;
                // GetNodeType gives the level used by the Skin*Color lookups; a flowchart's
                // level-1 node is styled as level 2.
                int nodelevel = GetNodeType();
                if ((nodelevel == 1) && (NodeModel.MapModel.ItemType == MMItemType.Flowchart))
                {
                    nodelevel = 2;
                }

                try
                {
                    if (!string.IsNullOrEmpty(borderColor))
                    {
                        BorderColor = InfrastructureUtils.BrushFromRgbaStr(borderColor);
                    }
                    else
                    {
                        BorderColor = new SolidColorBrush(SkinBorderColor(nodelevel));
                        borderColorIgnore = false;
                    }

                }
                catch (Exception)
                {
                    BorderColor = new SolidColorBrush(SkinBorderColor(nodelevel));
                }


                string backColor = NodeModel.BackColor;
                try
                {
                    if (!string.IsNullOrEmpty(backColor))
                    {
                        BackColor = InfrastructureUtils.BrushFromRgbaStr(backColor);
                    }
                    else
                    {
                        BackColor = new SolidColorBrush(SkinBackColor(nodelevel));
                        backColorIgnore = false;
                    }

                }
                catch (Exception)
                {
                    BackColor = new SolidColorBrush(SkinBackColor(nodelevel));
                }

                string textColor = NodeModel.TextColor;
                try
                {
                    if (!string.IsNullOrEmpty(textColor))
                    {
                        TextColor = InfrastructureUtils.BrushFromRgbaStr(textColor);
                    }
                    else
                    {
                        TextColor = new SolidColorBrush(SkinTextColor(nodelevel));
                    }

                }
                catch (Exception)
                {
                    TextColor = new SolidColorBrush(SkinTextColor(nodelevel));
                }

                // Color mode applies to non-Label nodes when the skin has a color group. The group
                // index wraps: MainNodeColorNumber 7 with 5 colors picks entry 2.
                if (Skin.isColorMode && NodeModel.NodeType != MMNodeType.Label && Skin.ColorGroup.Count > 0)
                {
                    SolidColorBrush res = new SolidColorBrush(Skin.ColorGroup[this.MainNodeColorNumber % Skin.ColorGroup.Count]);
                    if (IsRootNode() == false)
                    {
                        if (res != null)
                        {
                            if (backColorIgnore == false)
                            {
                                // In left and right layouts only NormalTopic nodes get the group
                                // color and other types go transparent; in other layouts the fill
                                // is transparent when the skin asks for transparent backs and the
                                // group color otherwise, while the border there takes the group
                                // color.
                                if (NodeModel.MapModel.LayoutType == PageLayoutType.LeftLayout || NodeModel.MapModel.LayoutType == PageLayoutType.RightLayout)
                                {
                                    this.BackColor = (NodeModel.NodeType == MMNodeType.NormalTopic) ? res : new SolidColorBrush(Colors.Transparent);
                                }
                                else
                                {
                                    this.BackColor = Skin.isTransparentBack ? new SolidColorBrush(Colors.Transparent) : res;
                                }
                            }

                            if (borderColorIgnore == false)
                            {
                                if (NodeModel.MapModel.LayoutType == PageLayoutType.LeftLayout || NodeModel.MapModel.LayoutType == PageLayoutType.RightLayout)
                                {
                                    this.BorderColor = (NodeModel.NodeType == MMNodeType.NormalTopic) ? res : new SolidColorBrush(Colors.Transparent);
                                }
                                else
                                {
                                    this.BorderColor = res;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The root in left and right layouts falls back to the skin's root fill
                        // when its resolved back color is missing or transparent.
                        if (NodeModel.MapModel.LayoutType == PageLayoutType.LeftLayout || NodeModel.MapModel.LayoutType == PageLayoutType.RightLayout)
                        {
                            if (((this.BackColor == null) || (this.BackColor.Color.Equals(Brushes.Transparent.Color))))
                            {
                                this.BackColor = new SolidColorBrush(Skin.rootNodeBackColor);
                            }
                        }
                    }

                    // When a skin is applied with UseSkin in left and right layouts, the back
                    // color is set by node type here regardless of the flags above, replacing even
                    // a color read from the model; other node types keep what they have.
                    if (skinChange == SkinChangeMode.UseSkin)
                    {
                        if (NodeModel.MapModel.LayoutType == PageLayoutType.LeftLayout || NodeModel.MapModel.LayoutType == PageLayoutType.RightLayout)
                        {
                            switch (NodeModel.NodeType)
                            {
                                case MMNodeType.Root:
                                    this.BackColor = new SolidColorBrush(Skin.rootNodeBackColor);
                                    break;
                                case MMNodeType.NormalTopic:
                                    this.BackColor = res;
                                    break;
                                case MMNodeType.LabelTopic:
                                    this.BackColor = new SolidColorBrush(Colors.Transparent);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any unexpected failure leaves the node with black border and text on a white
                // fill, and the error is logged.
                this.BorderColor = new SolidColorBrush(Colors.Black);
                this.TextColor = new SolidColorBrush(Colors.Black);
                this.BackColor = new SolidColorBrush(Colors.White);
                Logger.LogException("加载颜色数据错误！", ex);
            }
        }

        /// <summary>
        /// Recolors each MindNormalNode below normalNode depth first, each after its own
        /// descendants; normalNode itself is not recolored, and children of other node classes are
        /// skipped together with their subtrees.
        /// </summary>
        public void ReloadNode(MindNormalNode normalNode)
        {
            if (normalNode.ChildNodes.Count > 0)
            {
                MindNormalNode mindNode = null;
                foreach (MindBaseNode node in normalNode.ChildNodes)
                {
                    mindNode = node as MindNormalNode;
                    if (mindNode != null)
                    {
                        ReloadNode(mindNode);
                        mindNode.configColorInfo();
                    }
                }
            }
        }

        /// <summary>
        /// The parameterless overloads apply the same flowchart level mapping as configColorInfo
        /// before looking up the skin color.
        /// </summary>
        private Color SkinTextColor()
        {
            int level = GetNodeType();
            if ((level == 1) && (NodeModel.MapModel.ItemType == MMItemType.Flowchart))
            {
                level = 2;
            }

            return SkinTextColor(level);
        }

        /// <summary>
        /// Maps a level to the skin's text color: 0 root, 1 main, 2 normal, 3 label, 4 bracket,
        /// anything else normal. Without a skin the text is black, and the back and border lookups
        /// below return transparent and gray.
        /// </summary>
        private Color SkinTextColor(int level)
        {
            if (Skin == null)
            {
                return Colors.Black;
            }
            switch (level)
            {
                case 0:
                    return this.Skin.rootNodeTextColor;
                case 1:
                    return this.Skin.mainNodeTextColor;
                case 2:
                    return this.Skin.normalNodeTextColor;
                case 3:
                    return this.Skin.labelNodeTextColor;
                case 4:
                    return this.Skin.bracketNodeTextColor;
                default:
                    return this.Skin.normalNodeTextColor;
            }
        }

        private Color SkinBackColor()
        {
            int level = GetNodeType();
            if ((level == 1) && (NodeModel.MapModel.ItemType == MMItemType.Flowchart))
            {
                level = 2;
            }

            return SkinBackColor(level);
        }

        protected Color SkinBackColor(int level)
        {
            if (Skin == null)
            {
                return Colors.Transparent;
            }
            switch (level)
            {
                case 0:
                    return this.Skin.rootNodeBackColor;
                case 1:
                    return this.Skin.mainNodeBackColor;
                case 2:
                    return this.Skin.normalNodeBackColor;
                case 3:
                    return this.Skin.labelNodeBackColor;
                case 4:
                    return this.Skin.bracketNodeBackColor;
                default:
                    return this.Skin.normalNodeBackColor;
            }
        }

        private Color SkinBorderColor()
        {
            int level = GetNodeType();
            if ((level == 1) && (NodeModel.MapModel.ItemType == MMItemType.Flowchart))
            {
                level = 2;
            }

            return SkinBorderColor(level);
        }

        private Color SkinBorderColor(int level)
        {
            if (Skin == null)
            {
                return Colors.Gray;
            }
            switch (level)
            {
                case 0:
                    return this.Skin.rootNodeBorderColor;
                case 1:
                    return this.Skin.mainNodeBorderColor;
                case 2:
                    return this.Skin.normalNodeBorderColor;
                case 3:
                    return this.Skin.labelNodeBorderColor;
                case 4:
                    return this.Skin.bracketNodeBorderColor;
                default:
                    return this.Skin.normalNodeBorderColor;
            }
        }

        /// <summary>
        /// Only _text is changed; the editor receives the normalized text in loadContent, and the
        /// model keeps the original separators until Text is set.
        /// </summary>
        private void FormatText()
        {
            if (!string.IsNullOrEmpty(this._text))
            {
                foreach (char trimChar in breakLineCharCollection)
                {
                    this._text = this._text.Replace(trimChar, '\n');
                }
            }
        }


        #endregion

        #region 调整大小
        /// <summary>
        /// Drag-resize state set by StartResize and read by OnResize and EndResize: the side being
        /// dragged, the pointer start, the starting location and content width, and currentWidth,
        /// the text width last applied.
        /// </summary>
        private bool rightResizing = false;
        private Point startResizingPoint;
        double _x;
        double _y;
        double _width;
        double currentWidth;

        /// <summary>
        /// Starts a drag resize on the right edge when isRight is true, otherwise on the left. The
        /// pre-change model is registered in the file-modify pool and the starting location and
        /// content width without margins are recorded, so each OnResize works from these fixed
        /// values rather than accumulating deltas.
        /// </summary>
        public void StartResize(Point point, bool isRight)
        {
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });

            currentWidth = GetMinNodeWidth();
            rightResizing = isRight;
            startResizingPoint = new Point(point.X, point.Y);

            _width = ContentRect.Size.Width - margin.X * 2;
            _x = Location.X;
            _y = Location.Y;

            // The node is removed from and re-added to the map's node layer at the start of the
            // drag.
            Map.RemoveNodeFromNodeLayer(this);
            Map.AddNodeToNodeLayer(this, false);
        }

        /// <summary>
        /// Applies the drag so far, measured from the start point. Only the horizontal move counts;
        /// a left-edge drag shrinks the width and moves x by the same amount, so the right edge
        /// stays put. For example _x 100, width 200 and a move of -30 on the left give width 230
        /// and x 70.
        /// </summary>
        public void OnResize(Point point)
        {
            double moveValue = point.X - startResizingPoint.X;

            double x = _x;
            double width = _width;
            if (!rightResizing)
            {
                width -= moveValue;
                x += moveValue;
            }
            else
            {
                width += moveValue;
            }



            // Widths below _minWidth plus both margins or above _MaxNodeWidth are ignored for this
            // event and the previous layout stays; only growing past the maximum shows the
            // WidthLimit message.
            if (width < _minWidth + margin.X * 2 || width > _MaxNodeWidth)
            {
                if (moveValue > 0 && width > _MaxNodeWidth)
                {
                    MMMessageBox.Show(LanguageHelper.GetValue("WidthLimit"), 1500);
                }
                return;
            }



            if (!rightResizing)
            {
                // In free layout the left-edge move becomes a relative drag offset, with rightward
                // counted as positive; otherwise the default position's x is set directly.
                if (Map.MapModel.isFreelayout)
                {
                    Point preRelative = new Point(x - _x, 0);//向右移动为正
                    UpdateRelativePositionWithDrag(preRelative, new Point(_x, _y), needSaveData: false, ignoreDistance: 10);
                }
                else
                {
                    DefaultPosition = new Point(x, DefaultPosition.Y);
                }
            }

            // Text is laid out narrower than the shape for inscribed shapes: an ellipse divides by
            // the square root of 2 and a rhombus by 2, so a 230-wide ellipse lays text out at 162
            // and a rhombus at 115.
            double newWidth = width;
            double zoomOut = Math.Sqrt(2);
            if (NodeModel.BorderType == MMBorderType.Ellipse)
            {
                newWidth = width / zoomOut;
            }
            else if (NodeModel.BorderType == MMBorderType.Rhombus)
            {
                newWidth = width / 2.0;
            }

            // The same value is passed as layout width and as floor, so the content is laid out at
            // that width and kept at least that wide.
            configContentText((int)newWidth, (int)newWidth);


            // For a left-edge drag the content rectangle is shifted left by the difference between
            // its new width and the drag width, keeping its right edge fixed.
            if (!rightResizing)
            {
                double diff = ContentRect.Width - width;
                this.ContentRect = new Rect(ContentRect.X - diff, ContentRect.Y, ContentRect.Width, ContentRect.Height);
            }



            // currentWidth keeps the text width, not the shape width, and EndResize stores this
            // value.
            currentWidth = (int)newWidth;
            Render();
            // A usage record is sent through SelfBuiltWarehouseDataUpload for every accepted
            // resize event, labeled by whether the node is a Label node.
            if (this.NodeModel.NodeType == MMNodeType.Label)
            {
                SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("调整大小", "标注节点", "鼠标左键拖动");
            }
            else
            {
                SelfBuiltWarehouseDataUpload.NodeOperationDataUpload("调整大小", "普通节点", "鼠标左键拖动");
            }
        }



        public void EndResize()
        {
            //得到当前页面的最小宽度值
            int minWidth = GetMinNodeWidth();


            // When the final width differs from the layout's minimum width it is stored as a
            // custom width under the current layout name, saved, and the content re-laid out at
            // that width; a drag ending exactly at the minimum stores nothing. File-backed maps
            // are then checked for file changes.
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (minWidth != currentWidth)
                {
                    NodeRepository node = new NodeRepository(Map.DatabaseType);
                    string layoutName = GetLayoutName();
                    node.AddCustomWidth(layoutName, (int)(currentWidth), NodeModel);
                    node.SaveToDatabase(this.NodeModel);
                    configContentText((int)currentWidth);
                    Map.RenderWithFocusNode(this);
                }
                if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                {
                    FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                }
            });
        }
        #endregion

        #region  Hover评论 
        /// <summary>
        /// Shows the comment popup at the comment icon's position, converted by fun and offset 20
        /// right and 10 down, while mapP is over the icon, and closes it otherwise; with no comment
        /// icon the popup is left as it is.
        /// </summary>
        internal void HoverCommentIcon(Point mapP, Func<Point, Point> fun)
        {
            if ((this.CommentVisual != null) && this.CommentVisual.IsAbove(mapP))
            {
                Point point = fun(this.CommentVisual.Position);
                CommentPop.Instance.Show(new Point(point.X + 20.0, point.Y + 10.0), this.NodeModel.comment);
            }
            else if ((this.CommentVisual != null) && !this.CommentVisual.IsAbove(mapP))
            {
                CommentPop.Instance.IsOpen = false;
            }
        }

        public void PopupClose()
        {
            CommentPop.Instance.IsOpen = false;
        }

        /// <summary>
        /// Returns the first mark icon whose frame contains pt, or null when none does; overlapping
        /// icons resolve to the earlier one in the list.
        /// </summary>
        internal VisualIcon GetMarkIconAtPoint(Point pt)
        {
            foreach (VisualIcon icon in this.MarkIcons)
            {
                if (icon.Frame.Contains(pt))
                {
                    return icon;
                }
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Default width when no custom width is stored: 400 for left, right and horizontal tree
        /// layouts, 150 for the rest.
        /// </summary>
        private int GetDefaultNodeMaxWidth()
        {
            if (((this.NodeModel != null) && (NodeModel.MapModel.LayoutType == PageLayoutType.LeftLayout)) || ((this.NodeModel != null) && (NodeModel.MapModel.LayoutType == PageLayoutType.RightLayout)) || ((this.NodeModel != null) && (NodeModel.MapModel.LayoutType == PageLayoutType.TreeHoriLayout)))
            {
                return 400;
            }
            else
            {
                return 150;
            }
        }

        /// <summary>
        /// Width used to lay out text: the custom width stored under the current layout name, or
        /// the layout default, clamped between _minWidth plus both margins and _MaxNodeWidth. A
        /// TreeHoriLayout node with no custom entry gets 400, and a stored 1200 is cut to 1000.
        /// </summary>
        public int GetMinNodeWidth()
        {
            int result = 0;
            string layoutName = GetLayoutName();
            if (NodeModel.CustomWidth.Keys.Contains(layoutName))
            {
                result = NodeModel.CustomWidth[layoutName];
            }
            else   //如果自定义字典中没有这上面的项目,就查找当前布局结构所对应的会默认宽度
            {
                result = GetDefaultNodeMaxWidth();
            }
            result = (int)Math.Max(result, _minWidth + margin.X * 2);
            result = (int)Math.Min(result, _MaxNodeWidth);
            return result;
        }
        /// <summary>
        /// The event area covers the node and, when a formula button exists, extends up to it: a
        /// node at y 100 with height 40 and a button at y 80 gives a rectangle from y 80 that is 60
        /// high, keeping the node's width.
        /// </summary>
        public Rect GetEventArea()
        {
            if (FormulaBtn != null)
            {
                return new Rect(FormulaBtn.Location, new Size(Size.Width, Size.Height + Location.Y - FormulaBtn.Location.Y));
            }
            else
            {
                return new Rect(Location, Size);
            }
        }
        public Rect GetEditArea()
        {
            return TextEditor.GetEditorRect();
        }

        /// <summary>
        /// Key used in NodeModel.CustomWidth. Layout types without a case here, such as LeftLayout
        /// and RightLayout, share the VertiLayout key, so a custom width set under one of them also
        /// applies under the others.
        /// </summary>
        public string GetLayoutName()
        {
            string layoutName = "VertiLayout";

            if (NodeModel.MapModel.LayoutType == PageLayoutType.ClassicalLayout)
            {
                layoutName = "ClassicalLayout";
            }
            else if (NodeModel.MapModel.LayoutType == PageLayoutType.HorizonLayout)
            {
                layoutName = "HoriLayout";
            }
            else if (NodeModel.MapModel.LayoutType == PageLayoutType.VerticalLayout)
            {
                layoutName = "VertiLayout";
            }
            else if (NodeModel.MapModel.LayoutType == PageLayoutType.TreeHoriLayout)
            {
                layoutName = "TreeHoriLayout";
            }

            return layoutName;
        }

        /// <summary>
        /// Same mapping as GetLayoutName for a given layout type, used when carrying widths between
        /// layouts.
        /// </summary>
        public string GetLayoutName(PageLayoutType pageLayoutType)
        {
            string layoutName = "VertiLayout";

            if (pageLayoutType == PageLayoutType.ClassicalLayout)
            {
                layoutName = "ClassicalLayout";
            }
            else if (pageLayoutType == PageLayoutType.HorizonLayout)
            {
                layoutName = "HoriLayout";
            }
            else if (pageLayoutType == PageLayoutType.VerticalLayout)
            {
                layoutName = "VertiLayout";
            }
            else if (pageLayoutType == PageLayoutType.TreeHoriLayout)
            {
                layoutName = "TreeHoriLayout";
            }

            return layoutName;
        }

        /// <summary>
        /// Changes only the cached _text; the model and the editor are not touched.
        /// </summary>
        public void ChangeText(string text)
        {
            this._text = text;
        }

        /// <summary>
        /// Pulls formulas, tables and plain text out of the editor and assigns them through the
        /// setters, which also write them into the model. exitEditor is passed through:
        /// SaveDataEvent passes false to keep editing, EndEdting uses the default true.
        /// </summary>
        private void ReadTextEditorContent(bool exitEditor = true)
        {
            TextEditor.GetFormulaText(out List<FormulaInfo> formulaInfos, out List<TableInfo> tableInfos, out string text, exitEditor);
            FormulaInfos = formulaInfos;
            TableInfos = tableInfos;
            Text = text;
        }

        /// <summary>
        /// Sets the node text color; null returns to the skin color and clears the model's string.
        /// Every foreground-color run in the editor is overwritten with the new color, so per-run
        /// text colors take the node color afterwards. The file-modify check runs only when
        /// rendering, saving and checking are all requested.
        /// </summary>
        private void SetTextColor(SolidColorBrush textColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true)
        {
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });
            if (textColor == null)
            {
                TextColor = new SolidColorBrush(SkinTextColor());
                NodeModel.TextColor = null;
            }
            else
            {
                TextColor = textColor;
                NodeModel.TextColor = InfrastructureUtils.BrushToRgbaStr(textColor);
            }

            var FgColorInfos = TextEditor.FgColorInfos;
            if (FgColorInfos != null)
            {
                foreach (var item in FgColorInfos)
                {
                    item.FColor = InfrastructureUtils.BrushToArgbStr(TextColor);
                }
            }


            if (needRender)
            {
                Render();
            }
            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                if (needSaveData)
                {
                    SaveData();
                }

                if (needRender & needSaveData)
                {
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Writes _borderColor directly; the BorderColor setter has no side effects, so this
        /// matches using it. Null returns to the skin border color for the node's level and clears
        /// the model's string.
        /// </summary>
        private void SetBorderColor(SolidColorBrush borderColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true)
        {
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });
            if (borderColor == null)
            {
                _borderColor = new SolidColorBrush(SkinBorderColor());
                NodeModel.BorderColor = null;
            }
            else
            {

                _borderColor = borderColor;
                NodeModel.BorderColor = InfrastructureUtils.BrushToRgbaStr(borderColor);  
            }
            if (needRender)
            {
                Render();
            }
            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Sets the node fill. Null returns to the skin color, but in color mode the model then
        /// stores the group color, or transparent when the skin asks for transparent backs, instead
        /// of null. A non-null color on a Label node with normalNode given also colors normalNode's
        /// first attached line and its border to match.
        /// </summary>
        private void SetBackColor(SolidColorBrush backColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true, MindNormalNode normalNode = null)
        {
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });

            if (backColor == null)
            {
                BackColor = new SolidColorBrush(SkinBackColor());
                NodeModel.BackColor = null;
                if (Skin.isColorMode && Skin.ColorGroup.Count > 0)
                {
                    // The index wraps: MainNodeColorNumber 6 with 4 colors uses entry 2.
                    Color skinNodeColor = Skin.isTransparentBack ? System.Windows.Media.Colors.Transparent : Skin.ColorGroup[NodeModel.MainNodeColorNumber % Skin.ColorGroup.Count];
                    NodeModel.BackColor = InfrastructureUtils.ColorRgbaToString(skinNodeColor);
                }

            }
            else
            {
                BackColor = backColor;
                NodeModel.BackColor = InfrastructureUtils.BrushToRgbaStr(backColor);
                if (NodeModel.NodeType == MMNodeType.Label)
                {
                    if (normalNode != null)
                    {
                        // AttachLines[0] is read without a count check, so normalNode needs at
                        // least one attached line when this branch runs.
                        normalNode.SetLineColor(normalNode.AttachLines[0], NodeModel.BackColor, true);
                        normalNode.SetBorderColor(backColor, true);
                    }
                }
            }

            if (needRender)
            {
                Render();
            }

            if (needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Sets the node typeface and its text drawer, returning at once when the typeface equals
        /// the current one. A null typeface or the default drawer's typeface selects the default
        /// family and clears FontName in the model; any other typeface is stored by family name
        /// with a style index derived from its weight and style.
        /// </summary>
        private void SetFont(Typeface font, int fontStyleIndex, bool needRefreshMap, bool needSaveData = true, bool needCheckModifyState = true)
        {
            if (FontUtil.TypeFaceEquals(font, Font))
            {
                return;
            }
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });

            bool saveAble = false;


            NodeRender render = NodeRender.GetInstance();
            GlyphRunTextDrawer textDrawer = null;
            // With a non-zero style index a new typeface is built from the default family and no
            // drawer is chosen yet, so one is created below; with index 0 the default drawer
            // itself is used.
            if (font == null || (FontUtil.TypeFaceEquals(render.DefaultDrawer.Typeface, font)))
            {
                if (fontStyleIndex != 0)
                {
                    Font = FontUtil.CreateTypeface(render.DefaultDrawer.FontName, fontStyleIndex);
                    font = Font;
                }
                else
                {
                    textDrawer = render.DefaultDrawer;
                    Font = textDrawer.Typeface;
                }

                if (this.NodeModel.FontStyle != fontStyleIndex)
                {
                    this.NodeModel.FontStyle = fontStyleIndex;
                    saveAble = true;
                }

                if (!string.IsNullOrEmpty(this.NodeModel.FontName))
                {
                    this.NodeModel.FontName = "";
                    saveAble = true;
                }
            }
            else
            {
                Font = font;

                // The style index is recomputed from the typeface, replacing the argument: bold
                // adds 2 and italic or oblique adds 1, so bold italic is 3 and regular is 0.
                int fontStyle = 0;
                if (font.Weight == FontWeights.Bold)
                {
                    fontStyle += 2;
                }
                if ((font.Style == FontStyles.Italic) || (font.Style == FontStyles.Oblique))
                {
                    fontStyle += 1;
                }

                fontStyleIndex = fontStyle;
                // A cache miss leaves textDrawer null and falls through to creation below, and
                // failed creation uses the default drawer.
                textDrawer = render.FindTextDrawer(font);
                NodeModel.FontName = font.FontFamily.Source;
                this.NodeModel.FontStyle = fontStyleIndex;
                saveAble = true;
            }
            if (textDrawer == null)
            {
                double lineGap = FontUtil.DefaultLineGap;

                textDrawer = GlyphRunTextDrawer.Create(font, fontStyleIndex, lineGap);
                if (textDrawer != null)
                {
                    render.AddTextDrawer(textDrawer);
                }
                else
                {
                    textDrawer = render.DefaultDrawer;
                }
            }

            // Every text-attribute run gets the node's font name, so per-run fonts are replaced;
            // then the editor switches drawer and the content is re-measured at the layout's
            // minimum width.
            SetEditorFontName(NodeModel.FontName);
            TextEditor.SetTextDrawer(textDrawer);
            configContentText(GetMinNodeWidth());
            if (needRefreshMap)
            {
                Map.RenderWithFocusNode(this);
            }

            // saveAble stays false only when the default-family path changed neither the style
            // index nor the font name, and then nothing is saved.
            if (saveAble & needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        private void SetEditorFontName(string fontName)
        {
            var textAttributeInfos = TextEditor.TextAttributeInfos;
            if (textAttributeInfos == null) return;
            foreach (var item in textAttributeInfos)
            {
                item.FName = fontName;
            }
        }

        /// <summary>
        /// Changes the node shape and returns at once when the type is unchanged; the content is
        /// re-measured at the layout's minimum width and the map re-rendered around the node.
        /// </summary>
        private void SetBorderType(MMBorderType borderType, bool needSaveData = true, bool needRefreshMap = true, bool needCheckModifyState = true)
        {
            if (this.NodeModel.BorderType == borderType)
            {
                return;
            }
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });
            bool saveAble = true;

            NodeRender render = NodeRender.GetInstance();
            this.NodeModel.BorderType = borderType;
            configContentText(GetMinNodeWidth());
            if (needRefreshMap)
            {
                Map.RenderWithFocusNode(this);
            }

            if (saveAble & needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Sets the node font size. The model stores 0 for the layout default: a size equal to the
        /// default or below 8 stores 0, and below 8 also replaces the size with the default. Other
        /// sizes are stored truncated, so 12.5 is stored as 12 while the node draws at 12.5 until
        /// reloaded. Every editor text run takes the new size.
        /// </summary>
        public void SetFontSize(double fontSize, bool needRefreshMap, bool needSaveData = true, bool needCheckModifyState = true)
        {
            // An unchanged size returns before anything is rendered or saved.
            if (this.FontSize == fontSize)
            {
                return;
            }
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });

            bool saveAble = false;

            NodeRender render = NodeRender.GetInstance();

            if (fontSize == GetDefaultFontSize(NodeModel))
            {
                this.NodeModel.FontSize = 0;
                saveAble = true;
            }
            else if (fontSize < 8)
            {
                this.NodeModel.FontSize = 0;
                fontSize = GetDefaultFontSize(NodeModel);
                saveAble = true;
            }
            else
            {
                this.NodeModel.FontSize = (int)fontSize;
                saveAble = true;
            }

            FontSize = fontSize;
            SetEditorFontSize(fontSize);
            configContentText(GetMinNodeWidth());
            if (needRefreshMap)
            {
                Map.RenderWithFocusNode(this);
            }
            if (saveAble & needSaveData)
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        private void SetEditorFontSize(double fontSize)
        {
            var textAttributeInfos = TextEditor.TextAttributeInfos;
            if (textAttributeInfos != null)
            {
                foreach (var item in textAttributeInfos)
                {
                    item.FSize = fontSize;
                }
            }
        }

        /// <summary>
        /// Applies alignment only when it differs from the current one, and then saves. Left, Right
        /// and Center map to their model values; any other value, such as Justify, stores
        /// MMTextAlignment.Default while _textAlignment keeps the passed value.
        /// </summary>
        private void SetAlignment(TextAlignment alignment, bool needCheckModifyState = true)
        {
            if (this._textAlignment != alignment)
            {
                var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
                FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });
                this._textAlignment = alignment;
                switch (alignment)
                {
                    case TextAlignment.Left:
                        this.NodeModel.Alignment = MMTextAlignment.AlignLeft;
                        break;
                    case TextAlignment.Right:
                        this.NodeModel.Alignment = MMTextAlignment.AlignRight;
                        break;
                    case TextAlignment.Center:
                        this.NodeModel.Alignment = MMTextAlignment.AlignCenter;
                        break;
                    default:
                        this.NodeModel.Alignment = MMTextAlignment.Default;
                        break;
                }
                if (TextEditor != null)
                {
                    TextEditor.Alignment = _textAlignment;
                }
                configContentText(GetMinNodeWidth());
                Render();
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();

                    if (needCheckModifyState)
                    {
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The WithUndo wrappers capture the current model value, then register a do action
        /// applying the new value and an undo action applying the captured one. Without an undo
        /// manager they change nothing.
        /// </summary>
        public void SetBackColorWithUndo(SolidColorBrush backColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true, MindNormalNode normalNode = null)
        {
            if (Map.MapModel.UndoMG != null)
            {
                // The undo color is parsed from the model's stored string, not taken from the
                // drawn BackColor brush.
                SolidColorBrush undoColor = InfrastructureUtils.BrushFromRgbaStr(this.NodeModel.BackColor);

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetBackColor(backColor, needSaveData, needRender, needCheckModifyState, normalNode);
                  },
                  () =>
                  {
                      SetBackColor(undoColor, needSaveData, needRender, needCheckModifyState, normalNode);
                  });
            }
        }

        public void SetTextColorWithUndo(SolidColorBrush textColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                SolidColorBrush undoColor = InfrastructureUtils.BrushFromRgbaStr(this.NodeModel.TextColor);

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetTextColor(textColor, needSaveData, needRender, needCheckModifyState);
                  },
                  () =>
                  {
                      SetTextColor(undoColor, needSaveData, needRender, needCheckModifyState);
                  });
            }
        }

        public void SetBorderColorWithUndo(SolidColorBrush borderColor, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                SolidColorBrush undoColor = InfrastructureUtils.BrushFromRgbaStr(this.NodeModel.BorderColor);

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetBorderColor(borderColor, needSaveData, needRender, needCheckModifyState);
                  },
                  () =>
                  {
                      SetBorderColor(undoColor, needSaveData, needRender, needCheckModifyState);
                  });
            }
        }

        public void SetBorderTypeWithUndo(MMBorderType borderType, bool needSaveData = true, bool needRender = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                MMBorderType undoType = this.NodeModel.BorderType;

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetBorderType(borderType, needSaveData, needRender, needCheckModifyState);
                  },
                  () =>
                  {
                      SetBorderType(undoType, needSaveData, needRender, needCheckModifyState);
                  });
            }
        }

        public void SetFontWithUndo(System.Windows.Media.Typeface font, int fontStyleIndex, bool needRefreshMap, bool needSaveData = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                // LoadTypeFace returns null when no font name is stored, so undo then goes through
                // SetFont's default-family path with the captured style index.
                Typeface undoFont = LoadTypeFace(this.NodeModel);
                int undoFontStyleIndex = this.NodeModel.FontStyle;

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetFont(font, fontStyleIndex, needRefreshMap, needSaveData, needCheckModifyState);
                  },
                  () =>
                  {
                      SetFont(undoFont, undoFontStyleIndex, needRefreshMap, needSaveData, needCheckModifyState);
                  });
            }
        }

        public void SetFontSizeWithUndo(double fontSize, bool needRefreshMap, bool needSaveData = true, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                // A stored size below 8 stands for the layout default, so undo targets that
                // default and SetFontSize stores 0 again: a stored 0 with default 18 undoes to 18,
                // which is saved as 0.
                double undoFontSize = this.NodeModel.FontSize;
                if (undoFontSize < 8)
                {
                    undoFontSize = GetDefaultFontSize(NodeModel);
                }

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetFontSize(fontSize, needRefreshMap, needSaveData, needCheckModifyState);
                  },
                  () =>
                  {
                      SetFontSize(undoFontSize, needRefreshMap, needSaveData, needCheckModifyState);
                  });
            }
        }

        public void SetAlignmentWithUndo(TextAlignment alignment, bool needCheckModifyState = true)
        {
            if (Map.MapModel.UndoMG != null)
            {
                // The undo alignment comes from the model, not from _textAlignment.
                TextAlignment undoAligment = LoadTexAligment(this.NodeModel);

                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                  () =>
                  {
                      SetAlignment(alignment, needCheckModifyState);
                  },
                  () =>
                  {
                      SetAlignment(undoAligment, needCheckModifyState);
                  });
            }
        }

        /// <summary>
        /// Runs an editor action through the editor together with the map's undo manager. When
        /// needSave is true and the map has an undo manager, the action is bracketed by entries
        /// calling SaveData, the first on its undo side and the last on its do side, as in
        /// ClearCustomSkinInfo; otherwise nothing is saved here.
        /// </summary>
        public void RecordUndoForEditorInfo(Action action, bool needSave = false)
        {
            if (needSave && Map.MapModel.UndoMG != null)
            {
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                   () =>
                   {
                   },
                   () =>
                   {
                       SaveData();
                   });
            }

            TextEditor.RunUndoActionOutOfEditing(Map.MapModel.UndoMG, action);

            if (needSave && Map.MapModel.UndoMG != null)
            {
                Map.MapModel.UndoMG.RunAndRegisterUndoAction(
                    () =>
                    {
                        SaveData();
                    },
                    () =>
                    {
                    });
            }
        }

        /// <summary>
        /// Applies an attribute change to the whole content; a null attribute or
        /// AttributeChangeType.none does nothing.
        /// </summary>
        public void SetWholeAttribute(CustomAttribute attribute, AttributeChangeType changeType, bool needSave = false)
        {
            if (attribute == null || changeType == AttributeChangeType.none) return;

            RecordUndoForEditorInfo(() =>
            {
                TextEditor.UpdateWholeCustomAttributeWithoutUndo(attribute, changeType);
            }, needSave);
        }

        /// <summary>
        /// Formula-brush variant: applies the listed changes to the whole content and passes false,
        /// so no save entries are added.
        /// </summary>
        public void SetWholeAttribute_FormulaBrush(CustomAttribute customAttribute, List<AttributeChangeType> changed)
        {
            RecordUndoForEditorInfo(() =>
            {
                TextEditor.UpdateWholeCustomAttributeWithoutUndo_Formulate(customAttribute, changed);

            }, false);
        }

        /// <summary>
        /// Enters edit mode. On the map's root node formula insertion is disabled. The editor gets
        /// the map as container and the node becomes the map's CurrentEditNode; isTableInit starts
        /// editing inside a table, otherwise the whole content is selected, with isPopShow passed
        /// to SelectAll.
        /// </summary>
        public void StartEdting(bool isTableInit = false, bool isPopShow = false)
        {
            IsEditing = true;
            TextEditor.IsEdting = true;
            if (Map != null)
            {
                if (this.Map.RootNode == this) //主节点不让插入、选择公式
                    TextEditor.FormulaProgressEnable = false;
                else
                    TextEditor.FormulaProgressEnable = true;
                TextEditor.Container = Map;
                Map.CurrentEditNode = this;
                if (isTableInit)
                {
                    TextEditor.InitEditWithTable();
                }
                else
                {
                    TextEditor.SelectAll(isPopShow);
                }
                CheckCanInsertFormula();
                Map.HideNewBtn();
            }

            Map.HideNewBtn();
            Render();
        }

        public void EndEdting(bool needFocus = true)
        {
            // Leaves edit mode. The pre-change model is registered, the editor content is read
            // back with the editor exited, and the node is saved. When the node belongs to the map
            // being shown, focus returns to the map, the map name is updated from the text and the
            // map re-renders unless the parent is folded; with no map or a different MapId it is
            // only saved.
            var preNodeModel = FileModifyCheckManager.GetInstance().GetPreModifiedNodeModel(this.NodeModel);
            FileModifyCheckManager.GetInstance().UpdateNodesModifyCheckPool(NodeModel?.MapModel, new List<NodeModel>() { preNodeModel });
            //需要重新取值
            ReadTextEditorContent();
            IsEditing = false;
            TextEditor.IsEdting = false;
            if ((Map == null) || !Map.MapModel.Identifier.Equals(NodeModel.MapId))
            {
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    SaveData();
                    if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                    {
                        FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                    }
                });
            }
            else
            {
                var v = Keyboard.FocusedElement;
                // Keyboard focus moves to the map before CurrentEditNode is cleared.
                Map.Focus();
                Keyboard.Focus(Map);
                Map.CurrentEditNode = null;
                CheckCanInsertFormula();
                v = Keyboard.FocusedElement;
                DataInstanceManager.DataTransactionChangeAction(() =>
                {
                    try
                    {
                        SaveData();
                        if (this.Map != null && this.Map.DatabaseType == DatabaseType.File)
                        {
                            FileModifyCheckManager.GetInstance().CheckFileModifyState(NodeModel?.MapModel, this.Map.DatabaseType);
                        }
                        UpdateMapModelName();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                });

                // When the parent is folded, the method returns before re-rendering and before
                // closing the attribute popup.
                NodeModel parentNodeModel = NodeModel?.Parent;
                if (parentNodeModel?.IsFolded == true)
                {
                    return;
                }
                //重新绘制文档所有节点。
                if (needFocus)
                {
                    // needFocus chooses between rendering around this node and a plain map render.
                    Map.RenderWithFocusNode(this);
                }
                else
                {
                    Map.Render();
                }

                CustomizePopup.Close();
            }
        }

        /// <summary>
        /// 保存节点数据
        /// </summary>
        public override void SaveData()
        {
            // Copies the editor's run data back into the model before the base save. Links are
            // replaced as a whole and stay null when the editor has none; the text attribute,
            // background, foreground and mark-line collections are cleared and refilled, skipping
            // null entries except for mark lines. Each part has its own try block, so a conversion
            // error leaves that collection partly filled and the save goes on; a link error also
            // shows a message box on the dispatcher thread.
            NodeModel.LinkModels = null;
            if (TextEditor.LinkInfos != null)
            {
                try
                {
                    NodeModel.LinkModels = new ObservableCollection<Business.Model.Link.LinkModel>();
                    foreach (LinkInfo linkInfo in TextEditor.LinkInfos)
                    {
                        Business.Model.Link.LinkModel linkModel = Convertor.ConvertLinkInfoToLinkModel(linkInfo);
                        NodeModel.LinkModels.Add(linkModel);
                    }
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        Logger.LogException("保存链接数据失败！", ex);
                        MessageBox.Show(ex.Message);
                    }));
                }
            }


            if (NodeModel.TextAttributeModels != null)
            {
                NodeModel.TextAttributeModels.Clear();
            }

            if (TextEditor.TextAttributeInfos != null)
            {
                try
                {
                    foreach (TextAttributeInfo textAttributeInfo in TextEditor.TextAttributeInfos)
                    {
                        if (textAttributeInfo != null)
                        {
                            Business.Model.Font.TextAttributeModel textAttributeModel = Convertor.ConvertTextAttributeInfoToTextAttributeModel(textAttributeInfo);
                            NodeModel.TextAttributeModels.Add(textAttributeModel);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存文本字体相关数据时出错！", ex);
                }
            }

            if (NodeModel.BgColorModels != null)
            {
                NodeModel.BgColorModels.Clear();
            }

            if (TextEditor.BgColorInfos != null)
            {
                try
                {
                    foreach (BgColorInfo fgColorInfo in TextEditor.BgColorInfos)
                    {
                        if (fgColorInfo != null)
                        {
                            Business.Model.Font.BgColorModel fgColorModel = Convertor.ConvertBgColorInfoToBgColorModel(fgColorInfo);
                            NodeModel.BgColorModels.Add(fgColorModel);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存文本背景色数据时出错！", ex);
                }
            }

            if (NodeModel.FgColorModels != null)
            {
                NodeModel.FgColorModels.Clear();
            }

            if (TextEditor.FgColorInfos != null)
            {
                try
                {
                    foreach (FgColorInfo fgColorInfo in TextEditor.FgColorInfos)
                    {
                        if (fgColorInfo != null)
                        {
                            Business.Model.Font.FgColorModel fgColorModel = Convertor.ConvertFgColorInfoToFgColorModel(fgColorInfo);
                            NodeModel.FgColorModels.Add(fgColorModel);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存文本前景色数据时出错！", ex);
                }
            }

            if (NodeModel.MarkLineModels != null)
            {
                NodeModel.MarkLineModels.Clear();
            }

            if (TextEditor.MarkLineInfos != null)
            {
                try
                {
                    foreach (MarkLineInfo markLineInfo in TextEditor.MarkLineInfos)
                    {
                        Business.Model.Font.MarkLineModel markLineModel = Convertor.ConvertMarkLineInfoToMarkLineModel(markLineInfo);
                        NodeModel.MarkLineModels.Add(markLineModel);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存文本自定义标线数据时出错！", ex);
                }
            }

            // The base save runs last so it sees the refilled collections.
            base.SaveData();
        }

        /// <summary>
        /// Renames the map from node text. For mind maps only the root node's text is used, and
        /// empty text becomes the localized Unnamed value; for flowcharts any node may rename the
        /// map, but only while the map still has the literal name checked below, and empty text
        /// changes nothing.
        /// </summary>
        public void UpdateMapModelName()
        {
            NodeModel nodeModel = this.NodeModel;
            if (nodeModel == null || NodeModel?.MapModel == null)
            {
                return;
            }

            var mapModel = nodeModel.MapModel;
            bool isFlowchart = mapModel.ItemType == MMItemType.Flowchart;
            if (!isFlowchart && !mapModel.RootNodeId.Equals(nodeModel.Identifier))
            {
                return;
            }

            string newMapName = nodeModel.Text;
            if (isFlowchart)
            {
                if (!mapModel.Name.Equals("新建流程图"))
                {
                    newMapName = null;
                }
                if (string.IsNullOrEmpty(newMapName))
                {
                    return;
                }
            }
            else if (string.IsNullOrEmpty(newMapName))
            {
                newMapName = LanguageHelper.GetValue("Unnamed");
            }

            // Names are cut to 50 characters, and an unchanged name returns before anything is
            // saved or published.
            if (newMapName.Length > 50)
            {
                newMapName = newMapName.Substring(0, 50);
            }
            if (mapModel.Name.Equals(newMapName))
            {
                return;
            }
            mapModel.Name = newMapName;
            // The modify priority is raised to LightModify when lower and is never lowered here.
            if (mapModel.ModifyPriority < ModifyPriority.LightModify)
            {
                mapModel.ModifyPriority = ModifyPriority.LightModify;
            }
            mapModel.ModifyTime = InfrastructureUtils.GetCurrentTimeStamp();

            DataInstanceManager.DataTransactionChangeAction(() =>
            {
                MapRepository mapRepository = new MapRepository(DatabaseType.File);
                mapRepository.SaveToDatabase(mapModel);
            });

            // Listeners receive the renamed map model through MapNameChangedEvent.
            EventAggregatorRepository.GetInstance().eventAggregator.GetEvent<MapNameChangedEvent>().Publish(mapModel);
        }

        /// <summary>
        /// Inserts a formula through the editor's undo-recording path; the range is copied into a
        /// new Range, and movefor and isAssoicate are passed on unchanged.
        /// </summary>
        public void InsertLatex(string latex, int movefor, Business.Model.Basic.Range replaceRange = default, bool isAssoicate = false)
        {
            ELLEDEX.Mind.FormulaLib.Data.LatexInfo latexInfo = new ELLEDEX.Mind.FormulaLib.Data.LatexInfo(latex, new Business.Model.Basic.Range(replaceRange.Location, replaceRange.Length), movefor);
            TextEditor.InsertFormulaWithUndo(latexInfo, isAssoicate);
        }


        public void InsertStr(string str, Business.Model.Basic.Range replaceRange)
        {
            TextEditor.InsertTextWithUndo(str, new Business.Model.Basic.Range(replaceRange.Location, replaceRange.Length));
        }





        #region 渲染

        /// <summary>
        /// Selection and hover changes redraw the shape and outline with renderEditor false, so the
        /// editor is not repositioned or redrawn.
        /// </summary>
        public override void Select()
        {
            base.Select();
            Render(false);
        }

        public override void UnSelect()
        {
            base.UnSelect();
            Render(false);
        }

        public override void Hover()
        {
            base.Hover();
            Render(false);
        }

        public override void UnHover()
        {
            base.UnHover();
            Render(false);
        }


        /// <summary>
        /// Redraws the node into its own drawing; nothing happens while DisableRender is set, and
        /// the root first asks the map to redraw its background. The order is: selection or hover
        /// outline, the shape for the border type, the shadow for a parentless root, then the
        /// editor and icons when renderEditor is true, and the base render last.
        /// </summary>
        public override void Render(bool renderEditor = true)
        {
            if (DisableRender)
            {
                return;
            }
            if (IsRootNode())
            {
                this.Map.RenderBackgroundEx();
            }

            using (var dc = RenderOpen())
            {
                MaterialDrawer drawer = NodeRender.GetInstance().MaterialDrawer;

                //选中节点的处理
                if (this.Selected || this.Hovered)
                {
                    // Selected nodes get an outline one unit thinner than _hoverGap in a blue with
                    // alpha 130 of 255; hover alone uses the full _hoverGap in a lighter blue with
                    // the same alpha.
                    double borderStrokeThickness = _hoverGap;
                    Brush selectedBrush = null;
                    if (Selected)
                    {
                        borderStrokeThickness = _hoverGap - 1;
                        selectedBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(130, 100, 130, 240));
                    }
                    else
                    {
                        selectedBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(130, 68, 192, 255));
                    }
                    Rect rect = getBorderRect(borderStrokeThickness);



                    // Guideline sets make WPF snap the outline edges to device pixels.
                    dc.PushGuidelineSet(GenerateGuidelines(rect.Location, rect.Size));

                    // Brushes and pens are frozen once built, which makes them read-only and lets
                    // WPF skip change tracking for them.
                    if (selectedBrush.CanFreeze)
                    {
                        selectedBrush.Freeze();
                    }

                    Pen selectedPen = new Pen(selectedBrush, borderStrokeThickness);
                    if (selectedPen.CanFreeze)
                    {
                        selectedPen.Freeze();
                    }

                    drawer.DrawRoundedRectangle(rect, _BorderRadius, Brushes.Transparent, selectedPen, dc);

                }

                Point point = ContentRect.Location;
                Size size = ContentRect.Size;

                dc.PushGuidelineSet(GenerateGuidelines(point, size));

                Pen borderPen = new Pen(BorderColor, BorderWidth);
                if (borderPen.CanFreeze)
                {
                    borderPen.Freeze();
                }

                // Each border type picks a MaterialDrawer shape filled with the back color;
                // MMBorderType.None still draws a rounded rectangle, and unknown types draw no
                // shape.
                MMBorderType nodeBordeType = GetBorderType();
                switch (nodeBordeType)
                {
                    case MMBorderType.None:
                        {
                            drawer.DrawRoundedRectangle(ContentRect, _BorderRadius, BackColor, borderPen, dc);
                            break;
                        }
                    case MMBorderType.Ellipse:
                        {
                            drawer.DrawOval(ContentRect, _backColor, borderPen, dc);
                        }
                        break;
                    case MMBorderType.Circle:
                        {
                            drawer.DrawCircle(ContentRect, _backColor, borderPen, dc);
                        }
                        break;
                    case MMBorderType.Bone:
                        {
                            // Fishbone heads are named geometries; when the geometry for this
                            // node's head cannot be read nothing is drawn. The head is mirrored
                            // when XDirection returns -1, and its outline uses the same name plus
                            // BorderExt with the bone line width.
                            string head = FishBoneLayoutHelper.GetHead(this);
                            if (DrawUtils.ReadGeometry(null, head) != null)
                            {
                                bool xd = true;
                                if (FishBoneLayoutUtils.XDirection(this) == -1)
                                {
                                    xd = false;
                                }
                                DrawUtils.DrawGeometryInBounds(dc, head, new Point(0, 0), ContentRect, FishBoneLayoutHelper.GetColor(this), null, xd);
                                DrawUtils.DrawGeometryInBounds(dc, head + FishBoneLayoutHelper.BorderExt, new Point(0, 0), ContentRect, null, FishBoneLayoutHelper.GetBorderPen(this, FishBoneLayoutHelper.BoneLineWidth), xd);
                            }
                        }
                        break;
                    case MMBorderType.CircleRectangle:
                        {
                            drawer.DrawCircleRect(ContentRect, _backColor, borderPen, dc);
                        }
                        break;
                    case MMBorderType.Rhombus:
                        {
                            drawer.DrawDiamend(ContentRect, _backColor, borderPen, dc);
                        }
                        break;
                    case MMBorderType.Document:
                        {
                            drawer.DrawDocument(ContentRect, _backColor, borderPen, dc);
                        }
                        break;
                    default:
                        break;
                }


                // Only a parentless root node gets the shadow.
                if ((this.Map != null) && (this == this.Map.RootNode) && (ParentNode == null))
                {
                    DrawShapeShadow(dc);
                }
                dc.Close();
            }

            if (renderEditor)//renderEditor==false不用更新TextEditor
            {
                RenderEditor(null);
            }
            base.Render(true);
        }

        /// <summary>
        /// Draws the node into a caller's context. No selection outline is drawn, the editor is
        /// drawn into the context on every call, and bShapeShadow can suppress the root shadow.
        /// </summary>
        public override void RenderInContext(DrawingContext context, bool bShapeShadow = true, bool renderFoldBtn = true)
        {
            MaterialDrawer drawer = NodeRender.GetInstance().MaterialDrawer;

            Point point = ContentRect.Location;
            Size size = ContentRect.Size;

            context.PushGuidelineSet(GenerateGuidelines(point, size));
            Pen borderPen = new Pen(BorderColor, BorderWidth);
            if (borderPen.CanFreeze)
            {
                borderPen.Freeze();
            }

            MMBorderType nodeBordeType = GetBorderType();
            switch (nodeBordeType)
            {
                case MMBorderType.None:
                    drawer.DrawRoundedRectangle(ContentRect, _BorderRadius, BackColor, borderPen, context);
                    break;
                case MMBorderType.Ellipse:
                    drawer.DrawOval(ContentRect, _backColor, borderPen, context);
                    break;
                case MMBorderType.Circle:
                    drawer.DrawCircle(ContentRect, _backColor, borderPen, context);
                    break;
                case MMBorderType.Bone:
                    {
                        string head = FishBoneLayoutHelper.GetHead(this);
                        if (DrawUtils.ReadGeometry(null, head) != null)
                        {
                            bool xd = true;
                            if (FishBoneLayoutUtils.XDirection(this) == -1)
                            {
                                xd = false;
                            }
                            DrawUtils.DrawGeometryInBounds(context, head, new Point(0, 0), ContentRect, FishBoneLayoutHelper.GetColor(this), null, xd);
                            DrawUtils.DrawGeometryInBounds(context, head + FishBoneLayoutHelper.BorderExt, new Point(0, 0), ContentRect, null, FishBoneLayoutHelper.GetBorderPen(this, FishBoneLayoutHelper.BoneLineWidth), xd);
                        }
                    }
                    break;
                case MMBorderType.CircleRectangle:
                    drawer.DrawCircleRect(ContentRect, _backColor, borderPen, context);
                    break;
                case MMBorderType.Rhombus:
                    drawer.DrawDiamend(ContentRect, _backColor, borderPen, context);
                    break;
                case MMBorderType.Document:
                    drawer.DrawDocument(ContentRect, _backColor, borderPen, context);
                    break;
                default:
                    break;
            }

            if ((this.Map != null) && (this == this.Map.RootNode) && (ParentNode == null) && bShapeShadow)
            {
                DrawShapeShadow(context);
            }
            RenderEditor(context);

            base.RenderInContext(context, bShapeShadow, renderFoldBtn);

        }



        /// <summary>
        /// 绘制文本和icon。
        /// </summary>
        private void RenderEditor(DrawingContext context)
        {
            // Positions the editor and draws it with the comment and icons, live when context is
            // null or into context otherwise. The three MarkStyle modes differ only in how text
            // and icons share the content rectangle.
            Size textSize;
            Size iconSize;
            double x;
            double y;
            if (MarkStyle == 0)//图标标注
            {
                textSize = m_contentSize;
                iconSize = m_iconsSize;
                double contentWidth = textSize.Width + iconSize.Width;
                double contentHeight = textSize.Height + iconSize.Height;

                // Icons sit left of the text and the pair is centered: content width 200, text 120
                // and icons 40 give x 20 in from the left edge, with the text starting 60 in.
                x = ContentRect.Location.X + (ContentRect.Width - contentWidth) / 2;
                y = ContentRect.Location.Y + (ContentRect.Height - iconSize.Height) / 2;

                //文本绘制
                TextEditor.Location = new Point(x + iconSize.Width, ContentRect.Location.Y + (ContentRect.Height - textSize.Height) / 2);
            }
            else if (MarkStyle == 1)//右下角标注
            {
                textSize = m_contentSize;
                iconSize = m_iconsSize;

                double contentWidth = textSize.Width;
                double contentHeight = textSize.Height;

                // Style 1 centers the icon strip horizontally near the top and shifts the text
                // down by MarkIconMargin when IconVisualBox exists.
                x = ContentRect.Location.X + (ContentRect.Width - iconSize.Width) / 2;
                y = ContentRect.Location.Y + 2;
                double iconYOffset = 0;
                if (IconVisualBox != null)
                {
                    iconYOffset = MarkIconMargin;
                    contentHeight = textSize.Height + iconYOffset;
                }

                //文本绘制
                TextEditor.Location = new Point(ContentRect.Location.X + (ContentRect.Width - contentWidth) / 2, ContentRect.Location.Y + iconYOffset + (ContentRect.Height - contentHeight) / 2);
            }
            else//其他，图标、剪贴画分开
            {
                textSize = m_contentSize;
                iconSize = m_iconsSize;
                // Other styles also reserve the comment icon's width in the centered row.
                double contentWidth = textSize.Width + iconSize.Width + m_commentSize.Width;
                double contentHeight = textSize.Height + iconSize.Height;

                x = ContentRect.Location.X + (ContentRect.Width - contentWidth) / 2;
                y = ContentRect.Location.Y + (ContentRect.Height - iconSize.Height) / 2;

                //文本绘制
                TextEditor.Location = new Point(x + iconSize.Width, ContentRect.Location.Y + (ContentRect.Height - textSize.Height) / 2);
            }
            // x then starts the icon row one margin further right; style 1 takes it back below,
            // and only styles other than 0, 1 and 2 use it to place MarkIcons.
            x += MarkIconMargin;

            TextEditor.AssociateNodeType = this.NodeModel.NodeType;
            if (context == null)
            {
                // In live mode the previous comment visual is removed and a new one added on each
                // call, so at most one is a child; with no comment it is removed and CommentVisual
                // cleared, which makes HoverCommentIcon ignore the pointer.
                TextEditor.Render(m_contentSize);
                if (!String.IsNullOrEmpty(this.NodeModel.comment))
                {
                    if (CommentVisual != null)
                    {
                        this.Children.Remove(CommentVisual);
                    }
                    VisualComment item = new VisualComment() { Node = this };
                    item.RenderCommentIcon();
                    CommentVisual = item;
                    this.Children.Add(item);
                }
                else
                {
                    if (CommentVisual != null)
                    {
                        this.Children.Remove(CommentVisual);
                    }
                    CommentVisual = null;
                }

                //smallIcon
                if (MarkStyle == 1)
                {
                    x -= MarkIconMargin;
                }
                else if (MarkStyle == 2)//剪贴画
                {
                    if (IconVisualBox != null)
                    {
                        IconVisualBox.ForEach(icon => { icon.Render(); });
                    }
                }
                else if (MarkStyle != 0)
                {
                    // MarkIcons are placed left to right from x at y, each advancing by its own
                    // width.
                    foreach (VisualIcon icon in MarkIcons)
                    {
                        icon.Location = new Point(x, y);
                        icon.Render();
                        x += icon.Size.Width;
                    }
                }
            }
            else
            {
                // Context mode draws a temporary comment icon that is never added to Children, and
                // renders IconVisualBox for every style other than 0 and 1.
                TextEditor.RenderInContext(context, m_contentSize);
                if (!String.IsNullOrEmpty(this.NodeModel.comment))
                {
                    VisualComment item = new VisualComment() { Node = this };
                    item.RenderCommentIcon(context);
                }
                //smallIcon
                if (MarkStyle == 1)//右下角图标
                {
                    x -= MarkIconMargin;
                }
                else if (MarkStyle != 0)//剪贴画
                {
                    if (IconVisualBox != null)
                    {
                        IconVisualBox.ForEach(icon => { icon.RenderInContext(context); });
                    }
                }
            }
        }

        /// <summary>
        /// Adds a gradient border around the root shape for rectangle-like and oval shapes; a
        /// CircleRectangle uses half its height as corner radius, so a 40-high node gets radius 20.
        /// Other shapes get no shadow.
        /// </summary>
        private void DrawShapeShadow(DrawingContext dc)
        {

            MMBorderType nodeBordeType = GetBorderType();
            switch (nodeBordeType)
            {
                case MMBorderType.None:
                    ShapeDrawer.DrawRoundRectangleGradientBorder(dc, ContentRect, _BorderRadius);
                    break;
                case MMBorderType.Ellipse:
                    ShapeDrawer.DrawOvalGradientBorder(dc, ContentRect);
                    break;
                case MMBorderType.Circle:
                    ShapeDrawer.DrawOvalGradientBorder(dc, ContentRect);
                    break;
                case MMBorderType.CircleRectangle:
                    ShapeDrawer.DrawRoundRectangleGradientBorder(dc, ContentRect, ContentRect.Height / 2);
                    break;
                default:
                    break;
            }
        }




        /// <summary>
        /// 根据节点布局方向不同，获取节点主题连接线children节点线的起始位置。它要确定连接线左上角的坐标；
        /// </summary>
        public override Point GetDrawLineStartPoint()
        {
            double x;
            double y;
            // Start point of lines to children: bottom center in vertical layout, right middle in
            // horizontal and horizontal tree layouts, bottom center otherwise. A node at (100, 50)
            // sized 80 by 30 starts horizontal lines at (180, 65).
            if (this.Map.MapModel.LayoutType == PageLayoutType.VerticalLayout)
            {
                x = (this.Width / 2.0) + this.Location.X;
                y = this.Location.Y + this.Height;
            }
            else if (this.Map.MapModel.LayoutType == PageLayoutType.HorizonLayout)
            {
                x = this.Location.X + this.Width;
                y = this.Location.Y + (this.Height / 2.0);
            }
            else if (this.Map.MapModel.LayoutType == PageLayoutType.TreeHoriLayout)
            {
                x = this.Location.X + this.Width;
                y = this.Location.Y + (this.Height / 2.0);
            }
            else
            {
                x = (this.Width / 2f) + this.Location.X;
                y = this.Location.Y + this.Height;
            }
            return MindBaseNode.MakePoint(x, y);
        }

        /// <summary>
        /// 根据节点布局方向不同，获取节点主题连接线parent节点线的结束位置，它要确定连接线左上角的坐标；
        /// </summary>
        public override Point GetDrawLineEndPoint()
        {
            double x;
            double y;
            // End point of the line from the parent: top center in vertical layout, left middle in
            // horizontal layout, right middle in horizontal tree layout, top center otherwise.
            if (this.Map.MapModel.LayoutType == PageLayoutType.VerticalLayout)
            {
                x = (this.Width / 2.0) + this.Location.X;
                y = this.Location.Y;
            }
            else if (this.Map.MapModel.LayoutType == PageLayoutType.HorizonLayout)
            {
                x = this.Location.X;
                y = this.Location.Y + (this.Height / 2.0);
            }
            else if (this.Map.MapModel.LayoutType == PageLayoutType.TreeHoriLayout)
            {
                x = this.Location.X + this.Width;
                y = this.Location.Y + (this.Height / 2.0);
            }
            else
            {
                x = (this.Width / 2f) + this.Location.X;
                y = this.Location.Y;
            }
            return MindBaseNode.MakePoint(x, y);
        }

        /// <summary>
        /// Rectangle around the caret for scrolling into view, empty when not editing; inside a
        /// table cell that is being edited, that cell's editor supplies the caret.
        /// </summary>
        public Rect GetCaretVisibleRect()
        {
            Rect visibleRect = new Rect();
            if (this.IsEditing)
            {
                VisualTextEditor editor = this.TextEditor;
                var activeVisual = TextEditor.ActiveVisual as VisualTable;
                if (activeVisual != null)
                {
                    if (activeVisual.ActiveCell != null)
                    {
                        if (activeVisual.ActiveCell.OnEditing)
                        {
                            editor = activeVisual.ActiveCell.Editor;
                        }
                    }
                }

                Point pt = new Point();
                if (editor != null)
                {
                    Point caretPosition = editor.EditPosition;
                    double height = editor.GetCaretHeight();
                    // A caret at or before 0 on either axis counts as unset, and the center of the
                    // editor is used instead; otherwise the point is the middle of the caret's
                    // height.
                    if (caretPosition.X <= 0 || caretPosition.Y <= 0)
                    {
                        pt = new Point(editor.Location.X + editor.Size.Width / 2, editor.Location.Y + editor.Size.Height / 2);
                    }
                    else
                    {
                        pt = new Point(caretPosition.X, caretPosition.Y + height / 2);
                    }
                }
                else if (this.Map != null)
                {
                    // Without an editor the pointer position relative to the map is used.
                    pt = Mouse.GetPosition(this.Map);
                }

                // The rectangle spans twice each gap around the point, clamped at 0: a point (15,
                // 100) with gaps of 20 gives x 0, y 80, 40 by 40, so near the left edge the point
                // is no longer centered.
                double x = Math.Max(pt.X - _horizonGap, 0);
                double y = Math.Max(pt.Y - _verticalGap, 0);
                visibleRect = new Rect(x, y, _horizonGap * 2, _verticalGap * 2);
            }
            return visibleRect;
        }

        #endregion
    }
}
