/*
 * Callback shapes for local map loading, each taking the root map, and conflict-handling outcomes.
 */
namespace RensaTro.Data.Sync
{
    public delegate void LocalLoadSucceedCallback(ELLEDEX.Business.Model.Map.MapModel rootMap);
    public delegate void LocalLoadFailedCallback(ELLEDEX.Business.Model.Map.MapModel rootMap);
    public enum ConflictHandleResult
    {
        Success = 0,
        Cancel = 1,
        Fail = 2
    }
}
