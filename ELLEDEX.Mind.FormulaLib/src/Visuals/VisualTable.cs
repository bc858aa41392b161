/*
 * Draws and edits a table of text cells on a WPF DrawingVisual, where each cell hosts its own text
 * editor. The same cell objects are held three ways: a flat Cells list, Rows groups and Columns
 * groups, so Rows[r].Cells[c] and Columns[c].Cells[r] name one cell. LayoutTable turns row heights
 * and column widths into cell positions and the table Size. Mouse, keyboard, text and IME input
 * enter through the public handlers and overrides. They are routed to the active cell's editor, or
 * they become rectangular cell selections, drag resizes, or row and column inserts through a
 * floating insert button. Structural and formatting changes go through the shared MMUndoManager,
 * usually wrapped by RunUndoWithTransection so that undo and redo also relayout and rerender; the
 * table state round-trips through TableInfo, whose CellInfo entries are keyed by a row-major loc
 * index.
 */
using ELLEDEX.Business.Model.Basic;
using ELLEDEX.Business.Model.Formula;
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Data;
using ELLEDEX.Mind.FormulaLib.Drawer;
using ELLEDEX.Mind.FormulaLib.Visuals;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    /// <summary>
    /// Table visual built from two child layers, cell visuals below and border lines above. Every
    /// structural method keeps Cells, Rows and Columns in step, because navigation indexes
    /// Rows[r].Cells[c] and Columns[c].Cells[r] directly.
    /// </summary>
    public class VisualTable : EditorVisual
    {
        /// <summary>
        /// Every cell of the table in the order it was added, not in row-major order: cells of
        /// inserted rows or columns are appended at the end. Code that needs table order computes
        /// it from RowNum and ColumnNum, as GetCellInfos and ReadCurrentContentInfo do.
        /// </summary>
        public List<VisualTableCell> Cells { get; set; } = new List<VisualTableCell>();

        /// <summary>
        /// One group per column, indexed by column number; each holds that column's cells from top
        /// to bottom and, after LayoutTable, a Rect covering the column over the full table height.
        /// </summary>
        internal List<ColumnInfo> Columns { get; set; } = new List<ColumnInfo>();

        /// <summary>
        /// One group per row, indexed by row number; each holds the row's cells from left to right
        /// and, after LayoutTable, the Rect of the whole row.
        /// </summary>
        internal List<RowInfo> Rows { get; set; } = new List<RowInfo>();

        /// <summary>
        /// Space between Location and the first cell on every side; Size includes it, so a table
        /// with 100 by 60 of cells and the default 12 reports 124 by 84.
        /// </summary>
        private Thickness _margin = new Thickness(12);

        /// <summary>
        /// Top-left of the table, margin included. Setting a different point moves the content
        /// origin and relays out all cells; setting the same point does nothing.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }

            set
            {
                if (!_location.Equals(value))
                {
                    _location = value;
                    // Example: Location (100, 50) with a margin of 12 puts the first cell's
                    // top-left at (112, 62).
                    _contentOrigin = new Point(_location.X + Margin.Left, _location.Y + Margin.Top);
                    LayoutTable();
                }
            }
        }

#region 单元格边框，填充

        public Brush BorderBrush { get; set; } = Brushes.Black;

        /// <summary>
        /// Fills the whole table rectangle, margins included, in Render, RenderCommon and
        /// RenderInContext.
        /// </summary>
        public Brush Background { get; set; } = Brushes.Transparent;

#endregion

        /// <summary>
        /// Source of the coordinate space for mouse positions, target of cursor changes and host of
        /// the attribute popup; it is also handed to every cell's editor in NewCell and
        /// UpdateContainer.
        /// </summary>
        internal IKeyboardOwner Container { get; set; }

        /// <summary>
        /// Created with this table in the constructor.
        /// </summary>
        private VisualTableHelper Helper { get; set; }

#region 基本属性
        private Brush m_foreground = Brushes.Black;

        /// <summary>
        /// The set is skipped only when old and new are both SolidColorBrush with the same Color,
        /// so a new brush instance of an equal solid color does not touch the cells. Any other
        /// change, null included, is copied to every cell. This brush also draws the border lines
        /// in DrawBorderLineInContext.
        /// </summary>
        public Brush Foreground
        {
            get { return m_foreground; }
            set
            {
                if(m_foreground != null&& value != null)
                {
                    SolidColorBrush b = m_foreground as SolidColorBrush;
                    if(b!=null)
                    {
                        SolidColorBrush newValucBrush = value as SolidColorBrush;
                        if(newValucBrush!=null)
                        {
                            if (b.Color == newValucBrush.Color)
                            {
                                return;
                            }
                        }
                    }
                }
                
                m_foreground = value;
                UpdateAllCellForeground();
            }
        }


        private Brush m_backColor;

        /// <summary>
        /// The setter only stores the brush; it does not push it to existing cells.
        /// </summary>
        public Brush SelectedBackground
        {
            get { return m_backColor; }
            set
            {
                if (m_backColor != value)
                {
                    m_backColor = value;
                }
            }
        }

        private double m_fontSize = TableCellDefaultUtils.DefaultFontSize;

        /// <summary>
        /// Every set, even with an unchanged value, runs UpdateAllCellFontSize. That re-displays
        /// cells whose size differs and then relays out the whole table.
        /// </summary>
        public double FontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                UpdateAllCellFontSize();
            }
        }
        #endregion

        /// <summary>
        /// The cell whose editor receives keys, text and IME input, or null. ChangeActiveCell sets
        /// it, ends editing on the previous cell and brings the new cell to the front of the cell
        /// layer.
        /// </summary>
        public VisualTableCell ActiveCell { get; set; }

        /// <summary>
        /// Set by rightMouseClickCallback to the cell under the right-button release and read right
        /// after to raise PopContext.
        /// </summary>
        VisualTableCell _rightClickCell { get; set; }

        //上一个被选中的cell
        VisualTableCell _currentSelectedCell { get; set; }
        //当前被选中的cell
        public List<VisualTableCell> CurrentSelectedCells { get; set; }
        

        /// <summary>
        /// Row index used by a row-edge resize drag and as the anchor of a row-select drag. It is
        /// -1 until the pointer first hovers a row zone and is set in
        /// MouseTrackIdentifiedWithGroupCells.
        /// </summary>
        int m_CurrntRow = -1;
        /// <summary>
        /// Column index used by a column-edge resize drag and as the anchor of a column-select
        /// drag. It is -1 until the pointer first hovers a column zone.
        /// </summary>
        int m_CurrColumn = -1;
        /// <summary>
        /// Column-resize state. It goes None, then Prepare while hovering a column edge, then
        /// Dragging once the left button goes down there, and back to None on release or the next
        /// hover check.
        /// </summary>
        DragActionState m_RightDragReady = DragActionState.None;
        /// <summary>
        /// Row-resize state, with the same None, Prepare and Dragging cycle as the column state but
        /// for row edges.
        /// </summary>
        DragActionState m_BottomDragReady = DragActionState.None;
        /// <summary>
        /// Row-selection drag state, armed while hovering the select zone beside a row.
        /// </summary>
        DragActionState m_RowSelectDragReady = DragActionState.None;
        /// <summary>
        /// Column-selection drag state, armed while hovering the select zone above or below a
        /// column.
        /// </summary>
        DragActionState m_ColSelectDragReady = DragActionState.None;
        /// <summary>
        /// False while a resize drag runs; GetCaretHeight then returns 0 and GetCaretItalic returns
        /// false, which hides the caret.
        /// </summary>
        bool m_showCaret = true;
        /// <summary>
        /// Row height at the moment the resize drag began. Drag moves set it plus the vertical
        /// mouse offset, and mouse-up registers an undo back to it.
        /// </summary>
        double m_OrignalRowHeight = 0;
        /// <summary>
        /// Column width at the moment the resize drag began, used the same way as the row height
        /// for column drags.
        /// </summary>
        double m_OrignalColWidth = 0;
        /// <summary>
        /// Top-left of the first cell: Location offset by the left and top margin. LayoutTable
        /// positions every cell and group rect from it.
        /// </summary>
        Point _contentOrigin;
        /// <summary>
        /// Reused buffer that SelectionHitTestCallBack fills. getCells clears it and returns this
        /// same list, so a result is only valid until the next call.
        /// </summary>
        List<VisualTableCell> hitCells = new List<VisualTableCell>();
        private Point _location;

        /// <summary>
        /// While false, ChangeActiveCell refuses to activate any cell and leaves ActiveCell null.
        /// </summary>
        internal bool IsActived;
        /// <summary>
        /// Pointer position at the last left press; the origin of drag deltas and one corner of the
        /// drag-selection rectangle.
        /// </summary>
        private Point m_startPoint;
        /// <summary>
        /// Editor edit position saved when the caret is hidden at the start of a resize drag and
        /// restored afterwards. It is static, so all tables share one slot.
        /// </summary>
        private static Point m_lastEditPoint;
        /// <summary>
        /// Editor size taken just before a key press or IME composition;
        /// ActiveCellRowHeightAutoChange compares against it to decide whether the row must be
        /// refitted.
        /// </summary>
        private Size m_LastCellSize;

        /// <summary>
        /// Text drawer handed to every new cell. Because it is static, SetTextDrawer on any table
        /// changes the drawer used for new cells in all tables.
        /// </summary>
        private static GlyphRunTextDrawer _defaultDrawer;
        /// <summary>
        /// The four custom cursors are loaded once in the static constructor and shown over the row
        /// and column select zones.
        /// </summary>
        private static Cursor DownCursor;
        private static Cursor UpCursor;
        private static Cursor LeftCursor;
        private static Cursor RightCursor;

        //插入位置
        private VisualBox InsertBtn;
        private static double _defaultCellGap = 0;
        private static double _defaultInsertBtnSize = 10;
        private static double _defaultMargin = 10;

        /// <summary>
        /// Row or column the insert button is attached to; a non-null value means the button is
        /// shown. The group's InsertDirection tells InsertNewGroupCell on which side the new row or
        /// column goes.
        /// </summary>
        private GroupCellsInfo InsertGroupInfo;

        private MMUndoManager _undoMG;

        /// <summary>
        /// Backing field of SelectCoverType.
        /// </summary>
        private SelectCoverType selectCoverType;

        /// <summary>
        /// Added to Children after CellContainer, so border lines are drawn above all cell content.
        /// </summary>
        private EditorInnerVisual CellBorderLayer;

        /// <summary>
        /// Parent of all cell visuals. Re-adding a cell moves it to the last child, and so to the
        /// top of the drawing order.
        /// </summary>
        private EditorInnerVisual CellContainer;

        /// <summary>
        /// The setter passes the manager to every existing cell's editor; AddCell does the same for
        /// later cells. Most structural and formatting methods call it without a null check, so it
        /// must be assigned before they run.
        /// </summary>
        internal MMUndoManager UndoMG
        {
            get
            {
                return _undoMG;
            }
            set
            {
                _undoMG = value;
                if (Cells != null)
                {
                    foreach (var cell in Cells)
                    {
                        cell.Editor.UndoMG = _undoMG;
                    }
                }
            }
        }

        /// <summary>
        /// Full table size including margins; only LayoutTable assigns it.
        /// </summary>
        public Size Size { get; private set; }

        public override double Width => Size.Width;
        public override double Height => Size.Height;

        /// <summary>
        /// The setter recomputes the content origin but does not relayout, so cells keep their old
        /// positions until the next LayoutTable.
        /// </summary>
        public Thickness Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                _margin = value;
                _contentOrigin = new Point(_location.X + Margin.Left, _location.Y + Margin.Top);
            }
        }

        /// <summary>
        /// Written to TableInfo.loc by GetTableInfo.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Zero when Rows is null; otherwise the number of row groups.
        /// </summary>
        public int RowCount
        {
            get
            {
                if (Rows == null)
                {
                    return 0;
                }
                return Rows.Count;
            }
        }

        /// <summary>
        /// Zero when Columns is null; otherwise the number of column groups.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                if (Columns == null)
                {
                    return 0;
                }
                return Columns.Count;
            }
        }

        /// <summary>
        /// A change runs UpdateSelectionWithSelectState: Null clears the cell selection, All
        /// selects every cell, and Partial leaves the selection as it is.
        /// </summary>
        public override SelectCoverType SelectCoverType
        {
            get
            {
                return selectCoverType;
            }

            set
            {
                if (selectCoverType != value)
                {
                    selectCoverType = value;
                    UpdateSelectionWithSelectState();
                }
            }
        }

#region 事件
        /// <summary>
        /// Raised on right-button release with the cell under the pointer.
        /// </summary>
        public delegate void PopContextEvent(VisualTableCell cell);

        public event PopContextEvent PopContext;
        public delegate void TableEventHandler(VisualTable table);

        internal delegate void TableEventDirectionHandler(VisualTable table, Direction moveDirection);
        internal delegate LatexInfo TextInfoArgDeleWork(AssociateTextInfo text);
        internal delegate bool SendEventHandle(KeyEventArgs e);
        internal delegate void TableEventBoolHandler(bool state);
        /// <summary>
        /// Raised by LayoutTable only when the integer part of the width or height changed.
        /// </summary>
        public event TableEventHandler ContentSizeChanged;
        /// <summary>
        /// Raised after a cell's content changed and its row and column were refitted.
        /// </summary>
        public event TableEventHandler ContentChanged;
        /// <summary>
        /// Raised only when the caret moved inside the active cell.
        /// </summary>
        public event TableEventHandler CaretChangedEvent;
        /// <summary>
        /// Raised by BreakLine(false) so the host can leave the table.
        /// </summary>
        public event TableEventHandler ExitEditorEvent;
        /// <summary>
        /// Raised by Delete.
        /// </summary>
        public event TableEventHandler DeleteTableEvent;
        /// <summary>
        /// Raised when a cell ends editing with changed content, and when rows or columns are
        /// inserted, or columns deleted, or such changes are undone or redone.
        /// </summary>
        public event TableEventHandler SaveDataEvent;
        /// <summary>
        /// Raised when arrow navigation tries to move past the table's outer edge, so the host can
        /// move the caret outside.
        /// </summary>
        internal event TableEventDirectionHandler CaretMovedEndEvent;
        /// <summary>
        /// Relayed from cell editors; the first subscriber's LatexInfo is returned to the editor.
        /// </summary>
        internal event TextInfoArgDeleWork OnAssociate;
        internal event SendEventHandle AssociateFormProgressEvent;
        internal event TableEventBoolHandler FormulaEditStateChangedEvent;
        public event VisualTextEditor.ContentSelected OnContentSelected;

        #endregion

        /// <summary>
        /// Runs once, before first use of the type. It builds the shared default drawer from the
        /// default font family and line gap and loads four cursor files from this assembly's
        /// resources.
        /// </summary>
        static VisualTable()
        {
            string fontFamilySource = FontUtil.DefaultFontFamily.Source;
            double lineGap = FontUtil.DefaultLineGap;
            _defaultDrawer = GlyphRunTextDrawer.Create(fontFamilySource, 0, lineGap);
            DownCursor = new Cursor(LoadCursorResource("Resources/down.cur"), true);
            LeftCursor = new Cursor(LoadCursorResource("Resources/left.cur"), true);
            RightCursor = new Cursor(LoadCursorResource("Resources/right.cur"), true);
            UpCursor = new Cursor(LoadCursorResource("Resources/up.cur"), true);
        }

        /// <summary>
        /// Builds an absolute pack URI into this assembly's component resources from the relative
        /// resource name and returns the resource stream.
        /// </summary>
        private static System.IO.Stream LoadCursorResource(string resourceName)
        {
            return Application.GetResourceStream(new Uri($"pack://application:,,,/ELLEDEX.Mind.FormulaLib;component/" + resourceName,UriKind.Absolute)).Stream;
        }

        /// <summary>
        /// The order of the two Add calls fixes the drawing order: cells first, border layer on
        /// top.
        /// </summary>
        public VisualTable()
        {
            Helper = new VisualTableHelper(this);
            CellBorderLayer = new EditorInnerVisual();
            CellContainer = new EditorInnerVisual();
            Children.Add(CellContainer);
            Children.Add(CellBorderLayer);
        }

        /// <summary>
        /// ShouldShowCaret is set before Init because NewCell copies it into every cell it creates;
        /// Init then builds a default 5 by 5 table.
        /// </summary>
        public void RunInTest(IKeyboardOwner canvas)
        {
            ShouldShowCaret = true;
            Init(canvas);
        }

        /// <summary>
        /// Replaces the static drawer, which affects new cells in every table. It then re-applies
        /// the drawer to this table's cells, which re-measures and relays out.
        /// </summary>
        internal void SetTextDrawer(GlyphRunTextDrawer textDrawer)
        {
            _defaultDrawer = textDrawer;
            UpdateAllCellTextDrawer();
        }

        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <param name="tableInfo"></param>
        public void InitialDataWithTableInfo(TableInfo tableInfo)
        {
            // CommonInit runs even for null or empty input; cells are generated only when both row
            // and col are positive.
            CommonInit();
            if (tableInfo != null &&tableInfo.col >0 && tableInfo.row >0)
            {
                generateDataWithTableInfo(tableInfo);
            }
        }

        /// <summary>
        /// Shared setup for both initialisation paths: creates the insert button, moves the table
        /// to the origin and gives it an empty selection list.
        /// </summary>
        private void CommonInit()
        {
           
            //插入位置
            InsertBtn = new VisualBox();
            InsertBtn.Size = new Size(10, 10);
           
            // The setter relays out only when the location really changes.
            Location = new Point();
            // Computed again here because the setter above does nothing when the location is
            // already (0,0).
            _contentOrigin = new Point(_location.X + Margin.Left, _location.Y + Margin.Top);
            // Many input handlers read this list without a null check, so it must exist before any
            // input arrives.
            CurrentSelectedCells = new List<VisualTableCell>();
        }

        private void Init(IKeyboardOwner canvas)
        {
            CommonInit();
            // Set before cells are generated so that NewCell hands this owner to every cell's
            // editor.
            Container = canvas;
            TableInfo tableInfo = new TableInfo();
            tableInfo.col = 5;
            tableInfo.row = 5;
            generateDataWithTableInfo(tableInfo);

        }

        /// <summary>
        /// 创建数据结构
        /// </summary>
        /// <param name="tableInfo"></param>
        private void generateDataWithTableInfo(TableInfo tableInfo)
        {
            // Null input builds nothing and does not even relayout.
            if (tableInfo == null)
            {
                return;
            }

            List<CellInfo> newCellInfos = new List<CellInfo>();
            bool useCellInfo = false;
            int toReplaceCellLoc = 0;
            int cellInfoIndex = 0;
            var cellInfos = tableInfo.cells;
            // Saved cells are sorted by loc so that one forward-moving cursor can hand each
            // CellInfo to the cell whose row-major index equals its loc.
            if (cellInfos != null && cellInfos.Count > 0)
            {
                newCellInfos = cellInfos.OrderBy(s => s.loc).ToList();
                toReplaceCellLoc = newCellInfos[0].loc;
                useCellInfo = true;
            }

            // Button size used once a table has been generated.
            InsertBtn.Size = new Size(13, 13);
          
            int rows = tableInfo.row;
            int cols = tableInfo.col;

            // The saved sizes are parsed lists. A list whose length differs from the row or column
            // count is dropped whole, and sizes then come from content and defaults.
            List<double> rowHeights = TableCellDefaultUtils.GetDoubleListFromString(tableInfo.rowH);
            List<double> colWidths = TableCellDefaultUtils.GetDoubleListFromString(tableInfo.colW);
            if (rowHeights.Count != rows)
            {
                rowHeights = new List<double>();
            }
            if (colWidths.Count != cols)
            {
                colWidths = new List<double>();
            }

            double maxRowHeight = 0;
            for (int row = 0; row < rows; row++)
            {
                var rowInfo = new RowInfo(this, row);
                Rows.Add(rowInfo);
                for (int col = 0; col < cols; col++)
                {
                    // Row-major index: with 4 columns, row 2 column 1 is 2*4+1 = 9.
                    var newCellIndex = row * cols + col;
                    CellInfo cellInfo = null;
                    // Example: cols 3 and saved locs {4, 0} sorted to {0, 4}. Index 0 takes the
                    // first entry and index 4 the second; all other cells get null and start
                    // empty. A repeated loc is never matched again, so the walk stops there and
                    // skips every later entry.
                    if (useCellInfo && newCellIndex == toReplaceCellLoc)
                    {
                        cellInfo = newCellInfos[cellInfoIndex];
                        cellInfoIndex++;
                        if (cellInfoIndex < newCellInfos.Count)
                        {
                            toReplaceCellLoc = newCellInfos[cellInfoIndex].loc;
                        }
                    }


                    ColumnInfo columnInfo = null;
                    // Columns are created while the first row is built; later rows reuse them.
                    if (Columns.Count > col)
                    {
                        columnInfo = Columns[col];
                    }
                    else
                    {
                        columnInfo = new ColumnInfo(this, col);
                        Columns.Add(columnInfo);
                    }

                    // Order matters here. The cell learns its row and column before it displays
                    // content, then AddCell wires its events and puts it on the visual tree, and
                    // only then is it added to its row and column.
                    var cell = NewCell(_defaultDrawer, cellInfo);
                    cell.SetRowAndColumnNum(cols, row * cols + col);
                    cell.DisplayContent();
                    AddCell(cell);
                    rowInfo.AddCell(cell);
                    double customHeight = 0;
                    // A saved height becomes the cell's custom height and the row's height
                    // outright.
                    if (rowHeights.Count > row)
                    {
                        customHeight = rowHeights[row];
                        cell.CustomHeight = customHeight;
                        rowInfo.SetRowHeight(cell.CustomHeight,false);
                    }
                    else
                    {
                        // Without a saved height the row grows to the larger of the cell's custom
                        // height and its content height; the row never shrinks below a height set
                        // by an earlier cell.
                        maxRowHeight = Math.Max(cell.CustomHeight, cell.ContentSize.Height);
                        rowInfo.SetRowHeight(Math.Max(rowInfo.RowHeight, maxRowHeight),false);
                    }
                    columnInfo.AddCell(cell);
                    // A saved width is applied as is; otherwise the column is kept at least as
                    // wide as the default cell width.
                    if (colWidths.Count > col)
                    {
                        cell.CustomWidth = colWidths[col];
                        columnInfo.SetColumnWidth(cell.CustomWidth,false);
                    }
                    else
                        columnInfo.SetColumnWidth(Math.Max(columnInfo.ColumnWidth, TableCellDefaultUtils.DefaultCustomCellSize.Width), false);
                }
            }

            // One layout pass after all cells exist sets every position and the table Size.
            LayoutTable();
        }

        /// <summary>
        /// Rebinds the table and every cell editor to a new keyboard owner.
        /// </summary>
        public void UpdateContainer(IKeyboardOwner container)
        {
            this.Container = container;
            if (Cells != null)
            {
                foreach (var cell in Cells)
                {
                    cell.Editor.Container = container;
                }
            }
        }

        internal void SetDefaultActiveCell()
        {
            // Uses the first entry of Cells, which is the top-left cell of a freshly generated
            // table. ChangeActiveCell leaves ActiveCell null when the table is not active, but
            // StartEdit still runs on the cell.
            if(Cells?.Count>0)
            {
                var firstCell = Cells[0];
                ChangeActiveCell(firstCell);
                firstCell.StartEdit();
            }
        }

        /// <summary>
        /// Empty cell at the default size with this table's container, foreground, font size and
        /// caret setting; inserted rows and columns use this overload.
        /// </summary>
        private VisualTableCell NewCell(GlyphRunTextDrawer drawer, string defaultText = "")
        {
            var cell = new VisualTableCell(drawer, ShouldShowCaret, defaultText);
            cell.Size = TableCellDefaultUtils.DefaultCustomCellSize;
            cell.Editor.Container = Container;
            cell.Foreground = Foreground;
            cell.FontSize = FontSize;
            cell.Editor.ShouldShowCaret = ShouldShowCaret;
            return cell;
        }
        
        //使用cellInfo  生成cell需要属性：行高，列宽，内容，公式
        private VisualTableCell NewCell(GlyphRunTextDrawer drawer,CellInfo cellInfo)
        {
            // Same setup as the text overload, but content comes from a saved CellInfo; generation
            // passes null for cells without saved data.
            var cell = new VisualTableCell(drawer,cellInfo, ShouldShowCaret);
            cell.Size = TableCellDefaultUtils.DefaultCustomCellSize;
            cell.Editor.Container = Container;
            cell.Foreground = Foreground;
            cell.FontSize = FontSize;
            cell.Editor.ShouldShowCaret = ShouldShowCaret;
            return cell;
        }

        internal VisualTextEditor GetActiveEditor()
        {
            // Null unless there is an active cell that is in editing mode.
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                return ActiveCell.Editor;
            }
            return null;
        }

        internal void SetDefaultEditCell()
        {
            // Activates the first cell in Cells and starts editing it; does nothing on an empty
            // table.
            if (Cells != null && Cells.Count > 0)
            {
                VisualTableCell cell = Cells[0];
                ChangeActiveCell(cell);
                cell.StartEdit();
            }
        }

        private void AddCell(VisualTableCell cell)
        {
            // Each handler is removed before it is added, so it stays attached once even when the
            // same cell object passes through here again, as when undo restores a deleted row or
            // column through InsertRow or InsertColumn.
            cell.CaretChangedEvent -= Cell_CaretChangedEvent;
            cell.CaretMovedEndEvent -= Cell_CaretMovedEndEvent;
            cell.ContentDataChanged -= Cell_ContentDataChanged;
            cell.Editor.OnAssociate -= Editor_OnAssociate;
            cell.Editor.AssociateFormProgressEvent -= Editor_AssociateFormProgressEvent;
            cell.Editor.FormulaEditingStateChanged -= Editor_FormulaEditingStateChanged;
            cell.Editor.OnContentSelected -= Editor_OnContentSelected;
            cell.Editor.OnCellContentSelectChanged -= Editor_OnCellContentSelectChanged;
            cell.Editor.UpdateUndoInfo -= Editor_UpdateUndoInfo;
            cell.EndEditingEvent -= Cell_EndEditingEvent;

            cell.CaretChangedEvent += Cell_CaretChangedEvent;
            cell.CaretMovedEndEvent += Cell_CaretMovedEndEvent;
            cell.ContentDataChanged += Cell_ContentDataChanged;
            cell.Editor.OnAssociate += Editor_OnAssociate;
            cell.Editor.AssociateFormProgressEvent += Editor_AssociateFormProgressEvent;
            cell.Editor.FormulaEditingStateChanged += Editor_FormulaEditingStateChanged;
            cell.Editor.OnContentSelected += Editor_OnContentSelected;
            cell.Editor.OnCellContentSelectChanged += Editor_OnCellContentSelectChanged;
            cell.Editor.UpdateUndoInfo += Editor_UpdateUndoInfo;
            cell.EndEditingEvent += Cell_EndEditingEvent;
            Cells.Add(cell);
            // Cells added after UndoMG was set still get the current manager here.
            cell.Editor.UndoMG = _undoMG;
            VisualTreeAddCell(cell);
        }

        private void Cell_EndEditingEvent(VisualTableCell cell)
        {
            // A save is raised only when the freshly built CellInfo exists and differs from the
            // info the cell already stores.
            var cellInfo = cell.GetCellInfo(true);
            if (cellInfo != null&&!cellInfo.IsEqualWith(cell.CellInfo))
            {
                SendSaveDataEvent();
            }
        }

        private void SendSaveDataEvent()
        {
            SaveDataEvent?.Invoke(this);
        }

        /// <summary>
        /// Publishes the attribute of the current selection to the shared attribute manager
        /// whenever an editor reports an undo update.
        /// </summary>
        private void Editor_UpdateUndoInfo()
        {
            var atribute = GetCustomAttributeInSelectedRange();
            CustomAttributeManager.ShareInstance().CustomAttribute = atribute;
        }

        /// <summary>
        /// 改变活动状态时使用
        /// </summary>
        /// <param name="cell"></param>
        internal void VisualTreeAddCell(VisualTableCell cell)
        {
            // Adding a cell as the last child draws it above its siblings; ChangeActiveCell
            // removes and re-adds the active cell for this.
            CellContainer.Children.Add(cell);
        }

        /// <summary>
        /// 改变活动状态时使用
        /// </summary>
        /// <param name="cell"></param>
        internal void VisualTreeRemoveCell(VisualTableCell cell)
        {
            CellContainer.Children.Remove(cell);
        }


        private void Editor_OnCellContentSelectChanged(VisualTextEditor editor, Point caretLocation, Size caretSize, Range range)
        {
            // Every text selection change inside a cell refreshes the shared attribute and the
            // popup.
            ProgressCustomAttributeEvent();
        }

        /// <summary>
        /// Publishes the current attribute, then shows the attribute popup when cells are selected
        /// or the active cell has selected text. The popup is anchored at FindSuggestPoint or,
        /// failing that, at the mouse; otherwise the change handler is stored on the shared manager
        /// and the popup closed.
        /// </summary>
        private void ProgressCustomAttributeEvent()
        {
            CustomAttribute at = GetCustomAttributeInSelectedRange();
            CustomAttributeManager.ShareInstance().CustomAttribute = at;
            CustomAttribute.AttributeChangedEventHandler e = GetAttributeChangedEvent();
            // && binds tighter than ||, so this reads as "cells are selected" or "the active cell
            // has a non-empty text selection".
            if (CurrentSelectedCells != null && CurrentSelectedCells.Count > 0||ActiveCell != null && ActiveCell.Editor.SelectRange.Length > 0 )
            {
                var suggestPoint = FindSuggestPoint();
                Point p;
                if (suggestPoint != null)
                {
                    p = (Point)suggestPoint;
                }
                else
                {
                    p = Mouse.GetPosition(Container);
                }
                Container.ShowCustomAttributePop(p, new Size(), at, e);
            }
            else
            {
                CustomAttributeManager.ShareInstance().AttributeChanged = e;
                Container.CloseCustomAttributePop();
            }
        }

        /// <summary>
        /// Finds the smallest row number and the largest column number among the selected cells and
        /// returns the top-right corner of the cell at that row and column. Example: a selection
        /// over rows 1 to 2 and columns 0 to 3 gives the top-right corner of cell (1, 3). Returns
        /// null with no selection or when no cell matches.
        /// </summary>
        public Point? FindSuggestPoint()
        {
            if (CurrentSelectedCells != null && CurrentSelectedCells.Any())
            {
                int minRow = Rows.Count;
                int maxCol = 0;
                foreach (var cell in CurrentSelectedCells)
                {
                    var row = cell.RowNum;
                    var col = cell.ColumnNum;
                    if (row < minRow)
                    {
                        minRow = row;
                    }
                    if (col > maxCol)
                    {
                        maxCol = col;
                    }
                }
                var target = Cells.Find(p => p.RowNum == (minRow) && p.ColumnNum == (maxCol));
                if (target != null)
                {
                    return new Point(target.Right, target.Top);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the callback the attribute popup calls on each change. It captures the editing
        /// cell's text selection first, so the default branch can restore that selection after the
        /// attribute has been applied.
        /// </summary>
        private CustomAttribute.AttributeChangedEventHandler GetAttributeChangedEvent()
        {
            CustomAttribute.AttributeChangedEventHandler e = new CustomAttribute.AttributeChangedEventHandler((attribute, changeType) =>
            {
                Range selectedRange=new Range();
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                    selectedRange = ActiveCell.Editor.SelectRange;
                }
                switch (changeType)
                {
                    case AttributeChangeType.HorizontalAlignment:
                        // The attribute stores alignment as an int; it is cast back to the cell
                        // enum here.
                        UpdateHorizontalAlignmentWithUndo((CellHorizontalAlignment)attribute.HorizontalAlignment);
                        return;
                    case AttributeChangeType.VerticalAlignment:
                        UpdateVerticalAlignmentWithUndo((CellVerticalAlignment)attribute.VerticalAlignment);
                        return;
                    case AttributeChangeType.BorderColor:
                        {
                            // Color attributes travel as strings, written with Brush.ToString in
                            // GetCustomAttributeInSelectedRange and turned back into a Brush here.
                            BrushConverter borderConverter = new BrushConverter();
                            Brush borderBrush = (Brush)borderConverter.ConvertFromString(attribute.BorderColor);
                            UpdateCapturedCellBorderBrush(borderBrush);
                            return;
                        }
                    case AttributeChangeType.ContentColor:
                        {
                            BrushConverter backgroundConverter = new BrushConverter();
                            string contentColor = attribute.ContentColor;
                            Brush background = null;
                            // A null content color means "reset to the default cell background".
                            if (contentColor == null)
                            {
                                background = TableCellDefaultUtils.DefaultCellBackground;
                            }
                            else
                            {
                                background = (Brush)backgroundConverter.ConvertFromString(contentColor);
                            }
                            UpdateCapturedCellsBackground(background);
                            return;
                        }
                    case AttributeChangeType.RowHeight:
                        UpdateRowHeightAttribute(attribute);
                        return;
                    case AttributeChangeType.ColumnWidth:
                        UpdateColumnWidthAttribute(attribute);
                        return;
                    // Acts only when the flag was switched on. It sets every row and column to the
                    // attribute's sizes in one transaction, and its extra undo entry switches the
                    // flag back, so one undo restores both the sizes and the flag.
                    case AttributeChangeType.ApplyToAllCell:
                        {
                            bool isApplyToAll = attribute.IsApplyToAllCell;
                            if (!isApplyToAll)
                            {
                                return;
                            }
                            RunUndoWithTransection(() =>
                            {
                                SetRowHeightToAll(attribute.RowHeight);
                                SetColumnWidthToAll(attribute.ColumnWidth);
                                UndoMG.RunAndRegisterUndoAction(() => { }, () =>
                                {
                                    attribute.IsApplyToAllCell = !isApplyToAll;
                                });
                            }, false, true);
                            return;
                        }
                    case AttributeChangeType.FitToRowHeight:
                        FitToRowHeight(attribute);
                        return;
                    case AttributeChangeType.FitToColumnWidth:
                        FitToColumnWidth(attribute);
                        return;
                    // All remaining changes are text-level attributes and go to the captured
                    // cells; a text selection that was active is then selected again.
                    default:
                        UpdateCapturedCellsAttribute(attribute, changeType);
                        if (selectedRange.Length!=0)
                        {
                            ActiveCell.Editor.SelectByRange(selectedRange);
                        }
                        return;
                }
            });
            return e;
        }

        //根据cell操作，调整单元格大小
        public void FitToRowHeight(CustomAttribute attribute)
        {
            // Read once outside the transaction; true means the whole table, false means only the
            // captured cells.
            bool applyToAll = attribute.IsApplyToAllCell;//表格/选中cell
            // All row changes run in one transaction, so a single undo restores every affected
            // row.
            RunUndoWithTransection(()=> {
                if (applyToAll)
                {
                    //获取所有row对应的内容所需高度，修改对应cell的高度
                    foreach (var row in Rows)
                    {
                        // Each row takes the height GetRealRowHeight reports for its content;
                        // isManual true records the current height first so undo can return to it.
                        var rowRealHeight = row.GetRealRowHeight();
                        SetRowHeightWithUndo(row.RowNum,rowRealHeight,true,true);
                    }
                }
                else
                {
                    var captureCells = GetCapturedCells();
                    if (captureCells.Any())
                    {
                        // An editing cell takes priority over the selection: only its own row is
                        // fitted.
                        if (ActiveCell != null && ActiveCell.OnEditing)
                        {
                            var rowIndex = ActiveCell.RowNum;
                            var rowRealHeight = Rows[rowIndex].GetRealRowHeight();
                            SetRowHeightWithUndo(rowIndex, rowRealHeight, true, true);
                        }
                        else
                        {
                            // Rows are collected without repeats so each selected row is fitted
                            // once, however many of its cells are selected.
                            List<int> selectedRows = new List<int>();
                            foreach (var cell in CurrentSelectedCells)
                            {
                                var rowNum = cell.RowNum;
                                if (!selectedRows.Contains(rowNum))
                                    selectedRows.Add(rowNum);
                            }
                            foreach (var rowNum in selectedRows)
                            {
                                var rowRealHeight = Rows[rowNum].GetRealRowHeight();
                                SetRowHeightWithUndo(rowNum, rowRealHeight, true, true);
                            }
                        }
                    }
                }
            },false,true);
        }

        /// <summary>
        /// Same flow as FitToRowHeight but for column widths; each width goes through
        /// SetColumnWidthWithUndoAndRecord, which records the old width for undo.
        /// </summary>
        public void FitToColumnWidth(CustomAttribute attribute)
        {
            bool applyToAll = attribute.IsApplyToAllCell;//表格/选中cell

            RunUndoWithTransection(() =>
            {
                if (applyToAll)
                {
                    foreach (var column in Columns)
                    {
                        var columnRealWidth = column.GetRealColumnWidth();
                        SetColumnWidthWithUndoAndRecord(column, columnRealWidth, true, true);
                    }
                }
                else
                {
                    var captureCells = GetCapturedCells();
                    if (captureCells.Any())
                    {
                        if (ActiveCell != null && ActiveCell.OnEditing)
                        {
                            var columnIndex = ActiveCell.ColumnNum;
                            var column = Columns[columnIndex];
                            var columnRealWidth = column.GetRealColumnWidth();
                            SetColumnWidthWithUndoAndRecord(column, columnRealWidth, true, true);
                        }
                        else
                        {
                            List<int> selectedColumns = new List<int>();
                            foreach (var cell in CurrentSelectedCells)
                            {
                                var columnNum = cell.ColumnNum;
                                if (!selectedColumns.Contains(columnNum))
                                    selectedColumns.Add(columnNum);
                            }
                            foreach (var columnNum in selectedColumns)
                            {
                                var column = Columns[columnNum];
                                var columnRealWidth = column.GetRealColumnWidth();
                                SetColumnWidthWithUndoAndRecord(column, columnRealWidth, true, true);
                            }
                        }
                    }
                }
            }, false, true);
        }

        /// <summary>
        /// Applies the attribute's row height to all rows or to the captured rows. Only
        /// SetRowHeightToAll and SetRowHeightbyCurrentCells wrap their work in a transaction of
        /// their own.
        /// </summary>
        public void UpdateRowHeightAttribute(CustomAttribute attribute)
        {
            bool applyToAll = attribute.IsApplyToAllCell;//表格/选中cell
            var rowHeight = attribute.RowHeight;
            if (applyToAll)
            {
                //全部调整
                SetRowHeightToAll(rowHeight);
            }
            else
            {
                var captureCells = GetCapturedCells();
                if (captureCells.Any())
                {
                    // An editing cell takes priority: only its row changes, with layout.
                    if (ActiveCell != null && ActiveCell.OnEditing)
                    {
                        var rowIndex = ActiveCell.RowNum;
                        SetRowHeightWithUndo(rowIndex, rowHeight, true,true);
                    }
                    else
                    {
                        SetRowHeightbyCurrentCells(rowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the attribute's column width to all columns or to the captured columns,
        /// mirroring UpdateRowHeightAttribute.
        /// </summary>
        public void UpdateColumnWidthAttribute(CustomAttribute attribute)
        {
            bool applyToAll = attribute.IsApplyToAllCell;//表格/选中cell
            var columnWidth = attribute.ColumnWidth;
            if (applyToAll)
            {
                //全部调整
                SetColumnWidthToAll(columnWidth);
            }
            else
            {
                var captureCells = GetCapturedCells();
                if (captureCells.Any())
                {
                    if (ActiveCell != null && ActiveCell.OnEditing)
                    {
                        var columnIndex = ActiveCell.ColumnNum;
                        SetColumnWidthWithUndoAndRecord(Columns[columnIndex],columnWidth,true);
                    }
                    else
                    {
                        SetColumnWidthbyCurrentCells(columnWidth);
                    }
                }
            }
        }

        /// <summary>
        /// With an editing cell the attribute goes to that editor's text selection (last argument
        /// false). Otherwise every captured cell gets it on its whole content (true), inside one
        /// undo transaction.
        /// </summary>
        public void UpdateCapturedCellsAttribute(CustomAttribute attribute, AttributeChangeType changeType)
        {
            var captureCells = GetCapturedCells();
            if (captureCells.Any())
            {
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                    ActiveCell.Editor.updateEditorWithCustomAttribute(attribute, changeType, false);
                }
                else
                {
                    UndoMG.RunActionInUndoTransaction(() =>
                    {
                        UpdateAttributeForCells(captureCells, attribute, changeType);
                    });
                }
            }
        }

        /// <summary>
        /// Each cell gets its own clone, so no two cells share one attribute instance and the
        /// caller's object is not handed on.
        /// </summary>
        private void UpdateAttributeForCells(List<VisualTableCell> cells, CustomAttribute attribute, AttributeChangeType changeType)
        {
            if (cells != null && cells.Count > 0)
            {
                CustomAttribute copyOfAttribute = attribute.Clone();
                foreach (var cell in cells)
                {
                    if (copyOfAttribute != null)
                        cell.Editor.updateEditorWithCustomAttribute(copyOfAttribute.Clone(), changeType, true);
                }
            }
        }

        /// <summary>
        /// Applies an attribute to every cell of the table without opening an undo transaction of
        /// its own.
        /// </summary>
        internal void UpdateWholeTableAttibute(CustomAttribute attribute, AttributeChangeType changeType)
        {
            UpdateAttributeForCells(Cells, attribute, changeType);
        }

        /// <summary>
        /// Returns the editing active cell if there is one, otherwise the first captured cell in
        /// selection order, or null when nothing is captured.
        /// </summary>
        public VisualTableCell GetDefaultCaptrueCell()
        {
            VisualTableCell cell = null;
            var captureCells = GetCapturedCells();

            if (captureCells != null && captureCells.Any())
            {
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                    cell = ActiveCell;
                }
                else
                {
                    cell = captureCells[0];
                }
            }
            return cell;
        }

        /// <summary>
        /// The menu comes from the editor of the default captured cell; null when nothing is
        /// captured.
        /// </summary>
        public ContextMenu GetContextMenu()
        {
            VisualTableCell cell = GetDefaultCaptrueCell();
            if (cell != null)
            {
                return cell.Editor.GetContextMenu(this);
            }
            return null;
        }

        /// <summary>
        /// Text attributes come from the chosen cell's editor, covering the whole content when the
        /// cell is not editing. Cell-level values (alignments, colors as strings, and the cell's
        /// own height and width as row height and column width) are then written over them.
        /// </summary>
        public CustomAttribute GetCustomAttributeInSelectedRange()
        {
            VisualTableCell cell = GetDefaultCaptrueCell();
            if (cell != null)
            {
                var editor = cell.Editor;
                if (editor == null)
                {
                    return null;
                }
                var customAttribute = editor.GetCustomAttributeInSelectedRange(!cell.OnEditing);
                customAttribute.HorizontalAlignment = (int)GetCapturedCellHorizontalAlignment();
                customAttribute.VerticalAlignment = (int)GetCapturedCellVerticalAlignment();
                customAttribute.ContentColor = GetCapturedCellBackground().ToString();
                customAttribute.BorderColor = GetCapturedCellBorderBrush().ToString();
                customAttribute.RowHeight = cell.Height;
                customAttribute.ColumnWidth = cell.Width;
                return customAttribute;
            }
            return null;
        }

        private void Editor_OnContentSelected(VisualTextEditor editor, Point caretLocation, Size caretSize, Range selectedRange)
        {
        }

        /// <summary>
        /// Forwards the editor's formula-editing state to the table's subscribers.
        /// </summary>
        private void Editor_FormulaEditingStateChanged(bool isEditingFormula)
        {
            if (FormulaEditStateChangedEvent != null)
            {
                FormulaEditStateChangedEvent(isEditingFormula);
            }
        }

        /// <summary>
        /// Returns false when nobody subscribed.
        /// </summary>
        private bool Editor_AssociateFormProgressEvent(KeyEventArgs e)
        {
            if (AssociateFormProgressEvent != null)
                return AssociateFormProgressEvent(e);
            return false;
        }

        private LatexInfo Editor_OnAssociate(AssociateTextInfo text)
        {
            return OnAssociate?.Invoke(text);
        }

        #region cell事件
        /// <summary>
        /// Row and column are refitted before ContentChanged is raised, so listeners see the new
        /// size.
        /// </summary>
        private void Cell_ContentDataChanged(VisualTableCell cell)
        {
            RowHeightAutoChangeForCell(cell);
            ColumnWidthAutoChangeForCell(cell);
            ContentChanged?.Invoke(this);
        }

        /// <summary>
        /// A caret leaving a cell edge continues in the neighbouring cell.
        /// </summary>
        private void Cell_CaretMovedEndEvent(VisualTableCell cell, Direction moveDirection)
        {
            MoveCaretToNextCell(cell, moveDirection);
        }

        private void Cell_CaretChangedEvent(VisualTableCell cell)
        {
            if (cell == ActiveCell)
            {
                CaretChangedEvent?.Invoke(this);
            }
        }

        #endregion
        
        /// <summary>
        /// The previous cell always ends editing. Its text selection is cleared only when another
        /// cell takes over, not when switching to null.
        /// </summary>
        private void ChangeActiveCell(VisualTableCell cell)
        {
            if (ActiveCell != null)
            {
                // Re-activating the same cell is a no-op and keeps its editing state.
                if (ActiveCell == cell)
                {
                    return;
                }
                ActiveCell.EndEdit();
                if (cell != null)
                {
                     ActiveCell.Editor.ClearSelectionState(false);
                }
            }
            if (cell != null)
            {
                // An inactive table never gets an active cell, whatever cell is passed.
                if (!IsActived)
                {
                    ActiveCell = null;
                    return;
                }
                else
                {
                    // Removing and re-adding moves the cell to the top of the cell layer so its
                    // editor draws above neighbours.
                    VisualTreeRemoveCell(cell);
                    VisualTreeAddCell(cell);
                }
            }
            ActiveCell = cell;
        }

#region 选中情况处理
        /// <summary>
        /// Unselects each selected cell and redraws it without its editor; with isEndEditing the
        /// editors are also forced out of editing. The list is emptied afterwards.
        /// </summary>
        public void ClearAllSelectCells(bool isEndEditing = false)
        {
            if (CurrentSelectedCells != null && CurrentSelectedCells.Any())
            {
                foreach (var cell in CurrentSelectedCells)
                {
                    cell.UnSelect();

                    if (isEndEditing)
                    {
                        cell.Editor.IsEdting = false;
                    }
                    cell.RenderWithoutEditor();
                }
                CurrentSelectedCells.Clear();
            }
        }

        internal void ClearSelection()
        {
            ClearAllSelectCells();
            IsSelected = false;
            SelectCoverType = SelectCoverType.Null;
        }

        private void UpdateAllCellSelectedColor()
        {
            if (Cells?.Count > 0)
            {
                foreach (var cell in Cells)
                {
                    cell.SelectionColor = SelectedBackground;
                }
            }
        }

        private void UpdateAllCellForeground()
        {
            if (Cells?.Count > 0)
            {
                foreach (var cell in Cells)
                {
                    cell.Foreground = m_foreground;
                }
            }
        }

        /// <summary>
        /// Only cells whose font size differs are re-displayed. Columns then widen to fit, rows are
        /// set to their content height and the table is laid out once.
        /// </summary>
        private void UpdateAllCellFontSize()
        {
            if (Cells?.Count > 0)
            {
                foreach (var cell in Cells)
                {
                    if (cell.FontSize != m_fontSize)
                    {
                        cell.FontSize = m_fontSize;
                        cell.DisplayContent();
                    }
                }
                RefreshTableCellWidth();
                RefreshTableCellHeight();
                LayoutTable();
            }
        }

        /// <summary>
        /// Every cell gets the current shared drawer and is re-displayed, followed by the same
        /// resize and layout pass as a font change.
        /// </summary>
        private void UpdateAllCellTextDrawer()
        {
            if (Cells?.Count > 0)
            {
                foreach (var cell in Cells)
                {
                    cell.Editor.SetTextDrawer(_defaultDrawer);
                    cell.DisplayContent();
                }
                RefreshTableCellWidth();
                RefreshTableCellHeight();
                LayoutTable();
            }
        }

        /// <summary>
        /// Sets every row to its content height, which can also shrink it, without laying out per
        /// row; the caller lays out once.
        /// </summary>
        private void RefreshTableCellHeight()
        {
            foreach (var row in Rows)
            {
                var rowIndex = row.RowNum;
                var realHeight = GetRowRealHeight(rowIndex);
                SetRowHeight(rowIndex, realHeight, false,false);
            }
        }

        /// <summary>
        /// Only widens: a column already wider than its content keeps its width.
        /// </summary>
        private void RefreshTableCellWidth()
        {
            foreach (var column in Columns)
            {
                
                var columnIndex = column.ColumnNum;
                var realWidth = GetColumnRealWidth(columnIndex);
                if (column.ColumnWidth <realWidth)
                {
                    setColumnWidth(column, realWidth, false,false);
                }
            }
        }

        /// <summary>
        /// Draws the table background, the border layer and then every cell with its editor.
        /// </summary>
        public override void Render()
        {
            using (DrawingContext dc = RenderOpen())
            {
                dc.DrawRectangle(Background, null, new Rect(Location, Size));
            }
            RenderCommon();
            foreach (var cell in Cells)
            {
                cell.Render();
            }
        }

        /// <summary>
        /// RenderOpen replaces what the visual drew before, so each call redraws the background and
        /// the whole border layer from scratch.
        /// </summary>
        private void RenderCommon()
        {
            using (DrawingContext dc = RenderOpen())
            {
                dc.DrawRectangle(Background, null, new Rect(Location, Size));
            }
            using (DrawingContext dc = CellBorderLayer.RenderOpen())
            {
                DrawBorderLineInContext(dc);
            }
        }

        private void DrawBorderLineInContext(DrawingContext dc)
        {
            double borderLineThickness = 0.6;
            Brush borderLineBrush = Foreground;
            if (Cells != null && Cells.Count > 0)
            {
                foreach (var cell in Cells)
                {
                    cell.DrawBorderLine(dc, borderLineThickness, borderLineBrush);
                }
            }
        }

        /// <summary>
        /// Same as Render, except cells are drawn without their editors.
        /// </summary>
        public void RenderWithoutCellEditor()
        {
            RenderCommon();
            foreach (var cell in Cells)
            {
                cell.RenderWithoutEditor();
            }
        }

        /// <summary>
        /// Draws the whole table into a caller's DrawingContext instead of this visual's own
        /// layers, with borders last so they lie above cell content.
        /// </summary>
        internal void RenderInContext(DrawingContext dc)
        {
            dc.DrawRectangle(Background, null, new Rect(Location, Size));
            foreach (var cell in Cells)
            {
                cell.RenderInContext(dc);
            }
            DrawBorderLineInContext(dc);
        }

        /// <summary>
        /// Draws the round plus button. Corner radii of half the size make a circle, and both
        /// strokes of the plus stop CrossGap short of the edge. Example: size 13 gives radius 6.5
        /// and a horizontal stroke at y + 6.5 from x + CrossGap to x + 13 - CrossGap.
        /// </summary>
        private void InsertBtnRender()
        {
            if (InsertBtn != null)
            {
                using (DrawingContext dc = InsertBtn.RenderOpen())
                {
                    var crossBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3e6db5"));
                    var borderPen = new Pen(new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0563c1")), 1);
                    Rect position = new Rect(InsertBtn.Location, InsertBtn.Size);
                    dc.DrawRoundedRectangle(Brushes.Transparent, borderPen, position, position.Width / 2, position.Height / 2);
                    Pen p = new Pen(crossBrush, 2);
                    var CrossGap = InsertBtn.CrossGap;

                    dc.DrawLine(p, new Point(position.X + CrossGap, position.Y + (position.Height) / 2), new Point(position.X + (position.Width) - CrossGap, position.Y + (position.Height) / 2));
                    dc.DrawLine(p, new Point(position.X + (position.Width) / 2, position.Y + CrossGap), new Point(position.X + (position.Width) / 2, position.Y + (position.Height) - CrossGap));
                }
            }
        }

        private bool IsShiftKeyDown()
        {
            return Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        }

        /// <summary>
        /// Arrow navigation across cell edges. Up and Down stay in the same column and keep the
        /// caret point, so the editor can place the caret by its x position. Left from column 0
        /// wraps to the end of the previous row with the caret at its right edge, and Right from
        /// the last column wraps to the start of the next row. At the table's outer edge
        /// CaretMovedEndEvent is raised and nothing moves.
        /// </summary>
        private void MoveCaretToNextCell(VisualTableCell currentCell, Direction direction)
        {
            VisualTableCell newCell = null;
            Point caretPoint = new Point();
            if (currentCell != null)
            {
                caretPoint = currentCell.Editor.GetCaretPosition();
                switch (direction)
                {
                    case Direction.Up:
                        if (currentCell.RowNum > 0)
                        {
                            // Direct indexing depends on Rows and Columns being kept in step with
                            // cell positions.
                            newCell = Rows[currentCell.RowNum - 1].Cells[currentCell.ColumnNum];
                        }
                        else
                        {
                            CaretMovedEndEvent?.Invoke(this, direction);
                        }
                        break;
                    case Direction.Down:
                        if (currentCell.RowNum < RowCount - 1)
                        {
                            newCell = Rows[currentCell.RowNum + 1].Cells[currentCell.ColumnNum];
                        }
                        else
                        {
                            CaretMovedEndEvent?.Invoke(this, direction);
                        }
                        break;
                    case Direction.Left:
                        if (currentCell.ColumnNum > 0)
                        {
                            newCell = Columns[currentCell.ColumnNum - 1].Cells[currentCell.RowNum];
                        }
                        else if (currentCell.RowNum > 0)
                        {
                            newCell = Rows[currentCell.RowNum - 1].Cells[ColumnCount - 1];
                            caretPoint = new Point(newCell.Location.X + newCell.Width, newCell.Location.Y);
                        }
                        else
                        {
                            CaretMovedEndEvent?.Invoke(this, direction);
                        }
                        break;
                    case Direction.Right:
                        if (currentCell.ColumnNum < ColumnCount - 1)
                        {
                            newCell = Columns[currentCell.ColumnNum + 1].Cells[currentCell.RowNum];
                        }
                        else if (currentCell.RowNum < RowCount - 1)
                        {
                            newCell = Rows[currentCell.RowNum + 1].Cells[0];
                            caretPoint = newCell.Location;
                        }
                        else
                        {
                            CaretMovedEndEvent?.Invoke(this, direction);
                        }
                        break;
                }
            }
            if (newCell != null)
            {
                MoveCaretToCell(newCell, caretPoint);
            }
        }

        /// <summary>
        /// Activates the cell, makes it the shift-selection anchor and starts editing. Tab
        /// navigation selects all its text; arrow navigation places the caret at the given point.
        /// </summary>
        private void MoveCaretToCell(VisualTableCell cell, Point caretPoint, bool needSelectAll = false)
        {
            ChangeActiveCell(cell);
            _currentSelectedCell = cell;
            cell.StartEdit();
            if (needSelectAll)
            {
                cell.Editor.SelectAll(false);
            }
            else
            {
                cell.ActivedWithCaretPoint(caretPoint);
            }
        }

        /// <summary>
        /// Enters the table from outside. Moving Up enters the last row and Down the first row, in
        /// the cell whose horizontal span holds the caret's x, and nothing happens when no cell
        /// spans it. Left enters the last cell at its right edge and Right the first cell at its
        /// left edge. At least one row and one column must exist.
        /// </summary>
        internal void MoveCaretToTable(Direction direction, Point caretPoint = default(Point))
        {
            switch (direction)
            {
                case Direction.Up:
                    foreach (var cell in Rows[RowCount - 1].Cells)
                    {
                        // The span is half-open, so a caret exactly on a shared boundary goes to
                        // the right-hand cell.
                        if (cell.Left <= caretPoint.X && cell.Right > caretPoint.X)
                        {
                            MoveCaretToCell(cell, caretPoint);
                            break;
                        }
                    }
                    break;
                case Direction.Down:
                    foreach (var cell in Rows[0].Cells)
                    {
                        if (cell.Left <= caretPoint.X && cell.Right > caretPoint.X)
                        {
                            MoveCaretToCell(cell, caretPoint);
                            break;
                        }
                    }
                    break;
                case Direction.Left:
                    var endCell = Rows[RowCount - 1].Cells[ColumnCount - 1];
                    MoveCaretToCell(endCell, new Point(endCell.Location.X + endCell.Width, endCell.Location.Y));
                    break;
                case Direction.Right:
                    var startCell = Rows[0].Cells[0];
                    MoveCaretToCell(startCell, new Point(startCell.Location.X, startCell.Location.Y));
                    break;
            }
        }

        /// <summary>
        /// Tab moves to the next column, wraps to the first column of the next row, and after the
        /// last cell appends a new row copied from the last row. InsertNewRowAtIndex then activates
        /// the new row's first cell, which is why the method returns there.
        /// </summary>
        private void JumpToNextCell(VisualTableCell curCell)
        {
            if (curCell != null)
            {
                var columnIndex = curCell.ColumnNum;
                var rowIndex = curCell.RowNum;
                if (columnIndex < ColumnCount - 1)
                {
                    columnIndex++;
                }
                else if (rowIndex < RowCount - 1)
                {
                    rowIndex++;
                    columnIndex = 0;
                }
                else
                {
                    if (Rows.Any())
                    {
                        InsertNewRowAtIndex(RowCount, Rows.Last());
                    }
                    return;
                }
                var cell = Rows[rowIndex].Cells[columnIndex];
                MoveCaretToCell(cell, new Point(), true);
            }
        }
        /// <summary>
        /// Shift+Tab steps back one cell, wrapping to the last column of the previous row; it does
        /// nothing at the first cell.
        /// </summary>
        private void JumpToLastCell(VisualTableCell curCell)
        {
            if (curCell != null)
            {
                var columnIndex = curCell.ColumnNum;
                var rowIndex = curCell.RowNum;
                if (columnIndex > 0)
                {
                    columnIndex--;
                }
                else if (rowIndex > 0)
                {
                    rowIndex--;
                    columnIndex = ColumnCount-1;
                }
                else
                {
                    return;
                }
                var cell = Rows[rowIndex].Cells[columnIndex];
                MoveCaretToCell(cell, new Point(),true);
            }
        }

        /// <summary>
        /// Clears the content of the selected cells, or of the editing cell when nothing is
        /// selected.
        /// </summary>
        internal void ClearAllCapturedCellContent()
        {
            var cells = GetCapturedCells();
            ClearContentForCells(cells);
        }
#endregion

#region 输入
        /// <summary>
        /// Clears all text and cell selections, then starts any drag armed by hovering. A single
        /// click or double click is dispatched through a hit test at the pointer; three or more
        /// clicks skip the hit test. Finally the press goes to the active cell's editor, which also
        /// gets the press point as its edit position.
        /// </summary>
        public void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(Container);
            m_startPoint = pt;
            ClearAllSelectionRects();
            ClearAllSelectCells();
            CheckDragAreaEventOnMouseDown(pt);
            switch (e.ClickCount)
            {
                case 1:
                    VisualTreeHelper.HitTest(this, null, singleClickCallback, new PointHitTestParameters(pt));
                    break;
                case 2:
                    VisualTreeHelper.HitTest(this, null, doubleClickCallback, new PointHitTestParameters(pt));
                    break;
            }
            if (ActiveCell != null)
            {
                ActiveCell.Editor.OnMouseLeftButtonDown(e);
                var p = pt;
                ActiveCell.Editor.SetEditPosition(p);
            }
        }

        /// <summary>
        /// Only one drag kind can start, checked in this order: row resize, column resize, row
        /// selection, column selection. Resizes hide the caret and record the starting size for the
        /// undo registered on mouse-up.
        /// </summary>
        private void CheckDragAreaEventOnMouseDown(Point pt)
        {
            if (m_BottomDragReady == DragActionState.Prepare)
            {
                UpdateCaretState(false);
                m_BottomDragReady = DragActionState.Dragging;
                if (m_CurrntRow >= 0)
                {
                    var row = Rows[m_CurrntRow];
                    // Snapshots the row into its Record fields before its height starts to change.
                    row.RecordRowHeight();
                    m_OrignalRowHeight = row.RowHeight;
                }
            }
            else if (m_RightDragReady == DragActionState.Prepare)
            {
                UpdateCaretState(false);
                m_RightDragReady = DragActionState.Dragging;
                if (m_CurrColumn >= 0)
                {
                    var col = Columns[m_CurrColumn];
                    // The width is read before RecordColumnWidth snapshots width and minimum
                    // width; UpdateColumnWidthWithUndo restores that snapshot on undo once the
                    // drag ends.
                    m_OrignalColWidth = col.ColumnWidth;
                    col.RecordColumnWidth();
                }
            }
            else if (m_RowSelectDragReady == DragActionState.Prepare)
            {
                m_RowSelectDragReady = DragActionState.Dragging;
                SelectRowsWithPoint(pt);
            }
            else if (m_ColSelectDragReady == DragActionState.Prepare)
            {
                m_ColSelectDragReady = DragActionState.Dragging;
                SelectColumnWithPoint(pt);
            }
        }

        public void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A hit test at the release point picks the cell, which is then passed to PopContext.
        /// </summary>
        public void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(Container);
            VisualTreeHelper.HitTest(this, null, rightMouseClickCallback, new PointHitTestParameters(pt));
            if (_rightClickCell != null)
            {
                PopContext?.Invoke(_rightClickCell);
            }
        }

        /// <summary>
        /// Without Shift, or without an anchor, the clicked cell becomes active, editing and the
        /// new anchor. With Shift on another cell, editing stops and the rectangle between anchor
        /// and clicked cell is selected. With Shift on the anchor itself and no active cell, just
        /// that cell is selected.
        /// </summary>
        private HitTestResultBehavior singleClickCallback(HitTestResult result)
        {
            var hit = result.VisualHit;
            
            if (hit is VisualTableCell cell)
            {
                if (_currentSelectedCell == null || !IsShiftKeyDown())
                {
                    //多次点击同一个单元格进入编辑状态
                    if (cell != ActiveCell)
                    {
                        ChangeActiveCell(cell);
                    }

                    _currentSelectedCell = cell;
                    cell.StartEdit();
                }
                else if (IsShiftKeyDown())
                {
                    if (cell != _currentSelectedCell)
                    {
                        ChangeActiveCell(null);
                        SelectCellsBetweenCells(_currentSelectedCell, cell);
                    }
                    else if (ActiveCell == null)
                    {
                        SelectCell(cell);
                    }
                }
            }
            else if (hit is VisualCaret || hit is EditorInnerVisual)
            {
                //如果点击表格中新建列行的按钮
                if (hit == InsertBtn)
                {
                    InsertNewGroupCell();
                }
                else
                {
                    return HitTestResultBehavior.Continue;
                }
            }
            else
            {
                // Any other visual, such as the table background, deactivates the current cell.
                ChangeActiveCell(null);
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// A double click activates the cell under the pointer and starts editing; other visuals
        /// follow the same rules as a single click, without Shift handling or the insert button.
        /// </summary>
        private HitTestResultBehavior doubleClickCallback(HitTestResult result)
        {
            var hit = result.VisualHit;
            if (hit is VisualTableCell cell)
            {
                if (cell != ActiveCell)
                {
                    ChangeActiveCell(cell);
                }
                cell.StartEdit();
            }
            else if (hit is VisualCaret || hit is EditorInnerVisual)
            {
                return HitTestResultBehavior.Continue;
            }
            else
            {
                ChangeActiveCell(null);
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Records the cell under the pointer for the context menu; hitting anything but a cell or
        /// a pass-through layer clears it.
        /// </summary>
        private HitTestResultBehavior rightMouseClickCallback(HitTestResult result)
        {
            var hit = result.VisualHit;

            if (hit is VisualTableCell cell)
            {
                _rightClickCell = cell;
            }
            else if (hit is VisualCaret || hit is EditorInnerVisual)
            {
                    return HitTestResultBehavior.Continue;
            }
            else
            {

                _rightClickCell = null;
            }
            return HitTestResultBehavior.Stop;
        }

        /// <summary>
        /// Removes text selection highlights from every cell that has a non-empty text selection.
        /// </summary>
        internal void ClearAllSelectionRects()
        {
            if (Cells != null&& Cells.Any())
            {
                foreach (var cell in Cells)
                {
                    if (cell != null && cell.Editor.SelectRange.Length > 0)
                    {
                        cell.Editor.ClearSelectionState(false);
                    }
                }
            }
        }

        /// <summary>
        /// False saves the editor's edit position and hides the caret; true shows it again and puts
        /// the saved position back, but only while a cell is editing.
        /// </summary>
        internal void UpdateCaretState(bool state)
        {
            m_showCaret = state;
            if(ActiveCell != null && ActiveCell.OnEditing)
            {
                if (state)
                {
                    ActiveCell.Editor.SetEditPosition(m_lastEditPoint);
                }
                else
                {
                    m_lastEditPoint = ActiveCell.Editor.EditPosition;
                }
            }

        }

        /// <summary>
        /// Marks the editing cell's editor as dragging while the container shows a resize cursor;
        /// OnMouseMove skips drag selection while this flag is set.
        /// </summary>
        private void SetEditorDraggingState()
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                if (Container.Cursor == Cursors.SizeNS || Container.Cursor == Cursors.SizeWE)
                {
                    ActiveCell.Editor.Isdragging = true;
                }
                else
                {
                    ActiveCell.Editor.Isdragging = false;
                }
            }
        }

        /// <summary>
        /// A running drag consumes the move. Otherwise the editing cell's editor gets it, with
        /// AllowMouseOutside switched on just for that call, and a left-button drag may turn into a
        /// cell selection. With both buttons up the hover zone is identified again.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            Point pt = e.GetPosition(Container);
            SetEditorDraggingState();

            if (!ProgressDragEventOnMouseMove(pt))
            {
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                        ActiveCell.Editor.AllowMouseOutside = true;
                        ActiveCell.Editor.OnMouseMove(e, true);
                        ActiveCell.Editor.AllowMouseOutside = false;
                }

                if (Mouse.LeftButton == MouseButtonState.Pressed && ActiveCell != null &&!ActiveCell.Editor.Isdragging)
                {
                    Rect dragRect = new Rect(m_startPoint, pt);
                    var range = ActiveCell.Editor.SelectRange;
                    // True when the editor's whole text is selected; for text "abc" the range is
                    // (0, 3).
                    bool isSelectAll = range.Equals(new Range(0, ActiveCell.Editor.Text.Length));
                    if (!CurrentSelectedCells.Any())
                    {
                        //判断是否点击了空白处
                        if (isSelectAll)
                        {
                            Point lastTextPosition = ActiveCell.Editor.GetLastTextPosition();
                            Rect textExtraRect = new Rect(ActiveCell.Editor.Location, ActiveCell.Editor.ContentSize);
                            // Leaving the text means going more than 10 past the last glyph, left
                            // of the cell, or outside the editor's content. Together with more
                            // than 5 of horizontal movement, that turns the drag into a selection
                            // of the active cell itself.
                            if ((pt.X > lastTextPosition.X + 10 ||
                                pt.X < ActiveCell.Left || !textExtraRect.Contains(pt)) && (Math.Abs(m_startPoint.X - pt.X)>5))
                            {
                                SelectCell(ActiveCell);
                                ActiveCell.EndEdit();
                            }
                        }
                        else
                        {
                            // A drag rectangle that touches more than one cell becomes a cell
                            // selection and editing stops; otherwise any cell selection is
                            // dropped.
                            var cells = GetCellsbyRect(dragRect);
                            if (cells.Count > 1)
                            {
                                SelectCells(cells);
                                ActiveCell.EndEdit();
                            }
                            else
                            {
                                ClearAllSelectCells();
                            }
                        }
                    }
                    else
                    {
                        
                        // Once cells are selected, every further movement reselects the rectangle
                        // spanned by the cells the drag rectangle touches.
                        if (m_startPoint != pt)
                        {
                            SelectCellsbyRect(dragRect);
                            ActiveCell.EndEdit();
                        }
                        // A drag that stays inside the active cell selects the cell when the
                        // pointer is outside its text, and returns to editing when the pointer is
                        // back over the text.
                        if (new Rect(ActiveCell.Location, ActiveCell.Size).Contains(dragRect))
                        {
                            Point lastTextPosition = ActiveCell.Editor.GetLastTextPosition();
                            Rect textExtraRect = new Rect(ActiveCell.Editor.Location, ActiveCell.Editor.ContentSize);
                            if (pt.X > lastTextPosition.X + 10 ||
                                pt.X < ActiveCell.Left || pt.Y > lastTextPosition.Y || !textExtraRect.Contains(pt))
                            {
                                SelectCell(ActiveCell);
                                ActiveCell.EndEdit();
                            }
                            else
                            {
                                ActiveCell.StartEdit();
                            }
                        }
                    }
                }
            }
            if (Mouse.LeftButton == MouseButtonState.Released && Mouse.RightButton == MouseButtonState.Released)
            {
                MouseMoveAreaIdentity(pt);
            }
        }
        /// <summary>
        /// Returns true when a drag handled the move. Releasing the button cancels resize drags and
        /// shows the caret. A row resize sets the start height plus the vertical offset: start 30,
        /// press at y 200, pointer at y 215 gives 45.
        /// </summary>
        private bool ProgressDragEventOnMouseMove(Point pt)
        {
            bool click = true;
            if (Mouse.LeftButton == MouseButtonState.Released)
            {
                m_BottomDragReady = DragActionState.None;
                m_RightDragReady = DragActionState.None;
                m_showCaret = true;
            }
            else if (m_BottomDragReady == DragActionState.Dragging)
            {
                var deltaHeight = pt.Y - m_startPoint.Y;
                var newHeight = m_OrignalRowHeight + deltaHeight;
                SetRowHeight(m_CurrntRow, newHeight, true,true);
            }
            else if (m_RightDragReady == DragActionState.Dragging)
            {
                var deltaWidth = pt.X - m_startPoint.X;
                var newWidth = m_OrignalColWidth + deltaWidth;
                // needUndo false: the width changes live during the drag without undo entries, and
                // widths failing isValidWidth are ignored.
                SetColumnWidthWithUndo(m_CurrColumn, newWidth,false,true);
            }
            else if (m_RowSelectDragReady == DragActionState.Dragging)
            {
                SelectRowsWithPoint(pt);
            }
            else if (m_ColSelectDragReady == DragActionState.Dragging)
            {
                SelectColumnWithPoint(pt);
            }
            else
            {
                click = false;
            }
            return click;
        }
        //鼠标移入或者移除table
        public HitTestResultBehavior mouseEnterOrLeaveCallback(HitTestResult result)
        {
            // Stops at the first visual hit.
            return HitTestResultBehavior.Stop;
        }
        
        /// <summary>
        /// Ends a resize drag by registering one undo step from the size at press time to the
        /// current size and showing the caret again. A cell selection then refreshes the attribute
        /// popup.
        /// </summary>
        public void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            {
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                    ActiveCell.Editor.OnMouseLeftButtonUp(e);
                }
                if (m_RightDragReady == DragActionState.Dragging)
                {
                    UpdateColumnWidthWithUndo(m_CurrColumn, m_OrignalColWidth,true);
                    UpdateCaretState(true);
                }
                else if (m_BottomDragReady == DragActionState.Dragging)
                {
                    UpdateRowHeightWithUndo(m_CurrntRow, m_OrignalRowHeight, true);
                    UpdateCaretState(true);
                }
            }
            if (CurrentSelectedCells != null && CurrentSelectedCells.Count > 0)
            {
                ProgressCustomAttributeEvent();
            }
            m_showCaret = true;
            m_RightDragReady = DragActionState.None;
            m_RightDragReady = DragActionState.None;
        }

        /// <summary>
        /// Geometry hit test over the rectangle; returns the shared hitCells list.
        /// </summary>
        public List<VisualTableCell> GetCellsbyRect(Rect rect)
        {
            RectangleGeometry region = new RectangleGeometry(rect);
            var cells = getCells(region);
            return cells;
        }

        /// <summary>
        /// Makes the selection equal to the target cells. Example: selected {A, B} and targets {B,
        /// C}: while checking A, C is added and A is removed; B is a target and stays, giving {B,
        /// C}. The loop runs over an array copy because the list changes inside it.
        /// </summary>
        public void SelectCells(List<VisualTableCell> targetCells)
        {
            var selectedCells = CurrentSelectedCells.ToArray();
            if (!selectedCells.Any())
            {
                foreach (var cellItem in targetCells)
                {
                    cellItem.Select();
                    CurrentSelectedCells.Add(cellItem);
                }
            }
            else
            {
                foreach (var selectedCell in selectedCells)
                {
                    var isTarget = false;
                    foreach (var cellItem in targetCells)
                    {
                        if (selectedCell.Equals(cellItem))
                        {
                            isTarget = true;
                        }
                        // The Selected flag stops a target being added twice while the outer loop
                        // repeats.
                        if (!cellItem.Selected)
                        {
                            cellItem.Select();
                            CurrentSelectedCells.Add(cellItem);
                        }
                    }
                    if (!isTarget)
                    {
                        selectedCell.UnSelect();
                        CurrentSelectedCells.Remove(selectedCell);
                    }
                }
            }
        }

        /// <summary>
        /// Null is ignored; otherwise the selection becomes exactly this one cell.
        /// </summary>
        public void SelectCell(VisualTableCell targetCell)
        {
            if (targetCell == null)
            {
                return;
            }
            SelectCells(new List<VisualTableCell>() { targetCell });
        }

        /// <summary>
        /// Widens the cells the rectangle touches to their bounding block of rows and columns, so
        /// the selection stays rectangular. Example: hits at (row 0, column 1) and (row 2, column
        /// 0) select rows 0 to 2 and columns 0 to 1, six cells. When nothing is hit the block is
        /// empty and the selection is cleared.
        /// </summary>
        private void SelectCellsbyRect(Rect rect)
        {
            var targetCells = GetCellsbyRect(rect);
            var topRow = RowCount;
            var leftColumn = ColumnCount;
            var bottomRow = 0;
            var rightColumn = 0;
            var array = targetCells.ToArray();
            List<VisualTableCell> newSelectedCells = new List<VisualTableCell>();
            foreach (var cell in array)
            {
                var colIndex = cell.ColumnNum;
                var rowIndex = cell.RowNum;
                if (leftColumn > colIndex)
                {
                    leftColumn = colIndex;
                }
                if (topRow > rowIndex)
                {
                    topRow = rowIndex;
                }
                if (rightColumn < colIndex)
                {
                    rightColumn = colIndex;
                }
                if (bottomRow < rowIndex)
                {
                    bottomRow = rowIndex;
                }
            }
            for (var row = topRow; row <= bottomRow; row++)
            {
                var tempCells = Rows[row].Cells;
                for (var col = leftColumn; col <= rightColumn; col++)
                {
                    newSelectedCells.Add(tempCells[col]);
                }
            }
            SelectCells(newSelectedCells);
        }

        /// <summary>
        /// Both row and column bounds are inclusive: Y to Bottom, X to Right.
        /// </summary>
        private void SelectCellsByTableRect(TableRect tableRect)
        {
            List<VisualTableCell> newSelectedCells = new List<VisualTableCell>();
            for (var row = tableRect.Y; row <= tableRect.Bottom; row++)
            {
                RowInfo rowInfo = Rows[row];
                for (var col = tableRect.X; col <= tableRect.Right; col++)
                {
                    var tempCell = rowInfo.Cells[col];
                    newSelectedCells.Add(tempCell);
                }
            }
            SelectCells(newSelectedCells);
        }

        /// <summary>
        /// Selects the smallest rectangle that holds both cells, whichever corner each is.
        /// </summary>
        private void SelectCellsBetweenCells(VisualTableCell cell1, VisualTableCell cell2)
        {
            if (cell1 == cell2)
            {
                SelectCell(cell1);
                return;
            }

            var topRow = Math.Min(cell1.RowNum, cell2.RowNum);
            var bottomRow = Math.Max(cell1.RowNum, cell2.RowNum);
            var leftColumn = Math.Min(cell1.ColumnNum, cell2.ColumnNum);
            var rightColumn = Math.Max(cell1.ColumnNum, cell2.ColumnNum);
            TablePoint leftTop = new TablePoint(leftColumn, topRow);
            TablePoint rightBottom = new TablePoint(rightColumn, bottomRow);
            SelectCellsByTableRect(new TableRect(leftTop, rightBottom));
        }

        /// <summary>
        /// Collects every cell the geometry touches; the result is the reused hitCells buffer.
        /// </summary>
        public List<VisualTableCell> getCells(Geometry region)
        {
            hitCells.Clear();
            GeometryHitTestParameters hitParams = new GeometryHitTestParameters(region);
            HitTestResultCallback callback = new HitTestResultCallback(SelectionHitTestCallBack);
            VisualTreeHelper.HitTest(this, null, callback, hitParams);
            return hitCells;
        }

        private HitTestResultBehavior SelectionHitTestCallBack(HitTestResult result)
        {
            var found = (GeometryHitTestResult)result;
            DrawingVisual dv = result.VisualHit as DrawingVisual;
            IntersectionDetail id = found.IntersectionDetail;
            if (dv != null && dv is VisualTableCell)
            {
                // A cell counts when the region crosses it or lies fully inside it; the test
                // continues so all such cells are collected.
                if (id == IntersectionDetail.Intersects || id == IntersectionDetail.FullyInside)
                {
                    VisualTableCell cell = dv as VisualTableCell;
                    hitCells.Add(cell);
                }
            }
            return HitTestResultBehavior.Continue;
        }

        #region 行高亮/展开

        /// <summary>
        /// Extends a row selection from the anchor row, m_CurrntRow, to the row whose track area
        /// holds the pointer, and ends editing first.
        /// </summary>
        private void SelectRowsWithPoint(Point pt)
        {
            int rowIndex = m_CurrntRow;
            if (rowIndex < 0)
            {
                return;
            }
            foreach (var rowInfo in Rows)
            {
                if (rowInfo.PointInTrackArea(pt))
                {
                    int targetRowIndex = rowInfo.RowNum;
                    ActiveCell?.EndEdit();
                    SelectRows(rowIndex, targetRowIndex);
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the bounds when the drag runs upward and skips indices past the last row. The
        /// first cell of the range becomes the anchor and is activated after the selection is made.
        /// </summary>
        private void SelectRows(int startIndex, int endIndex)
        {
            if (startIndex > endIndex)
            {
                var temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            List<VisualTableCell> cells = new List<VisualTableCell>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (i < RowCount)
                {
                    var row = Rows[i];
                    cells.AddRange(row.Cells);
                }
            }
            SelectCells(cells);
            if (cells.Count > 0)
            {
                VisualTableCell cell = cells[0];
                _currentSelectedCell = cell;
                ChangeActiveCell(cell);
            }
        }
        #endregion

        #region 列高亮/展开

        /// <summary>
        /// Column counterpart of SelectRowsWithPoint, anchored at m_CurrColumn.
        /// </summary>
        private void SelectColumnWithPoint(Point pt)
        {
            int colIndex = m_CurrColumn;
            if (colIndex < 0 )
            {
                return;
            }

            foreach (var item in Columns)
            {
                if (item.PointInTrackArea(pt))
                {
                    int targetColIndex = item.ColumnNum;
                    ActiveCell?.EndEdit();
                    SelectColumns(colIndex, targetColIndex);
                    break;
                }
            }
        }

        /// <summary>
        /// Column counterpart of SelectRows; despite the variable name each entry is a column
        /// group.
        /// </summary>
        private void SelectColumns(int startIndex, int endIndex)
        {
            if (startIndex > endIndex)
            {
                var temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            List<VisualTableCell> cells = new List<VisualTableCell>();
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (i < ColumnCount)
                {
                    var row = Columns[i];
                    cells.AddRange(row.Cells);
                }
            }
            SelectCells(cells);
            if (cells.Count > 0)
            {
                VisualTableCell cell = cells[0];
                _currentSelectedCell = cell;
                ChangeActiveCell(cell);
            }
        }
        #endregion

        /// <summary>
        /// Resets the insert target and every drag state, then tests rows before columns. A row hit
        /// clears stale column insert markers; no hit at all restores the arrow cursor. The button
        /// is finally shown or hidden to match InsertGroupInfo.
        /// </summary>
        private void MouseMoveAreaIdentity(Point pt)
        {
            InsertGroupInfo = null;
            m_RightDragReady = m_BottomDragReady = m_RowSelectDragReady = m_ColSelectDragReady = DragActionState.None;
            if (Rows != null && Columns != null)
            {
                List<GroupCellsInfo> _rows = new List<GroupCellsInfo>();
                _rows.AddRange(Rows);
                if (!MouseTrackIdentifiedWithGroupCells(_rows, pt))
                {
                    List<GroupCellsInfo> _cols = new List<GroupCellsInfo>();
                    _cols.AddRange(Columns);
                    if (!MouseTrackIdentifiedWithGroupCells(_cols, pt))
                    {
                        Container.Cursor = Cursors.Arrow;
                    }
                }
                else
                {
                    ClearInsertDirectionForColumn();
                }
            }
            UpdateInsertBtnState();

        }

        /// <summary>
        /// The first group whose capture zone holds the pointer wins and sets the cursor, drag
        /// state or insert marker; all other groups are reset to None. For corner zones the
        /// neighbour sharing the boundary is marked too. skipNext stops the loop from resetting a
        /// following neighbour it has just marked; a preceding neighbour was already passed.
        /// </summary>
        private bool MouseTrackIdentifiedWithGroupCells(List<GroupCellsInfo> groupCells, Point pt)
        {
            int index = 0;
            bool isFind = false;
            var skipNext = false;

            foreach (var item in groupCells)
            {
                if (skipNext)
                {
                    skipNext = false;
                    continue;
                }

                // The group decides which of its zones holds the pointer; Unknown means none.
                CaptureArea resizeType = item.CaptureAreaAtPoint(pt);

                if (resizeType != CaptureArea.Unknown && !isFind)
                {
                    InsertGroupInfo = item;
                    isFind = true;
                    switch (resizeType)
                    {
                        case CaptureArea.LeftTop:
                            Container.Cursor = Cursors.Arrow;
                            if (item is RowInfo rowInfo)
                            {
                                // The row above gets Bottom so that both sides of the shared line
                                // are marked. The button sits just left of the row, centered on
                                // its top edge: a row at (112, 62) with a 13 button puts it at
                                // (99, 55.5).
                                rowInfo.SetInsertDirection(InsertDirection.Top);
                                //判断插入位置 
                                InsertBtn.Location = new Point(rowInfo.Rect.X - InsertBtn.Size.Width, rowInfo.Rect.Y - InsertBtn.Size.Height / 2);
                                if (index > 0)
                                {
                                    (groupCells[index - 1]).SetInsertDirection(InsertDirection.Bottom);
                                }
                            }
                            else if (item is ColumnInfo columnInfo)
                            {
                                // The button sits just above the column, centered on its left
                                // edge.
                                columnInfo.SetInsertDirection(InsertDirection.Left);
                                InsertBtn.Location = new Point(columnInfo.Rect.X - InsertBtn.Size.Width/2, columnInfo.Rect.Y - InsertBtn.Size.Height);
                                if (index > 0)
                                {
                                    (groupCells[index - 1]).SetInsertDirection(InsertDirection.Right);
                                }
                            }
                            break;
                        case CaptureArea.RightTop:
                            Container.Cursor = Cursors.Arrow;
                            if (item is RowInfo rowInfo2)
                            {
                                rowInfo2.SetInsertDirection(InsertDirection.Top);
                                // The button sits just right of the row, centered on its top edge.
                                InsertBtn.Location = new Point(rowInfo2.Rect.Right, rowInfo2.Rect.Y - InsertBtn.Size.Height / 2);
                                if (index > 0)
                                {
                                    (groupCells[index - 1]).SetInsertDirection(InsertDirection.Bottom);
                                }
                            }
                            else if (item is ColumnInfo columnInfo2)
                            {
                                // The button sits just above the column, centered on its right
                                // edge, and the next column is marked Left.
                                columnInfo2.SetInsertDirection(InsertDirection.Right);
                                InsertBtn.Location = new Point(columnInfo2.Rect.Right - InsertBtn.Size.Width / 2, columnInfo2.Rect.Y - InsertBtn.Size.Height);
                                if (index < groupCells.Count - 1)
                                {
                                    (groupCells[index + 1]).SetInsertDirection(InsertDirection.Left);
                                    skipNext = true;
                                }
                            }
                            break;
                        case CaptureArea.LeftBottom:
                            Container.Cursor = Cursors.Arrow;
                            if (item is RowInfo rowInfo3)
                            {
                                // The button sits just left of the row, centered on its bottom
                                // edge, and the next row is marked Top.
                                rowInfo3.SetInsertDirection(InsertDirection.Bottom);
                                InsertBtn.Location = new Point(rowInfo3.Rect.X - InsertBtn.Size.Width, rowInfo3.Rect.Bottom - InsertBtn.Size.Height / 2);
                                if (index < Rows.Count - 1)
                                {
                                    Rows[index + 1].SetInsertDirection(InsertDirection.Top);
                                    skipNext = true;
                                }
                            }
                            else if (item is ColumnInfo columnInfo3)
                            {
                                // The bottom-left corner of a column offers no insert: the markers
                                // are cleared and InsertGroupInfo is set to null, so the button is
                                // hidden.
                                columnInfo3.SetInsertDirection(InsertDirection.None);
                                InsertBtn.Location = new Point(columnInfo3.Rect.Location.X - InsertBtn.Size.Width / 2 , columnInfo3.Rect.Bottom );

                                if (index > 0)
                                {
                                    (groupCells[index - 1]).SetInsertDirection(InsertDirection.None);
                                }
                                InsertGroupInfo = null;
                            }
                            break;
                        case CaptureArea.RightBottom:
                            Container.Cursor = Cursors.Arrow;
                            if (item is RowInfo rowInfo4)
                            {
                                rowInfo4.SetInsertDirection(InsertDirection.Bottom);
                                InsertBtn.Location = new Point(rowInfo4.Rect.Right, rowInfo4.Rect.Bottom - InsertBtn.Size.Height / 2);

                                if (index < Rows.Count - 1)
                                {
                                    Rows[index + 1].SetInsertDirection(InsertDirection.Top);
                                    skipNext = true;
                                }
                            }
                            else if (item is ColumnInfo columnInfo4)
                            {
                                // The button sits centered on the column's right edge at its
                                // bottom.
                                columnInfo4.SetInsertDirection(InsertDirection.Right);
                                InsertBtn.Location = new Point(columnInfo4.Rect.Right - InsertBtn.Size.Width / 2, columnInfo4.Rect.Bottom);

                                if (index < groupCells.Count - 1)
                                {
                                    (groupCells[index + 1]).SetInsertDirection(InsertDirection.Left);
                                    skipNext = true;
                                }
                            }
                            break;
                        // Resize zones only arm while the left button is up. The top edge of a row
                        // belongs to the row above, so m_CurrntRow is RowNum - 1; on the first row
                        // it keeps its previous value.
                        case CaptureArea.Top:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = Cursors.SizeNS;
                                m_BottomDragReady = DragActionState.Prepare;
                                if (item is RowInfo rowInfo5 && rowInfo5.RowNum > 0)
                                {
                                    m_CurrntRow = rowInfo5.RowNum - 1;
                                }
                            }
                            break;
                        // The bottom edge resizes this row itself.
                        case CaptureArea.Bottom:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = Cursors.SizeNS;
                                m_BottomDragReady = DragActionState.Prepare;
                                if (item is RowInfo rowInfo6)
                                {
                                    m_CurrntRow = rowInfo6.RowNum;
                                }
                            }
                            break;
                        // The left edge of a column resizes the column to its left; on the first
                        // column m_CurrColumn keeps its previous value.
                        case CaptureArea.Left:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = Cursors.SizeWE;
                                m_RightDragReady = DragActionState.Prepare;
                                if (item is ColumnInfo columnInfo7 && columnInfo7.ColumnNum > 0)
                                {
                                    m_CurrColumn = columnInfo7.ColumnNum - 1;
                                }
                            }
                            break;
                        // The right edge resizes this column itself.
                        case CaptureArea.Right:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = Cursors.SizeWE;
                                m_RightDragReady = DragActionState.Prepare;
                                if (item is ColumnInfo columnInfo8)
                                {
                                    m_CurrColumn = columnInfo8.ColumnNum;
                                }
                            }
                            break;
                        // Select zones beside a row arm a row-selection drag anchored at this row.
                        case CaptureArea.SelectLeft:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = RightCursor;
                                m_RowSelectDragReady = DragActionState.Prepare;
                                if (item is RowInfo rowInfo9)
                                {
                                    m_CurrntRow = rowInfo9.RowNum;
                                }
                            }
                            break;
                        case CaptureArea.SelectRight:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = LeftCursor;
                                m_RowSelectDragReady = DragActionState.Prepare;
                                if (item is RowInfo rowInfo10)
                                {
                                    m_CurrntRow = rowInfo10.RowNum;
                                }
                            }
                            break;
                        // Select zones above or below a column arm a column-selection drag
                        // anchored at this column.
                        case CaptureArea.SelectTop:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = DownCursor;
                                m_ColSelectDragReady = DragActionState.Prepare;
                                if (item is ColumnInfo columnInfo9)
                                {
                                    m_CurrColumn = columnInfo9.ColumnNum;
                                }
                            }
                            break;
                        case CaptureArea.SelectBottom:
                            InsertGroupInfo = null;
                            item.SetInsertDirection(InsertDirection.None);
                            if (Mouse.LeftButton != MouseButtonState.Pressed)
                            {
                                Container.Cursor = UpCursor;
                                m_ColSelectDragReady = DragActionState.Prepare;
                                if (item is ColumnInfo columnInfo10)
                                {
                                    m_CurrColumn = columnInfo10.ColumnNum;
                                }
                            }
                            break;
                        default:
                            item.SetInsertDirection(InsertDirection.None);
                            Container.Cursor = Cursors.Arrow;
                            break;
                    }
                }
                else
                {
                    // Groups that did not match, and every group after the first match, lose their
                    // insert marker.
                    item.SetInsertDirection(InsertDirection.None);
                }
                index++;
            }
            return isFind;
        }

#endregion

#region 公式超链接相应事件

        /// <summary>
        /// Asks each cell's editor in turn; the first link found is returned together with that
        /// editor's rect.
        /// </summary>
        internal LinkInfo IdentityLinkInfoAtPoint(Point pt, out Rect editorRect)
        {
            editorRect = Rect.Empty;
            if (Cells != null)
            {
                foreach (var cell in Cells)
                {
                    var linkInfo = cell.Editor.OnMouseMoveWithoutPress(pt, out editorRect);
                    if (linkInfo != null)
                    {
                        return linkInfo;
                    }
                }
            }
            return null;
        }
        #endregion

#region 插入位置功能
        /// <summary>
        /// Clears insert markers on every row.
        /// </summary>
        private void ClearInsertDirectionForRow()
        {
            foreach (var row in Rows)
            {
                row.SetInsertDirection(InsertDirection.None);
            }
        }
        /// <summary>
        /// Clears insert markers on every column.
        /// </summary>
        private void ClearInsertDirectionForColumn()
        {
            foreach (var col in Columns)
            {
                col.SetInsertDirection(InsertDirection.None);
            }
        }
        #endregion

        #region 动态新建行列

        //动态插入行列
        internal void InsertNewGroupCell()
        {
            // The direction and group are read before the markers are cleared, because clearing
            // resets InsertDirection. The button is hidden before the insert runs.
            if (InsertGroupInfo != null)
            {
                InsertDirection insertDirection = InsertGroupInfo.InsertDirection;
                GroupCellsInfo groupCell = InsertGroupInfo;
                if (groupCell is RowInfo)
                {
                    ClearInsertDirectionForRow();
                }
                else
                {
                    ClearInsertDirectionForColumn();
                }
                InsertGroupInfo = null;
                UpdateInsertBtnState();
                switch (insertDirection)
                {
                    case InsertDirection.Top:
                        // Top inserts at the row's own index and Bottom at index + 1; the same row
                        // serves as the size template in both cases.
                        if (groupCell is RowInfo rowInfo)
                        {
                            var rowIndex = rowInfo.RowNum;
                            if (Rows.Count > rowIndex)
                            {
                                InsertNewRowAtIndex(rowIndex, Rows[rowIndex]);
                            }
                        }
                        break;
                    case InsertDirection.Bottom:
                        if (groupCell is RowInfo rowInfo2)
                        {
                            var rowIndex = rowInfo2.RowNum;
                            if (Rows.Count > rowIndex)
                            {
                                InsertNewRowAtIndex(rowInfo2.RowNum + 1, Rows[rowIndex]);
                            }
                        }
                        break;
                    case InsertDirection.Left:
                        // Left inserts at the column's own index and Right at index + 1, using
                        // that column as the template.
                        if (groupCell is ColumnInfo columnInfo)
                        {
                            var colIndex = columnInfo.ColumnNum;
                            if (Columns.Count > colIndex )
                            {
                                InsertNewColumnAtIndex(colIndex, Columns[colIndex]);
                            }
                        }
                        break;
                    case InsertDirection.Right:
                        if (groupCell is ColumnInfo columnInfo2)
                        {
                            var colIndex = columnInfo2.ColumnNum;
                            if ( Columns.Count > colIndex)
                            {
                                InsertNewColumnAtIndex(columnInfo2.ColumnNum + 1, Columns[colIndex]);
                            }
                        }
                        break;
                    case InsertDirection.None:
                        break;
                }
                // After 100 ms the hover zone is identified again on the UI thread, so the cursor
                // and button match the new layout under the pointer.
                Task.Run(async () =>
                {
                    await Task.Delay(100);
                    this.Dispatcher.Invoke(() =>
                    {//修改鼠标状态
                        MouseMoveAreaIdentity(Mouse.GetPosition(Container));
                    }
                    );
                    return 42;
                });
            }
        }

        #endregion

        /// <summary>
        /// Stacks rows from the content origin. Every cell takes its column's width and its row's
        /// height, so all cells of a column share one width. Example: origin (12, 12), row heights
        /// 30 and 40, column widths 50 and 60: cell (1, 1) is at (62, 42) with size 60 by 40, and
        /// the table is 110 + 24 by 70 + 24.
        /// </summary>
        private void LayoutTable()
        {
            double top = 0;
            double left = 0;
            int rowCount = 0;
            foreach (var row in Rows)
            {
                double height = Rows[rowCount].RowHeight;
                int colIndex = 0;
                left = 0;
                foreach (var cell in row.Cells)
                {
                    double width = Columns[colIndex].ColumnWidth;
                    cell.Location = new Point(_contentOrigin.X + left, _contentOrigin.Y + top);
                    //获取表格内col的rect
                    if (rowCount == Rows.Count - 1)
                    {
                        Columns[colIndex].Rect = new Rect(_contentOrigin.X + left, _contentOrigin.Y, width, top + height);
                    }
                    cell.Size = new Size(width, height);
                    left += width;
                    colIndex++;
                }
                row.Rect = new Rect(_contentOrigin.X, _contentOrigin.Y + top, left, height);
                top += height;
                rowCount++;
            }

            var oldSize = Size;
            Size = new Size(left + Margin.Left + Margin.Right, top + Margin.Top + Margin.Bottom);
            // Compared as whole numbers, so fractional changes do not raise ContentSizeChanged.
            if ((int)oldSize.Width != (int)Size.Width || (int)oldSize.Height != (int)Size.Height)
            {
                ContentSizeChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// The button is shown exactly while an insert target exists.
        /// </summary>
        private void UpdateInsertBtnState()
        {
            if (InsertGroupInfo != null)
            {
                ShowInsertBtn();
            }
            else
            {
                HideInsertBtn();
            }
        }

        /// <summary>
        /// Adds the button as a child only once and redraws it at its current location.
        /// </summary>
        private void ShowInsertBtn()
        {
            if (!Children.Contains(InsertBtn))
            {
                Children.Add(InsertBtn);
            }
            InsertBtnRender();
        }

        private void HideInsertBtn()
        {
            if (Children.Contains(InsertBtn))
            {
                Children.Remove(InsertBtn);
            }
        }

        #region RowCol调整

        /// <summary>
        /// Refits the row only when the editor's height changed since m_LastCellSize was taken;
        /// width changes are not checked here.
        /// </summary>
        private void ActiveCellRowHeightAutoChange()
        {
            if (ActiveCell == null)
            {
                return;
            }
            var newSize = ActiveCell.Editor.Size;
            if (newSize.Height!=m_LastCellSize.Height)
            {
                RowHeightAutoChangeForCell(ActiveCell);
            }
        }

        /// <summary>
        /// Sets the row to its content height as an automatic (non-manual) change.
        /// </summary>
        private void RowHeightAutoChangeForCell(VisualTableCell cell,bool needLayoutTable = true)
        {
            var rowIndex = cell.RowNum;
            double height = GetRowRealHeight(rowIndex);
            SetRowHeight(rowIndex, height,false,needLayoutTable);
        }
        

        /// <summary>
        /// Widens the column to GetMinLayoutWidth when that exceeds the current width. When this
        /// cell's content plus EditorMargin is narrower, the column shrinks to the largest of
        /// custom width, minimum layout width and content width. Example: current 120, minimum 80,
        /// content 60, custom 100 gives 100. Wider content alone leaves the width unchanged.
        /// </summary>
        private void ColumnWidthAutoChangeForCell(VisualTableCell cell,bool needLayoutTable = true)
        {
            var columnIndex = cell.ColumnNum;
            if (columnIndex < ColumnCount)
            {
                ColumnInfo columnInfo = Columns[columnIndex];
                var curWidth = columnInfo.ColumnWidth;
                var minLayoutWidth = columnInfo.GetMinLayoutWidth();
                var realWidth = cell.Editor.ContentSize.Width + VisualTableCell.EditorMargin;
                if (minLayoutWidth > curWidth)
                {
                    setColumnWidth(columnInfo, minLayoutWidth,false, needLayoutTable);
                }
                //富文本长度
                else if (realWidth < curWidth)
                {
                    var customWidth = cell.CustomWidth;
                    customWidth = Math.Max(customWidth, minLayoutWidth);
                    customWidth = Math.Max(realWidth,customWidth);
                    setColumnWidth(columnInfo, customWidth, false,needLayoutTable);
                }
            }
        }

        /// <summary>
        /// For manual changes the current height is recorded first, so undo returns to it; an index
        /// past the last row is ignored.
        /// </summary>
        public void SetRowHeightWithUndo(int rowIndex, double height, bool isManual, bool needLayoutTable = true)
        {
            if (rowIndex < RowCount)
            {
                var row = Rows[rowIndex];
                if (isManual)
                {
                    row.RecordRowHeight();
                }
                SetRowHeightWithUndo(row,height, isManual, needLayoutTable);
            }
        }

        /// <summary>
        /// Sets a row's height without undo; an index past the last row is ignored.
        /// </summary>
        public void SetRowHeight(int rowIndex, double height, bool isManual, bool needLayoutTable = true)
        {
            if (rowIndex < RowCount)
            {
                var row = Rows[rowIndex];
                SetRowHeight(row, height, isManual, needLayoutTable);
            }
        }

        /// <summary>
        /// The Record values are read when the step is registered, so the row must have been
        /// recorded before. Undo writes the old height and minimum height straight into the row's
        /// cells.
        /// </summary>
        private void SetRowHeightWithUndo(RowInfo rowInfo, double height, bool isManual, bool needLayoutTable = true)
        {
            var oldHeight = rowInfo.RecordHeight;
            var oldMinHeight = rowInfo.RecordMinHeight;
            UndoMG.RunAndRegisterUndoAction(() =>
            {
                SetRowHeight(rowInfo,height, isManual,needLayoutTable);

            }, () =>
            {
                rowInfo.SetRowHeightForCells(oldHeight, oldMinHeight, isManual);
                if (needLayoutTable)
                {
                    LayoutTable();
                    Render();
                }
            });
        }

        private void SetRowHeight(RowInfo rowInfo, double height, bool isManual,bool needLayoutTable = true)
        {
            {
                rowInfo.SetRowHeight(height, isManual);
                if (needLayoutTable)
                {
                    LayoutTable();
                    Render();
                }
            }
        }

        /// <summary>
        /// Used after a drag has already applied the new height. The do step re-applies the current
        /// height, and the undo step returns to OldHeight and republishes the attribute. Nothing is
        /// registered when the height did not change.
        /// </summary>
        internal void UpdateRowHeightWithUndo(int rowIndex, double OldHeight,bool needLayoutTable)
        {
            if (rowIndex < RowCount)
            {
                var row = Rows[rowIndex];
                var curHeight = row.RowHeight;
                if (OldHeight != curHeight)
                {
                    UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        SetRowHeight( row,curHeight, true, needLayoutTable);

                    }, () =>
                    {
                        SetRowHeight( row,OldHeight, true, needLayoutTable);
                        CustomAttribute attribute = GetCustomAttributeInSelectedRange();
                            CustomAttributeManager.ShareInstance().CustomAttribute = attribute;
                        if (needLayoutTable)
                        {
                            LayoutTable();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Returns 0 for an index past the last row.
        /// </summary>
        internal double GetRowRealHeight(int rowIndex)
        {
            if (rowIndex < RowCount)
            {
                return Rows[rowIndex].GetRealRowHeight();
            }
            return 0;
        }

        /// <summary>
        /// Returns 0 for an index past the last column.
        /// </summary>
        internal double GetColumnRealWidth(int columnIndex)
        {
            if (columnIndex < ColumnCount)
            {
                return Columns[columnIndex].GetRealColumnWidth();
            }
            return 0;
        }

        /// <summary>
        /// Does nothing when the width is unchanged or fails isValidWidth. With needUndo the undo
        /// step restores the column's Record values, so RecordColumnWidth must run first; without
        /// it the width is applied as non-manual.
        /// </summary>
        internal void SetColumnWidthWithUndo(int columnIndex, double width,bool needUndo,bool needLayoutTable = true)
        {
            if (columnIndex < ColumnCount)
            {
                var col = Columns[columnIndex];
                var curWidth = col.ColumnWidth;

                if (curWidth != width && col.isValidWidth(width))
                {
                    if (needUndo)
                    {
                        var oldWidth = col.RecordWidth;
                        var oldMinWidth = col.RecordMinWidth;
                        UndoMG.RunAndRegisterUndoAction(() =>
                        {
                            setColumnWidth(col, width,true,needLayoutTable);
                        }, () =>
                        {
                            col.SetColumnWidthForCells(oldWidth, oldMinWidth);
                            if (needLayoutTable)
                            {
                                LayoutTable();
                                Render();
                            }
                        });
                    }
                    else
                    {
                        setColumnWidth(col, width, false,needLayoutTable);
                    }
                }
            }
        }

        /// <summary>
        /// Records the current width and minimum width, then changes the column with undo.
        /// </summary>
        internal void SetColumnWidthWithUndoAndRecord(ColumnInfo column, double width, bool needUndo,bool needLayoutTable = true)
        {
            column.RecordColumnWidth();
            SetColumnWidthWithUndo(column.ColumnNum, width, needUndo,needLayoutTable);
        }

        /// <summary>
        /// Applies the width to the column's cells and, if asked, relays out and rerenders.
        /// </summary>
        private void setColumnWidth(ColumnInfo col, double width,bool isManual, bool needLayoutTable)
        {
            col.SetColumnWidth(width, isManual);
            if (needLayoutTable)
            {
                LayoutTable();
                Render();
            }
        }

        /// <summary>
        /// Drag counterpart of UpdateRowHeightWithUndo. Undo restores the width and minimum width
        /// recorded at drag start and republishes the attribute.
        /// </summary>
        internal void UpdateColumnWidthWithUndo(int columnIndex, double OldWidth,bool needLayoutTable)
        {
            if (columnIndex < ColumnCount)
            {
                var colInfo = Columns[columnIndex];
                var curWidth = colInfo.ColumnWidth;

                if (OldWidth != curWidth)
                {
                    var oldWidth = colInfo.RecordWidth;
                    var oldMinWidth = colInfo.RecordMinWidth;
                    UndoMG.RunAndRegisterUndoAction(() =>
                    {
                        setColumnWidth(colInfo, curWidth, true, needLayoutTable);
                    }, () =>
                    {
                        colInfo.SetColumnWidthForCells(oldWidth, oldMinWidth);
                        
                            CustomAttribute attribute = GetCustomAttributeInSelectedRange();
                            CustomAttributeManager.ShareInstance().CustomAttribute = attribute;
                        if (needLayoutTable)
                        {
                            LayoutTable();
                        }
                    });
                }
                
            }
        }

        /// <summary>
        /// Each row is recorded and changed with undo but not laid out; the surrounding transaction
        /// lays out once.
        /// </summary>
        public void SetRowHeightToAll(double height)
        {
            RunUndoWithTransection(()=> {
                if (Rows.Any())
                {
                    foreach (var row in Rows)
                    {
                        var rowIndex = row.RowNum;
                        SetRowHeightWithUndo(rowIndex, height, true, false);
                    }
                }
            },false,true);
        }

        /// <summary>
        /// Each column is recorded and changed with undo but not laid out; the surrounding
        /// transaction lays out once.
        /// </summary>
        public void SetColumnWidthToAll(double width)
        {
            RunUndoWithTransection(() =>
            {
                if (Columns.Any())
                {
                    foreach (var column in Columns)
                    {
                        SetColumnWidthWithUndoAndRecord(column, width, true,false);
                    }
                }
            }, false, true);
        }

        /// <summary>
        /// Each distinct row of the selection gets the height once. With no selection the active
        /// cell's row is used.
        /// </summary>
        public void SetRowHeightbyCurrentCells(double height)
        {
            RunUndoWithTransection(() =>
            {
                if (CurrentSelectedCells.Any())
                {
                    List<int> rows = new List<int>();
                    var rowNum = CurrentSelectedCells[0].RowNum;
                    rows.Add(rowNum);
                    SetRowHeightWithUndo(rowNum, height, true, false);
                    foreach (var tableCell in CurrentSelectedCells)
                    {
                        var targetRow = tableCell.RowNum;
                        if (!rows.Contains(targetRow))
                        {
                            rows.Add(targetRow);
                            SetRowHeightWithUndo(targetRow, height, true, false);
                        }
                    }
                }
                else if (ActiveCell != null)
                {
                    var rowNum = ActiveCell.RowNum;
                    SetRowHeightWithUndo(rowNum, height, true, false);
                }
            }, false, true);
        }

        /// <summary>
        /// Each distinct column of the selection gets the width once. With no selection the active
        /// cell's column is used.
        /// </summary>
        public void SetColumnWidthbyCurrentCells(double width)
        {
            RunUndoWithTransection(() =>
            {
                if (CurrentSelectedCells.Any())
                {
                    List<int> columns = new List<int>();
                    var columnNum = CurrentSelectedCells[0].ColumnNum;
                    columns.Add(columnNum);
                    SetColumnWidthWithUndoAndRecord(Columns[columnNum], width, true, false);
                    foreach (var tableCell in CurrentSelectedCells)
                    {
                        var targetColumn = tableCell.ColumnNum;
                        if (!columns.Contains(targetColumn))
                        {
                            columns.Add(targetColumn);
                            SetColumnWidthWithUndoAndRecord(Columns[targetColumn], width, true, false);
                        }
                    }
                }
                else if (ActiveCell != null)
                {
                    var columnNum = ActiveCell.ColumnNum;
                    SetColumnWidthWithUndoAndRecord(Columns[columnNum], width, true, false);
                }
            }, false, true);
        }
        #endregion

        /// <summary>
        /// Shifts cells and group rects by the offset from the current _location to newLocation, so
        /// it must run before _location takes the new value.
        /// </summary>
        private void UpdateLocationForCells(Point newLocation)
        {
            Vector delta = newLocation - _location;
            foreach (var cell in Cells)
            {
                cell.Location = new Point(cell.Location.X + delta.X, cell.Location.Y + delta.Y);
            }
            if (Columns.Any() && Rows.Any())
            {
                foreach (var row in Rows)
                {
                    row.Rect = new Rect(new Point(row.Rect.X + delta.X, row.Rect.Y + delta.Y), row.Rect.Size);
                }
                foreach (var col in Columns)
                {
                    col.Rect = new Rect(new Point(col.Rect.X + delta.X, col.Rect.Y + delta.Y), col.Rect.Size);
                }
            }
        }

        /// <summary>
        /// Returns a new list: the selected cells, or else the editing active cell, or else
        /// nothing.
        /// </summary>
        private List<VisualTableCell> GetCapturedCells()
        {
            List<VisualTableCell> captureCells = new List<VisualTableCell>();
            if (CurrentSelectedCells.Any())
            {
                captureCells.AddRange(CurrentSelectedCells);
            }
            else if (ActiveCell != null && ActiveCell.OnEditing)
            {
                captureCells.Add(ActiveCell);
            }
            return captureCells;
        }

        /// <summary>
        /// Alignment changes share one transaction. An exception is logged and the steps done so
        /// far stay in the transaction. This variant passes needLayoutTable false, so the table is
        /// not relaid out.
        /// </summary>
        internal void UpdateHorizontalAlignmentWithUndo(CellHorizontalAlignment cellHorizontalAlignment)
        {
            var cells = GetCapturedCells();

            if (cells.Any())
            {
                RunUndoWithTransection(() =>
                {
                    try
                    {
                        foreach (var c in cells)
                        {
                            c.SetHorizontalAlignmentWithUndo(UndoMG, cellHorizontalAlignment);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("设置对齐方式错误！", e);
                    }

                }, false, false);
            }
        }

        /// <summary>
        /// Same as the horizontal variant, but the transaction relays out and rerenders.
        /// </summary>
        internal void UpdateVerticalAlignmentWithUndo(CellVerticalAlignment cellVerticalAlignment)
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                RunUndoWithTransection(() =>
                {
                    try
                    {
                        foreach (var c in cells)
                        {
                            c.SetVerticalAlignmentWithUndo(UndoMG, cellVerticalAlignment);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("设置对齐方式错误！", e);
                    }

                }, false, true);
            }
        }

        /// <summary>
        /// Sets the background on each captured cell with undo, in one transaction; errors are
        /// logged.
        /// </summary>
        internal void UpdateCapturedCellsBackground(Brush background)
        {
            var cells = GetCapturedCells();

            if (cells.Any())
            {
                RunUndoWithTransection(() =>
                {
                    try
                    {
                        foreach (var c in cells)
                        {
                            c.SetBackgroundColorWithUndo(UndoMG, background);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("设置单元格背景错误！", e);
                    }

                }, false, true);
            }
        }

        /// <summary>
        /// Sets the border color on each captured cell with undo, in one transaction; errors are
        /// logged.
        /// </summary>
        internal void UpdateCapturedCellBorderBrush(Brush borderBrush)
        {
            var cells = GetCapturedCells();

            if (cells.Any())
            {
                RunUndoWithTransection(() =>
                {
                    try
                    {
                        foreach (var c in cells)
                        {
                            c.SetBorderColorWithUndo(UndoMG, borderBrush);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("设置单元格背景错误！", e);
                    }

                }, false, true);
            }
        }

        /// <summary>
        /// The first captured cell stands for the whole capture; with nothing captured the default
        /// value is returned. The three getters below follow the same rule.
        /// </summary>
        internal CellHorizontalAlignment GetCapturedCellHorizontalAlignment()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                return cells[0].HorizontalAlignment;
            }
            return TableCellDefaultUtils.DefaultHorizontalAlignment;
        }

        internal CellVerticalAlignment GetCapturedCellVerticalAlignment()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                return cells[0].VerticalAlignment;
            }

            return TableCellDefaultUtils.DefaultVerticalAligment;
        }

        internal Brush GetCapturedCellBackground()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                return cells[0].Background;
            }
            return TableCellDefaultUtils.DefaultCellBackground;
        }

        internal Brush GetCapturedCellBorderBrush()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                return cells[0].BorderBrush;
            }
            return TableCellDefaultUtils.DefaultCellBorderBrush;
        }

        /// <summary>
        /// Empty rect when no cell is active.
        /// </summary>
        public Rect GetCompositionRect()
        {
            if (ActiveCell != null)
            {
                return ActiveCell.Editor.GetCompositionRect();
            }
            return new Rect();
        }

        /// <summary>
        /// True only when something is captured and every captured cell is in the same row.
        /// </summary>
        internal bool IsCapturedSameRow()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                var rowNum = cells[0].RowNum;
                foreach (var c in cells)
                {
                    if (c.RowNum != rowNum)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when GetCapturedCells returns at least one cell.
        /// </summary>
        public bool isCapturedCell()
        {
            if (GetCapturedCells().Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when something is captured and every captured cell is in the same column.
        /// </summary>
        internal bool IsCaptureSameColumn()
        {
            var cells = GetCapturedCells();
            if (cells.Any())
            {
                var colNum = cells[0].ColumnNum;
                foreach (var c in cells)
                {
                    if (c.ColumnNum != colNum)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private void UpdateSelectionWithSelectState()
        {
            switch (SelectCoverType)
            {
                case SelectCoverType.Null:
                    ClearAllSelectCells();
                    break;
                case SelectCoverType.Partial:
                    break;
                case SelectCoverType.All:
                    SelectAll();
                    break;
            }
        }

        /// <summary>
        /// loc comes from each cell's current row and column, so the order of Cells does not
        /// matter. Cells whose GetCellInfo returns null are left out of the list.
        /// </summary>
        public List<CellInfo> GetCellInfos()
        {
            List<CellInfo> cellInfos = new List<CellInfo>();
            var columnCount = ColumnCount;
            foreach (var cell in Cells)
            {
                CellInfo savedCellInfo = cell.GetCellInfo(true);
                if (savedCellInfo != null)
                {
                    savedCellInfo.loc = cell.GetCellIndex(columnCount);
                    cellInfos.Add(savedCellInfo);
                }              
            }
            return cellInfos;
        }

        /// <summary>
        /// Row heights are taken from the first cell of each row and column widths from the first
        /// cell of each column, truncated to int. They are stored as JSON arrays such as "[30,40]".
        /// A failing serialization leaves that field unset, and every row and column must hold at
        /// least one cell.
        /// </summary>
        public TableInfo GetTableInfo()
        {
            TableInfo tableInfo = new TableInfo();
            tableInfo.loc = Index;
            tableInfo.row = RowCount;
            tableInfo.col = ColumnCount;
            tableInfo.cells = GetCellInfos();
            List<int> rowH = new List<int>();
            foreach (var r in Rows)
            {
                rowH.Add((int)r.Cells[0].GetRowCustomHeight());
            }
            List<int> colW = new List<int>();
            foreach (var c in Columns)
            {
                colW.Add((int)c.Cells[0].GetColumnCustomWidth());
            }

            try
            {
                tableInfo.rowH =  Newtonsoft.Json.JsonConvert.SerializeObject(rowH);
            }
            catch (Exception)
            {

            }

            try
            {
                tableInfo.colW = Newtonsoft.Json.JsonConvert.SerializeObject(colW);
            }
            catch (Exception)
            {

            }

            return tableInfo;
        }

        #region EditorVisualImpl
        /// <summary>
        /// Tests the point against the table rectangle, margins included.
        /// </summary>
        internal bool ContainPoint(Point point)
        {
            Rect rect = new Rect(Location, Size);
            return rect.Contains(point);
        }

        /// <summary>
        /// Runs the MouseButtonEventArgs overload, then hands the press to the editor again when a
        /// cell is editing.
        /// </summary>
        public override void OnMouseLeftButtonDown(UIElement sender, MouseButtonEventArgs e)
        {
            OnMouseLeftButtonDown(e);
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                ActiveCell.Editor.OnMouseLeftButtonDown(e);
            }
        }

        /// <summary>
        /// With Ctrl, arrow keys insert a row or column next to the active cell, sized like its own
        /// row or column. An editing cell gets the key next, and its row is refitted if the
        /// editor's height changed. An unhandled Tab moves to the next cell, or the previous one
        /// with Shift.
        /// </summary>
        public override void PreviewKeyDownAction(KeyEventArgs e)
        {
            if (ActiveCell != null)
            {
                #region 增加行列事件
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    if (e.Key == Key.Up)
                    {
                        //insert at current row above
                        int currentRow = ActiveCell.RowNum;
                        InsertNewRowAtIndex(currentRow, Rows[currentRow]);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Down)
                    {
                        int currentRow = ActiveCell.RowNum;
                        InsertNewRowAtIndex(ActiveCell.RowNum + 1, Rows[currentRow]);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Left)
                    {
                        int currentColumn = ActiveCell.ColumnNum;
                        InsertNewColumnAtIndex(ActiveCell.ColumnNum, Columns[currentColumn]);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Right)
                    {
                        int currentColumn = ActiveCell.ColumnNum;
                        InsertNewColumnAtIndex(ActiveCell.ColumnNum + 1, Columns[currentColumn]);
                        e.Handled = true;
                    }
                }
                #endregion
                if (ActiveCell.OnEditing)
                {
                    // Snapshot taken before the key changes the content;
                    // ActiveCellRowHeightAutoChange compares against it.
                    m_LastCellSize = ActiveCell.Editor.Size;
                    ActiveCell.Editor.OnKeyDown(e);
                    ActiveCellRowHeightAutoChange();
                }

                if (e.Key == Key.Tab && !e.Handled)
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        JumpToLastCell(ActiveCell);
                    }
                    else
                    {
                        JumpToNextCell(ActiveCell);
                    }
                    e.Handled = true;
                }
            }
            // Without an editing cell, Ctrl shortcuts act on the table (Ctrl+W does nothing) and
            // Backspace clears the selected cells. While editing, only Ctrl+Z and Ctrl+Y reach the
            // table, and only when the editor left them unhandled.
            if (ActiveCell == null || !ActiveCell.OnEditing)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    switch (e.Key)
                    {
                        case Key.W:
                            break;
                        case Key.C:
                            Copy();
                            break;
                        case Key.V:
                            Paste();
                            break;
                        case Key.X:
                            Cut();
                            break;
                        case Key.Y:
                            Redo();
                            break;
                        case Key.Z:
                            Undo();
                            break;
                        case Key.A:
                            SelectAll();
                            break;
                    }
                }
                if (e.Key == Key.Back && CurrentSelectedCells != null && CurrentSelectedCells.Count > 0)
                {
                    Backward();
                }
            }
            else
            {
                if (ActiveCell != null && ActiveCell.OnEditing )
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        switch (e.Key)
                        {
                            case Key.Y:
                                if (!e.Handled)
                                {
                                    Redo();
                                }
                                break;
                            case Key.Z:
                                if (!e.Handled)
                                {
                                    Undo();
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Clears the content of the selected cells.
        /// </summary>
        public override void Backward()
        {
            ClearContentForCells(CurrentSelectedCells);
        }

        /// <summary>
        /// Clears all given cells in one transaction. Rows and columns are refitted per cell
        /// without layout, and the transaction lays out once at the end.
        /// </summary>
        private void ClearContentForCells(List<VisualTableCell> cells)
        {
            if (cells?.Count > 0)
            {
                RunUndoWithTransection(() =>
                {
                    foreach (var cell in cells)
                    {
                        cell.ClearEditorContent();
                        RowHeightAutoChangeForCell(cell,false);
                        ColumnWidthAutoChangeForCell(cell,false);
                    }
                }, false, true);
            }
        }

        /// <summary>
        /// Typing while no cell edits re-activates the anchor cell, drops the cell selection and
        /// starts editing with all text selected, so the typed text replaces the old content.
        /// </summary>
        public override void OnTextInput(TextCompositionEventArgs e)
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                ActiveCell.Editor.OnTextInput(e);
                ActiveCellRowHeightAutoChange();
            }
            else if (!string.IsNullOrEmpty(e.Text))
            {
                if (ActiveCell == null && _currentSelectedCell != null)
                {
                    ChangeActiveCell(_currentSelectedCell);
                }
                ClearAllSelectCells();
                if (ActiveCell != null)
                {
                    ActiveCell.StartEdit();
                    ActiveCell.Editor.SelectAll(false);
                    ActiveCell.Editor.OnTextInput(e);
                    ActiveCellRowHeightAutoChange();
                }
            }
        }

        /// <summary>
        /// True only when an editing cell's active visual reports the text as IME input.
        /// </summary>
        public override bool IsOnIME(string text)
        {
            return ActiveCell != null && ActiveCell.OnEditing && ActiveCell.Editor.ActiveVisual != null && ActiveCell.Editor.ActiveVisual.IsOnIME(text);
        }

        public override void OnIMEInput()
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                ActiveCell.Editor.OnIMEInput();
            }
        }


        /// <summary>
        /// An IME composition starting on a selection follows the same replace-on-type path as
        /// OnTextInput.
        /// </summary>
        public override void OnIMEStartComposition()
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                ActiveCell.Editor.OnIMEStartComposition();
                return;
            }
            else if (ActiveCell == null && _currentSelectedCell != null)
            {
                ChangeActiveCell(_currentSelectedCell);
            }
            ClearAllSelectCells();
            if (ActiveCell != null)
            {
                ActiveCell.StartEdit();
                ActiveCell.Editor.SelectAll(false);
                ActiveCell.Editor.OnIMEStartComposition();
            }
        }

        //更新compostionTxtVisual ，其中cell的size会通过ContentSizeChange计算
        public override void OnIMEComposition(string text)
        {
            // Size snapshot before the composition changes the content; the row is refitted when
            // the composition ends.
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                m_LastCellSize = ActiveCell.Editor.Size;
                ActiveCell.Editor.OnIMEComposition(text);
            }
        }
        public override void OnIMEEndComposition()
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                ActiveCell.Editor.OnIMEEndComposition();
                ActiveCellRowHeightAutoChange();
            }
        }

        /// <summary>
        /// true breaks the line inside the editing cell; false raises ExitEditorEvent instead.
        /// </summary>
        public override void BreakLine(bool shouldBreakLine = true)
        {
            if (shouldBreakLine)
            {
                if (ActiveCell != null && ActiveCell.OnEditing)
                {
                    ActiveCell.Editor.BreakLine();
                }
            }
            else
            {
                ExitEditorEvent?.Invoke(this);
            }
        }

        public override Point GetCaretPoint()
        {
            if (ActiveCell != null && ActiveCell.OnEditing)
            {
                return ActiveCell.Editor.GetCaretPosition();
            }
            return new Point();
        }

        /// <summary>
        /// Returns 0 while a resize drag hides the caret or no cell is editing.
        /// </summary>
        public override double GetCaretHeight()
        {
            if (ActiveCell != null && ActiveCell.OnEditing && m_showCaret)
            {
                return ActiveCell.Editor.GetCaretHeight();
            }
            return 0;
        }

        public override bool GetCaretItalic()
        {
            return ActiveCell != null && ActiveCell.OnEditing && m_showCaret && ActiveCell.Editor.GetCaretItalic();
        }

        /// <summary>
        /// With clear, drops the active cell and every selected cell and forces their editors out
        /// of editing; without it, nothing happens.
        /// </summary>
        public override void Inactive(bool clear = true)
        {
            if (clear)
            {
                ChangeActiveCell(null);
                ClearAllSelectCells(true);
            }
        }

        public override void InactiveWithoutClear(Direction direction)
        {
        }

        #region copy and paste in table


        public override void Active(bool needActiveInEditor = false, bool needSelectInEditor = false)
        {
        }

        public override void SetEditing()
        {
        }

        /// <summary>
        /// Walks the bounding rectangle of the selection row by row. It builds a grid of CellInfo
        /// for the internal clipboard and tab- and CRLF-separated text for the system clipboard; a
        /// 2 by 2 block "a","b","c","d" gives "a\tb\r\nc\td". When the system clipboard throws, the
        /// text goes through the fallback helper.
        /// </summary>
        public override void Copy()
        {
            if (CurrentSelectedCells != null && CurrentSelectedCells.Count > 0)
            {
                var selectedRect = GetSelectedCellsRect();
                var left = selectedRect.X;
                var right = selectedRect.Right;
                var top = selectedRect.Y;
                var bottom = selectedRect.Bottom;
                List<List<CellInfo>> cellInfoList = new List<List<CellInfo>>();
                StringBuilder copiedText = new StringBuilder();
                for (int rowIndex = top; rowIndex <= bottom; rowIndex++)
                {
                    List<CellInfo> rowCellInfoList = new List<CellInfo>();

                    for (int columnIndex = left; columnIndex <= right; columnIndex++)
                    {
                        var cell = GetTableCellAtTablePoint(new TablePoint(columnIndex, rowIndex));
                        if (cell != null)
                        {
                            CellInfo tempCellInfo = cell.GetCellInfo(false);
                            var tempRowIndex = cell.RowNum - selectedRect.Y;
                            var tempColumnIndex = cell.ColumnNum - selectedRect.X;
                            // loc is relative to the copied block: the row offset times the
                            // table's column count plus the column offset.
                            tempCellInfo.loc = tempRowIndex * ColumnCount + tempColumnIndex;
                            rowCellInfoList.Add(tempCellInfo);
                            copiedText.Append(tempCellInfo.txt);
                        }
                        if (columnIndex != right)
                        {
                            copiedText.Append("\t");
                        }
                    }
                    cellInfoList.Add(rowCellInfoList);
                    if (rowIndex != bottom)
                    {
                        copiedText.Append("\r\n");
                    }
                }
                try
                {
                    Clipboard.SetText(copiedText.ToString());
                }

                catch (Exception)
                {
                    Infrastructure.Utils.SetText(copiedText.ToString());
                }
                TextClipBoard.DefaultClipBoard().CopyCells(cellInfoList);
            }
        }

        /// <summary>
        /// Copies, then clears the content of the selected cells.
        /// </summary>
        public override void Cut()
        {
            if (CurrentSelectedCells != null && CurrentSelectedCells.Count > 0)
            {
                Copy();
                ClearAllCapturedCellContent();
            }
        }

        /// <summary>
        /// Pastes only with an anchor cell and no cell in editing. The internal clipboard is tried
        /// first when it holds the current paste type; the system clipboard is the fallback when
        /// that fails.
        /// </summary>
        public override void Paste()
        {
            if (_currentSelectedCell != null)
            {
                if (ActiveCell == null || !(ActiveCell.OnEditing))
                {
                    bool success = false;

                    if (TextClipBoard.DefaultClipBoard().VaildPasteType == CurrentVaildPasteType.custom)
                    {
                        success = PasteFromCustomClipboard();

                    }
                    if (!success)
                    {
                        success = PasteFromSystemClipboard();
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot of the whole table, the selection rectangle and the active cell position, used
        /// to restore state on undo or redo.
        /// </summary>
        private TableContentInfo GetCurrentContentInfo()
        {
            TableContentInfo contentInfo = new TableContentInfo();
            contentInfo.TableInfo = GetTableInfo();
            contentInfo.SelectRect = GetSelectedCellsRect();
            if (ActiveCell != null)
            {
                contentInfo.ActiveCellPoint = new TablePoint(ActiveCell.ColumnNum, ActiveCell.RowNum);
            }
            return contentInfo;
        }

        /// <summary>
        /// Restores cell contents with the same sorted-loc walk used at generation, then
        /// re-activates the saved cell and reselects the saved rectangle, or starts editing with
        /// all text selected when there was no selection. Any exception, such as an empty info list
        /// at infos[0], is only logged.
        /// </summary>
        private void ReadCurrentContentInfo(TableContentInfo contentInfo)
        {
            try
            {
                var infos = contentInfo.TableInfo.cells;
                var cells = new List<VisualTableCell>(Cells);
                cells = cells.OrderBy(c => c.GetCellIndex(ColumnCount)).ToList();
                infos = infos.OrderBy(c => c.loc).ToList();
                var retentionCellInfo = infos[0];
                int cellInfoIndex = 0;
                int cellCount = cells.Count;
                VisualTableCell activeCell = null;
                for (int i = 0; i < cellCount; i++)
                {
                    var c = cells[i];
                    if (retentionCellInfo.loc == c.GetCellIndex(ColumnCount))
                    {
                        c.ResetContentWitCellInfo(retentionCellInfo);
                        cellInfoIndex++;
                        if (cellInfoIndex < infos.Count)
                        {
                            retentionCellInfo = infos[cellInfoIndex];
                        }
                    }
                    if (c.ColumnNum == contentInfo.ActiveCellPoint.X &&c.RowNum == contentInfo.ActiveCellPoint.Y)
                    {
                        activeCell = c;
                    }
                }

                Render();
                ChangeActiveCell(activeCell);
                if (!(contentInfo.SelectRect).IsEmpty())
                {
                    SelectCellsByTableRect(contentInfo.SelectRect);
                }
                else if(activeCell != null)
                {
                    activeCell.StartEdit();
                    activeCell.Editor.SelectAll(false);
                }
            }
            catch (Exception e)
            {
                Logger.LogException("读取ContentInfo错误！", e);
            }
        }

        /// <summary>
        /// needRun makes the first do call a no-op, because the change it records has already been
        /// applied; later redos and undos read the saved snapshots.
        /// </summary>
        private void RunUndoWithRecordTableInfo(TableContentInfo originContentInfo)
        {
            bool needRun = false;
            TableContentInfo curContentInfo = GetCurrentContentInfo();
            UndoMG?.RunAndRegisterUndoAction(() =>
            {
                if (needRun)
                {
                    ReadCurrentContentInfo(curContentInfo);
                }
                needRun = true;
            }, () =>
            {
                ReadCurrentContentInfo(originContentInfo);
                needRun = true;
            });
        }

        /// <summary>
        /// Leaves the removal of the table to DeleteTableEvent subscribers.
        /// </summary>
        internal void Delete()
        {
            DeleteTableEvent?.Invoke(this);
        }

        internal void Undo()
        {
            if (UndoMG != null)
                UndoMG.Undo();
        }

        internal void Redo()
        {
            if (UndoMG != null)
                UndoMG.Redo();
        }

        /// <summary>
        /// Replaces the list with every cell, each marked selected, and makes the first cell the
        /// anchor.
        /// </summary>
        internal void SelectAll()
        {
            CurrentSelectedCells = new List<VisualTableCell>();
            foreach (var cell in Cells)
            {
                cell.Select();
                CurrentSelectedCells.Add(cell);
            }
            if (CurrentSelectedCells.Count > 0)
            {
                _currentSelectedCell = CurrentSelectedCells[0];
            }
        }

        /// <summary>
        /// Reads the system clipboard as a grid of cell values and pastes it.
        /// </summary>
        private bool PasteFromSystemClipboard()
        {
            List<List<object>> excellDatas = TextClipBoard.GetSystemClipboardTableData();
            return PasteDataToTable(excellDatas);
        }

        /// <summary>
        /// CellInfo rows become object rows. When the clipboard holds no cell infos, its CopyData
        /// becomes a one-cell grid.
        /// </summary>
        private bool PasteFromCustomClipboard()
        {
            List<List<CellInfo>> excellDatas = new List<List<CellInfo>>();
            var clipBoard = TextClipBoard.DefaultClipBoard();
            excellDatas.AddRange(clipBoard.CellInfos);
            List<List<object>> data = new List<List<object>>();
            if (excellDatas.Count > 0)
            {
                foreach (var item in excellDatas)
                {
                    List<object> row = new List<object>();
                    row.AddRange(item);
                    data.Add(row);
                }
            }
            else
            {
                var copyData = clipBoard.CopyData;
                List<object> row = new List<object>();
                row.Add(copyData);
                data.Add(row);
            }
            return PasteDataToTable(data);
        }

        //不管用什么方式获取excellDatag都需要一个正方形的数组
        private bool PasteDataToTable(List<List<object>> excellDatas)
        {
            // Tiles whole copies of the data grid over an area covering both the selection and the
            // data. Example: data 2 rows high and a selection 5 rows high gives tiles at rows +0
            // and +2; the leftover single row gets no partial tile.
            if (excellDatas != null && excellDatas.Count > 0)
            {
                var targetReact = GetSelectedCellsRect();
                try
                {
                    // Needs an anchor cell and a non-empty selection; otherwise nothing is pasted
                    // but true is still returned.
                    if (_currentSelectedCell != null && !(targetReact.IsEmpty()))
                    {
                        RunUndoWithTransection(() =>
                        {
                            int dataRow = excellDatas.Count;
                            int dataCol = excellDatas[0].Count;
                            int selectionRow = Math.Max(targetReact.Height, dataRow);
                            int selectionCol = Math.Max(targetReact.Width, dataCol);
                            if (dataCol > 0)
                            {
                                TablePoint pastePoint = targetReact.Location;
                                var leftRow = selectionRow;
                                // Integer division: leftRow / dataRow >= 1 means at least one full
                                // tile still fits.
                                while (leftRow > 0 && leftRow / dataRow >= 1) 
                                {
                                    int leftCol = selectionCol;
                                    while (leftCol > 0 && leftCol / dataCol >= 1)
                                    {
                                        PasteTextDataAtTablePoint(excellDatas, pastePoint);
                                        leftCol = leftCol - dataCol;
                                        pastePoint.X +=  dataCol;
                                    }
                                    leftRow = leftRow - dataRow ;
                                    // The next band of tiles starts selectionRow - leftRow rows
                                    // below the top of the selection.
                                    pastePoint = new TablePoint( targetReact.Location.X , targetReact.Location.Y + (selectionRow - leftRow));
                                }
                                // Selects the pasted area, rounded down to a whole number of data
                                // tiles in each direction.
                                SelectCellsByTableRect( new TableRect( targetReact.Location, new TableSize(selectionCol - selectionCol % dataCol, selectionRow - selectionRow % dataRow)));
                            }

                        }, false, true);
                    }
                }
                catch (Exception)
                {
                    // Any exception reports failure, which lets Paste fall back to the system
                    // clipboard.
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the bounding row and column indices of the selected cells, or an empty TableRect
        /// when nothing is selected.
        /// </summary>
        private TableRect GetSelectedCellsRect()
        {
            TableRect tableRect = new TableRect();
            if (CurrentSelectedCells != null && CurrentSelectedCells.Count > 0)
            {
                var top = 9999999;
                var bottom = 0;
                var left = 9999999;
                var right = 0;
                foreach (var cell in CurrentSelectedCells)
                {
                    top = Math.Min(cell.RowNum, top);
                    bottom = Math.Max(cell.RowNum, bottom);
                    left = Math.Min(cell.ColumnNum, left);
                    right = Math.Max(cell.ColumnNum, right);
                }
                if (right >= left && bottom >= top)
                {
                    tableRect = new TableRect(new TablePoint(left, top), new TablePoint(right, bottom));
                }
            }
            return tableRect;
        }

        private void PasteTextDataAtTablePoint(List<List<Object>> excellDatas, TablePoint tablePoint)
        {
            
            {
                VisualTableCell cell = GetTableCellAtTablePoint(tablePoint);
                PasteAtSelectCell(excellDatas, cell);
            }
        }

        /// <summary>
        /// Writes one copy of the grid with its top-left at the given cell. When data runs past the
        /// bottom or right edge, rows or columns are appended, sized from the first row or column.
        /// A string sets text, a CellInfo sets full cell data, and CopyData resets the content.
        /// </summary>
        private void PasteAtSelectCell(List<List<object>> excellDatas, VisualTableCell selectCell)
        {
            int dataRow = excellDatas.Count;
            int selectRow = selectCell.RowNum;
            int selectCol = selectCell.ColumnNum;
            RowInfo templateRow = null;
            ColumnInfo templateCol = null;
            if(Rows != null &&Rows.Any())
            {
                templateRow = Rows[0];
            }
            if(Columns != null&& Columns.Any())
            {
                templateCol = Columns[0];
            }
            for (int rowIndex = 0; rowIndex < dataRow; rowIndex++)
            {
                var row = rowIndex + selectRow;
                if (row >= RowCount)
                {
                    // Rows are filled one at a time, so here row equals RowCount and the appended
                    // row is exactly Rows[row].
                    NewRow(RowCount, templateRow);
                }
                RowInfo rowInfo = Rows[row];
                List<object> dataRowList = excellDatas[rowIndex];
                for (int columnIndex = 0; columnIndex < dataRowList.Count; columnIndex++)
                {
                    var col = columnIndex + selectCol;
                    if (col >= ColumnCount)
                    {
                        NewColumn(ColumnCount, templateCol);
                    }
                    var cell = rowInfo.Cells[col];
                    var excellData = dataRowList[columnIndex];
                    string stringData = excellData as string;
                    if (stringData != null)
                    {
                        cell.SetTextAndFormulaWithUndo(stringData,null);
                    }
                    else
                    {
                        CellInfo cellInfo = excellData as CellInfo;
                        if (cellInfo != null)
                        {
                            List<Drawer.TextLayout.FormulaInfo> formulaInfos = new List<Drawer.TextLayout.FormulaInfo>();

                            if (!string.IsNullOrEmpty(cellInfo.formula))
                            {
                                var formulaModels = Newtonsoft.Json.JsonConvert.DeserializeObject<List<FormulaModel>>(cellInfo.formula);
                                foreach (var f in formulaModels)
                                {
                                    Drawer.TextLayout.FormulaInfo formulaInfo = new Drawer.TextLayout.FormulaInfo(f.formulaLatex, f.formulaLocation);
                                    formulaInfos.Add(formulaInfo);
                                }
                            }
                            cell.SetCellInfoDataWithUndo(cellInfo);
                        }
                        else
                        {
                            CopyData copyData = excellData as CopyData;
                            if (copyData != null)
                            {
                                cell.ResetContentWithCopyData(copyData);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region 新建/减/row/col 
        /// <summary>
        /// Clamps the index to the end of the table. The transaction restores editing of the active
        /// cell after layout, which is the new row's first cell. A null template inserts nothing.
        /// </summary>
        public void InsertNewRowAtIndex(int index,RowInfo templateRow)
        {
            if (index > Rows.Count)
            {
                index = Rows.Count;
            }
            RunUndoWithTransection(()=> {
                if (templateRow == null)
                {
                    return;
                }
                NewRow(index, templateRow);
            }, true, true);
        }

        /// <summary>
        /// Builds the row's cells sized like the template row's cell in the same column; the
        /// template must have ColumnCount cells. The do step inserts and the undo step deletes this
        /// same RowInfo object, so redo reuses its cells.
        /// </summary>
        private RowInfo NewRow(int index,RowInfo templateRow)
        {
            RowInfo rowInfo = new RowInfo(this, index);
            for (int i = 0; i < ColumnCount; i++)
            {
                VisualTableCell cell = NewCell(_defaultDrawer);
                if(templateRow != null)
                {
                    var templateCell = templateRow.Cells[i];
                    cell.Width = templateCell.Width;
                    cell.CustomHeight = templateCell.CustomHeight;
                    cell.CustomWidth = templateCell.CustomWidth;
                }
                rowInfo.AddCell(cell);
            }
            ClearAllSelectCells();
            UndoMG.RunAndRegisterUndoAction(() =>
            {
                InsertRow(rowInfo);
                SendSaveDataEvent();
            }, () =>
            {
                DeleteRow(rowInfo);
                SendSaveDataEvent();
            });
            return rowInfo;
        }

        /// <summary>
        /// Later rows are given MoveOffset(1) before the new row is inserted at its index. Each new
        /// cell gets its row-major index (inserting at row 1 of a 4-column table gives indices 4 to
        /// 7), is wired through AddCell, and is inserted into its column's list at the same index.
        /// The first cell becomes active.
        /// </summary>
        private void InsertRow(RowInfo rowInfo)
        {
            int index = rowInfo.RowNum;
            bool hasRows = index < Rows.Count;
            if (hasRows)
            {
                for (int i = index; i < Rows.Count; i++)
                {
                    Rows[i].MoveOffset(1);
                }
                Rows.Insert(index, rowInfo);
            }
            else
            {
                Rows.Add(rowInfo);
            }
            int count = rowInfo.Cells.Count;
            for (int i = 0; i < count; i++)
            {
                var colInfo = Columns[i];
                var cellIndex = index * ColumnCount + i;

                var tempCell = rowInfo.Cells[i];
                tempCell.SetRowAndColumnNum(ColumnCount, cellIndex);
                tempCell.DisplayContent();
                AddCell(tempCell);
                if (i == 0)
                {
                    ChangeActiveCell(tempCell);
                }
                if (hasRows)
                {
                    colInfo.Cells.Insert(index, tempCell);
                }
                else
                {
                    colInfo.Cells.Add(tempCell);
                }
            }
            // The row height is taken from the first cell's custom height as a manual change, with
            // layout.
            SetRowHeight(index,Rows[index].Cells.First().CustomHeight,true,true);
        }

        /// <summary>
        /// Restores rows in ascending RowNum order, so each row lands at its saved index with the
        /// lower ones already back: restoring rows 1 and 3 puts row 1 back first, so 3 is correct
        /// again.
        /// </summary>
        private void InsertRows(List<RowInfo> rowInfos)
        {
            if(rowInfos == null||rowInfos.Count <= 0)
            {
                return;
            }
            rowInfos = rowInfos.OrderBy(r => r.RowNum).ToList();
            foreach(var rowInfo in rowInfos)
            {
                InsertRow(rowInfo);
            }
        }

        /// <summary>
        /// Clamps the index to the end of the table; the new column's first cell becomes active and
        /// editing after layout. A null template inserts nothing.
        /// </summary>
        public void InsertNewColumnAtIndex(int index, ColumnInfo templateColumn)
        {
            if (index > Columns.Count)
            {
                index = Columns.Count;
            }
            RunUndoWithTransection(()=> {
                if (templateColumn == null)
                {
                    return;
                }
                NewColumn(index, templateColumn);
            }, true, true);
        }

        /// <summary>
        /// Column counterpart of InsertRow. ColumnCount already includes the new column when cell
        /// indices are computed, as index + row * ColumnCount.
        /// </summary>
        private void InsertColumn(ColumnInfo newColumn)
        {
            int index = newColumn.ColumnNum;
            bool hasColumns = index < Columns.Count;
            if (hasColumns)
            {
                for (int i = index; i < Columns.Count; i++)
                {
                    Columns[i].MoveOffset(1);
                }
                Columns.Insert(index, newColumn);
            }
            else
            {
                Columns.Add(newColumn);
            }
            for (int i = 0; i < newColumn.Cells.Count; i++)
            {
                var rowInfo = Rows[i];
                var cellIndex = index + i * ColumnCount ;
                var tempCell = newColumn.Cells[i];
                tempCell.SetRowAndColumnNum(ColumnCount, cellIndex);
                tempCell.DisplayContent();
                AddCell(tempCell);
                if (i == 0)
                {
                    ChangeActiveCell(tempCell);
                }
                if (hasColumns)
                {
                    rowInfo.Cells.Insert(index, tempCell);
                }
                else
                {
                    rowInfo.Cells.Add(tempCell);
                }
            }
            setColumnWidth(newColumn, newColumn.Cells.First().CustomWidth,true, true);
        }

        //删除列再插入列后col中的cell会自动恢复
        private void InsertColumns(List<ColumnInfo> columnInfos)
        {
            // Restores columns in ascending ColumnNum order for the same reason as InsertRows.
            if (columnInfos == null || columnInfos.Count <= 0)
            {
                return;
            }
            columnInfos = columnInfos.OrderBy(r => r.ColumnNum).ToList();
            foreach (var colInfo in columnInfos)
            {
                InsertColumn(colInfo);
            }
        }
        /// <summary>
        /// Builds the column's cells sized like the template column's cell in the same row; the
        /// template must have RowCount cells. The do step inserts and the undo step deletes this
        /// same ColumnInfo.
        /// </summary>
        private ColumnInfo NewColumn(int index, ColumnInfo templateColumn)
        {
            ColumnInfo columnInfo = new ColumnInfo(this, index);
            for (int i = 0; i < RowCount; i++)
            {
                VisualTableCell cell = NewCell(_defaultDrawer);
                if (templateColumn != null)
                {
                    var templateCell = templateColumn.Cells[i];
                    cell.Height = templateCell.Height;
                    cell.CustomHeight = templateCell.CustomHeight;
                    cell.CustomWidth = templateCell.CustomWidth;
                }
                columnInfo.AddCell(cell);
            }
            ClearAllSelectCells();
            UndoMG.RunAndRegisterUndoAction(() =>
            {
                InsertColumn(columnInfo);
                SendSaveDataEvent();
            }, () =>
            {
                DeleteColumn(columnInfo);
                SendSaveDataEvent();
            });
            return columnInfo;
        }

        /// <summary>
        /// Deletes one column in a transaction; undo puts back the same ColumnInfo with its cells.
        /// </summary>
        public void DeleteColumnAtIndex(int index)
        {
            if (index >= ColumnCount || index < 0)
            {
                MessageBox.Show("删除失败，index超出范围");
            }
            RunUndoWithTransection(() =>
            {
                var colInfo = Columns[index];
                UndoMG.RunAndRegisterUndoAction(() =>
                {
                    DeleteColumn(colInfo);
                    SendSaveDataEvent();
                }, () =>
                {
                    InsertColumn(colInfo);
                    SendSaveDataEvent();
                });
            }, true, true);
        }

        /// <summary>
        /// The index is read before later columns get MoveOffset(-1). The column group and its
        /// cells are removed, a cell in the same position (or the new last column) becomes active,
        /// and finally the cell at that index is dropped from every row.
        /// </summary>
        private void DeleteColumn(ColumnInfo columnInfo)
        {
            int index = columnInfo.ColumnNum;
            if (index < ColumnCount - 1)
            {
                for (int i = index + 1; i < ColumnCount; i++)
                {
                    Columns[i].MoveOffset(-1);
                }
            }
            Columns.Remove(columnInfo);
            columnInfo.RemoveAllCell(this);

            if (Columns.Count > 0)
            {
                var colInfo = Columns[Math.Min(index, ColumnCount - 1)];
                ChangeActiveCell(colInfo.Cells[0]);
            }
            for (int i = 0; i < RowCount; i++)
            {
                Rows[i].Cells.RemoveAt(index);
            }
        }

        /// <summary>
        /// 从右往左依次删除，避免重排后对其他列的影响
        /// </summary>
        /// <param name="indexList"></param>
        public void DeleteColumnAtIndex(List<int> indexList)
        {
            if (indexList == null || !indexList.Any())
            {
                return;
            }
            // Every index is checked before anything changes; one bad index shows a message and
            // aborts the whole deletion.
            List<ColumnInfo> columnInfos = new List<ColumnInfo>();
            foreach (var index in indexList)
            {
                if (index >= ColumnCount || index < 0)
                {
                    MessageBox.Show("删除失败，index超出范围");
                    return;
                }
                columnInfos.Add(Columns[index]);
            }
            RunUndoWithTransection(()=>
            {
                _undoMG.RunAndRegisterUndoAction(
                    () => { DeleteColumns(columnInfos);
                            SendSaveDataEvent();
                    },
                () => { InsertColumns(columnInfos);
                        SendSaveDataEvent();
                    }); 
            }, false, true);
        }

        /// <summary>
        /// The removed cells of each row are gathered by their original indices before anything is
        /// removed. Columns are then walked over a copy: removed ones are taken out, and each kept
        /// one is shifted back by the number removed before it. Deleting columns 1 and 3 of 5 turns
        /// column 2 into 1 and column 4 into 2.
        /// </summary>
        private void DeleteColumns(List<ColumnInfo> columnInfos)
        {
            if (columnInfos == null || columnInfos.Count <= 0)
            {
                return;
            }
            columnInfos = columnInfos.OrderBy(c => c.ColumnNum).ToList();
            List<int> removeIndex = columnInfos.Select(c => c.ColumnNum).ToList();
            List<RowInfo> removeRowInfos = new List<RowInfo>();
            for (int i = 0; i < RowCount; i++)
            {//删除对应cell的数据结构
                RowInfo newRow = new RowInfo(this, i);
                removeIndex.ForEach(index => { newRow.AddCell(Columns[index].Cells[i]);});
                removeRowInfos.Add(newRow);
            }
            var deleteCount = 0;
            foreach(var column in new List<ColumnInfo>(Columns))
            {//删除matrix的数据结构
                if (columnInfos.Contains(column))
                {
                    Columns.Remove(column);
                    column.RemoveAllCell(this);
                    for (int i = 0; i < Rows.Count; i++)
                    {
                        Rows[i].Cells.RemoveAll(p => removeRowInfos[i].Cells.Contains(p));
                    }
                    deleteCount++;
                }
                else
                {
                    column.MoveOffset(-deleteCount);
                }
            }
        }

        /// <summary>
        /// Deletes one row in a transaction; undo puts back the same RowInfo with its cells.
        /// </summary>
        public void DeleteRowAtIndex(int index)
        {
            if (index >= RowCount || index < 0)
            {
                MessageBox.Show("删除失败，index超出范围");
            }
            RunUndoWithTransection(()=> {
                var rowInfo = Rows[index];
                UndoMG.RunAndRegisterUndoAction(() =>
                {
                    DeleteRow(rowInfo);
                }, () =>
                {
                    InsertRow(rowInfo);
                });
            }, true, true);
        }

        /// <summary>
        /// Row counterpart of DeleteColumn: renumber later rows, remove the group and its cells,
        /// activate a cell in the same row position, then drop the cell at that index from every
        /// column.
        /// </summary>
        private void DeleteRow(RowInfo rowInfo)
        {
            int index = rowInfo.RowNum;
            if (index < RowCount - 1)
            {
                for (int i = index + 1; i < RowCount; i++)
                {
                    Rows[i].MoveOffset(-1);
                }
            }
            Rows.Remove(rowInfo);
            rowInfo.RemoveAllCell(this);

            if (Rows.Count > 0)
            {
                var rowInfoA = Rows[Math.Min(index, RowCount - 1)];
                ChangeActiveCell(rowInfoA.Cells[0]);
            }
            for (int i = 0; i < ColumnCount; i++)
            {
                Columns[i].Cells.RemoveAt(index);
            }
        }

        /// <summary>
        /// Every index is checked first; one bad index shows a message and nothing is deleted.
        /// </summary>
        public void DeleteRowAtIndex(List<int> indexList)
        {
            if (indexList == null || !indexList.Any())
            {
                return;
            }
            List<RowInfo> rowInfos = new List<RowInfo>();
            foreach (var index in indexList)
            {
                if (index >= RowCount || index < 0)
                {
                    MessageBox.Show("删除失败，index超出范围");
                    return;
                }
                rowInfos.Add(Rows[index]);
            }
            RunUndoWithTransection(()=>
            {
                UndoMG.RunAndRegisterUndoAction(
                  () => DeleteRows(rowInfos),
                  () => InsertRows(rowInfos));
            }, true, true);
        }
        
        /// <summary>
        /// Row counterpart of DeleteColumns: the removed cells of each column are gathered first,
        /// then kept rows are shifted back by the number of rows removed before them.
        /// </summary>
        private void DeleteRows(List<RowInfo> rowInfos)
        {
            if (rowInfos == null || rowInfos.Count <= 0)
            {
                return;
            }
            List<int> removeIndex = rowInfos.Select(s => s.RowNum).ToList();
            List<ColumnInfo> removeColInfos = new List<ColumnInfo>();
            for (int i = 0; i < ColumnCount; i++)
            {
                ColumnInfo newCol = new ColumnInfo(this, i);
                removeIndex.ForEach(index => { newCol.AddCell(Rows[index].Cells[i]); });
                removeColInfos.Add(newCol);
            }
            int deleteCount = 0;
            foreach (var row in new List<RowInfo>(Rows))
            {
                if (rowInfos.Contains(row))
                {
                    Rows.Remove(row);
                    row.RemoveAllCell(this);
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        Columns[i].Cells.RemoveAll(p => removeColInfos[i].Cells.Contains(p));
                    }
                    deleteCount++;
                }
                else
                {
                    row.MoveOffset(-deleteCount);
                }
            }
        }
        #endregion

        #region RunActionInUndoTransaction
        /// <summary>
        /// Wraps an action in one undo transaction. With layout, the action is bracketed by two
        /// registered steps that relayout and rerender, so the table is laid out around the inner
        /// steps whether the transaction is undone or redone. With setEditingCell an active cell
        /// that is not selected starts editing with all text selected.
        /// </summary>
        private void RunUndoWithTransection(Action action, bool setEditingCell = false, bool needLayoutTable = true)
        {
            UndoMG.RunActionInUndoTransaction(() =>
            {
                Action cellLocationAction = null;
                if (needLayoutTable)
                {
                    UndoMG.RunAndRegisterUndoAction(
                        () =>
                        {
                        },
                        cellLocationAction = () =>
                          {
                              LayoutTable();
                              Render();

                              //判断ativeCell中的是否选中内容
                              if (setEditingCell && ActiveCell != null)
                              {
                                  if (!ActiveCell.Selected)
                                  {
                                      ActiveCell.StartEdit();
                                      ActiveCell.Editor.SelectAll(false);
                                  }
                              }
                          });
                }
                // Exceptions from the action are logged, not rethrown; the transaction keeps the
                // steps that completed.
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Logger.LogException("Table内部undo异常", e);
                }
                if (needLayoutTable)
                {
                    UndoMG.RunAndRegisterUndoAction(
                        cellLocationAction, () =>
                        {
                            LayoutTable();
                            Render();
                        }
                        );
                }
            });
        }
        #endregion

        /// <summary>
        /// X is the column and Y the row; null when either lies past the table's size.
        /// </summary>
        public VisualTableCell GetTableCellAtTablePoint(TablePoint tablePoint)
        {
            if (RowCount > tablePoint.Y && ColumnCount > tablePoint.X)
            {
                return Rows[tablePoint.Y].Cells[tablePoint.X];
            }
            return null;
        }

        /// <summary>
        /// Each cell's editor clears underline info in its selection range; the sibling methods
        /// below do the same for other text attributes.
        /// </summary>
        internal void ClearAllCellUnderline()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedUnderLineInfos(true);
            }
        }

        internal void ClearAllCellStrikeline()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedStrikeThroughInfos(true);
            }
        }

        internal void ClearAllCellMarkLineInfo()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedMarklineInfos(true);
            }
        }

        internal void ClearAllCellForeground()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedFgColorInfo(true);
            }
        }

        internal void ClearAllCellTextAttribute()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedTextAttributeInfos(true);
            }
        }

        internal void ClearAllCellTextBackColor()
        {
            foreach (var cell in Cells)
            {
                cell.Editor.ClearSelectedBgColorInfos(true);
            }
        }

        /// <summary>
        /// True as soon as any cell's editor reports foreground color info in its selection range;
        /// the sibling checks below follow the same pattern.
        /// </summary>
        internal bool ContainFgColorInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainFgColorInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainTextBgColorInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainBgColorInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainTextAttributeInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainTextAttributeInfosInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainTextMarklineInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainTextMarkLineInfosInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainUnderlineInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainUnderlineInfoInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        internal bool ContainStrikeThroughInfo()
        {
            foreach (var cell in Cells)
            {
                if (cell.Editor.ContainStrikeThroughInfoInSelectionRange(true))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
