/*
 * MindMap helpers for brackets and the connector preview. One builds a bracket and links it with
 * its node, one refuses a second bracket over an identical range, and one draws or clears the
 * preview line that follows the pointer while a connector is pending.
 */
using ELLEDEX.Business.Model.Bracket;
using ELLEDEX.Business.Model.Map;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Undo;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.Infrastructure.Log;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Node;
using System;
using System.Windows;
using ELLEDEX.Business.Model.Basic;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using System.Windows.Controls;
using MM.UI.Commons;
using HandyControl.Controls;
using ELLEDEX.MapLibrary.Line;
using ELLEDEX.Mind.FormulaLib.Controls;
using ELLEDEX.MapLibrary.Data;

namespace ELLEDEX.MapLibrary.Map
{
    public partial class MindMap
    {
        /// <summary>
        /// Links the pieces in both directions once the bracket node exists. The model receives the
        /// sub node and its identifier, and the bracket receives its node and attached node. The
        /// node is loaded only after that.
        /// </summary>
        private MindBracketNode createBracketNode(MindBaseNode attachNode, BracketModel braketModel, NodeModel bracketNodeModel = null)
        {
            MindBracket mindBracket = new MindBracket(attachNode, braketModel);
            MindBracketNode bracketNode = MindBracketNode.createBracketNode(attachNode, mindBracket, bracketNodeModel);
            braketModel.SubNode = bracketNode.NodeModel;
            mindBracket.BracketModel.subNodeId = bracketNode.NodeModel.identifier;
            mindBracket.BracketNode = bracketNode;
            mindBracket.AttachedNode = attachNode;
            loadChildNode(bracketNode, false);
            return bracketNode;
        }
        /// <summary>
        /// Returns false with no attach node, and true when the node has no bracket list. Otherwise
        /// only a bracket whose range equals the requested one blocks creation, so overlapping or
        /// nested ranges are still allowed.
        /// </summary>
        private bool CanCreateBracket(MindBaseNode attachNode, Range range)
        {
            if (attachNode == null)
            {
                return false;
            }
            if (attachNode.Brackets == null)
            {
                return true;
            }
            MindBracket mindBracket = attachNode.Brackets.Find(p => Range.GetRangeRelation(p.Range, range) == RangeRelation.Equal);
            return mindBracket == null;
        }
        private void RenderConnetorPreview(Point pt)
        {
            // A non-positive counter means no connector is pending. The counter is clamped to 0,
            // and the layer's drawing context is opened and closed with nothing drawn, which wipes
            // the old preview.
            if (_preCreateConnector <= 0)
            {
                _preCreateConnector = 0;
                this.Cursor = Cursors.Arrow;
                using (DrawingContext dc = ConnectorLayer.RenderOpen())
                { }
            }
            else
            {
                this.Cursor = ConnectCursor;
                // The preview needs exactly one source node; with none or several selected, the
                // layer is not redrawn.
                if (CurrentSelectedNodes.Count == 1)
                {
                    using (DrawingContext dc = ConnectorLayer.RenderOpen())
                    {
                        MindConnectLine.RenderPreviewConnector(CurrentSelectedNodes[0], pt, dc, new SolidColorBrush(Skin.connectorLineColor));
                    }
                }
            }
        }
    }
}
