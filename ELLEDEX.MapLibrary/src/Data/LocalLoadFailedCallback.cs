/*
 * Delegate signature for a local load failure, given only the node model.
 */
using ELLEDEX.Business.Model.Node;

namespace ELLEDEX.MapLibrary.Data
{
    public delegate void LocalLoadFailedCallback(NodeModel nodeModel);
}
