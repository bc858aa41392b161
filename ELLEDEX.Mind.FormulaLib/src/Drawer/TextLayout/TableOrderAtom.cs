/*
 * Pairs a table block with an index and writes that index back into the block's Location, and so
 * into Table.Index, when the block is taken out.
 */
namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class TableOrderAtom
    {
        public TableBlock TableBlock { get; set; }

        public TableBlock GetTableBlock()
        {
            TableBlock.Location = Index;
            return TableBlock;
        }

        public int Index { get; set; }
    }
}
