using MessageCenterUI.Model;

namespace MessageCenterUI.Ipc
{
    /// <summary>
    /// Device types the service writes as DevType under the HiShare/HwExScreen registry keys.
    /// </summary>
    public enum MsgCenterDeviceType
    {
        DEVICE_DIRECT_TYPE = 1, DEVICE_DIRECT_TYPE_WIRELESS = 2, EXTEND_SCREEN_TYPE = 3
    }

    // Pipe payloads (see the protocol at the top of Common/IPCHelper.cs).
    public class IpcValue<T>
    {
        public T Value { get; set; }
    }

    public class IpcReply
    {
        public string Guid { get; set; }
        public int Event { get; set; }
        public string Para { get; set; }
    }

    public class IpcReport
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }

    public class IpcButtonStatus
    {
        public string Guid { get; set; }
        public string ButtonName { get; set; }
        public bool Enabled { get; set; }
    }

    public class IpcAuthorizeSync
    {
        public PhoneAuthorizeResult Doc { get; set; }
        public PhoneAuthorizeResult Clipboard { get; set; }
        public DocSyncResult DocSync { get; set; }
    }
}
