using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace ELLEDEX.Mind.FormulaLib.Controls
{
    /// <summary>
    /// Shows one formula (LaTeX) as a control, for documents such as the print view.
    /// </summary>
    public class FormulaControl : Canvas
    {
        private string _formula;

        /// <summary>
        /// Set Scale before Formula. The size is computed only when Formula is assigned, so a later
        /// Scale change has no effect until Formula is set again.
        /// </summary>
        public double Scale { get; set; } = 14;

        public string Formula
        {
            get { return _formula; }
            set
            {
                _formula = value;
                // A new formula and host replace the old ones on each assignment; Children is
                // cleared first, so only one formula is ever shown.
                var formula = new Formula(_formula, Scale, null);
                formula.GenerateFormulaBox();
                formula.CalculateFormulaSize();
                formula.Render();
                Width = formula.FormulaWidth;
                Height = formula.FormulaHeight;
                var host = new VisualHost { Visuals = new List<Visual>() };
                host.AddVisual(formula);
                Children.Clear();
                Children.Add(host);
            }
        }
    }
}
