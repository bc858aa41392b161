/*
 * Ad event payload whose four string fields default to empty; the caller supplies the category.
 */
namespace ELLEDEX.Tracker.Model
{
    public class AdTrackModel : TrackModel
    {
        public string ad_platform = "";
        public string ad_type = "";
        public string ad_status = "";
        public string ad_source = "";

        public AdTrackModel(string category) : base(category)
        {
        }
    }
}
