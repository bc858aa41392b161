/*
 * Keeps the VisualTable passed at construction as Owner and declares no other members.
 */
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Business.Model;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.Business.Undo;

namespace ELLEDEX.Mind.FormulaLib.Data
{
    internal class VisualTableHelper
    {
        private Visuals.VisualTable Owner;

        internal VisualTableHelper(Visuals.VisualTable table)
        {
            Owner = table;
        }



    }
}
