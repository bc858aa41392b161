/*
 * Payload that RecordClickEvent builds and sends as button_click.
 */
namespace ELLEDEX.Tracker.Model
{
    public class BtnClickTrackModel
    {
        public string page_name;
        public string button_name;
    }
}
