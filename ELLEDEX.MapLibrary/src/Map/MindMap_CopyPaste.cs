/*
 * Joins the identifiers of a node list into one comma-separated string.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using HandyControl.Controls;
using ELLEDEX.Constant.Enums;
using MM.UI.Commons;
using ELLEDEX.Tracker;
using System.Diagnostics.Eventing.Reader;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.Business.Model.Line;
using ELLEDEX.Mind.FormulaLib.Controls;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// Returns an empty string for a null or empty list. The first node is taken as it is and
        /// later null entries are skipped, so nodes a, null, b give "a,b".
        /// </summary>
        private string GetChildsStr(List<NodeModel> nodes)
        {
            string childsStr = "";
            if (nodes != null && nodes.Any())
            {
                childsStr = nodes[0].identifier;
                for (int i = 1; i < nodes.Count; i++)
                {
                    if (nodes[i] != null)
                    {
                        childsStr = childsStr + "," + nodes[i].identifier;
                    }
                }
            }
            return childsStr;
        }
    }
}
