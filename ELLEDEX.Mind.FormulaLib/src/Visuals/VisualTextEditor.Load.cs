/*
 * Loads and saves an editor's content as plain text with formula and table blocks embedded at
 * character positions, and sets up the visuals, caret and mouse selection across those blocks.
 * LoadContent takes text plus FormulaInfo and TableInfo lists and makes sure each item sits on a
 * space character, inserting one where needed and shifting later positions by the count inserted.
 * GetFormulaText does the reverse with the live blocks: it sorts them by Location, applies the
 * same space rule and returns the text with matching info lists, and optionally trims trailing
 * whitespace through RemoveLastSpaceAndEnter. Both constructors go through CommonInit, which
 * builds the visual host that holds the selection, text and caret. MixedSelectionWithPoint puts
 * two mouse points in document order and hands the end blocks to SelectBlocks.
 */
using ELLEDEX.Constant.Enums;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Drawer.TextLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    public partial class VisualTextEditor : EditorInnerVisual
    {
        public bool AllowInsertTableData = true;

        public double BorderRadius = 5.0;

        private bool m_SetEditAllow = true;

        private Brush m_selectionColor = new SolidColorBrush(Color.FromArgb(byte.MaxValue, 180, 216, 253));

        private double _fontSize = 16.0;

        protected int CaretSize = 20;

        private bool _shouldShowCaret = true;

        private List<FormulaBlock> _SelectedFormulas = new List<FormulaBlock>();

        private List<TableBlock> _SelectedTables = new List<TableBlock>();

        public bool FormulaProgressEnable = true;

        private Point _moveStartPoint = new Point(-1, -1);

        /// <summary>
        /// Device scale factors, set in LoadContent and loadTextContent as system DPI divided by
        /// 96; at 144 DPI the factor is 1.5, at 96 DPI it is 1.0.
        /// </summary>
        private double m_scaleX = 1.0;

        private double m_scaleY = 1.0;

        public string CurrentStructAssociateText = "";

        public ELLEDEX.Business.Undo.MMUndoManager UndoMG { get; set; }

        /// <summary>
        /// Setting a different brush also pushes it to every table's inner Table through
        /// Dispatcher.Invoke, which runs each assignment synchronously on the UI thread. The null
        /// check on Tables matters because CommonInit sets Foreground before InitTable runs.
        /// </summary>
        public Brush Foreground
        {
            get
            {
                return this._Foreground;
            }
            set
            {
                if (this._Foreground != value)
                {
                    this._Foreground = value;
                    if (this.Tables != null && this.Tables.Count > 0)
                    {
                        foreach (TableBlock table in this.Tables)
                        {
                            base.Dispatcher.Invoke(delegate
                            {
                                table.Table.Foreground = this._Foreground;
                            });
                        }
                    }
                }
            }
        }

        public Brush Background { get; set; }

        /// <summary>
        /// A real change first ends any pending IME composition and clears its text, then raises
        /// OnEdtingChanged. The check below runs on every set, even when the value did not change,
        /// so setting false always drops the active block.
        /// </summary>
        public bool IsEdting
        {
            get
            {
                return this._isEdting;
            }
            set
            {
                if (this._isEdting != value)
                {
                    this._isEdting = value;
                    if (!string.IsNullOrEmpty(this.imeInputText))
                    {
                        this.OnIMEEndComposition();
                        this.imeInputText = null;
                    }
                    this.OnEdtingChanged();
                }
                // Passing null to ChangeActiveBlock leaves no block active once editing stops.
                if (!this.IsEdting && this.ActiveVisual != null)
                {
                    this.ChangeActiveBlock(null, Direction.None, true);
                }
            }
        }

        /// <summary>
        /// Each change calls LoadCaret, which adds the caret to the visual host or removes it. It
        /// needs _visualHost, so it must not change before LoadVisualElement has run.
        /// </summary>
        public bool ShouldShowCaret
        {
            get
            {
                return this._shouldShowCaret;
            }
            set
            {
                if (this._shouldShowCaret != value)
                {
                    this._shouldShowCaret = value;
                    this.LoadCaret();
                }
            }
        }

        public Point CommonNodeMargin { get; set; }

        public Point MainNodeMargin { get; set; }

        public Point RootNodeMargin { get; set; }

        public event StringArgDeleWork ShowErrorMessage;

        public event BoolArgDeleWork FormulaEditingStateChanged;

        public event NoArgsDeleWork FormulaModeChanged;

        public event TextInfoArgDeleWork OnAssociate;

        public event SendEventHandle AssociateFormProgressEvent;

        public event NoArgsDeleWork SaveDataEvent;

        public event NoArgsDeleWork EndEditing;

        public event NoArgsDeleWork UpdateUndoInfo;

        private Point MoveStartPoint
        {
            get
            {
                return this._moveStartPoint;
            }
            set
            {
                if (!this._moveStartPoint.Equals(value))
                {
                    this._moveStartPoint = value;
                }
            }
        }

        public event DeleWork ContentChanged;

        public event DeleWork CaretPositionChanged;

        public event ContentSelected OnContentSelected;

        public event ContentSelected OnCellContentSelectChanged;

        public event DirectionDeleWork CaretDontChangedWhileMove;

        /// <summary>
        /// Builds an editor filled with fixed sample text, formulas and a table from
        /// loadTextContent, using the default font family and line gap, and starts it in editing
        /// mode.
        /// </summary>
        internal VisualTextEditor(IKeyboardOwner canvas)
        {
            this.Container = canvas;
            this.CommonInit();
            string fontSource = FontUtil.DefaultFontFamily.Source;
            double defaultLineGap = FontUtil.DefaultLineGap;
            GlyphRunTextDrawer textDrawer = GlyphRunTextDrawer.Create(fontSource, 0, defaultLineGap);
            this.loadTextContent(textDrawer);
            // Setting IsEdting here runs its setter, which raises OnEdtingChanged and drops any
            // active block.
            this.IsEdting = true;
            this.InitLinkData();
            this.InitAttributeInfo();
        }

        /// <summary>
        /// Runs only CommonInit; text, the text drawer and links are supplied later through
        /// LoadContent and SetTextDrawer.
        /// </summary>
        public VisualTextEditor()
        {
            this.CommonInit();
        }

        /// <summary>
        /// Initialises state shared by both constructors: the node margins, a new undo manager,
        /// default black-on-white brushes, an empty formula list, tables, link data and attribute
        /// info, and finally the visual elements.
        /// </summary>
        private void CommonInit()
        {
            this.m_insertLocationBeforeIME = -1;
            this.CommonNodeMargin = new Point(4.0, 4.0);
            this.MainNodeMargin = new Point(8.0, 10.0);
            this.RootNodeMargin = new Point(10.0, 12.0);
            this.UndoMG = new ELLEDEX.Business.Undo.MMUndoManager();
            // At this point Tables has not been set up yet by InitTable, so the Foreground
            // setter's null check skips pushing the brush to tables.
            this.Foreground = new SolidColorBrush(Colors.Black);
            this.Background = new SolidColorBrush(Colors.White);
            this.Formulas = new List<FormulaBlock>();
            this.InitTable();
            this.InitLinkData();
            this.InitAttributeInfo();
            // This must come last here because it creates _visualHost, which LoadCaret and the
            // ShouldShowCaret setter depend on.
            this.LoadVisualElement();
        }

        /// <summary>
        /// Creates separate inner visuals for the selection and the text and puts them, then the
        /// caret through LoadCaret, into a VisualHost. That host is the one child this editor adds
        /// to its Children.
        /// </summary>
        private void LoadVisualElement()
        {
            this.TextVisual = new EditorInnerVisual();
            this.SelectionVisual = new EditorInnerVisual();
            this._visualHost = new VisualHost();
            this._visualHost.Visuals = new List<Visual>();
            this._visualHost.AddVisual(this.SelectionVisual);
            this._visualHost.AddVisual(this.TextVisual);
            this.LoadCaret();
            base.Children.Add(this._visualHost);
        }

        /// <summary>
        /// The caret is created once with CaretSize and reused afterwards. The Contains check keeps
        /// repeated show calls from adding it to the host twice.
        /// </summary>
        private void LoadCaret()
        {
            if (this._shouldShowCaret)
            {
                if (this.Caret == null)
                {
                    this.Caret = new VisualCaret(this.CaretSize);
                }
                if (!this._visualHost.Visuals.Contains(this.Caret))
                {
                    this._visualHost.AddVisual(this.Caret);
                }
            }
            else if (this.Caret != null)
            {
                // The caret object itself is kept, so showing it again reuses the same instance
                // with its original size.
                this._visualHost.RemoveVisual(this.Caret);
            }
        }

        private void dumpEditors(List<EditorBlock> editors, string strTitle)
        {
        }

        /// <summary>
        /// Matches by reference and removes only the first match; a block not in the list is
        /// ignored.
        /// </summary>
        private void RemoveFormulaFromEditorBlock(List<EditorBlock> editors, BlockBase blockRemove)
        {
            int index = -1;
            for (int i = 0; i < editors.Count; i++)
            {
                if (editors[i] == blockRemove)
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
            {
                return;
            }
            editors.RemoveAt(index);
        }

        /// <summary>
        /// A null removal list is accepted and does nothing.
        /// </summary>
        private void RemoveFormulaFromEditorBlockList(List<EditorBlock> editors, List<BlockBase> blocksRemove)
        {
            if (blocksRemove != null)
            {
                foreach (BlockBase item in blocksRemove)
                {
                    this.RemoveFormulaFromEditorBlock(editors, item);
                }
            }
        }

        /// <summary>
        /// Collects all formula and table blocks, shifts their positions so that each sits on a
        /// space in m_originalText, and outputs their infos together with the updated text. The
        /// blocks' Location values and m_originalText are changed in place, so the editor keeps the
        /// inserted spaces after this call. With exitVisual false the active visual stays active
        /// and trailing whitespace is kept.
        /// </summary>
        public void GetFormulaText(out List<FormulaInfo> formulaInfos, out List<ELLEDEX.Business.Model.Table.TableInfo> tableInfos, out string text, bool exitVisual = true)
        {
            formulaInfos = new List<FormulaInfo>();
            List<EditorBlock> editors = new List<EditorBlock>();
            if (this.Formulas != null)
            {
                editors.AddRange(this.Formulas);
            }
            tableInfos = new List<ELLEDEX.Business.Model.Table.TableInfo>();
            if (this.Tables != null && this.Tables.Count > 0)
            {
                editors.AddRange(Tables);
            }
            if (editors.Count > 0)
            {
                bool debugLog = VisualTextEditor.DebugLog;
                if (debugLog)
                {
                    this.dumpEditors(editors, "GetFormulaText-1");
                }
                // The active visual is made inactive and cleared before export. If it is a
                // Formula, the blocks that verifyFormulaValiable returns are left out of this
                // export list only.
                if (this.ActiveVisual != null & exitVisual)
                {
                    EditorVisual editorVisual = this.ActiveVisual;
                    this.ActiveVisual.Inactive(true);
                    this.ActiveVisual = null;
                    Formula formula = editorVisual as Formula;
                    if (formula != null)
                    {
                        List<BlockBase> invalidBlocks = this.verifyFormulaValiable(formula);
                        this.RemoveFormulaFromEditorBlockList(editors, invalidBlocks);
                    }
                }
                if (debugLog)
                {
                    this.dumpEditors(editors, "GetFormulaText-2");
                }
                // OrderBy is a stable sort, so a formula and a table at the same Location keep the
                // order in which they were added: formulas first.
                editors = editors.OrderBy((EditorBlock e) => e.Location).ToList();
                // offset counts the spaces inserted for earlier blocks and moves each later
                // block's Location past them.
                int offset = 0;
                // Example: text "ab c" with blocks at 1 and 2. The block at 1 lands on 'b', so a
                // space is inserted, giving "a b c", and offset becomes 1. The next block moves
                // from 2 to 3, which is already a space, so nothing more is inserted.
                foreach (EditorBlock item in editors)
                {
                    item.Location += offset;
                    // A block whose shifted Location falls outside the text is not exported, but
                    // its Location has still been changed.
                    if (item.Location >= 0 && item.Location < this.m_originalText.Length)
                    {
                        if (this.m_originalText[item.Location] != ' ')
                        {
                            this.m_originalText = this.m_originalText.Insert(item.Location, " ");
                            offset++;
                        }
                        if (item is FormulaBlock formulaBlock)
                        {
                            FormulaInfo formulaInfo = new FormulaInfo(formulaBlock.Latex, formulaBlock.Location);
                            formulaInfos.Add(formulaInfo);
                        }
                        else if (item is TableBlock tableBlock)
                        {
                            ELLEDEX.Business.Model.Table.TableInfo tableInfo = tableBlock.ConvertToTableInfo();
                            tableInfos.Add(tableInfo);
                        }
                    }
                }
            }
            // Trailing whitespace is trimmed only when leaving the visual, so a call made while
            // still editing keeps the caret's text intact.
            if (exitVisual)
            {
                this.RemoveLastSpaceAndEnter(formulaInfos);
            }
            text = this.m_originalText;
        }

        /// <summary>
        /// Trims trailing spaces and line breaks from m_originalText without removing the space
        /// that holds the last embedded formula or table. Nothing happens unless the text ends in a
        /// space or a newline. The text is not assigned directly; the cut is made through
        /// RemoveText.
        /// </summary>
        public void RemoveLastSpaceAndEnter(List<FormulaInfo> formulaInfos)
        {
            string text = this.m_originalText;
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            if (this.m_originalText.EndsWith(" ") || this.m_originalText.EndsWith("\r\n") || this.m_originalText.EndsWith("\n"))
            {
                // Tables must not be null here, since Any is called on it directly.
                if (this.Tables.Any() || formulaInfos.Any())
                {
                    // keepLength is one past the highest formula index or table Location. Example:
                    // text "ab  \r\n" (length 6) with a formula at 2 gives keepLength 3; the head
                    // is "ab " and the tail " \r\n" trims to empty, leaving "ab " (length 3).
                    int keepLength = 0;
                    if (formulaInfos.Any())
                    {
                        FormulaInfo formulaInfo = formulaInfos.OrderBy((FormulaInfo p) => p.Index).Last();
                        if (formulaInfo != null)
                        {
                            keepLength = formulaInfo.Index + 1;
                        }
                    }
                    if (this.Tables.Any())
                    {
                        TableBlock tableBlock = this.Tables.OrderBy((TableBlock p) => p.Location).Last();
                        if (tableBlock != null)
                        {
                            keepLength = Math.Max(keepLength, tableBlock.Location + 1);
                        }
                    }
                    if (keepLength > 0)
                    {
                        string head = text.Substring(0, keepLength);
                        string tail = text.Substring(keepLength).TrimEnd();
                        text = head + tail;
                    }
                }
                else
                {
                    text = text.TrimEnd();
                }
                // The new text is always a prefix of the old one, so the removal starts at the new
                // length and covers the difference: 3 characters in the example above.
                if (text != this.m_originalText)
                {
                    int oldLength = this.m_originalText.Length;
                    int newLength = text.Length;
                    this.RemoveText("RemoveLastSpaceAndEnter", new ELLEDEX.Business.Model.Basic.Range(newLength, oldLength - newLength), true, true);
                }
            }
        }

        /// <summary>
        /// Returns the bottom-right corner of the last laid-out line, converted by
        /// GetAbsolutePoint. With no lines it returns (0,0) without any conversion.
        /// </summary>
        public Point GetLastTextPosition()
        {
            if (!this._lines.Any())
            {
                return default(Point);
            }
            GlyphRunLine glyphRunLine = this._lines.Last();
            Point point = new Point(glyphRunLine.X + glyphRunLine.Width, glyphRunLine.Y + glyphRunLine.Height);
            return this.GetAbsolutePoint(point);
        }

        public Point GetCaretPosition()
        {
            return this.Caret.Position;
        }

        public double GetCaretHeight()
        {
            return this.Caret.Height;
        }

        /// <summary>
        /// Replaces the text with the given content, where null becomes "", and embeds formulas and
        /// tables at their positions, inserting a space wherever an item's position holds another
        /// character. The passed-in FormulaInfo.Index and TableInfo.loc values are changed in
        /// place. The formula list is reset here, but Tables is not.
        /// </summary>
        public void LoadContent(string text, List<FormulaInfo> formulaInfos, List<ELLEDEX.Business.Model.Table.TableInfo> tableInfos, GlyphRunTextDrawer textDrawer, List<LinkInfo> links = null)
        {
            this.m_originalText = text;
            if (this.m_originalText == null)
            {
                this.m_originalText = "";
            }
            // Example: at 120 DPI both factors are 1.25.
            this.m_scaleX = SystemHandler.DpiX / 96.0;
            this.m_scaleY = SystemHandler.DpiY / 96.0;
            this.Formulas = new List<FormulaBlock>();
            // Dispatcher.Invoke runs this block synchronously on the UI thread, so every item has
            // been added before the drawer and links are assigned below.
            base.Dispatcher.Invoke(delegate
            {
                Dictionary<int, object> itemsByIndex = new Dictionary<int, object>();
                if (formulaInfos?.Count > 0)
                {
                    foreach (FormulaInfo formulaInfo in formulaInfos)
                    {
                        // Items are keyed by position, so two items with the same position make
                        // Dictionary.Add throw ArgumentException, whether they are formulas or
                        // tables.
                        itemsByIndex.Add(formulaInfo.Index, formulaInfo);
                    }
                }
                if (tableInfos?.Count > 0)
                {
                    foreach (ELLEDEX.Business.Model.Table.TableInfo tableInfo in tableInfos)
                    {
                        itemsByIndex.Add(tableInfo.loc, tableInfo);
                    }
                }
                if (itemsByIndex.Count > 0)
                {
                    int offset = 0;
                    // Processing in ascending position order lets one running offset correct every
                    // later item for the spaces inserted before it.
                    List<int> sortedKeys = itemsByIndex.Keys.OrderBy((int o) => o).ToList();
                    int placed = 0;
                    foreach (int key in sortedKeys)
                    {
                        object item = itemsByIndex[key];
                        if (item is FormulaInfo formulaInfo)
                        {
                            // Same rule as in GetFormulaText: the position is shifted first, then
                            // a space is inserted only if that character is not already one.
                            formulaInfo.Index += offset;
                            if (formulaInfo.Index >= 0 && formulaInfo.Index < this.m_originalText.Length)
                            {
                                if (this.m_originalText[formulaInfo.Index] != ' ')
                                {
                                    this.m_originalText = this.m_originalText.Insert(formulaInfo.Index, " ");
                                    offset++;
                                }
                                this.AddFormulaAtom(formulaInfo.Latex, formulaInfo.Index, this.FontSize);
                                placed++;
                            }
                            continue;
                        }
                        if (!(item is ELLEDEX.Business.Model.Table.TableInfo tableInfo2))
                        {
                            continue;
                        }
                        tableInfo2.loc += offset;
                        if (tableInfo2.loc >= 0 && tableInfo2.loc < this.m_originalText.Length)
                        {
                            if (this.m_originalText[tableInfo2.loc] != ' ')
                            {
                                this.m_originalText = this.m_originalText.Insert(tableInfo2.loc, " ");
                                offset++;
                            }
                            this.AddTable(tableInfo2);
                            placed++;
                        }
                    }
                    // Keys from index `placed` onward in the sorted list are each appended at the
                    // end on a new trailing space. Example: text "ab" with one formula at 5, which
                    // is out of range, so placed stays 0; the formula gets Index 2 and the text
                    // becomes "ab ".
                    if (placed < sortedKeys.Count)
                    {
                        for (; placed < sortedKeys.Count; placed++)
                        {
                            int restKey = sortedKeys[placed];
                            object restItem = itemsByIndex[restKey];
                            if (restItem is FormulaInfo formulaInfo2)
                            {
                                formulaInfo2.Index = this.m_originalText.Length;
                                this.m_originalText += " ";
                                this.AddFormulaAtom(formulaInfo2.Latex, formulaInfo2.Index, this.FontSize);
                            }
                            else if (restItem is ELLEDEX.Business.Model.Table.TableInfo tableInfo3)
                            {
                                tableInfo3.loc = this.m_originalText.Length;
                                this.m_originalText += " ";
                                this.AddTable(tableInfo3);
                            }
                        }
                    }
                }
            });
            // These assignments happen only after the dispatcher work above has finished.
            this._textDrawer = textDrawer;
            this.LinkInfos = links;
        }

        /// <summary>
        /// Fills the editor with fixed sample text, plus formulas and one table placed at its
        /// spaces, for the internal constructor.
        /// </summary>
        private void loadTextContent(GlyphRunTextDrawer textDrawer)
        {
            string source = FontUtil.DefaultFontFamily.Source;
            this.m_originalText = "公式红色背景表示当前光标位置不能换行\r\n绿色背景表示当前光标位置可以换行： 放大\r\n 人很好";
            string latex = "a = \\int_a^b \\sum_{i,j=1}^ng_{ij}\\left(\\gamma(t)#\\right) ";
            this.AddFormulaAtom(latex, 0, this.FontSize);
            this.Formulas = new List<FormulaBlock>();
            bool tableAdded = false;
            // Each space at an even index gets the long sample formula, and only the first space
            // at an odd index gets a table.
            for (int i = 0; i < this.m_originalText.Length; i++)
            {
                char c = this.m_originalText[i];
                if (c == ' ')
                {
                    if (i % 2 == 0)
                    {
                        string longLatex = "a = \\int_a^b \\sum_{i,j=1}^ng_{ij}\\left(\\gamma(t)#\\right) \\left[\\frac{d哈}{dt}x^i1\\circ1\\gamma(t) \\right] \\left{\\frac{d}{dt}x^j\\circ\\gamma(t) \\right} \\bigcirc";
                        this.AddFormulaAtom(longLatex, i, this.FontSize);
                    }
                    else if (!tableAdded)
                    {
                        this.AddTable(i);
                        tableAdded = true;
                    }
                }
            }
            // The closing formula is placed on a newly appended space, so it sits at the last
            // index before the trailing sample text is added.
            this.m_originalText += " ";
            this.AddFormulaAtom("\\left{\\frac{d}{dt}x^j\\circ\\gamma(t) \\right} \\bigcirc", this.m_originalText.Length - 1, this.FontSize);
            this.m_originalText += "结束的文本部分!";
            this.m_scaleX = SystemHandler.DpiX / 96.0;
            this.m_scaleY = SystemHandler.DpiY / 96.0;
            this._textDrawer = textDrawer;
        }

        /// <summary>
        /// Stores the drawer and also passes it to each table's inner Table, so table cells lay out
        /// text with the same drawer.
        /// </summary>
        public void SetTextDrawer(GlyphRunTextDrawer drawer)
        {
            this._textDrawer = drawer;
            if (this.Tables != null && this.Tables.Count > 0)
            {
                foreach (TableBlock table in this.Tables)
                {
                    table.Table.SetTextDrawer(drawer);
                }
            }
        }

        /// <summary>
        /// Decides whether the caret may leave the given formula in the given direction. Left,
        /// Right and None are allowed whenever _EditPlace exists. Up needs the formula's line to
        /// have a line above it, and Down needs one below, so a single-line layout refuses both.
        /// </summary>
        private bool CheckMoveOutFeasibility(Formula formula, Direction moveOutDirection)
        {
            if (this._EditPlace == null)
            {
                return false;
            }
            if (moveOutDirection == Direction.Left || moveOutDirection == Direction.Right || moveOutDirection == Direction.None)
            {
                return true;
            }
            if (this._EditPlace.Lines.Count <= 1)
            {
                return false;
            }
            // If the formula's block is not found on any line, lineIndex stays 0: Up is refused,
            // and Down is allowed whenever there is more than one line.
            int lineIndex = 0;
            for (int i = 0; i < this._EditPlace.Lines.Count; i++)
            {
                GlyphRunLine glyphRunLine = this._EditPlace.Lines[i];
                FormulaBlock formulaAtom = this.GetFormulaAtom(formula);
                if (glyphRunLine.Blocks.Contains(formulaAtom))
                {
                    lineIndex = i;
                    break;
                }
            }
            if (moveOutDirection == Direction.Up && lineIndex > 0)
            {
                return true;
            }
            if (moveOutDirection == Direction.Down && lineIndex < this._EditPlace.Lines.Count - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only while a Formula is active and either Shift key is held together with
        /// the D6 key, which types '^' on a US keyboard layout.
        /// </summary>
        public bool CheckIMEFormulaConflict()
        {
            if (this.ActiveVisual is Formula)
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    if (Keyboard.IsKeyDown(Key.D6))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Redraws the selection from the stored _SelectedRange.
        /// </summary>
        internal void RenderSelection()
        {
            this.SelectByRange(this._SelectedRange);
        }

        /// <summary>
        /// Handles a drag whose ends may fall in text or inside formula or table blocks. It finds
        /// the block and line under each point, works out a formula's box from its line top, puts
        /// the two ends in document order, then resets cover types, computes the text selection and
        /// marks the end blocks.
        /// </summary>
        private void MixedSelectionWithPoint(Point pt1, Point pt2)
        {
            if (pt1.Equals(pt2))
            {
                return;
            }
            if (this._EditPlace == null || this._EditPlace.Lines.Count == 0)
            {
                return;
            }
            Point startPoint = default(Point);
            Point endPoint = default(Point);
            Rect startRect = default(Rect);
            Rect endRect = default(Rect);
            BlockBase startBlock = null;
            BlockBase endBlock = null;
            BlockBase block1 = this.FindBlockBaseByLocation(pt1, out int line1, out int _);
            BlockBase block2 = this.FindBlockBaseByLocation(pt2, out int line2, out int _);
            Rect rect1 = default(Rect);
            Rect rect2 = default(Rect);
            bool found1 = false;
            bool found2 = false;
            // A point with no block needs no box, so it is counted as found at once, and the line
            // scan can stop as soon as the other point's line is reached.
            if (block1 == null)
            {
                found1 = true;
            }
            if (block2 == null)
            {
                found2 = true;
            }
            // lineTop adds up line heights from 0, so the rectangles use the edit place's line
            // stack as their vertical origin. Only a FormulaBlock gets a real rectangle; a table
            // end keeps the default Rect.
            double lineTop = 0.0;
            for (int i = 0; i < this._EditPlace.Lines.Count; i++)
            {
                GlyphRunLine glyphRunLine = this._EditPlace.Lines[i];
                if (line1 == i)
                {
                    FormulaBlock formulaBlock = block1 as FormulaBlock;
                    if (formulaBlock != null)
                    {
                        double formulaWidth = formulaBlock.Formula.FormulaWidth;
                        double formulaHeight = formulaBlock.Formula.FormulaHeight;
                        rect1 = new Rect(block1.X, lineTop, formulaWidth, formulaHeight);
                    }
                    found1 = true;
                }
                if (line2 == i)
                {
                    FormulaBlock formulaBlock2 = block2 as FormulaBlock;
                    if (formulaBlock2 != null)
                    {
                        double formulaWidth2 = formulaBlock2.Formula.FormulaWidth;
                        double formulaHeight2 = formulaBlock2.Formula.FormulaHeight;
                        rect2 = new Rect(block2.X, lineTop, formulaWidth2, formulaHeight2);
                    }
                    found2 = true;
                }
                if (found1 && found2)
                {
                    break;
                }
                lineTop += glyphRunLine.Height;
            }
            // When either end has no block, the order is decided by line index and then by X. Two
            // points on the same line with equal X match no branch, so both ends keep their null
            // and default values.
            if (block1 == null || block2 == null)
            {
                if (line1 < line2)
                {
                    startPoint = pt1;
                    endPoint = pt2;
                    startBlock = block1;
                    endBlock = block2;
                    startRect = rect1;
                    endRect = rect2;
                }
                else if (line1 > line2)
                {
                    startPoint = pt2;
                    endPoint = pt1;
                    startBlock = block2;
                    endBlock = block1;
                    startRect = rect2;
                    endRect = rect1;
                }
                else if (pt1.X < pt2.X)
                {
                    startPoint = pt1;
                    endPoint = pt2;
                    startBlock = block1;
                    endBlock = block2;
                    startRect = rect1;
                    endRect = rect2;
                }
                else if (pt1.X > pt2.X)
                {
                    startPoint = pt2;
                    endPoint = pt1;
                    startBlock = block2;
                    endBlock = block1;
                    startRect = rect2;
                    endRect = rect1;
                }
            }
            else if (block1.Location > block2.Location)
            {
                startPoint = pt2;
                endPoint = pt1;
                startBlock = block2;
                endBlock = block1;
                startRect = rect2;
                endRect = rect1;
            }
            else if (block1.Location < block2.Location)
            {
                startPoint = pt1;
                endPoint = pt2;
                startBlock = block1;
                endBlock = block2;
                startRect = rect1;
                endRect = rect2;
            }
            else
            {
                // Both points fall in the same block, so pt1 is kept as the start.
                startPoint = pt1;
                endPoint = pt2;
                startBlock = block1;
                endBlock = block2;
                startRect = rect1;
                endRect = rect2;
            }

            // The order matters here: all cover types are reset first, GetSelection then works
            // from the raw points, and SelectBlocks reads the cover type that results before the
            // selection is drawn.
            this.SetAllFormulasAndTablesToNoneCoverType();
            this.GetSelection(pt1, pt2);
            this.SelectBlocks(startBlock, endBlock, startPoint, endPoint, startRect, endRect);
            this.RenderSelection();
        }

        /// <summary>
        /// Marks the selection inside the blocks at the two ends of a mixed selection. The start
        /// end gets true and the end end gets false in SelectFormulaOrTable.
        /// </summary>
        private void SelectBlocks(BlockBase startBlock, BlockBase endBlock, Point startPoint, Point endPoint, Rect startBlockRect, Rect endBlockRect)
        {
            if (startBlock is EditorBlock startEditor && endBlock is EditorBlock endEditor)
            {
                if (startBlock == endBlock)
                {
                    // When both ends are the same block, something happens only if that block's
                    // editor is already FullSelect after GetSelection: a formula then clears its
                    // boxes and selects the whole formula, and a table switches to
                    // InnerFormulaSelect.
                    if (startEditor.Editor.SelectCoverType != SelectCoverType.FullSelect)
                    {
                        return;
                    }
                    if (startEditor is FormulaBlock formulaBlock)
                    {
                        formulaBlock.Formula.ClearSelectionBoxes();
                        formulaBlock.Formula.SelectCoverType = SelectCoverType.FullSelect;
                        formulaBlock.Formula.SelectFormula();
                        return;
                    }
                    if (startEditor is TableBlock tableBlock)
                    {
                        tableBlock.Table.SelectCoverType = SelectCoverType.InnerFormulaSelect;
                    }
                    return;
                }
                this.SelectFormulaOrTable(startEditor, startPoint, startBlockRect, true);
                this.SelectFormulaOrTable(endEditor, endPoint, endBlockRect, false);
                return;
            }
            // When only one end is an editor block, the start is checked first, and just a
            // FormulaBlock end is handled here.
            if (startBlock is FormulaBlock startFormula)
            {
                this.SelectFormulaOrTable(startFormula, startPoint, startBlockRect, true);
            }
            else if (endBlock is FormulaBlock endFormula)
            {
                this.SelectFormulaOrTable(endFormula, endPoint, endBlockRect, false);
            }
        }
    }
}
