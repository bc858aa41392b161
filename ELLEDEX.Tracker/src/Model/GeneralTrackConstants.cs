/*
 * Holds the event-name strings passed as eventName to GeneralTrackerManager.RecordEvent. Each
 * typed Record method in the manager uses one of the values from purchase through button_click.
 * The values from create_flowchart onward have no dedicated method there and are sent only by
 * calling RecordEvent with them directly.
 */
namespace ELLEDEX.Tracker.Model
{
    public class GeneralTrackConstants
    {
        public const string Track_Event_Purchase = "purchase";
        public const string Track_Event_Ad_Request = "ad_request";
        public const string Track_Event_Ad_Show = "ad_show";
        public const string Track_Event_Ad_Clicked = "ad_clicked";
        public const string Track_Event_Ad_Close = "ad_close";
        public const string Track_Event_Page = "page_event";
        public const string Track_Event_WM_Survey = "wm_survey";
        public const string Track_Event_WM_Launch = "wm_launch_event";
        /// <summary>
        /// These two names, unlike the rest, are not lowercase snake case. Each string is sent
        /// exactly as written, so changing its case changes the event name that is received.
        /// </summary>
        public const string Track_Event_PayBug = "PayBugEvent";
        public const string Track_Event_LoginBug = "WXLoginBug";
        public const string Track_Event_ButtonClick = "button_click";
        public const string Track_Event_CreateFlowChart = "create_flowchart";
        public const string Track_Event_Menu_Sync = "menu_sync";
        public const string Track_Event_CreateChildMap = "create_childmap";
        public const string Track_Event_ExportImage = "export_image";
        public const string Track_Event_ExportImageToClipBoard = "export_image_to_clipboard";
        public const string Track_Event_InsertTableItem = "insert_table_item";
        public const string Track_Event_MoveChildsToChildMap = "move_child_to_childmap";
        public const string Track_Event_NodeExportPDF = "node_export_pdf";
        public const string Track_Event_CreateFishBone = "create_fishbone";
    }
}
