/*
 * Payload for RecordSurveyEvent (wm_survey); prices are stored as strings.
 */
namespace ELLEDEX.Tracker.Model
{
    public class SurveyTrackModel
    {
        public string ad_acceptance;
        public string payment_acceptance;
        public string price_min;
        public string price_max;
    }
}
