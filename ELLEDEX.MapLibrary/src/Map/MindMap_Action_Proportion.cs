/*
 * Declares the delegate types MindMap uses for its callbacks and events. They range from plain
 * notifications without arguments to handlers that return a value, such as a message result, a
 * formula description or a bool for a key event.
 */
using ELLEDEX.MapLibrary.Node;
using System.Windows;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.FlowChart;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.Constant.Enums;
using ELLEDEX.MapLibrary.Data;
using ELLEDEX.Business.Model.Map;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        public delegate void BoolMapEventHandle(bool value);
        public delegate ELLEDEX.Mind.FormulaLib.Data.LatexInfo FormulaAssociateEventHandle(MindNormalNode node, ELLEDEX.Mind.FormulaLib.Controls.AssociateTextInfo text, string structLatex);
        /// <summary>
        /// The handler receives a second callback and reports through it whether to export and at
        /// which quality, so the answer can come back later rather than as a return value.
        /// </summary>
        public delegate void ImageExportHandle(ImageExportQualityHandle exportQualityHandle);
        public delegate void ImageExportQualityHandle(bool export, ImageExportQuality exportQuality);
        /// <summary>
        /// Uses the same callback-passing pattern for import, but with no flag to cancel.
        /// </summary>
        public delegate void ImageImportHandle(ImageImportQualityHandle importQualityHandle);
        public delegate void ImageImportQualityHandle(ImageImportQuality importQuality);
        public delegate void InfoTipDele(string info, string message);
        public delegate void LineTextEventHandler(LineTextBox lineTextBox);
        public delegate void MapDelEventHandle(MapModel mapModel, bool includeChild);
        public delegate void MapExportImageHandle(MindBaseNode mindBaseNode, string defFileName, bool isPasteToClipboard);
        public delegate void MapModelArgEventHandle(MapModel mapModel);
        public delegate void MapModelArgsEventHandle(MapModel subMap, MapModel parentMap);
        public delegate MM.UI.Commons.Tip.MindMessageResult MessageBoxDele();
        public delegate void NoArgsMapEventHandle();
        public delegate void NodeLinkEventHandle(string linkID);
        public delegate void NodeModelEventHandle(NodeModel node);
        public delegate MM.UI.Commons.Tip.MindMessageResult NoticeTipsShow();
        public delegate bool SendEventHandle(System.Windows.Input.KeyEventArgs e);
        public delegate void ShowVIPEventHandle(string productID, bool showVIPTips = true);
    }
}
