/*
 * Wraps a Formula visual as a one-position block in text layout. Location reads and writes the
 * formula's own Index. GetFormulaSize must run before the block's Width, Height and baseline hold
 * measured values. Render then draws either into the formula's own visual or into a caller's
 * context. Blocks can be turned into order atoms that share the Formula, into independent clones
 * with a new Formula, or into FormulaContentInfo for storage.
 */
using System;
using System.Windows;
using System.Windows.Media;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Mind.FormulaLib.Commons;
using ELLEDEX.Business.Undo;

namespace ELLEDEX.Mind.FormulaLib.Drawer.TextLayout
{
    public class FormulaBlock : EditorBlock
    {
        /// <summary>
        /// Distance from the top to the baseline. Set by GetFormulaSize and 0 until then.
        /// </summary>
        double BaseLine = 0;
        /// <summary>
        /// Formulas的Latex字符串
        /// </summary>
        public string Latex { get { return Formula.FormulaString; } }

        /// <summary>
        /// Reads and writes Formula.Index, so Formula must be assigned before Location is used.
        /// </summary>
        public override int Location { get { return Formula.Index; } set { Formula.Index = value; } }

        /// <summary>
        /// A formula always occupies exactly one position in the text. Assigned values are ignored.
        /// </summary>
        public override int Length { get { return 1; } set { } }

        /// <summary>
        /// Formulas实例
        /// </summary>
        public Formula Formula { get; set; }
        
        public override EditorVisual Editor
        {
            get { return Formula; }
        }

        /// <summary>
        /// Used by the clone methods, which assign Formula before Location.
        /// </summary>
        private FormulaBlock() { }

        public FormulaBlock(string latex, int index, double fontSize, MMUndoManager undoManager)
        {
            Formula = new Formula(latex, fontSize, undoManager);
            Location = index;
        }
        public FormulaBlock(Formula formula)
        {
            // Location is not set here, so the block takes its position from the formula's
            // existing Index.
            Formula = formula;
        }

        public FormulaBlock(FormulaContentInfo info)
        {
            // Blocks restored from content info get a formula with no undo manager.
            Formula = new Formula(info.Latex, info.FontSize, null);
            Location = info.Index;
        }

        public Size GetFormulaSize(double baseLine)
        {
            Size size;
       
            // A missing formula reports size (0,0) and leaves the cached Width, Height and
            // BaseLine unchanged.
            if (Formula == null)
                return new Size(0, 0);
            size = new Size();
            // Runs synchronously on the formula's dispatcher. The box is generated only when
            // absent, and the incoming baseLine argument is replaced by the formula's own
            // baseline.
            Formula.Dispatcher.Invoke(() =>
            {
                if (Formula.GetRootBox() == null)
                    Formula.GenerateFormulaBox();
                    Formula.CalculateFormulaSize();
                    size = new Size(Formula.FormulaWidth, Formula.FormulaHeight);
                    baseLine = Formula.GetBaseline();
            });

            Height = size.Height;
            Width = size.Width;
            BaseLine = baseLine;

            return size;
        }

        public void Render(DrawingContext drawingContext, Point location, Brush foreground, Brush background, bool usingOutContext)
        {
            // Background is set to transparent here whatever the background argument holds.
            Formula.Foregournd = foreground;
            Formula.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            Formula.Location = location;

            // Without an outside context, the formula renders into its own visual. Otherwise it
            // draws into the given DrawingContext at Location.
            if (!usingOutContext)
            {
                ((EditorVisual)Formula).Render();
                return;
            }

            Formula.RenderInContext(drawingContext);
        }


        /// <summary>
        /// 克隆并生成一个用于排序的类实例
        /// </summary>
        /// <returns>克隆出来的排序类实例</returns>
        public FormulaOrderAtom CloneToOrderAtom()
        {
            // The clone shares the same Formula instance, so setting its Location writes the
            // shared Formula.Index.
            FormulaBlock clone = new FormulaBlock();
            clone.Formula = Formula;
            clone.Location = Location;
            clone.Width = Width;
            clone.Height = Height;
            return new FormulaOrderAtom { FormulaAtom = clone, Index = Location };
        }

        /// <summary>
        /// 把Formula实例转换为FormulaContentInfo类
        /// </summary>
        /// <returns></returns>
        public FormulaContentInfo ConvertToContentInfo(int IndexOffset)
        {
            // The stored index is relative: Location 12 with IndexOffset 5 saves 7. The formula's
            // Scale is stored as FontSize.
            return new FormulaContentInfo()
            {
                Latex = Formula.GetSelectedLatex(),
                Index = Location - IndexOffset,
                FontSize = Formula.Scale
            };
        }

        /// <summary>
        /// 克隆并生成一个新的Formula实例
        /// </summary>
        /// <returns></returns>
        public FormulaBlock Clone()
        {
            // Unlike CloneToOrderAtom, this builds a new Formula from the LaTeX string, keeping
            // the scale and undo manager.
            return new FormulaBlock()
            {
                Formula = new Formula(Formula.FormulaString, Formula.Scale, Formula.UndoMG),
                Location = Location,
                Width = Width,
                Height = Height
            };
        }

        public override double getBaseLine()
        {
            return BaseLine;
        }

        public override double getBaseLineBottom()
        {
            // Depth below the baseline: Height 20 with baseline 15 gives 5.
            return Height - BaseLine;
        }
    }
}
