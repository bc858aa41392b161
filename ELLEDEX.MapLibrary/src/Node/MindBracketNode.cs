/*
 * Represents the summary label of a mind-map bracket as a node of its own. The static factory
 * prepares the NodeModel as a table-type bracket node on the attached node's map and builds the
 * node with a link to its MindBracket. Through that link, selecting or unselecting the node does
 * the same to the bracket, and the node then redraws itself.
 */
using ELLEDEX.Business.Model.Adapter;
using ELLEDEX.Business.Model.Node;
using ELLEDEX.Business.Repository;
using ELLEDEX.Constant.Enums;
using ELLEDEX.Infrastructure;
using ELLEDEX.MapLibrary.Bracket;
using ELLEDEX.MapLibrary.Data;
using MM.UI.Commons;
using System;
using System.Linq;
using System.Windows;

namespace ELLEDEX.MapLibrary.Node
{
    public class MindBracketNode : MindNormalNode
    {
        public MindBracket AttachBracket
        {
            get;
            set;
        }

        public MindBracketNode(NodeModel nodeModel, SkinInfo skin, bool shouldLoad = true, bool initWithTable = false)
            : base(nodeModel, skin, shouldLoad, initWithTable)
        {

        }

        /// <summary>
        /// The model passed in is changed in place; only a null model is replaced by a new one
        /// whose text is the localized "Summary" string.
        /// </summary>
        public static MindBracketNode createBracketNode(MindBaseNode attachedNode, MindBracket bracket, NodeModel bracketNodeModel)
        {
            if (bracketNodeModel == null)
            {
                bracketNodeModel = new NodeModel();
                bracketNodeModel.Text = LanguageHelper.GetValue("Summary");
            }

            bracketNodeModel.NodeType = MMNodeType.Table;
            bracketNodeModel.isBracketNode = true;
            bracketNodeModel.MapModel = attachedNode.Map.MapModel;
            bracketNodeModel.MapId = attachedNode.Map.MapModel.identifier;

            // A non-root attached node lends its own colour number. The root has none to lend, so
            // in colour mode with a non-empty colour group and a current selection, the first
            // selected node's colour is used; otherwise the model keeps its existing number.
            if (!attachedNode.IsRootNode())
            {
                bracketNodeModel.MainNodeColorNumber = attachedNode.MainNodeColorNumber;
            }
            else
            {
                if (attachedNode.Skin.isColorMode && attachedNode.Skin.ColorGroup.Count > 0 && attachedNode.IsRootNode() && attachedNode.Map.CurrentSelectedNodes.Count > 0)
                {
                    bracketNodeModel.MainNodeColorNumber = attachedNode.Map.CurrentSelectedNodes[0].MainNodeColorNumber;
                }
            }
            MindBracketNode node = new MindBracketNode(bracketNodeModel, attachedNode.Skin)
            {
                Map = attachedNode.Map,
                AttachBracket = bracket
            };
            return node;
        }

        public override void Select()
        {
            base.Select();

            // The bracket may be unset, so it is toggled only when present, before the node
            // redraws.
            if (AttachBracket != null)
            {
                AttachBracket.Select();
            }
            this.Render(false);
        }

        public override void UnSelect()
        {
            base.UnSelect();
            if (AttachBracket != null)
            {
                AttachBracket.UnSelect();
            }
            this.Render(false);
        }

        /// <summary>
        /// Returns null when no bracket is attached.
        /// </summary>
        public MindBaseNode GetAttachNode()
        {
            if (AttachBracket == null)
            {
                return null;
            }
            return AttachBracket.AttachedNode;
        }

        public void Delete()
        {
        }

        /// <summary>
        /// For example, text "a\r\nb" with two children gives [MindBracketNode]"[BracketNode]a
        /// b",ChildNodes:2, followed by the bracket's own text in square brackets when one is
        /// attached.
        /// </summary>
        public override string ToString()
        {
            string info = NodeModel.Text;
            if (!string.IsNullOrEmpty(info))
            {
                info = info.Replace("\r\n", " ");
            }
            else
            {
                info = "";
            }

            info = "[BracketNode]" + info;
            info = String.Format("[{0}]\"{1}\"", this.GetType().Name, info);
            if (ChildNodes != null && ChildNodes.Count > 0)
            {
                info += string.Format(",ChildNodes:{0}", ChildNodes.Count);
            }
            if (AttachBracket != null)
            {
                info += ",[";
                info += AttachBracket.ToString();
                info += "]";
            }
            return info;
        }
    }
}
