/*
 * Declares three conflict-handling outcomes and two callbacks for a failed or successful local
 * load, each of which receives the root map model.
 */
using ELLEDEX.Business.Model.Map;

namespace RensaTro.Data.Sync
{
    public enum ConflictHandleResult
    {
        Success,
        Cancel,
        Fail
    }

    //-----------------------------------------------------------------------------------------------

    public delegate void LocalLoadFailedCallback(MapModel rootMap);

    //-----------------------------------------------------------------------------------------------

    public delegate void LocalLoadSucceedCallback(MapModel rootMap);
}
