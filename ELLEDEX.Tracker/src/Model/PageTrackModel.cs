/*
 * Payload that RecordPageEvent sends as page_event.
 */
namespace ELLEDEX.Tracker.Model
{
    public class PageTrackModel
    {
        /// <summary>
        /// 路由
        /// </summary>
        public string pageUrl;
    }
}
