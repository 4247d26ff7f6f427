/*
 * Plain data classes that carry status values from the IPC layer to the pages, with no logic in
 * them. UILayoutStatus is the one nested shape: one MenuStatus per tab, which the window reads
 * from the service and also fills in to send back.
 */
namespace MessageCenterUI.Model
{
    public class ChartMessage
    {
        public ConstDefine.CHART_TYPE ChartType { get; set; }
        public float ValueCur { get; set; }
        public float ValueMin { get; set; }
        public float ValueMax { get; set; }
    }

    public class MessageNewFunc
    {
        public string Key { get; set; }
        public string VideoPath { get; set; }
    }

    public class PerformanceStatusMessage
    {
        public ConstDefine.TOOLS_PERFORMANCE_TYPE Status { get; set; }
    }

    public class PhoneAuthorizeResult
    {
        public ConstDefine.PHONE_AUTHORIZE_TYPE SyncType { get; set; }
        public ConstDefine.PHONE_AUTHORIZE_STATUS SyncStatus { get; set; }
    }

    public class DocSyncResult
    {
        public ConstDefine.DOC_SYNC_STATUS Status { get; set; }
    }

    public class PhoneStatusMessage
    {
        public ConstDefine.PHONE_STATUS Status { get; set; }
    }

    public class PadStatusMessage
    {
        /// <summary>
        /// A raw int, unlike the ConstDefine enums used by the other status classes.
        /// </summary>
        public int Status { get; set; }
    }

    public class AudioPlayDeviceMessage
    {
        public int Device { get; set; }
    }

    public class RecordStatusMessage
    {
        public bool Status { get; set; }
    }

    public class DeviceNameMessage
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
    }

    public class PhoneClickEnableMessage
    {
        public bool Enable { get; set; }
    }

    public class UILayoutStatus
    {
        public class MenuStatus
        {
            public bool IsChoose { get; set; }
            public bool IsNew { get; set; }
        }
        /// <summary>
        /// Created up front so that a new status already has all three entries, which the window's
        /// tab-click handler fills in without creating them.
        /// </summary>
        public MenuStatus MenuMessage { get; set; } = new MenuStatus();
        public MenuStatus MenuDoc { get; set; } = new MenuStatus();
        public MenuStatus MenuClipboard { get; set; } = new MenuStatus();
    }
}
