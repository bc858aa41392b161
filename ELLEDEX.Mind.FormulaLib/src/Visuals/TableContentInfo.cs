/*
 * Groups a table's data, its selected cell range and the cell being edited, each labelled with a
 * Traceable name.
 */
using ELLEDEX.Business.Model.Table;
using ELLEDEX.Infrastructure.Tracker.Dump;

namespace ELLEDEX.Mind.FormulaLib.Visuals
{
    [Traceable("Business.Editor.Model.Table")]
    internal class TableContentInfo
    {
        [Traceable("Table")]
        internal TableInfo TableInfo;

        [Traceable("TableRect")]
        internal TableRect SelectRect;

        [Traceable("EditingCell")]
        internal TablePoint ActiveCellPoint;
    }
}
