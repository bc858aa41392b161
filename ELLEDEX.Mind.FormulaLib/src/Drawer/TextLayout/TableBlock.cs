/*
 * Wraps a VisualTable as a one-position block in text layout. Location reads and writes the
 * table's own Index. GetTableSize copies the table's size into the block's Width and Height.
 * Render draws either through the table's own visual or into a caller's context. Blocks convert to
 * order atoms that share the table, or to TableInfo through the table itself.
 */
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Mind.FormulaLib.Visuals;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Business.Undo;
using System;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class TableBlock : EditorBlock
    {
        /// <summary>
        /// The default constructor leaves this unset, so it must be assigned before Location,
        /// Editor or Render is used.
        /// </summary>
        public VisualTable Table;

        public override EditorVisual Editor
        {
            get { return Table; }
        }

        public override int Location
        {
            get
            {
                // Every Location read and write goes through Table.Index.
                return Table.Index;
            }

            set
            {
                Table.Index = value;
            }
        }

        public override int Length
        {
            get
            {
                // A table always occupies one position. Assigned values are ignored.
                return 1;
            }

            set
            {
            }
        }

        public TableBlock() { }

        public TableBlock(TableInfo tableInfo, MMUndoManager undoManager) 
        {
            // The index and undo manager are set first, then the table's content is loaded from
            // tableInfo.
            Table = new VisualTable() { Index = tableInfo.loc, UndoMG = undoManager };
            Table.InitialDataWithTableInfo(tableInfo);
        }

        /// <summary>
        /// 克隆并生成一个用于排序的类实例
        /// </summary>
        /// <returns>克隆出来的排序类实例</returns>
        public TableOrderAtom CloneToOrderAtom()
        {
            // The clone shares the same VisualTable. Table is assigned before Location because the
            // Location setter writes Table.Index.
            TableBlock clone = new TableBlock();
            clone.Table = Table;
            clone.Location = Location;
            clone.Width = Width;
            clone.Height = Height;
            return new TableOrderAtom { TableBlock = clone, Index = Location };
        }
        

        /// <summary>
        /// 把Table实例转换为TableInfo类
        /// </summary>
        /// <returns></returns>
        public TableInfo ConvertToTableInfo()
        {
            return Table.GetTableInfo();
        }

        public Size GetTableSize()
        {
            Size size;

            if (Table == null)
                return new Size(0, 0);
            size = new Size();
            // The table's Size is read synchronously on its dispatcher and cached in Width and
            // Height.
            Table.Dispatcher.Invoke(() => 
                size = Table.Size
            );

            Height = size.Height;
            Width = size.Width;
            
            return size;
        }

        public void Render(DrawingContext drawingContext, Point location, Brush foreground, Brush background, bool usingOutContext)
        {
            Table.Foreground = foreground;
            // A null background falls back to transparent.
            if (background != null)
                Table.Background = background;
            else
                Table.Background = System.Windows.Media.Brushes.Transparent;
            Table.Location = location;

            // Without an outside context, the table renders through its own visual. Otherwise it
            // draws into the given DrawingContext at Location.
            if (!usingOutContext)
            {
                Table.Render();
                return;
            }

            Table.RenderInContext(drawingContext);
        }

    }

}
