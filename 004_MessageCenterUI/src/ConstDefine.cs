/*
 * Declares the values the UI and the service must agree on: enums with explicit numbers, string
 * keys and two struct shapes. A new member can take an unused number, but changing an existing
 * number changes what a value already in use means to the other side.
 */
using System.Runtime.InteropServices;

namespace MessageCenterUI
{
    /// <summary>
    /// Enums, constants and structs shared with the background service; enums travel as their
    /// int values (see the wire protocol at the top of Common/IPCHelper.cs).
    /// </summary>
    public class ConstDefine
    {
        public enum TIPS_LEVEL { TIPS_LEVEL_NONE = 0, TIPS_LEVEL_LOW = 1, TIPS_LEVEL_NORMAL = 2, TIPS_LEVEL_HIGH = 3 }
        /// <summary>
        /// The six POPUP_WND kinds take values 3 to 8, after the three other kinds.
        /// </summary>
        public enum TIPS_TYPE
        {
            TIPS_TYPE_NORMAL = 0, TIPS_TYPE_PROCESS = 1, TIPS_TYPE_PHONE = 2,
            TIPS_TYPE_POPUP_WND_TYPE_COMMON = 3, TIPS_TYPE_POPUP_WND_TYPE_DROPLIST = 4, TIPS_TYPE_POPUP_WND_TYPE_LIST = 5,
            TIPS_TYPE_POPUP_WND_TYPE_PROCESS = 6, TIPS_TYPE_POPUP_WND_TYPE_PICTURE = 7, TIPS_TYPE_POPUP_WND_TYPE_CHAT = 8
        }
        public enum SHOW_MODE { SHOW_MODE_CREATE = 0, SHOW_MODE_UPDATE = 1, SHOW_MODE_CREATE_AND_UPDATE = 2 }
        public enum FOLD_STATUS { FOLD_STATUS_NONE = 0, FOLD_STATUS_FOLD = 1, FOLD_STATUS_UNFOLD = 2 }
        /// <summary>
        /// Sent as the Event of a UIReply along with the card guid and a para string.
        /// </summary>
        public enum REPLY_EVENT
        {
            REPLY_EVENT_CLICK_CLOSE_BTN = 0, REPLY_EVENT_CLICK_CONTENT_LINK = 1, REPLY_EVENT_CLICK_DROPLIST_BTN = 2,
            REPLY_EVENT_CLICK_FOLD_BTN = 3, REPLY_EVENT_CLICK_POPUP_BTN = 4, REPLY_EVENT_CLICK_CHECKBOX = 5,
            REPLY_EVENT_CLICK_ITEM = 6, REPLY_EVENT_CLICK_MAIN_BTN = 7
        }
        /// <summary>
        /// Sent as the Event of a DocReply, whose Para is a document index or empty.
        /// </summary>
        public enum DOC_REPLY_EVENT
        {
            DOC_REPLY_EVENT_CLEAR = 0, DOC_REPLY_EVENT_REMOVE = 1, DOC_REPLY_EVENT_IGNORE = 2, DOC_REPLY_EVENT_DOC_SYNC = 3,
            DOC_REPLY_EVENT_DISCONNECT = 4, DOC_REPLY_EVENT_OPEN = 5, DOC_REPLY_EVENT_DOWNLOAD = 6,
            DOC_REPLY_EVENT_OPEN_PATH = 7, DOC_REPLY_EVENT_REFRESH = 8
        }
        /// <summary>
        /// Sent as the Event of a ClipboardReply, whose Para is an item's Date string or empty.
        /// </summary>
        public enum CLIPBOARD_REPLY_EVENT { CLIPBOARD_REPLY_EVENT_CLEAR = 0, CLIPBOARD_REPLY_EVENT_REMOVE = 1, CLIPBOARD_REPLY_EVENT_CHOOSE = 2 }
        public enum PHONE_REPLY_EVENT { PHONE_REPLY_EVENT_DOC_AUTHORIZE = 0, PHONE_REPLY_EVENT_CLIPBOARD_AUTHORIZE = 1 }
        /// <summary>
        /// Its one member is 0, the only Event a ToolsReply can carry with this enum.
        /// </summary>
        public enum TOOLS_REPLY_EVENT { TOOLS_REPLY_EVENT_PERFORMANCE_SET = 0 }
        public enum NEW_FUNC_REPLY_EVENT { NEW_FUNC_REPLY_EVENT_CLICK = 0 }
        public enum PHONE_AUTHORIZE_TYPE { PHONE_AUTHORIZE_TYPE_DOCUMENT = 0, PHONE_AUTHORIZE_TYPE_CLIPBOARD = 1 }
        public enum PHONE_AUTHORIZE_STATUS
        {
            AUTHORIZE_STATUS_NONE = 0, AUTHORIZE_STATUS_START = 1, AUTHORIZE_STATUS_SHOW_INFO = 2, AUTHORIZE_STATUS_SUCCESS = 3,
            AUTHORIZE_STATUS_FAIL = 4, AUTHORIZE_STATUS_SUCCESS_COMPLETE = 5, AUTHORIZE_STATUS_FAIL_COMPLETE = 6
        }
        /// <summary>
        /// Disconnected is 0, the default of any unset field of this type.
        /// </summary>
        public enum PHONE_STATUS { Disconnected = 0, Connecting = 1, Connected = 2 }
        public enum DOC_SYNC_STATUS
        {
            DOC_SYNC_STATUS_NONE = 0, DOC_SYNC_STATUS_SUCCESS = 1, DOC_SYNC_STATUS_FAIL = 2, DOC_SYNC_STATUS_FAIL_CANCEL = 3,
            DOC_SYNC_STATUS_UNSUPPORT = 4, DOC_SYNC_STATUS_RESTART = 5
        }
        /// <summary>
        /// NONE at 0 keeps an unset value apart from an explicit TRUE or FALSE.
        /// </summary>
        public enum SELECT_STATUS { SELECT_STATUS_NONE = 0, SELECT_STATUS_TRUE = 1, SELECT_STATUS_FALSE = 2 }
        /// <summary>
        /// Starts at -1, so an unset field, which defaults to 0, reads as TOOLS_BALANCE rather than
        /// TOOLS_NONE.
        /// </summary>
        public enum TOOLS_PERFORMANCE_TYPE { TOOLS_NONE = -1, TOOLS_BALANCE = 0, TOOLS_PERFORMANCE = 1, TOOLS_ENERGY = 2 }
        public enum CHART_TYPE { CHART_TYPE_CPU_USAGE = 0, CHART_TYPE_BATTERY = 1 }

        public const string RECENT_DOC_KEY = "recentdoc";
        public const string RECENT_CLIPBOARD_KEY = "clipboard";
        public const string HWSHARE_KEY = "hwshare";
        public const string CURRENT_HWSHARE_SWITCH_KEY = "hwshareswitch";

        public const string DATA_REPORT_OPEN_CALC = "open_calc";
        public const string DATA_REPORT_OPEN_NOTEPAD = "open_notepad";
        public const string DATA_REPORT_SNIPPER = "snipper";
        public const string IGNORE_RECENT_DOC = "ignore_recent_doc";
        public const string OPEN_PATH_DOC = "open_path_doc";
        public const string CLEAR_CLIPBOARD = "clear_clipboard";
        public const string IGNORE_CLIPBOARD = "ignore_clipboard";
        public const string COPY_CLIPBOARD = "copy_clipboard";

        /// <summary>
        /// Sequential layout keeps fields in declared order, and Min and Max are floats while the
        /// sizes and intervals are ints.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ChartInfo
        {
            public int Width, Height, IntervalX, IntervalY;
            public float Min, Max;
            public bool DrawLine;
            public ChartInfo(int width, int height, int intervalX, int intervalY, float min, float max, bool drawLine)
            {
                Width = width; Height = height; IntervalX = intervalX; IntervalY = intervalY;
                Min = min; Max = max; DrawLine = drawLine;
            }
        }

        /// <summary>
        /// Same shape as the UILayoutStatus data on the wire: an IsChoose and IsNew pair for each
        /// of the three menus.
        /// </summary>
        public struct MenuStatus_IPC { public bool IsChoose, IsNew; }
        public struct UILayoutStatus_IPC { public MenuStatus_IPC MenuMessage, MenuDoc, MenuClipboard; }
    }
}
