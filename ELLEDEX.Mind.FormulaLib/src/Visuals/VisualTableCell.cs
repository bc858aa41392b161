/*
 * Shows one table cell as a visual: a VisualTextEditor child holds the text, formulas and links, a
 * selection overlay visual sits beside it, and the cell draws its own background, borders and clip
 * rectangle. Content is loaded either from a CellInfo (text, formula and link strings, a JSON
 * custom-attribute block and a background colour string) or from CopyData, and GetCellInfo
 * serializes it back into a CellInfo. Each style property keeps a raw field that falls back to
 * TableCellDefaultUtils defaults when it is unset. Width changes re-lay out the text and report
 * the resulting height, and alignment changes reposition the editor inside the cell. Editor events
 * are relayed as cell events, and the *WithUndo setters route changes through an undo manager when
 * one is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using Newtonsoft.Json;
namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// 表格单元格的可视化控件
    /// 
    /// </summary>
    public class VisualTableCell: EditorInnerVisual
    {
        
        /// <summary>
        /// Handler types for the cell's events: a new height, the cell itself, or the cell plus the
        /// direction the caret could not move in.
        /// </summary>
        internal delegate void CellEventDoubleHandler(double param);
        internal delegate void CellEventCellHandler(VisualTableCell cell);
        internal delegate void CellEventDirectionHandler(VisualTableCell cell, Direction moveDirection);
        /// <summary>
        /// Set by the CellInfo constructor, or by CommonInit from GetCellInfo(true), which yields
        /// null for an empty cell; later content resets in this class do not reassign it.
        /// </summary>
        private CellInfo _cellInfo;
        /// <summary>
        /// Top-left corner of the cell; the editor is placed at this point plus an alignment
        /// offset, and every rectangle and border is drawn from it.
        /// </summary>
        private Point _location;

        /// <summary>
        /// 高亮蒙层
        /// </summary>
        private EditorInnerVisual SelectionVisual;
        /// <summary>
        /// Drawer handed in by a constructor or by LoadContentWithCellInfo.
        /// </summary>
        private GlyphRunTextDrawer _textDrawer;

        /// <summary>
        /// Raw style fields. A null brush, a font size below 8 or an alignment of None means unset,
        /// and the matching property then returns the TableCellDefaultUtils default.
        /// </summary>
        private Brush m_foreground;
        private Brush m_borderBrush;
        private Brush m_background;
        private double m_fontSize;
        private int m_fontStyle;
        private CellHorizontalAlignment m_horizontalAlignment;
        private CellVerticalAlignment m_verticalAlignment;

        /// <summary>
        /// Distance the highlighted insert edge is moved inward from the cell border in
        /// DrawBorderLine.
        /// </summary>
        private static int insertGap = 2;

        /// <summary>
        /// Added to the width and height of the clip and fill rectangles so the edge pixel of the
        /// cell is not cut off.
        /// </summary>
        private static double ClipOffset = 0.5;

        /// <summary>
        /// Horizontal space kept free for the editor: it is subtracted from the cell width before
        /// layout and added back to the content width in GetRealWidth.
        /// </summary>
        internal static double EditorMargin = 10;

        /// <summary>
        /// Static, so it is shared by every cell; UpdateDefaultForegroundColor changes it for all
        /// cells that have no foreground of their own.
        /// </summary>
        private static Brush m_default_foreground = Brushes.Black;
        public CellInfo CellInfo { get { return _cellInfo; } }
        public VisualTextEditor Editor { get; set; }
        public int RowNum { get; set; }

        public int ColumnNum { get; set; }

        /// <summary>
        /// 单元格的尺寸改变之后的回调
        /// </summary>
        internal event CellEventDoubleHandler HeightChangebyWidthHandler;
        /// <summary>
        /// 单元格的内容发生变化之后的回调
        /// </summary>
        internal event CellEventCellHandler ContentDataChanged;

        /// <summary>
        /// 光标位置发生变化之后的回调
        /// </summary>
        internal event CellEventCellHandler CaretChangedEvent;
        /// <summary>
        /// 结束编辑之后的回调
        /// </summary>
        internal event CellEventCellHandler EndEditingEvent;
        /// <summary>
        /// 光标移动，但是无法继续移动了
        /// </summary>
        internal event CellEventDirectionHandler CaretMovedEndEvent;
        /// <summary>
        /// Gets the value for Text
        /// </summary>
        public string Text
        {
            // Null for a cell built with the parameterless constructor, because that constructor
            // creates no editor.
            get{ return this.Editor?.Text;}
        }
        /// <summary>
        /// 插入方向
        /// </summary>
        internal InsertDirection InsertDirection { get; set; }
        private string m_fontName = "";
        /// <summary>
        /// Alpha is 0, so the 2-pixel border pen used while editing draws in a transparent brush.
        /// </summary>
        private Brush m_activedBorderColor = new SolidColorBrush(Color.FromArgb(0x00,0x00,0x00,0x00));
        /// <summary>
        /// Alpha 150 of 255, so the selection overlay is translucent and the background and text
        /// still show through.
        /// </summary>
        private Brush m_selectionColor = new SolidColorBrush(Color.FromArgb(150,180,216,253));
        /// <summary>
        /// Zero is below the minimum cell size, so until a custom size is set, CustomSize returns
        /// the default size.
        /// </summary>
        private Size m_customSize = new Size(0,0);

        /// <summary>
        /// 该单元格是否处于选中状态
        /// </summary>
        public bool Selected
        {
            get;
            private set;
        }

        /// <summary>
        /// 文本颜色
        /// </summary>
        public Brush Foreground
        {
            get { return m_foreground??m_default_foreground; }
            // The editor gets the raw value, not the fallback the getter returns.
            set { m_foreground = value; this.Editor.Foreground = m_foreground; }
        }
        /// <summary>
        /// 当前单元格的边框线色
        /// </summary>
        public Brush BorderBrush
        {
            get { return m_borderBrush ?? TableCellDefaultUtils.DefaultCellBorderBrush; }
            set { m_borderBrush = value; }
        }

        /// <summary>
        /// 当前单元格的背景色
        /// </summary>
        public Brush Background
        {
            get { return m_background??TableCellDefaultUtils.DefaultCellBackground; }
            set { m_background = value; }
        }

        /// <summary>
        /// 文本字体
        /// </summary>
        public string FontName
        {
            get
            {
                return string.IsNullOrEmpty(m_fontName) ? TableCellDefaultUtils.DefaultFontName : m_fontName;
            }

            set
            {
                m_fontName = value;;
            }
        }

        /// <summary>
        /// 当前单元格字体的字号
        /// </summary>
        public double FontSize
        {
            get
            {
                // Any size below 8 counts as unset; for example, 0 or 6 returns the default size.
                return m_fontSize < 8? TableCellDefaultUtils.DefaultFontSize : m_fontSize;
            }

            set
            {
                m_fontSize = value;
                // Passes the getter's value, so the editor gets the default size when the stored
                // value is below 8.
                this.Editor.FontSize = FontSize;
            }
        }

        /// <summary>
        /// 文本样式
        /// </summary>
        public int FontStyle
        {
            // Only stored. It is neither pushed to the editor nor serialized in GetCellInfo.
            get{return m_fontStyle;}
            set{m_fontStyle = value;}
        }


        /// <summary>
        /// 水平对齐
        /// </summary>
        public CellHorizontalAlignment HorizontalAlignment
        {
            get{
                if(m_horizontalAlignment == CellHorizontalAlignment.None)
                {
                    return TableCellDefaultUtils.DefaultHorizontalAlignment;
                }
                return m_horizontalAlignment;
            }
            set{
                // Compares against the raw field, so explicitly setting the default value while
                // the field is None still counts as a change and re-lays out the cell.
                if(m_horizontalAlignment != value)
                {
                    m_horizontalAlignment = value;
                    if(this.Editor != null)
                    {
                        // Converts the resolved value, so None reaches the editor as the default
                        // alignment.
                        this.Editor.Alignment = Convertor.ConvertHorizontalAlignmentToTextAligment(HorizontalAlignment);
                        // DisplayContent must run first: it re-lays out the text, and that updates
                        // the ContentSize that UpdateEditorLocation uses to compute the offset.
                        DisplayContent();
                        UpdateEditorLocation();
                    }
                }
            }
        }

        /// <summary>
        /// 垂直对齐
        /// </summary>
        public CellVerticalAlignment VerticalAlignment
        {
            get{
                if(m_verticalAlignment == CellVerticalAlignment.None)
                {
                    return TableCellDefaultUtils.DefaultVerticalAligment;
                }
                return m_verticalAlignment;
            }
            set{
                if(m_verticalAlignment != value)
                {
                    m_verticalAlignment = value;
                    // Vertical alignment does not affect text layout, but the same re-layout and
                    // reposition order is used here so the offset uses the current content height.
                    DisplayContent();
                    UpdateEditorLocation();
                }
            }
        }

        public Brush SelectionColor
        {
            get{return m_selectionColor;}
            set{m_selectionColor = value;}
        }

        public bool OnEditing{get;private set;}

        internal Size CustomSize
        {
            // If either dimension is below the minimum, the whole default size is returned. For
            // example, a custom size of 200 by 0 yields the default width as well as the default
            // height.
            get{ if(m_customSize.Width < TableCellDefaultUtils.DefaultCellMinSize.Width || m_customSize.Height < TableCellDefaultUtils.DefaultCellMinSize.Height) 
                {return TableCellDefaultUtils.DefaultCustomCellSize;}
                return m_customSize;
            }
            set{m_customSize = value;}
        }

        /// <summary>
        /// 当前行的内容高度
        /// </summary>
        public Size ContentSize
        {
            get
            {
                 return this.Editor.ContentSize; 
            }
        }

        /// <summary>
        /// 当前列的内容宽度
        /// </summary>
        /// <returns></returns>
        public double GetRealWidth()
        {
            // For example, a content width of 80 yields 90.
            return this.Editor.ContentSize.Width + EditorMargin;
        }
        public Size Size
        {
            get;set;
        } = TableCellDefaultUtils.DefaultCustomCellSize;
        public double Width
        {
            get{return Size.Width;}
            // Negative and unchanged widths are ignored. Otherwise the text is re-laid out at the
            // new width, the height becomes the larger of the content height and the custom
            // height, and the new height is reported. For example, content 40 high and a custom
            // height of 30 give a height of 40.
            set{
                if(value < 0)
                {
                    return;
                }
                if(value != Width)
                {
                    Size = new Size(value, this.Size.Height);
                    DisplayContent();
                    //更新行宽度的同时，判断是否需要改高度
                    Height = Math.Max(ContentSize.Height, CustomHeight);
                    OnHeightbyWidthChanged(Height);
                }
            }
        }
        /// <summary>
        /// 设置用户拖拽行列之后的宽度
        /// </summary>
        public double CustomWidth
        {
            get
            {
                
                // Reads through the CustomSize fallback, so this is the default width whenever the
                // stored custom size is below the minimum.
                return CustomSize.Width;
            }
            set
            {
                if (value < 0)
                {
                    return;
                }
                if (value != CustomWidth)
                {
                    // The height comes from the fallback too. With a stored size of 0 by 0,
                    // setting a width of 150 stores 150 by the default height.
                    CustomSize = new Size(value, this.CustomSize.Height);
                }
            }
        }
        public double CustomHeight
        {
            get
            {
                return CustomSize.Height;
            }
            set
            {
                if (value < 0)
                {
                    return;
                }
                if (value != CustomHeight)
                {
                    CustomSize = new Size(this.CustomSize.Width, value);
                }
            }
        }
        public double Height
        {
            get { return Size.Height; }
            // Unlike Width, this setter neither re-lays out the text nor raises
            // HeightChangebyWidthHandler.
            set
            {
                if(value < 0)
                {
                    return;
                }
                if (value != Height)
                {
                    Size = new Size(Size.Width, value);
                }
            }
        }
        internal void OnHeightbyWidthChanged(double height)
        {
            // Called from the Width setter after it recomputes Height, so listeners can resize the
            // rest of the row.
            HeightChangebyWidthHandler?.Invoke(height);
        }
        public Point Location
        {
            get
            {
                return _location;
            }

            // Moving the cell also moves the editor and redraws, because UpdateEditorLocation ends
            // with Render.
            set
            {
                _location = value;
                if(this.Editor != null)
                {
                    UpdateEditorLocation();
                }
            }
        }
        /// <summary>
        /// Edge coordinates derived from Location and the actual Size, not from CustomSize.
        /// </summary>
        internal double Right
        {
            get { return Location.X + this.Size.Width; }
        }
        internal double Bottom
        {
            get { return Location.Y + this.Size.Height; }
        }
        internal double Left
        {
            get { return Location.X; }
        }
        internal double Top
        {
            get { return Location.Y; }
        }

        /// <summary>
        /// 设置当前单元格的状态为选中
        /// </summary>
        public void Select()
        {
            // Redraws only the background and the selection overlay; the editor is not
            // re-rendered.
            this.Selected = true;
            this.RenderWithoutEditor();
        }

        /// <summary>
        /// 设置当前单元格的状态为非选中，会将高亮状态去掉，回归正常显示状态
        /// </summary>
        public void UnSelect()
        {
            this.Selected = false;
            this.RenderWithoutEditor();
        }

        /// <summary>
        /// 开始编辑
        /// </summary>
        public void StartEdit()
        {
            // The editor is optional here, but Render, which runs afterwards, does use it.
            this.OnEditing = true;
            if (this.Editor != null)
            {
                this.Editor.IsEdting = true;
            }
            Render();
        }

        /// <summary>
        /// 结束编辑
        /// </summary>
        public void EndEdit()
        {
            this.OnEditing = false;
            // Unlike StartEdit, this assumes an editor exists. Listeners are notified before the
            // cell redraws without the edit border.
            this.Editor.IsEdting = false;
            //同时要让编辑框失焦
            EndEditingEvent?.Invoke(this);
            Render();
        }

        /// <summary>
        /// Creates no editor and no children, so members that use Editor cannot be used on a cell
        /// built this way.
        /// </summary>
        public VisualTableCell()
        {
        }
        /// <summary>
        /// Loads the content first with the caret hidden, and only then runs CommonInit, which
        /// applies the styles and adds the editor as a child.
        /// </summary>
        public VisualTableCell(string text, List<FormulaInfo> formulaInfos,GlyphRunTextDrawer textDrawer, List<LinkInfo> links = null)
        {
            this.Editor = new VisualTextEditor();
            _textDrawer = textDrawer;
            this.Editor.LoadContent(text, formulaInfos, null, textDrawer, links);
            this.Editor.ShouldShowCaret = false;
            CommonInit();
        }

        /// <summary>
        /// The caret setting is applied before loading so the editor starts in the right caret
        /// mode.
        /// </summary>
        internal VisualTableCell(GlyphRunTextDrawer textDrawer, bool shouldShowCaret, string defaultText = "")
        {
            this.Editor = new VisualTextEditor();
            _textDrawer = textDrawer;
            this.Editor.ShouldShowCaret = shouldShowCaret;
            loadDefalutTextContent(textDrawer, defaultText);
            CommonInit();
        }
        /// <summary>
        /// With a CellInfo, _cellInfo is assigned before CommonInit so that CommonInit keeps it
        /// instead of building a snapshot. The alignments are applied after CommonInit because
        /// their setters redraw, and RenderWithoutEditor needs the SelectionVisual that CommonInit
        /// creates.
        /// </summary>
        internal VisualTableCell(GlyphRunTextDrawer textDrawer, CellInfo cellInfo, bool shouldShowCaret)
        {
            this.Editor = new VisualTextEditor();
            _textDrawer = textDrawer;
            this.Editor.ShouldShowCaret = shouldShowCaret;
            string defaultText = "";
            if(cellInfo != null)
            {
                _cellInfo = cellInfo;
                this.LoadContentWithCellInfo(textDrawer, cellInfo, false);
                CommonInit();
                this.VerticalAlignment = TableCellDefaultUtils.IntToVerticalAlignment(cellInfo.v_ali);
                this.HorizontalAlignment = TableCellDefaultUtils.IntToHorizontalAlignment(cellInfo.h_ali);
            }
            else
            {
                loadDefalutTextContent(textDrawer, defaultText);
                CommonInit();
            }
            
        }
        /// <summary>
        /// Shared setup for the constructors that create an editor. It must run after the content
        /// is loaded, because GetCellInfo at the end reads the editor's text.
        /// </summary>
        private void CommonInit()
        {
            this.Editor.Location = _location;
            this.Editor.CommonNodeMargin = TableCellDefaultUtils.DefaultCellEditorMargin;
            this.Editor.Background = Brushes.Transparent;
            this.Editor.Foreground = Foreground;
            this.Editor.FontSize = FontSize;
            this.Editor.Alignment = Convertor.ConvertHorizontalAlignmentToTextAligment(this.HorizontalAlignment);
                
            // Created here and added before the editor; RenderWithoutEditor opens it on every
            // redraw, so no cell can be drawn before this runs.
            SelectionVisual = new EditorInnerVisual();
            this.Children.Add(SelectionVisual);

            this.AddEditor();
            if(this._cellInfo == null)
            {
                // For an empty cell with no own colours, this stays null.
                this._cellInfo = GetCellInfo(true);
            }
        }
        /// <summary>
        /// 使用最新的默认前景色更新单元格
        /// </summary>
        /// <param name="foreground"></param>
        internal void UpdateDefaultForegroundColor(Brush foreground)
        {
            // Writes the shared static, but only this cell's editor is refreshed; other cells pick
            // up the new colour when their editor foreground is set again.
            m_default_foreground = foreground;
            this.Editor.Foreground = Foreground;
        }
        /// <summary>
        /// Ignores null. Rebuilds the formula list from the copied formulas and applies the
        /// attributes and text inside one undo action, so a single undo restores both.
        /// </summary>
        internal void ResetContentWithCopyData(CopyData copyData)
        {
            if(copyData == null)
            {
                return;
            }
            var defaultText = "";
            if(!string.IsNullOrEmpty(copyData.TextData))
            {
                defaultText = copyData.TextData;
            }
            List<LinkInfo> linkInfos = copyData.LinkInfos;
            var formulaInfos = new List<FormulaInfo>();
            if(copyData.Formulas != null)
            {
                foreach(var formael in copyData.Formulas)
                {
                    var formulaInfo = new FormulaInfo(formael.Latex, formael.Index);
                    formulaInfos.Add(formulaInfo);
                }
            }
            var textAttributeInfos = copyData.TextAttributeInfos;
            var bgColorInfos = copyData.BgColorInfos;
            var fgColorInfos = copyData.FgColorInfos;
            var markLineInfos = copyData.MarkLineInfos;
            this.Editor.RunAndRegisterUndoAction(() =>
            {
                // The attribute lists are assigned before the text is reset, which matches the
                // order used when loading from a CellInfo.
                this.Editor.TextAttributeInfos = textAttributeInfos;
                this.Editor.FgColorInfos = fgColorInfos;
                this.Editor.BgColorInfos = bgColorInfos;
                this.Editor.MarkLineInfos = markLineInfos;
                this.Editor.ResetTextAndFormulaWithUndo(defaultText, formulaInfos, linkInfos, false);
            });
            
        }
        /// <summary>
        /// Reloads through the undo-aware path (needClearOldContent = true), so the change can be
        /// undone.
        /// </summary>
        internal void ResetContentWitCellInfo(CellInfo cellInfo)
        {
            if(cellInfo == null)
            {
                return;
            }
            LoadContentWithCellInfo(this.Editor.TextDrawer, cellInfo, true);
        }
        /// <summary>
        /// Decodes the link and formula strings, the JSON custom attributes and the background
        /// colour. If the JSON fails to parse, the error is logged and the lists stay empty, so the
        /// text still loads without styling. needClearOldContent chooses between undoable changes
        /// to an existing cell and a plain first load.
        /// </summary>
        private void LoadContentWithCellInfo(GlyphRunTextDrawer textDrawer, CellInfo cellInfo, bool needClearOldContent)
        {
            string defaultText = "";
            _textDrawer = textDrawer;
            if(!string.IsNullOrEmpty(cellInfo.txt))
            {
                defaultText = cellInfo.txt;
            }
            List<LinkInfo> linkInfos = TableCellDefaultUtils.StringToLinkInfos(cellInfo.link);
            List<FormulaInfo> formulaInfos = TableCellDefaultUtils.StringToFormulaInfos(cellInfo.formula);
            var textAttributeInfos = new List<TextAttributeInfo>();
            var bgColorInfos = new List<BgColorInfo>();
            var fgColorInfos = new List<FgColorInfo>();
            var markLineInfos = new List<MarkLineInfo>();
            if(!string.IsNullOrEmpty(cellInfo.ca))
            {
                try{
                        var custom = JsonConvert.DeserializeObject<CellCustomAttribute>(cellInfo.ca);
                        if(custom != null)
                        {
                           textAttributeInfos = custom.GetTextAttributeInfos();
                           bgColorInfos = custom.GetbgColorInfos();
                           fgColorInfos = custom.GetfgColorInfos();
                           markLineInfos = custom.GetMarkLineInfos();
                        }
                }
                catch(Exception e)
                {
                    Logger.LogException("加载单元格特殊属性信息失败", e);
                }
            }

            Brush prebackground = null;
            if(!string.IsNullOrEmpty(cellInfo.cColor))
            {
                // If cColor is empty, prebackground stays null, and the cell falls back to the
                // default background.
                prebackground = Infrastructure.Utils.BrushFromRgbaStr(cellInfo.cColor);
            }
            if (needClearOldContent)
            {
                // The background change and the content change are registered as two separate undo
                // actions.
                this.SetBackgroundColorWithUndo(this.Editor.UndoMG, prebackground);
                this.Editor.RunAndRegisterUndoAction(() =>
                {
                    this.Editor.TextAttributeInfos = textAttributeInfos;
                    this.Editor.FgColorInfos = fgColorInfos;
                    this.Editor.BgColorInfos = bgColorInfos;
                    this.Editor.MarkLineInfos = markLineInfos;
                    this.Editor.ResetTextAndFormulaWithUndo(defaultText, formulaInfos, linkInfos,false); 
                });
            }
            else
            {
                // First load: the raw field is written directly, with no undo entry and no redraw.
                this.m_background = prebackground;
                //边界情况，复用切块的时候，并且该切块内输入表格的情况下，需要首先修改文本 【增加属性时，要确保文本已加载完成】
                this.Editor.TextAttributeInfos = textAttributeInfos;
                this.Editor.FgColorInfos = fgColorInfos;
                this.Editor.BgColorInfos = bgColorInfos;
                this.Editor.MarkLineInfos = markLineInfos;
                this.Editor.LoadContent(defaultText, formulaInfos, null, textDrawer, linkInfos);
            }
        }

        /// <summary>
        /// Editor content changed: the cell redraws its background, whose height can follow the
        /// editor while editing, and then notifies listeners.
        /// </summary>
        private void Editor_ContentChanged()
        {
            RenderWithoutEditor();
            ContentDataChanged?.Invoke(this);
        }

        /// <summary>
        /// Stops tables from being pasted into the cell's editor, subscribes to the editor's
        /// events, and adds it as a child.
        /// </summary>
        private void AddEditor()
        {
            this.Editor.AllowInsertTableData = false;
            this.Editor.ContentChanged += Editor_ContentChanged;
            this.Editor.CaretPositionChanged += Editor_CaretPositionChanged;
            this.Editor.CaretDontChangedWhileMove += Editor_CaretDontChangedWhileMove;
            this.Children.Add(this.Editor);
        }

        /// <summary>
        /// Offsets the editor inside the cell according to the resolved alignments, then redraws.
        /// For example, a width of 100 with content 60 wide gives x = 20 for Center and 40 for
        /// Right. Content wider than the cell gives a negative offset.
        /// </summary>
        private void UpdateEditorLocation()
        {
            double x = 0;
            switch(HorizontalAlignment)
            {
                case CellHorizontalAlignment.Center:
                    x = (Width - this.Editor.ContentSize.Width) / 2 ;
                    break;
                case CellHorizontalAlignment.Right:
                    x = Width - this.Editor.ContentSize.Width ;
                    break;
                case CellHorizontalAlignment.Left:
                case CellHorizontalAlignment.None:
                    break;
            }
            double y = 0;
            switch(VerticalAlignment)
            {
                case CellVerticalAlignment.Center:
                   y = (Height - this.Editor.ContentSize.Height) / 2 ;
                  break;
               case CellVerticalAlignment.Bottom:
                   y = Height - this.Editor.ContentSize.Height ;
                  break;
               case CellVerticalAlignment.Top:
               case CellVerticalAlignment.None:
                  break;
            }
            this.Editor.Location = new Point(_location.X + x, _location.Y + y);
            Render();
            // Re-renders the text selection after the move so it follows the new editor position.
            this.Editor.RenderSelection();
        }

        /// <summary>
        /// Raised when the caret is already at the edge of the text; the table can use the cell and
        /// direction to move to a neighbouring cell.
        /// </summary>
        private void Editor_CaretDontChangedWhileMove(Direction moveDirection)
        {
            CaretMovedEndEvent?.Invoke(this, moveDirection);
        }

        private void Editor_CaretPositionChanged()
        {
            this.CaretChangedEvent?.Invoke(this);
        }

        private void initCoverLayer()
        {
        }

        /// <summary>
        /// Lays the text out at the cell width minus EditorMargin, truncated to an integer. For
        /// example, 120.7 - 10 gives 110.
        /// </summary>
        internal Size DisplayContent()
        {
            return this.Editor.DisplayContent((int)(Size.Width - EditorMargin));
        }

        /// <summary>
        /// Loads the default text, or an empty string, with no formulas or links.
        /// </summary>
        private void loadDefalutTextContent(GlyphRunTextDrawer textDrawer,string defaultText)
        {
            var fontFamily = FontUtil.DefaultFontFamily;
            var fontName = fontFamily.Source;
            var text = "";
            var formulaInfos = new List<FormulaInfo>();
            if(!string.IsNullOrEmpty(defaultText))
            {
                text = defaultText;
            }
            _textDrawer = textDrawer;
            this.Editor.LoadContent(text, formulaInfos, null, textDrawer);
        }

        /// <summary>
        /// 重设文本内容
        /// </summary>
        /// <param name="text"></param>
        /// <param name="formulas"></param>
        public void SetTextAndFormulaWithUndo(string text, List<FormulaInfo> formulas)
        {
            if(this.Editor != null)
            {
                this.Editor.ResetTextAndFormulaWithUndo(text, formulas, null);
                this.DisplayContent();
            }
        }

        /// <summary>
        /// Ignored unless both the CellInfo and the editor are present; the load goes through the
        /// undo-aware path.
        /// </summary>
        public void SetCellInfoDataWithUndo(CellInfo cellInfo)
        {
            if(cellInfo!= null && this.Editor!=null)
            {
                LoadContentWithCellInfo(this.Editor.TextDrawer, cellInfo , true);
                this.DisplayContent();
            }
        }
        /// <summary>
        /// Empties the text and formulas through the editor's undo-aware reset.
        /// </summary>
        internal void ClearEditorContent()
        {
            if(this.Editor != null)
            {
                this.Editor.ResetTextAndFormulaWithUndo("", new List<FormulaInfo>());
                this.DisplayContent();
            }
        }

        /// <summary>
        /// Writes the raw fields only; unlike the FontSize setter, nothing is pushed to the editor
        /// and nothing is redrawn.
        /// </summary>
        public void SetFont(string fontName, double fontSize, int fontStyle)
        {
            m_fontName = fontName;
            m_fontSize = fontSize;
            m_fontStyle = fontStyle;
        }
        /// <summary>
        /// The undo action captures the raw field, so undoing restores None (meaning the default)
        /// rather than the resolved default value. Without an undo manager, the value is simply
        /// set.
        /// </summary>
        internal void SetHorizontalAlignmentWithUndo(MMUndoManager undoMG, CellHorizontalAlignment newAilgnment)
        {
            if(undoMG != null)
            {
                var oldAlignment = this.m_horizontalAlignment;
                undoMG.RunAndRegisterUndoAction(()=>{ this.HorizontalAlignment = newAilgnment; }, ()=>{ this.HorizontalAlignment = oldAlignment; });
            }
            else
            {
                this.HorizontalAlignment = newAilgnment;
            }
        }
        /// <summary>
        /// Same pattern as the horizontal case: the raw old value is captured and restored through
        /// the property setter.
        /// </summary>
        internal void SetVerticalAlignmentWithUndo(MMUndoManager undoMG, CellVerticalAlignment newAilgnment)
        {
            if(undoMG != null)
            {
                var oldAlignment = this.m_verticalAlignment;
                undoMG.RunAndRegisterUndoAction(()=>{this.VerticalAlignment = newAilgnment;}, ()=>{this.VerticalAlignment = oldAlignment;});
            }
            else
            {
                this.VerticalAlignment = newAilgnment;
            }
        }
        /// <summary>
        /// A null colour means the default background, and undoing restores the raw old brush,
        /// which may be null. Both directions redraw only the background and overlay.
        /// </summary>
        internal void SetBackgroundColorWithUndo(MMUndoManager undoMG, Brush backColor)
        {
            if(undoMG != null)
            {
                var oldBackColor = this.m_background;
                undoMG.RunAndRegisterUndoAction(()=>
                {
                    this.Background = backColor;
                    this.RenderWithoutEditor();
                }, 
                ()=>
                {
                    this.Background = oldBackColor;
                    this.RenderWithoutEditor();
                }
                );
            }
            else
            {
                this.Background = backColor;
                this.RenderWithoutEditor();
            }
        }
        /// <summary>
        /// Same pattern as the background case, for the border brush.
        /// </summary>
        internal void SetBorderColorWithUndo(MMUndoManager undoMG, Brush borderColor)
        {
            if(undoMG != null)
            {
                var oldBorderColor = this.m_borderBrush;
                undoMG.RunAndRegisterUndoAction(()=>
                {
                    this.BorderBrush = borderColor;
                    this.RenderWithoutEditor();
                }, 
                ()=>
                {
                    this.BorderBrush = oldBorderColor;
                    this.RenderWithoutEditor();
                }
                );
            }
            else
            {
                this.BorderBrush = borderColor;
                this.RenderWithoutEditor();
            }
        }

        /// <summary>
        /// 请求行的高度
        /// </summary>
        /// <returns></returns>
        public double GetRowCustomHeight()
        {
            // Returns the raw stored height, not the CustomSize fallback, so this is 0 until a
            // custom size is set.
            return this.m_customSize.Height;
        }

        /// <summary>
        /// 获取列的宽度
        /// </summary>
        /// <returns></returns>
        public double GetColumnCustomWidth()
        {
            // Raw stored width, 0 until set.
            return this.m_customSize.Width;
        }
        
        /// <summary>
        /// 根据当前的单元格索引，更新当前的行和列
        /// </summary>
        /// <param name="totalColumn"></param>
        /// <param name="cellIndex"></param>
        public void SetRowAndColumnNum(int totalColumn, int cellIndex)
        {
            // Non-positive column counts and negative indexes are ignored. For example, 4 columns
            // and index 9 give row 2, column 1.
            if(totalColumn <= 0 || cellIndex < 0)
            {
                return;
            }
            this.RowNum = cellIndex / totalColumn;
            this.ColumnNum = cellIndex % totalColumn;
        }
        /// <summary>
        /// 根据当前行列信息和列数，获取当前的cell的索引
        /// </summary>
        /// <param name="totalColumn"></param>
        /// <returns></returns>
        public int GetCellIndex(int totalColumn)
        {
            // The inverse of SetRowAndColumnNum: row 2, column 1 with 4 columns gives index 9. A
            // column count of 0 or less returns 0.
            if(totalColumn <= 0)
            {
                return 0;
            }
            return this.RowNum * totalColumn + this.ColumnNum;
        }

        /// <summary>
        /// Paints the selection overlay and the background. Both use the same rectangle, widened by
        /// ClipOffset.
        /// </summary>
        private void RenderWithoutEditor(DrawingContext dc)
        {
            
            var drawingRectSize = this.Size;
            if (this.OnEditing)
            {
                //编辑态，单元格要显示最大高度来绘制高亮选中蒙层
                drawingRectSize = new Size(this.Size.Width, Math.Max(this.Editor.Size.Height, this.Size.Height));
            }
            var rect = new Rect(Location, new Size(drawingRectSize.Width + ClipOffset, drawingRectSize.Height + ClipOffset));
            if (this.Selected)
            {
                using (var cellSelectionDrawingContext = this.SelectionVisual.RenderOpen())
                {
                    cellSelectionDrawingContext.DrawRectangle(this.SelectionColor, null, rect);
                }
            }
            else
            {
                // When the cell is not selected, the overlay is repainted transparent, which
                // clears an earlier highlight.
                using (var cellSelectionDrawingContext = this.SelectionVisual.RenderOpen())
                {
                    cellSelectionDrawingContext.DrawRectangle(Brushes.Transparent, null, rect);
                }
            }
            if (this.OnEditing)
            {
                dc.DrawRectangle(this.Background, new Pen(this.m_activedBorderColor, 2), rect);
            }
            else
            {
                dc.DrawRectangle(this.Background, null, rect);
            }
            
            
        }

        /// <summary>
        /// Opens this visual's own drawing context, so it replaces what Render or
        /// RenderWithoutEditor drew before.
        /// </summary>
        internal void RenderWithoutEditor()
        {
            using (var dc = RenderOpen())
            {
                RenderWithoutEditor(dc);
            }
        }

        /// <summary>
        /// 绘制边框的方法
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="lineThickness">边框线的宽度， 有宽的细边框之分</param>
        /// <param name="lineBursh">边框线的颜色</param>
        internal void DrawBorderLine(DrawingContext dc, double lineThickness, Brush lineBursh)
        {
            var size = this.Size;
             
            var halfThickness = lineThickness / 2;
            var topLeftPoint = new Point(this.Location.X + halfThickness, this.Location.Y + halfThickness);
            var BottomLeftPoint = new Point(this.Location.X + halfThickness, this.Location.Y + size.Height + halfThickness);
            var topRightPoint = new Point(this.Location.X + size.Width + halfThickness, this.Location.Y + halfThickness);
            var BottomRightPoint = new Point(this.Location.X + size.Width + halfThickness, this.Location.Y + size.Height + halfThickness);
            var defaultPen = new Pen(lineBursh, lineThickness);
            var insetrPen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0563c1")), lineThickness);
            var leftPen = defaultPen; 
            var topPen = defaultPen; 
            var rightPen =  defaultPen;
            var bottomPen = defaultPen;
            switch(this.InsertDirection)
            {
                case InsertDirection.Top:
                    topLeftPoint.Y +=insertGap;
                    topRightPoint.Y += insertGap;
                    topPen = insetrPen;
                    break;
                case InsertDirection.Bottom:
                    BottomLeftPoint.Y -= insertGap;
                    BottomRightPoint.Y -= insertGap;
                    bottomPen = insetrPen;
                    break;
                case InsertDirection.Left:
                    topLeftPoint.X +=insertGap;
                    BottomLeftPoint.X += insertGap;
                    leftPen = insetrPen;
                    break;
                case InsertDirection.Right:
                    topRightPoint.X -= insertGap;
                    BottomRightPoint.X -= insertGap;
                    rightPen = insetrPen;
                    break;
                case InsertDirection.None:
                    break;
            }
            // Snaps the lines to the truncated corner coordinates. The Pop below removes this
            // guideline set again.
            dc.PushGuidelineSet(GenerateGuidelines(topLeftPoint, BottomLeftPoint, topRightPoint, BottomRightPoint));
            if(ColumnNum == 0 || InsertDirection == InsertDirection.Left)
            {
                dc.DrawLine(leftPen, topLeftPoint, BottomLeftPoint);
            }
            if(RowNum == 0 || InsertDirection == InsertDirection.Top)
            {
                dc.DrawLine(topPen, topLeftPoint, topRightPoint);
            }
            dc.DrawLine(rightPen, topRightPoint, BottomRightPoint);
            dc.DrawLine(bottomPen, BottomLeftPoint, BottomRightPoint);
            dc.Pop();
            var diag = BottomRightPoint - topLeftPoint;
            //设置剪切区域
            this.Clip = new RectangleGeometry(new Rect(new Point((int)topLeftPoint.X, (int)topLeftPoint.Y), new Size(diag.X + ClipOffset, diag.Y+ClipOffset)));
        }
        /// <summary>
        /// Truncates rather than rounds, so 10.9 snaps to 10. Each point adds one X guideline and
        /// one Y guideline.
        /// </summary>
        public static GuidelineSet GenerateGuidelines(params Point[] points)
        {
            GuidelineSet guidelineSetX = new GuidelineSet();
            foreach (var point in points)
            {
                //去掉小数位 让边框线变清晰
                guidelineSetX.GuidelinesX.Add((int)point.X);
                guidelineSetX.GuidelinesY.Add((int)point.Y);
            }
            return guidelineSetX;
        }

        internal void Render()
        {
            var location = this.Location;
            var size = Size;
            // Clips to the cell plus ClipOffset, so text taller or wider than the cell is cut off.
            // The editor is rendered before the background is redrawn.
            this.Clip = new RectangleGeometry(new Rect(location, new Size(size.Width + ClipOffset, size.Height + ClipOffset)));
            this.Editor.Render(new Size(0,0));
            RenderWithoutEditor();
        }
        /// <summary>
        /// Draws the background and then the editor into the caller's context, so the text lies
        /// over the background; the clip is set on this visual as in Render.
        /// </summary>
        internal void RenderInContext(DrawingContext dc)
        {
            var location = this.Location;
            var size = Size;
            this.Clip = new RectangleGeometry(new Rect(location, new Size(size.Width + ClipOffset, size.Height + ClipOffset)));
            RenderWithoutEditor(dc);
            this.Editor.RenderInContext(dc, new Size(0, 0), true);
        }

        /// <summary>
        /// 获取当前文本信息
        /// </summary>
        /// <param name="ignoreEmpty">空cell返回null</param>
        /// <returns></returns>
        internal CellInfo GetCellInfo(bool ignoreEmpty = false)
        {
            // With ignoreEmpty and no own colours, an empty text returns null and no CellInfo is
            // built.
            if(ignoreEmpty && this.m_background == null  && this.m_foreground == null && this.m_background == null)
            {
                this.Editor.GetFormulaText(out List<FormulaInfo>  formulas, out List<TableInfo> tableInfos, out string editorText, true);
                if(string.IsNullOrEmpty(editorText))
                {
                     return null;
                }
            }
            var res = new CellInfo();
            // Formula and link strings are stored only when there are entries. Alignments are
            // stored as ints of their resolved values, so None is saved as the default.
            this.Editor.GetFormulaText(out List<FormulaInfo> formulaInfos, out List<TableInfo> editorTableInfos, out string customText, true);
            if (formulaInfos != null && formulaInfos.Count > 0)
            {
                res.formula = TableCellDefaultUtils.FormulaInfosToString(formulaInfos);
            }
            res.txt = customText;
            if (Editor.LinkInfos != null && Editor.LinkInfos.Any())
            {
                res.link = TableCellDefaultUtils.LinkInfosToString(Editor.LinkInfos);
            }
            res.h_ali = (int)this.HorizontalAlignment;
            res.v_ali = (int)this.VerticalAlignment;
            if(m_background != null)
            {
                // Only a colour set on this cell is saved; a default background leaves cColor
                // unset.
                res.cColor = m_background.BrushToRgbaStr();
            }
            var cellCustomAttribute = new CellCustomAttribute();
            // The custom attributes are serialized only when LoadData reports something to store.
            // If serialization fails, the error is logged and ca stays unset, but the rest is
            // still returned.
            if(cellCustomAttribute.LoadData(this.Editor))
            {
                try{
                    res.ca = JsonConvert.SerializeObject(cellCustomAttribute);
                }
                catch(Exception e)
                {
                   Logger.LogException("存储单元格特殊属性信息失败", e);
                }
            }
            return res;
        }

        /// <summary>
        /// 点击单元格的时候设置光标的位置。编辑文本有两种形式，一是直接编辑，这个时候光标位置需要从这边传入；
        /// 二是通过二级窗口编辑，渲染出来后直接设置光标在上次操作的位置后即可
        /// </summary>
        /// <param name="point"></param>
        internal void ActivedWithCaretPoint(Point point)
        {
            // Direct click editing: the clicked point sets where the caret is placed.
            this.Editor.SetEditPosition(point);
        }

        /// <summary>
        /// Text followed by the row and column, for example "abc[1, 2]", or only "[1, 2]" when the
        /// text is empty or null.
        /// </summary>
        public override string ToString()
        {
            var textDes = this.Text;
            if(string.IsNullOrEmpty(textDes))
            {
                textDes = "";
            }
            textDes += $"[{RowNum}, {ColumnNum}]";
            return textDes;
        }

    }
}
