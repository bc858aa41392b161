/*
 * A node type that behaves as MindNormalNode, passing its model, skin and both flags unchanged to
 * the base constructor.
 */
using ELLEDEX.Business.Model.Node;
using ELLEDEX.MapLibrary.Data;

namespace ELLEDEX.MapLibrary.Node
{
    public class MindTaggingNode:MindNormalNode
    {
        public MindTaggingNode(NodeModel nodeModel, SkinInfo skin, bool shouldLoad = true, bool initWithTable = false) : base(nodeModel, skin, shouldLoad, initWithTable)
        {

        }
        public void OnResize()
        {

        }
    }
}
