/*
 * Reports whether the map or any node carries its own appearance settings, and clears them through
 * the root node. It also reports which layout types allow custom lines, arrows and node borders.
 */
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Windows;
using System.Windows.Controls;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.Constant.Enums;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// Checks map-level settings only. A non-empty background colour counts, and so does any
        /// LineType other than -1, except on a flowchart, where the line type is ignored.
        /// </summary>
        protected bool HasCustomSkinInfo()
        {
            //CanvasBackColor
            if (!String.IsNullOrEmpty(MapModel.BackColor))
                return true;

            //LineType
            if (!IsFlowChart() && (int)MapModel.LineType != -1)
                return true;

            return false;
        }


        /// <summary>
        /// A map without a root counts as having nothing custom. Otherwise map-level settings are
        /// checked first, and then the root is asked, which covers the nodes.
        /// </summary>
        public bool ChildHasCustomSkinInfo()
        {
            if (RootNode == null)
                return false;

            if (HasCustomSkinInfo())
                return true;

            return RootNode.ChildHasCustomSkinInfo();
        }

        public void ClearAllCustomAppearance()
        {
            RootNode.ClearAllCustomAppearance();
        }

        /// <summary>
        /// Layout types 4 and 5 and flowcharts allow custom lines. The arrow and border checks
        /// below accept only those two layout types, not flowcharts.
        /// </summary>
        public bool isCustomLine()
        {
            if (MapModel == null)
                return false;

            if (MapModel.LayoutType == (PageLayoutType)4)
                return true;

            if (MapModel.LayoutType == (PageLayoutType)5)
                return true;

            if (IsFlowChart())
                return true;

            return false;
        }

        public bool isCustomArraw()
        {
            if (MapModel == null)
                return false;

            if (MapModel.LayoutType == (PageLayoutType)4)
                return true;

            if (MapModel.LayoutType == (PageLayoutType)5)
                return true;

            return false;
        }

        public bool isCustomNodeBorder()
        {
            if (MapModel == null)
                return false;

            if (MapModel.LayoutType == (PageLayoutType)4)
                return true;

            if (MapModel.LayoutType == (PageLayoutType)5)
                return true;

            return false;
        }
    }
}
