/*
 * Payload that RecordLoginEvent sends under the WXLoginBug event name.
 */
namespace ELLEDEX.Tracker.Model
{
    /// <summary>
    /// 日志追踪参数
    /// </summary>
    public class LogBugTrackModel
    {
        public string source;
        public string errorMsg;
    }
}
