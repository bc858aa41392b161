/*
 * Shows and edits the text label of a map line. The label is a visual that holds a formula-capable
 * text editor plus a separate visual for the hover or selection outline. On construction it hooks
 * the editor's events and loads the text, colours and offset from the line's model. From then on
 * three flows run through it. Editing moves the visual to the map's top layer and on exit saves
 * text and formatting back to the model with undo. Dragging either shifts a connect line's
 * midpoint or changes the stored label offset. Hover and selection state only change how the
 * outline is drawn.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.Map;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;
using ELLEDEX.Mind.FormulaLib;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Visuals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class LineTextBox : DrawingVisual
    {
        /// <summary>
        /// Outline spacing around the label: a hovered label uses this full value, a selected one
        /// uses one unit less.
        /// </summary>
        protected static double _hoverGap = 2.0;
        public MindLine AttachedLine;
        private GlyphRunTextDrawer _TextDrawer;
        private EditorInnerVisual SelectionVisual;
        /// <summary>
        /// Pointer position where a drag began; DragMove and DragEnd measure their offset from it.
        /// Nothing in this class assigns it.
        /// </summary>
        public Point DraggingStartPoint;

        /// <summary>
        /// Snapshot of CustomOffset taken in DragStart, so each DragMove adds the total drag
        /// distance to a fixed base instead of adding it up step by step.
        /// </summary>
        public Point CustomStartOffset;
        public VisualTextEditor TextEditor
        {
            get;
            set;
        }

        /// <summary>
        /// Reads from and writes to the editor. The setter truncates both coordinates toward zero,
        /// so (10.7, -3.2) becomes (10, -3).
        /// </summary>
        public Point Location
        {
            get => TextEditor.Location;
            set
            {
                Point intPoint = GetIntPoint(value);
                TextEditor.Location = intPoint;
            }
        }

        /// <summary>
        /// Box size after clamping to MinSize. Rect, hit testing and drawing all use this value,
        /// not the raw editor size.
        /// </summary>
        public Size Size { get; set; }
        public Rect Rect => new Rect(Location, Size);

        public Point CustomOffset { get; set; }

        public bool OnEditing { get; set; }
        public bool IsSelected { get; set; }
        public bool IsHovered { get; private set; }

        /// <summary>
        /// Non-positive values are ignored, so the editor's font size stays above zero.
        /// </summary>
        public double FontSize
        {
            get => TextEditor.FontSize; set
            {
                if (value > 0)
                {
                    TextEditor.FontSize = value;
                }
            }
        }

        public string Text = "";
        public Size MinSize = new Size(15, 20);
        public Brush SelectionColor = Brushes.Blue;
        public Brush Background = Brushes.Transparent;

        public Brush m_activedBorderColor = Brushes.Transparent;
        /// <summary>
        /// The editor must exist before anything else runs, because the FontSize setter in
        /// LoadDefaultTextDrawer and every load step write to it. The selection visual is added as
        /// a child before the editor, so the editor draws on top of the outline. The keyboard
        /// container is set only when the line belongs to a map.
        /// </summary>
        internal LineTextBox(MindLine line, GlyphRunTextDrawer textDrawer = null, bool shouldShowCaret = true)
        {
            TextEditor = new VisualTextEditor();
            AttachedLine = line;
            MindMap mindMap = AttachedLine?.Map;
            if (mindMap != null)
            {
                TextEditor.Container = mindMap as IKeyboardOwner;
            }
            TextEditor.ShouldShowCaret = shouldShowCaret;
            SelectionVisual = new EditorInnerVisual();
            Children.Add(SelectionVisual);
            AddEditor();
            loadContent();
        }
        public Point GetIntPoint(Point point)
        {
            // Casting truncates toward zero rather than rounding: (3.9, -0.6) gives (3, 0).
            return new Point((int)point.X, (int)point.Y);
        }
        #region 编辑框事件
        private void TextEditor_EndEditing()
        {
            // Finishing an edit in the editor is passed to the map, which ends line-text editing
            // for the whole map rather than for this box alone.
            MindMap map = AttachedLine?.Map;
            if (map != null)
            {
                map.EndEditLineText(true);
            }
        }
        private void TextEditor_CaretPositionChanged()
        {
            if (AttachedLine != null)
            {
                // Tells the map where the editor's composition area is each time the caret moves.
                Rect cRect = TextEditor.GetCompositionRect();
                AttachedLine.Map?.SetCompositionRect(cRect);
            }
        }

        /// <summary>
        /// With a non-empty selection, opens the attribute popup 25 units above the caret and fills
        /// it with the first attribute in the selection. caretLocation is a value copy, so the
        /// shift has no effect outside this handler. Each change made in the popup is applied to
        /// the editor, and the attribute read back afterwards becomes the shared current attribute.
        /// An empty selection closes the popup.
        /// </summary>
        private void TextEditor_OnContentSelected(VisualTextEditor editor, Point caretLocation, Size caretSize, Range selectedRange)
        {
            CustomAttribute firstAttribute;

            if (selectedRange.Length > 0)
            {
                firstAttribute = editor.GetCustomAttributeInSelectedRange(false);
                caretLocation.Offset(0, -25);
                AttachedLine.Map.ShowCustomAttributePop(caretLocation, caretSize, firstAttribute, delegate (CustomAttribute attribute, AttributeChangeType changeType)
                {
                    editor.updateEditorWithCustomAttribute(attribute, changeType, false);
                    firstAttribute = editor.GetCustomAttributeInSelectedRange(false);
                    CustomAttributeManager.ShareInstance().CustomAttribute = firstAttribute;
                });
            }
            else
            {
                CustomizePopup.Close();
            }
        }
        #endregion

        #region 加载文本内容
        /// <summary>
        /// The text drawer has to be ready before LoadTextEditor, which hands it to the editor.
        /// Skin colours are set without a redraw because LoadTextEditor redraws through UpdateSize
        /// at the end.
        /// </summary>
        private void loadContent()
        {
            _TextDrawer = LoadDefaultTextDrawer();
            LineBaseModel lineModel = GetLineData();
            UpdateTextBackandSkin(false);
            LoadTextEditor(lineModel);
        }

        /// <summary>
        /// Replaces the editor's whole content with the model's text and formatting: font
        /// attributes, foreground and background colour runs, and the label offset. It then lays
        /// the text out and resizes the box. It reads only the model it is given, so it serves both
        /// first load and later refreshes.
        /// </summary>
        private void LoadTextEditor(LineBaseModel lineModel)
        {
            Text = lineModel.lineText;
            TextEditor.ClearAllContent();
            TextEditor.LoadContent(Text, null, null, _TextDrawer, null);
            //把formulaProgressEnable设置为false，不然TextAttributeInfos无法设置
            TextEditor.FormulaProgressEnable = false;

            TextEditor.AllowInsertTableData = false;

            TextEditor.TextAttributeInfos = GetTextAttributeInfos(lineModel.TextAttributes);
            TextEditor.FgColorInfos = GetfgColorInfos(lineModel.FgColors);
            TextEditor.BgColorInfos = GetbgColorInfos(lineModel.BgColors);

            CustomOffset = lineModel.textOffset;
            TextEditor.CommonNodeMargin = new Point(1, 1);
            TextEditor.DisplayContent(500);
            UpdateSize();
        }

        public void UpdateTextBackandSkin(bool needRefresh = true)
        {
            // The map is reached through the line's attached node. Without one, the colours stay
            // as they were and nothing is redrawn.
            MindMap mindMap = AttachedLine?.AttachedNode?.Map;
            if (mindMap != null)
            {
                // The editor background is the map's own background colour, so the label covers
                // the line stroke beneath it.
                TextEditor.Background = new SolidColorBrush(mindMap.GetMapBack());
                TextEditor.Foreground = new SolidColorBrush(mindMap.Skin.normalNodeTextColor);
                TextEditor.SetCaretByBackground(mindMap.Skin.normalNodeBackColor);
                if (needRefresh)
                {
                    Render();
                }
            }
        }

        /// <summary>
        /// Converts each stored attribute into the editor's form, keeping their order. Null or
        /// empty input gives an empty list, never null.
        /// </summary>
        public List<TextAttributeInfo> GetTextAttributeInfos(List<TextAttributeModel> textAttributeModels)
        {
            List<TextAttributeInfo> attrInfos = new List<TextAttributeInfo>();
            if (textAttributeModels != null && textAttributeModels.Any())
            {
                foreach (var item in textAttributeModels)
                {
                    TextAttributeInfo info = Convertor.ConvertTextAttributeModelToTextAttributeInfo(item);
                    attrInfos.Add(info);
                }
            }
            return attrInfos;
        }

        /// <summary>
        /// Null entries are skipped. Null or empty input gives an empty list rather than null, so
        /// the editor always receives a list.
        /// </summary>
        public List<BgColorInfo> GetbgColorInfos(List<BgColorModel> bgColorModels)
        {
            List<BgColorInfo> attrInfos = new List<BgColorInfo>();
            if (bgColorModels != null && bgColorModels.Count > 0)
            {
                foreach (var item in bgColorModels)
                {
                    if (item != null)
                    {
                        BgColorInfo info = Convertor.ConvertBgColorModelToBgColorInfo(item);
                        attrInfos.Add(info);
                    }
                }
            }
            return attrInfos;
        }

        /// <summary>
        /// Same conversion and null handling as GetbgColorInfos, applied to foreground colour runs.
        /// </summary>
        public List<FgColorInfo> GetfgColorInfos(List<FgColorModel> fgColorModels)
        {
            List<FgColorInfo> attrInfos = new List<FgColorInfo>();
            if (fgColorModels != null && fgColorModels.Count > 0)
            {
                foreach (var item in fgColorModels)
                {
                    if (item != null)
                    {
                        FgColorInfo info = Convertor.ConvertFgColorModelToFgColorInfo(item);
                        attrInfos.Add(info);
                    }
                }
            }
            return attrInfos;
        }

        //生成系统生成的字符的排版Drawer
        public GlyphRunTextDrawer LoadDefaultTextDrawer()
        {
            // The font family and line gap come from the default font utilities. The label's font
            // size is reset to 12 through the FontSize setter each time a drawer is created.
            string fontName = FontUtil.DefaultFontFamily.Source;
            double lineGap = FontUtil.DefaultLineGap;
            FontSize = 12;
            return GlyphRunTextDrawer.Create(fontName, 0, lineGap);
        }
        #endregion

        #region 使用航图点坐标来设置文本信息
        public void UpdateSize()
        {
            // Each side is clamped to MinSize (15x20). An editor size of 8x14 gives 15x20, and
            // 120x18 gives 120x20.
            Size newTextSize = TextEditor.Size;
            double width = Math.Max(newTextSize.Width, MinSize.Width);
            double height = Math.Max(newTextSize.Height, MinSize.Height);
            Size = new Size(width, height);
            Render();
        }

        private void AddEditor()
        {
            // ContentChanged is wired to UpdateSize, so the box grows or shrinks with every edit.
            TextEditor.ContentChanged += Editor_ContentChanged;
            TextEditor.EndEditing += TextEditor_EndEditing;
            TextEditor.OnContentSelected += TextEditor_OnContentSelected;
            TextEditor.CaretPositionChanged += TextEditor_CaretPositionChanged;
            TextEditor.CaretDontChangedWhileMove += Editor_CaretDontChangedWhileMove;
            TextEditor.BorderRadius = 0;
            Children.Add(TextEditor);
        }

        #endregion
        #region 进入和取消编辑状态
        /// <summary>
        /// Sets the editing flags, lets the line prepare its text, moves this visual to the map's
        /// top layer so no other content hides it, and selects all text so the first keystroke
        /// replaces it.
        /// </summary>
        public void StartEdting()
        {
            OnEditing = true;
            TextEditor.IsEdting = true;
            AttachedLine.InitLineText();
            MoveTextToFront();
            TextEditor.SelectAll();
            Render();
        }

        /// <summary>
        /// The order matters. The editor text is read first, so SaveText stores the edited text,
        /// and the emptiness check that follows sees that same value. An empty result removes the
        /// label from the line.
        /// </summary>
        public void EndEditing()
        {
            OnEditing = false;
            TextEditor.IsEdting = false;
            SendTextToBack();
            ReadTextEditorContent();
            SaveText();
            CustomizePopup.Close();
            if (string.IsNullOrEmpty(Text))
            {
                AttachedLine.RemoveLineText();
            }
            Render();
        }

        /// <summary>
        /// Does nothing for lines that are neither flow-chart nor connect lines. Otherwise the text
        /// and all formatting go into the line's model, and the model is written back through the
        /// owning node with undo.
        /// </summary>
        public void SaveText()
        {
            LineBaseModel lineData = GetLineData();
            if (lineData == null)
            {
                return;
            }
            lineData.lineText = this.Text;
            TransformEditorToLineData(lineData);
            AttachedLine.AttachedNode.SetLineDataWithUndo(lineData);
        }

        #endregion
        #region 文本层显示优先事件
        /// <summary>
        /// The Contains checks keep the visual attached to exactly one parent at a time: the map's
        /// text layer or its top-visual layer.
        /// </summary>
        private void MoveTextToFront()
        {
            DrawingVisual layer = AttachedLine.Map.TextLayer;
            if (layer.Children.Contains(this))
            {
                layer.Children.Remove(this);
            }
            AttachedLine.Map.AddTopVisual(this);
        }

        /// <summary>
        /// Reverses MoveTextToFront: the visual leaves the top layer and returns to the text layer
        /// unless it is already there.
        /// </summary>
        private void SendTextToBack()
        {
            AttachedLine.Map.RemoveTopVisual(this);
            DrawingVisual layer = AttachedLine.Map.TextLayer;
            if (!layer.Children.Contains(this))
            {
                layer.Children.Add(this);
            }
        }
        #endregion
        #region 拖拽文本
        /// <summary>
        /// A drag can start only when the label is not being edited and the point lies inside its
        /// current Rect. On success the current offset is recorded as the base for DragMove.
        /// </summary>
        public bool DragStart(Point pt)
        {
            if (!OnEditing)
            {
                if (Rect.Contains(pt))
                {
                    CustomStartOffset = CustomOffset;
                    return true;
                }
            }
            return false;
        }

        public void DragMove(Point point)
        {
            // For a connect line, the drag moves the line's midpoint and the label follows the
            // line. For any other line, the label offset is the start offset plus the drag
            // distance, truncated. Example: start (10,5) plus (7.6,-3.2) gives (17.6,1.8), stored
            // as (17,1).
            Vector diff = point - DraggingStartPoint;
            MindConnectLine line = AttachedLine as MindConnectLine;
            if (line != null)
            {
                line.MoveMid(diff);
                return;
            }

            Point newPoint = CustomStartOffset + diff;
            CustomOffset = GetIntPoint(newPoint);
            AttachedLine.RefreshTextLocation();
        }
        /// <summary>
        /// Connect lines commit the final midpoint through UpdateMid. For other lines, the offset
        /// reached during the drag is written into the line model with undo; DragEnd does not
        /// recompute it from pt.
        /// </summary>
        public void DragEnd(Point pt)
        {
            MindConnectLine line = AttachedLine as MindConnectLine;
            if (line != null)
            {
                Vector diff = pt - DraggingStartPoint;
                line.UpdateMid(diff);
                return;
            }

            MindBaseNode node = AttachedLine.AttachedNode;
            LineBaseModel data = GetLineData();
            data.textOffset = CustomOffset;
            node.SetLineDataWithUndo(data);
        }

        /// <summary>
        /// Chooses which model holds the label's data by the line's runtime type. Any other line
        /// type gives null.
        /// </summary>
        private LineBaseModel GetLineData()
        {
            if (AttachedLine is FlowChartLine)
            {
                return AttachedLine.GetFlowChartLineModel();
            }
            if (AttachedLine is MindConnectLine)
            {
                return AttachedLine.GetConnectLineModel();
            }
            return null;
        }

        #endregion
        #region 显示辅助颜色控制
        public void Hover()
        {
            IsHovered = true;
            // A hovered label switches the map cursor to the four-way move cursor to show it can
            // be dragged. UnHover only asks the map to reset the cursor later.
            AttachedLine.Map.Cursor = System.Windows.Input.Cursors.SizeAll;
            Render();
        }

        public void UnHover()
        {
            IsHovered = false;
            AttachedLine.Map.NeedResetCursor = true;
            Render();
        }

        public void Select()
        {
            IsSelected = true;
            SetCustomAttribute();
            Render();
        }

        /// <summary>
        /// Reads the attributes of the whole content, not only the selected range, and publishes
        /// them as the shared current attribute.
        /// </summary>
        public void SetCustomAttribute()
        {
            CustomAttribute attribute = TextEditor.GetCustomAttributeInSelectedRange(true);
            CustomAttributeManager.ShareInstance().CustomAttribute = attribute;
        }

        public void UnSelect()
        {
            IsSelected = false;

            Render();
        }

        /// <summary>
        /// Draws the background and outline first and then lets the editor draw itself at the
        /// current box size.
        /// </summary>
        internal void Render()
        {
            RenderWithoutEditor();
            TextEditor.Render(Size);
        }

        #endregion
        #region 更新文本内容
        /// <summary>
        /// Does nothing while editing, so model updates cannot overwrite text that is still being
        /// typed. Otherwise the content is reloaded, and the line adds or removes its label
        /// depending on whether any text remains.
        /// </summary>
        public void RefreshLineText(LineBaseModel newLineData)
        {
            if (OnEditing)
            {
                return;
            }
            LoadTextEditor(newLineData);
            if (string.IsNullOrEmpty(Text))
            {
                AttachedLine.RemoveLineText();
            }
            else
            {
                AttachedLine.AddLineText();
            }
        }


        #endregion
        #region 生成图像
        /// <summary>
        /// Draws the label into an external context, for example when producing an image. An empty
        /// label draws nothing; otherwise the background rectangle comes first and the editor text
        /// goes on top.
        /// </summary>
        public void RenderInContext(DrawingContext dc)
        {
            VisualTextEditor editor = TextEditor;
            if (string.IsNullOrEmpty(Text))
            {
                return;
            }
            if (editor.Background != null)
            {
                dc.DrawRoundedRectangle(editor.Background, null, new Rect(Location, Size), 0.0, 0.0);
            }
            editor.RenderInContext(dc, Size);
        }

        public void RenderWithoutEditor()
        {
            using (DrawingContext dc = RenderOpen())
            {
                RenderWithoutEditor(dc);
            }
        }

        public void RenderWithoutEditor(DrawingContext dc)
        {
            // While editing, the box can be taller than Size to fit text that has grown past it.
            // Width is never changed here.
            Size textSize = Size;
            if (OnEditing)
            {
                textSize = new Size(Size.Width, Math.Max(TextEditor.Size.Height, Size.Height));
            }

            Rect rect = new Rect(Location, textSize);
            // A 2-unit border in the active border colour appears only during editing.
            if (OnEditing)
            {
                dc.DrawRectangle(Background, new Pen(m_activedBorderColor, 2), rect);
            }
            else
            {
                dc.DrawRectangle(Background, null, rect);
            }

            // Selection takes priority over hover. A hovered label gets a 2-unit light-blue ring,
            // a selected one a 1-unit ring in a darker blue. In both cases the rectangle is first
            // inflated by the same amount as the pen width.
            if (IsSelected || IsHovered)
            {
                double gap = _hoverGap;
                Brush brush = null;
                if (IsSelected)
                {
                    gap = _hoverGap - 1.0;
                    brush = new SolidColorBrush(Color.FromArgb(130, 100, 130, 240));
                }
                else
                {
                    brush = new SolidColorBrush(Color.FromArgb(130, 68, 192, 255));
                }

                rect.Inflate(gap, gap);
                // A frozen brush cannot be changed, so WPF does not have to track it for changes.
                if (brush.CanFreeze)
                {
                    brush.Freeze();
                }

                Pen pen = new Pen(brush, gap);

                if (IsSelected)
                {
                    using (DrawingContext drawingContext = SelectionVisual.RenderOpen())
                    {
                        drawingContext.DrawRectangle(null, pen, rect);
                    }
                }
                else
                {
                    using (DrawingContext context = SelectionVisual.RenderOpen())
                    {
                        context.DrawRectangle(null, pen, rect);
                    }
                }
            }
            else
            {
                // Opening and closing an empty context clears whatever outline was drawn before.
                using (SelectionVisual.RenderOpen()) { }
            }
        }

        #endregion
        #region 读取和修改文本框内容
        /// <summary>
        /// Of the editor's three text outputs, only the third is kept as the label text.
        /// </summary>
        private void ReadTextEditorContent(bool exitEditor = true)
        {
            TextEditor.GetFormulaText(out _, out _, out string newtext, exitEditor);
            Text = newtext;
        }

        /// <summary>
        /// Each of the three formatting lists is cleared and rebuilt from the editor, with null
        /// entries skipped. Each list has its own try block, so a conversion error is logged
        /// without stopping the other lists. The list that failed keeps only the entries added
        /// before the error.
        /// </summary>
        private void TransformEditorToLineData(LineBaseModel lineData)
        {
            if (lineData == null)
            {
                return;
            }

            lineData.TextAttributes.Clear();
            if (TextEditor.TextAttributeInfos != null)
            {
                try
                {
                    foreach (var item in TextEditor.TextAttributeInfos)
                    {
                        if (item != null)
                        {
                            TextAttributeModel model = Convertor.ConvertTextAttributeInfoToTextAttributeModel(item);

                            lineData.TextAttributes.Add(model);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", ex);
                }
            }

            lineData.FgColors.Clear();
            if (TextEditor.FgColorInfos != null)
            {
                try
                {
                    foreach (var item in TextEditor.FgColorInfos)
                    {
                        if (item != null)
                        {
                            FgColorModel model = Convertor.ConvertFgColorInfoToFgColorModel(item);

                            lineData.FgColors.Add(model);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", ex);
                }
            }

            lineData.BgColors.Clear();
            if (TextEditor.BgColorInfos != null)
            {
                try
                {
                    foreach (var item in TextEditor.BgColorInfos)
                    {
                        if (item != null)
                        {

                            BgColorModel model = Convertor.ConvertBgColorInfoToBgColorModel(item);
                            lineData.BgColors.Add(model);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", ex);
                }
            }
        }

        public Rect GetEventArea()
        {
            // Gives the same area as Rect; used as the label's hit area.
            return new Rect(Location, Size);
        }
        #endregion
        private void Editor_CaretDontChangedWhileMove(Direction moveDirection)
        {
        }

        #region 文本尺寸调整
        /// <summary>
        /// Recomputes and redraws the box whenever the text changes, including while editing.
        /// </summary>
        private void Editor_ContentChanged()
        {
            UpdateSize();
        }
        #endregion
    }
}
