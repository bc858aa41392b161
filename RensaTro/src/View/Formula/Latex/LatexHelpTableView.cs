/*
 * Base for the help tables: it holds the grid a subclass fills, adds that grid to a host panel
 * when it exists, and returns null from keyword search unless overridden.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace RensaTro.View.Formula.Latex
{
    public class LatexHelpTableView
    {
        public Grid Table;

        public readonly Data.Formula.LatexHelpSubItem Data;

        public LatexHelpTableView(Data.Formula.LatexHelpSubItem item)
        {
            Data = item;
        }

        public virtual void AddToView(StackPanel panel)
        {
            if (Table != null)
            {
                panel.Children.Add(Table);
            }
        }

        public virtual List<LatexGridItem> KeyWordColor(string strKeyWord)
        {
            return null;
        }
    }
}
