/*
 * Pairs a formula block with an index and writes that index back into the block's Location, and so
 * into Formula.Index, when the block is taken out.
 */
namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class FormulaOrderAtom
    {
        public FormulaBlock FormulaAtom { get; set; }

        public FormulaBlock GetFormulaAtom()
        {
            FormulaAtom.Location = Index;
            return FormulaAtom;
        }

        public int Index { get; set; }
    }
}
