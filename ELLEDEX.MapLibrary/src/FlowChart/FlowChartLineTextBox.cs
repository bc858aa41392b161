/*
 * A drawing visual that shows and edits the text label of a FlowChartLine, holding a
 * VisualTextEditor child and a SelectionVisual child that carries the hover or selection outline.
 * Construction creates the editor, wires its events and loads the text and its attribute,
 * foreground and background lists from the line's model. StartEdting moves the box to the map's
 * top layer and selects all text. EndEditing reads the text back, writes it and its styling into
 * the line model through SetFlowLineDataWithUndo, returns the box to LineTextLayer and removes the
 * label when the text is empty. Dragging shifts CustomOffset, which DragEnd commits to the model.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Font;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using ELLEDEX.Mind.FormulaLib.Visuals;
using ELLEDEX.MapLibrary.Node;
using ELLEDEX.MapLibrary.Other.Customize;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.MapLibrary.FlowChart
{
    public class FlowChartLineTextBox : DrawingVisual
    {
        /// <summary>
        /// Outline width for hover and the amount the outline rectangle grows around the box;
        /// selection uses one less.
        /// </summary>
        static protected double _hoverGap = 2;

        public FlowChartLine AttachedLine;

        public VisualTextEditor TextEditor { get; set; }

        public Point Location
        {
            get => TextEditor.Location;
            set
            {
                // The editor is placed on whole-number coordinates: (10.7, -3.2) becomes (10, -3).
                var intPt = GetIntPoint(value);
                TextEditor.Location = intPt;
            }
        }

        /// <summary>
        /// Set by UpdateSize to the editor size clamped up to MinSize; Rect, hit tests and all
        /// drawing use it.
        /// </summary>
        public Size Size { get; set; }

        public Rect Rect => new Rect(Location, Size);

        /// <summary>
        /// Loaded from and saved to the model's textOffset; DragMove changes it and then asks the
        /// line to refresh the label position.
        /// </summary>
        public Point CustomOffset { get; set; }

        public bool OnEditing { get; set; }

        public bool IsSelected { get; set; }

        public bool IsHovered { get; private set; }

        /// <summary>
        /// Plain-text copy of the label, filled from the model on load and from the editor on
        /// EndEditing; an empty value makes the line remove its label.
        /// </summary>
        public string Text = "";

        public double FontSize
        {
            get
            {
                return TextEditor.FontSize;
            }
            set
            {
                // Zero or negative sizes are ignored and the editor keeps its current size.
                if (value > 0)
                {
                    TextEditor.FontSize = value;
                }
            }
        }

        /// <summary>
        /// Lower bound for Size: an editor measuring 8 x 14 still yields a 15 x 20 box.
        /// </summary>
        public Size MinSize = new Size(15, 20);

        public Brush SelectionColor = Brushes.Blue;

        public Brush Background = Brushes.Transparent;

        public Brush m_activedBorderColor = Brushes.Transparent;

        GlyphRunTextDrawer _TextDrawer;
        EditorInnerVisual SelectionVisual;

        /// <summary>
        /// DragStart does not set this; DragMove measures the pointer delta from whatever value it
        /// holds.
        /// </summary>
        public Point DraggingStartPoint;
        public Point CustomStartOffset;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="line"></param>
        /// <param name="textDrawer"></param>
        /// <param name="shouldShowCaret">是否显示光标</param>
        internal FlowChartLineTextBox(FlowChartLine line, GlyphRunTextDrawer textDrawer, bool shouldShowCaret)
        {
            // The editor must exist first, because FontSize, Location and the handlers wired below
            // all go through it.
            TextEditor = new VisualTextEditor();

            AttachedLine = line;

            // The map becomes the editor's container only when the line has one.
            var map = AttachedLine?.Map;
            if (map != null)
            {
                TextEditor.Container = map;
            }

            TextEditor.ShouldShowCaret = shouldShowCaret;

            // Added before the editor, so the editor child draws over the outline this visual
            // holds.
            SelectionVisual = new EditorInnerVisual();
            Children.Add(SelectionVisual);

            AddEditor();

            // Loading comes last, after the events are wired and both children are in place.
            loadContent();
        }

        /// <summary>
        /// Casting to int truncates toward zero, so (2.9, -2.9) becomes (2, -2).
        /// </summary>
        public Point GetIntPoint(Point point)
        {
            return new Point(((int)point.X), ((int)point.Y));
        }

        private void TextEditor_EndEditing()
        {
            EndEditing();
        }

        private void TextEditor_CaretPositionChanged()
        {
            // On each caret move the map receives the editor's composition rectangle.
            if (AttachedLine != null)
            {
                AttachedLine.Map?.SetCompositionRect(TextEditor.GetCompositionRect());
            }
        }

        private void TextEditor_OnContentSelected(VisualTextEditor editor, Point caretLocation, Range selectedRange)
        {
            // With a non-empty selection, the map's custom attribute popup opens above the caret;
            // its callback applies the chosen attribute to the selection, reads the result back
            // and publishes it to the shared CustomAttributeManager. An empty selection closes the
            // popup instead.
            if (selectedRange.Length > 0)
            {
                var customAttribute = editor.GetCustomAttributeInSelectedRange(false);

                // Point is a struct, so this shifts only the local copy: a caret at (100, 80) puts
                // the popup at (100, 55).
                caretLocation.Offset(0, -25);

                AttachedLine.Map.ShowCustomAttributePop(caretLocation, customAttribute, (CustomAttribute attribute, AttributeChangeType changeType) =>
                {
                    editor.updateEditorWithCustomAttribute(attribute, changeType, false);
                    customAttribute = editor.GetCustomAttributeInSelectedRange(false);
                    CustomAttributeManager.ShareInstance().CustomAttribute = customAttribute;
                });
            }
            else
            {
                CustomizePopup.Close();
            }
        }



        private void loadContent()
        {
            // The drawer has to exist before LoadTextEditor hands it to LoadContent; this call
            // also sets FontSize to 12.
            _TextDrawer = LoadDefaultTextDrawer();

            var lineModel = AttachedLine.GetModel();

            // No refresh here, because the editor content is not loaded yet.
            UpdateTextBackandSkin(false);

            LoadTextEditor(lineModel);
        }


        private void LoadTextEditor(FlowChartLineModel lineModel)
        {
            Text = lineModel.lineText;

            // Old content is cleared before the new text is loaded, so a reload replaces the label
            // rather than appending to it.
            TextEditor.ClearAllContent();
            TextEditor.LoadContent(Text, null, null, _TextDrawer,null);
            TextEditor.FormulaProgressEnable = false;
            TextEditor.AllowInsertTableData = false;
            //绑定定制数据
            TextEditor.TextAttributeInfos = GetTextAttributeInfos(lineModel.TextAttributes);
            //文字颜色
            TextEditor.FgColorInfos = GetfgColorInfos(lineModel.FgColors);
            //背景颜色
            TextEditor.BgColorInfos = GetbgColorInfos(lineModel.BgColors);

            CustomOffset = lineModel.textOffset;
            TextEditor.Margin = new Point(1, 1);
            TextEditor.DisplayContent(500);
            // Runs after the content is displayed, so Size reflects the laid-out text and the box
            // is redrawn.
            UpdateSize();
        }

        public void UpdateTextBackandSkin(bool needRefresh = true)
        {
            // The map is reached through the line's attached node; without one, colors stay as
            // they are and nothing is redrawn.
            var map = AttachedLine?.AttachedNode?.Map;
            if (map != null)
            {
                TextEditor.Background = new SolidColorBrush(map.GetMapBack());
                TextEditor.Foreground = new SolidColorBrush(map.Skin.normalNodeTextColor);
                TextEditor.SetCaretByBackground(map.Skin.normalNodeBackColor);

                if (needRefresh)
                {
                    Render();
                }
            }
        }

        /// <summary>
        /// 设置字体效果
        /// </summary>
        /// <param name="textAttributeModels"></param>
        /// <returns></returns>
        public List<TextAttributeInfo> GetTextAttributeInfos(List<TextAttributeModel> textAttributeModels)
        {
            List<TextAttributeInfo> infos = new List<TextAttributeInfo>();
            // Null or empty input gives an empty list, never null; entries are converted one to
            // one, in order.
            if (textAttributeModels != null && textAttributeModels.Any())
            {
                foreach (var model in textAttributeModels)
                {
                    var info = Convertor.ConvertTextAttributeModelToTextAttributeInfo(model);
                    infos.Add(info);
                }
            }
            return infos;
        }


        /// <summary>
        /// 字体背景颜色
        /// </summary>
        /// <param name="bgColorModels"></param>
        /// <returns></returns>
        public List<BgColorInfo> GetbgColorInfos(List<BgColorModel> bgColorModels)
        {
            List<BgColorInfo> infos = new List<BgColorInfo>();
            // Null entries are skipped, so the result can be shorter than the input.
            if (bgColorModels != null && bgColorModels.Count > 0)
            {
                foreach (BgColorModel bgColorModel in bgColorModels)
                {
                    if (bgColorModel != null)
                    {
                        BgColorInfo bgColorInfo = Convertor.ConvertBgColorModelToBgColorInfo(bgColorModel);
                        infos.Add(bgColorInfo);
                    }
                }
            }
            return infos;
        }


        /// <summary>
        /// 字体颜色
        /// </summary>
        /// <param name="fgColorModels"></param>
        /// <returns></returns>
        public List<FgColorInfo> GetfgColorInfos(List<FgColorModel> fgColorModels)
        {
            List<FgColorInfo> infos = new List<FgColorInfo>();
            // As with background colors, a null or empty input gives an empty list and null
            // entries are dropped.
            if (fgColorModels != null && fgColorModels.Count > 0)
            {
                foreach (var fgColorModel in fgColorModels)
                {
                    if (fgColorModel != null)
                    {
                        FgColorInfo fgColorInfo = Convertor.ConvertFgColorModelToFgColorInfo(fgColorModel);
                        infos.Add(fgColorInfo);
                    }
                }
            }
            return infos;
        }


        public GlyphRunTextDrawer LoadDefaultTextDrawer()
        {
            var src = FontUtil.DefaultFontFamily.Source;
            var gap = FontUtil.DefaultLineGap;

            // Side effect: the editor's font size is reset to 12 whenever the default drawer is
            // loaded.
            FontSize = 12;
            return GlyphRunTextDrawer.Create(src, 0, gap);
        }

        public void UpdateSize()
        {
            // The box grows with the text but never shrinks below MinSize: an editor of 40 x 12
            // gives 40 x 20.
            var size = TextEditor.Size;
            var width = Math.Max(size.Width, MinSize.Width);
            var height = Math.Max(size.Height, MinSize.Height);
            Size = new Size(width, height);
            Render();
        }

        private void AddEditor()
        {
            // Content changes resize the box, end of editing saves it, and selection changes drive
            // the attribute popup.
            TextEditor.ContentChanged += Editor_ContentChanged;
            TextEditor.EndEditing += TextEditor_EndEditing;
            TextEditor.OnContentSelected += TextEditor_OnContentSelected;
            TextEditor.CaretPositionChanged += TextEditor_CaretPositionChanged;
            TextEditor.CaretDontChangedWhileMove += Editor_CaretDontChangedWhileMove;
            TextEditor.BorderRadius = 0;

            Children.Add(TextEditor);
        }

        public void StartEdting()
        {
            // OnEditing makes RefreshLineText ignore model updates and makes RenderWithoutEditor
            // draw the active border.
            OnEditing = true;
            TextEditor.IsEdting = true;

            AttachedLine.InitLineText();
            MoveTextToFront();

            TextEditor.SelectAll(true);

            Render();
        }


        public void EndEditing()
        {
            OnEditing = false;
            TextEditor.IsEdting = false;
            // The box returns to LineTextLayer before the content is read and saved; empty text
            // then removes the label only after the save.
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


        public void SaveText()
        {
            // The current model is fetched, updated with the text and styling, and written back
            // through the undoable setter.
            var lineData = AttachedLine.GetModel();
            lineData.lineText = Text;
            TransformEditorToLineData(lineData);
            AttachedLine.AttachedNode.SetFlowLineDataWithUndo(lineData, true, true, false);
        }


        private void MoveTextToFront()
        {
            // A WPF visual can have only one parent, so the box leaves LineTextLayer before the
            // map adds it elsewhere.
            var layer = AttachedLine.Map.LineTextLayer;

            if (layer.Children.Contains(this))
            {
                layer.Children.Remove(this);
            }

            AttachedLine.Map.AddVisual(this, false);
        }

        private void SendTextToBack()
        {
            AttachedLine.Map.RemoveVisual(this);
            var layer = AttachedLine.Map.LineTextLayer;

            // The Contains check stops a second add when the box is already in the layer.
            if (!layer.Children.Contains(this))
            {
                layer.Children.Add(this);
            }
        }


        public bool DragStart(Point pt)
        {
            // A drag starts only on a point inside the box, and the offset at that moment becomes
            // the base for DragMove.
            if (Rect.Contains(pt))
            {
                CustomStartOffset = CustomOffset;
                return true;
            }
            return false;
        }

        public void DragMove(Point point)
        {
            // With a start offset of (10, 5), DraggingStartPoint (100, 100) and the pointer at
            // (112.6, 93.2), the delta is (12.6, -6.8), newLoc is (22.6, -1.8) and CustomOffset
            // becomes (22, -1).
            var delta = point - DraggingStartPoint;
            var newLoc = CustomStartOffset + delta;
            CustomOffset = GetIntPoint(newLoc);

            AttachedLine.RefreshTextLocation();
        }

        public void DragEnd(Point pt)
        {
            // The model is changed only here; during DragMove the offset lives only in
            // CustomOffset.
            var node = AttachedLine.AttachedNode;

            var modelLine = AttachedLine.GetModel();
            modelLine.textOffset = CustomOffset;
            node.SetFlowLineDataWithUndo(modelLine, true, true, false);
        }

        public void Hover()
        {
            // Hover state feeds the outline drawn in RenderWithoutEditor.
            IsHovered = true;
            AttachedLine.Map.Cursor = Cursors.SizeAll;
            Render();
        }


        public void UnHover()
        {
            IsHovered = false;
            AttachedLine.Map.Cursor = Cursors.SizeAll;
            Render();
        }

        public void Select()
        {
            // Besides the flag, the attributes of the whole editor selection are published to the
            // shared CustomAttributeManager.
            IsSelected = true;

            SetCustomAttribute();

            Render();
        }

        public void SetCustomAttribute()
        {
            var customAttribute = TextEditor.GetCustomAttributeInSelectedRange(true);
            CustomAttributeManager.ShareInstance().CustomAttribute = customAttribute;
        }

        public void UnSelect()
        {
            IsSelected = false;
            Render();
        }

        internal void Render()
        {
            // The background and outline are drawn first, then the editor renders at the clamped
            // Size.
            RenderWithoutEditor();
            TextEditor.Render(Size);
        }

        public void RefreshLineText(FlowChartLineModel newLineData)
        {
            // While editing, a model refresh is ignored so it cannot replace text being typed.
            if (OnEditing)
            {
                return;
            }

            LoadTextEditor(newLineData);

            if (string.IsNullOrEmpty(Text))
            {
                AttachedLine.RemoveLineText();
            }
        }

        public void RenderInContext(DrawingContext dc)
        {
            VisualTextEditor editor = TextEditor;

            // Empty text draws nothing, not even the background; the editor content follows the
            // background rectangle.
            if (string.IsNullOrEmpty(this.Text))
            {
                return;
            }
            if (editor.Background!=null)
            {
                dc.DrawRoundedRectangle(editor.Background, null, new Rect(Location, Size), 0, 0);
            }
            editor.RenderInContext(dc, Size, false);
        }

        public void RenderWithoutEditor()
        {
            using (var dc = RenderOpen())
            {
                RenderWithoutEditor(dc);
            }
        }

        public void RenderWithoutEditor(DrawingContext dc)
        {
            var size = Size;
            // While editing, the height follows the editor if it is taller: Size 60 x 20 with an
            // editor height of 34 draws 60 x 34.
            if (OnEditing)
            {
                size = new Size(Size.Width, Math.Max(TextEditor.Size.Height, Size.Height));
            }
            Rect r = new Rect(Location, size);

            if (OnEditing)
            {
                dc.DrawRectangle(Background, new Pen(this.m_activedBorderColor, 2f),r);
            }
            else
            {
                dc.DrawRectangle(Background, null, r);
            }

            if (IsSelected || IsHovered)
            {
                // Selection wins over hover: a selected box gets a 1-wide outline and a hovered
                // one a 2-wide outline.
                var width = _hoverGap;
                Brush keyBrush = null;
                if (IsSelected)
                {
                    width = _hoverGap - 1;
                    keyBrush = new SolidColorBrush(Color.FromArgb(130, 100, 130, 240));
                }
                else
                {
                    keyBrush = new SolidColorBrush(Color.FromArgb(130, 68, 192, 255));
                }

                // The outline grows by its own width on each side: a box at (10, 10, 60, 20) that
                // is selected is outlined at (9, 9, 62, 22).
                r.Inflate(width, width);

                // Freezing makes the brush read-only before the pen takes it.
                if (keyBrush.CanFreeze)
                {
                    keyBrush.Freeze();
                }

                var pen = new Pen(keyBrush, width);

                if (IsSelected)
                {
                    using (DrawingContext sdc = SelectionVisual.RenderOpen())
                    {
                        sdc.DrawRectangle(null, pen, r);
                    }
                }
                else
                {
                    using (DrawingContext sdc = SelectionVisual.RenderOpen())
                    {
                        sdc.DrawRectangle(null, pen, r);
                    }
                }
            }
            else
            {
                // Opening and closing an empty context clears any outline left over from an
                // earlier hover or selection.
                using (DrawingContext sdc = SelectionVisual.RenderOpen())
                {

                }
            }
        }


        private void ReadTextEditorContent(bool exitEditor = true)
        {
            // Only the plain text is kept; the formula and table lists the editor returns are
            // discarded.
            TextEditor.GetFormulaText(out List<FormulaInfo> _, out List<TableInfo> _, out string text, exitEditor);
            Text = text;
        }

        private void TransformEditorToLineData(FlowChartLineModel lineData)
        {
            // Each model list is cleared and then refilled from the editor, so a null editor list
            // leaves the model list empty. An exception while converting stops that list part way
            // and logs it, but the remaining lists are still processed.
            if (lineData == null)
            {
                return;
            }

            //保存定制数据
            lineData.TextAttributes.Clear();
            if (TextEditor.TextAttributeInfos != null)
            {
                try
                {
                    foreach (var info in TextEditor.TextAttributeInfos)
                    {
                        if (info != null)
                        {
                            var model = Convertor.ConvertTextAttributeInfoToTextAttributeModel(info);
                            lineData.TextAttributes.Add(model);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", e);
                }
            }

            lineData.FgColors.Clear();
            if (TextEditor.FgColorInfos != null)
            {
                try
                {
                    foreach (var info in TextEditor.FgColorInfos)
                    {
                        if (info != null)
                        {
                            var model = Convertor.ConvertFgColorInfoToFgColorModel(info);
                            lineData.FgColors.Add(model);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", e);
                }
            }

            lineData.BgColors.Clear();
            if (TextEditor.BgColorInfos != null)
            {
                try
                {
                    foreach (var info in TextEditor.BgColorInfos)
                    {
                        if (info != null)
                        {
                            var model = Convertor.ConvertBgColorInfoToBgColorModel(info);
                            lineData.BgColors.Add(model);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException("保存线条文本框字体相关数据时出错！", e);
                }
            }
        }

        public Rect GetEventArea()
        {
            return new Rect(Location, Size);
        }

        private void Editor_CaretDontChangedWhileMove(Direction moveDirection)
        {
        }

        private void Editor_CaretPositionChanged()
        {
        }

        void Editor_ContentChanged()
        {
            // Every content change resizes and redraws the box, so it tracks the text while
            // typing.
            UpdateSize();
        }
    }
}
