/*
 * Relays notifications from the IPCHelper singleton to UI subscribers through its own public
 * events, and caches the last known phone connection status, document and clipboard authorization,
 * and document sync status. The private constructor runs once through GetInstance and attaches a
 * handler to each IPCHelper event it relays. Most handlers only re-raise the message on the
 * matching public event. The authorization, document sync and phone status handlers first update
 * the cached fields and may rewrite the sync status before forwarding it. Requests from the UI go
 * the other way, through SetUIReply and SendUILayoutSync into CommonTools, and a successful
 * document authorization also asks DocVM to start a sync.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using MessageCenterUI.Model;
using MessageCenterUI.Common;
namespace MessageCenterUI.ViewModel
{
    class CommonVM
    {
        #region 公有事件
        /// <summary>
        /// Raised with SHOW or CLOSE when IPCHelper reports the window shown or closed, and with
        /// HIDE only from SetUIReply, so hiding never arrives over IPC here.
        /// </summary>
        public event WndStatusChangeEventHandler WndStatusChangeEvent;
        public event ModeSettingEventHandler OnRecvModeSettingEvent;
        public event OnRecvChartDataEventHandler OnRecvChartDataEvent;
        public event OnRecvPhoneStatusEventHandler OnRecvPhoneStatusEvent;
        public event OnRecvPadStatusEventHandler OnRecvPadStatusEvent;
        public event OnRecvAudioPlayDeviceEventHandler OnRecvAudioPlayDeviceEvent;
        public event OnRecvRecordStatusEventHandler OnRecvRecordStatusEvent;
        public event OnRecvPhoneAuthorizeResultEventHandler OnRecvPhoneAuthorizeResultEvent;
        public event OnRecvAutoRecordDocsResultEventHandler OnRecvAutoRecordDocsResultEvent;
        public event OnRecvAutoRecordClipboardsResultEventHandler OnRecvAutoRecordClipboardsResultEvent;
        public event OnRecvDocSyncResultEventHandler OnRecvDocSyncResultEvent;
        public event OnRecvUILayoutStatusEventHandler OnRecvUILayoutStatusEvent;
        /// <summary>
        /// Raised only on a change from Connected to any other status, before PhoneStatus is
        /// overwritten, so its subscribers still read the old Connected value.
        /// </summary>
        public event OnRecvPhoneDisconnectedEventHandler OnRecvPhoneDisconnectedEvent;
        public event OnRecvPerformanceStatusEventHandler OnRecvPerformanceStatusEvent;
        public event OnRecvDeviceNameChangeHandler OnRecvDeviceNameChange;
        public event OnRecvPhoneClickEnableEventHandler OnRecvPhoneClickEnableEvent;
        public event OnRecvDFSSearchEnableChangedEventHandler DFSSearchEnableChangedEvent;
        #endregion
        #region 成员变量
        /// <summary>
        /// Last sync status passed to OnRecvDocSyncResultEvent subscribers; the handlers force it
        /// to NONE whenever the phone or document authorization rules below are not met.
        /// </summary>
        private ConstDefine.DOC_SYNC_STATUS docSyncStatus = default(ConstDefine.DOC_SYNC_STATUS);
        public ConstDefine.DOC_SYNC_STATUS DocSyncStatus
        {
            get { return docSyncStatus; }
            set { docSyncStatus = value; }
        }
        /// <summary>
        /// Cached document authorization, read by the sync result handler to decide whether a
        /// reported sync status is kept; it starts at the enum default until the first
        /// authorization message.
        /// </summary>
        private ConstDefine.PHONE_AUTHORIZE_STATUS docAuthorize = default(ConstDefine.PHONE_AUTHORIZE_STATUS);
        public ConstDefine.PHONE_AUTHORIZE_STATUS DocAuthorize
        {
            get { return docAuthorize; }
            set { docAuthorize = value; }
        }
        private ConstDefine.PHONE_AUTHORIZE_STATUS clipboardAuthorize = default(ConstDefine.PHONE_AUTHORIZE_STATUS);
        public ConstDefine.PHONE_AUTHORIZE_STATUS ClipboardAuthorize
        {
            get { return clipboardAuthorize; }
            set { clipboardAuthorize = value; }
        }
        /// <summary>
        /// Written only by the phone status handler and read by both sync handlers and by the
        /// disconnect check.
        /// </summary>
        private ConstDefine.PHONE_STATUS phoneStatus = default(ConstDefine.PHONE_STATUS);
        public ConstDefine.PHONE_STATUS PhoneStatus
        {
            get { return phoneStatus; }
            set { phoneStatus = value; }
        }
        #endregion
        #region 单例模式
        static CommonVM instance;
        /// <summary>
        /// Creates the instance on first call, and that call is what attaches the IPCHelper
        /// handlers, so messages IPCHelper raises before then are not relayed by this class.
        /// </summary>
        public static CommonVM GetInstance()
        {
            if (instance == null)
            {
                instance = new CommonVM();
                // ipc消息监听器里 也定义了许多事件及监听器
            }
            return instance;
        }
        /// <summary>
        /// 【构造方法】
        /// </summary>
        private CommonVM()
        {
            //=============广播通知=================
            IPCHelper.GetInstance().OnRecvModeSettingEvent += new IPCHelper.OnRecvModeSettingEventHandler(CommonVM_OnRecvModeSettingEvent);
            //=============widget.exe窗口通知=================
            IPCHelper.GetInstance().OnRecvWndShowEvent += new IPCHelper.OnRecvWndShowEventHandler(CommonVM_OnRecvWndShowEvent);
            IPCHelper.GetInstance().OnRecvWndCloseEvent += new IPCHelper.OnRecvWndCloseEventHandler(CommonVM_OnRecvWndCloseEvent);
            //=============通用消息相关=================
            IPCHelper.GetInstance().OnRecvDeviceNameChange += new IPCHelper.OnRecvDeviceNameChangeHandler(CommonVM_OnRecvDeviceNameChange);//接收名称
            IPCHelper.GetInstance().OnRecvChartMessageEvent += new IPCHelper.OnRecvChartMessageEventHandler(CommonVM_OnRecvChartMessageEvent);
            IPCHelper.GetInstance().OnRecvPhoneStatusEvent += new IPCHelper.OnRecvPhoneStatusEventHandler(CommonVM_OnRecvPhoneStatusEvent);
            IPCHelper.GetInstance().OnRecvPadStatusEvent += new IPCHelper.OnRecvPadStatusEventHandler(CommonVM_OnRecvPadStatusEvent);
            IPCHelper.GetInstance().OnRecvAudioPlayDeviceEvent += new IPCHelper.OnRecvAudioPlayDeviceEventHandler(CommonVM_OnRecvAudioPlayDeviceEvent);
            IPCHelper.GetInstance().OnRecvRecordStatusEvent += new IPCHelper.OnRecvRecordStatusEventHandler(CommonVM_OnRecvRecordStatusEvent);
            IPCHelper.GetInstance().OnRecvPhoneAuthorizeResultEvent += new IPCHelper.OnRecvPhoneAuthorizeResultEventHandler(CommonVM_OnRecvPhoneAuthorizeResultEvent);
            IPCHelper.GetInstance().OnRecvAutoRecordDocsResultEvent += new IPCHelper.OnRecvAutoRecordDocsResultEventHandler(CommonVM_OnRecvAutoRecordDocsResultEvent);
            IPCHelper.GetInstance().OnRecvAutoRecordClipboardsResultEvent += new IPCHelper.OnRecvAutoRecordClipboardsResultEventHandler(CommonVM_OnRecvAutoRecordClipboardsResultEvent);
            IPCHelper.GetInstance().OnRecvDocSyncResultEvent += new IPCHelper.OnRecvDocSyncResultEventHandler(CommonVM_OnRecvDocSyncResultEvent);
            // Carries document and clipboard authorization together with a sync result in one
            // message, handled apart from the single authorization results subscribed just above.
            IPCHelper.GetInstance().OnRecvUIAuthorizeSyncEvent += new IPCHelper.OnRecvUIAuthorizeSyncEventHandler(CommonVM_OnRecvUIAuthorizeSyncEvent);
            IPCHelper.GetInstance().OnRecvUILayoutStatusEvent += new IPCHelper.OnRecvUILayoutStatusEventHandler(CommonVM_OnRecvUILayoutStatusEvent);
            IPCHelper.GetInstance().OnRecvPerformanceStatusEvent += new IPCHelper.OnRecvPerformanceStatusEventHandler(CommonVM_OnRecvPerformanceStatusEvent);
            IPCHelper.GetInstance().OnRecvPhoneClickEnableEvent += new IPCHelper.OnRecvPhoneClickEnableEventHandler(CommonVM_OnRecvPhoneClickEnableEvent);
            IPCHelper.GetInstance().OnRecvDFSSearchEnableChangedEvent += new IPCHelper.OnRecvDFSSearchEnableChangedEventHandler(CommonVM_OnRecvDFSSearchEnableChangedEvent);
            
        }
        /// <summary>
        /// Passes the ulong flag through unchanged; with no subscriber the message is dropped.
        /// </summary>
        private void CommonVM_OnRecvDFSSearchEnableChangedEvent(ulong dfssearchEnable)
        {
            DFSSearchEnableChangedEvent?.Invoke(dfssearchEnable);
        }

        private void CommonVM_OnRecvPhoneClickEnableEvent(PhoneClickEnableMessage phone_click_enable_sync)
        {
            if (OnRecvPhoneClickEnableEvent != null)
            {
                OnRecvPhoneClickEnableEvent(phone_click_enable_sync);
            }
        }

        private void CommonVM_OnRecvAutoRecordClipboardsResultEvent(bool result)
        {
            OnRecvAutoRecordClipboardsResultEvent?.Invoke(result);
        }

        private void CommonVM_OnRecvAutoRecordDocsResultEvent(bool result)
        {
            OnRecvAutoRecordDocsResultEvent?.Invoke(result);
        }

        private void CommonVM_OnRecvModeSettingEvent()
        {
            //广播模式切换消息给所有组件,收到此消息后需要重启程序
            if (OnRecvModeSettingEvent != null)
            {
                OnRecvModeSettingEvent();
            }
        }
        #endregion
        #region 收包
        /// <summary>
        /// Requests the UI can send through SetUIReply; each value picks one branch of its switch.
        /// </summary>
        public enum WND_UI_REPLY_EVENT
        {
            WND_UI_REPLY_EVENT_STATUS_CHANGE,
            WND_UI_REPLY_EVENT_WND_HIDE,
            WND_UI_REPLY_EVENT_DOC_AUTHORZIE_REQUIRE,
            WND_UI_REPLY_EVENT_CLIPBOARD_AUTHORIZE_REQUIRE,
            WND_UI_REPLY_EVENT_PERFORMANCE_SET,
        }
        /// <summary>
        /// 【设置反馈事件】
        /// </summary>
        /// <param name="reply_event">反馈事件标识</param>
        public void SetUIReply(WND_UI_REPLY_EVENT reply_event, String para = "")
        {
            LogTools.LOGGER_DEBUG("SetUIReply reply_event:" + reply_event.ToString() + " para:" + para);
            switch (reply_event)
            {
                case WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_STATUS_CHANGE:
                    // Only the exact string "1" sends true; any other value, including the default
                    // empty para, sends false.
                    CommonTools.SendUIStatusChange(para == "1");
                    break;
                case WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_WND_HIDE:
                    // Handled locally: nothing is sent to the other process, only subscribers are
                    // told the window is hidden.
                    if (WndStatusChangeEvent != null)
                    {
                        WndStatusChangeEvent(WND_STATUS.WND_STATUS_HIDE);
                    }
                    break;
                case WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_DOC_AUTHORZIE_REQUIRE:
                    // Both authorization requests ignore para and always send an empty string.
                    CommonTools.SendSyncRequire(ConstDefine.PHONE_REPLY_EVENT.PHONE_REPLY_EVENT_DOC_AUTHORIZE, "");
                    break;
                case WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_CLIPBOARD_AUTHORIZE_REQUIRE:
                    CommonTools.SendSyncRequire(ConstDefine.PHONE_REPLY_EVENT.PHONE_REPLY_EVENT_CLIPBOARD_AUTHORIZE, "");
                    break;
                case WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_PERFORMANCE_SET:
                    // para is forwarded unchanged as the performance setting.
                    CommonTools.SendToolsReply(ConstDefine.TOOLS_REPLY_EVENT.TOOLS_REPLY_EVENT_PERFORMANCE_SET, para);
                    break;
                default: break;
            }
        }
        #endregion
        public delegate void OnRecvAutoRecordClipboardsResultEventHandler(bool isOpen);
        public delegate void OnRecvAutoRecordDocsResultEventHandler(bool isOpen);
        public delegate void OnRecvPhoneClickEnableEventHandler(PhoneClickEnableMessage phone_click_enable_sync);
        public delegate void OnRecvPerformanceStatusEventHandler(PerformanceStatusMessage performance_status);
        public delegate void OnRecvUILayoutStatusEventHandler(UILayoutStatus ui_status);
        public delegate void ModeSettingEventHandler();
        public delegate void WndStatusChangeEventHandler(WND_STATUS wnd_status);
        /// <summary>
        /// widget.exe窗口状态
        /// </summary>
        public enum WND_STATUS
        {
            WND_STATUS_SHOW,
            WND_STATUS_HIDE,
            WND_STATUS_CLOSE
        }
        /// <summary>
        /// Starts IPCHelper's monitoring; getting this instance first ensures the relay handlers
        /// are already attached when messages begin.
        /// </summary>
        public void StartIPCMonitor()
        {
            IPCHelper.GetInstance().StartMonitor();
        }
        public void SendUILayoutSync(UILayoutStatus status)
        {
            // Starts from a default IPC struct and copies the IsChoose and IsNew flags of the
            // three menus one by one; any field not copied here keeps its default value.
            ConstDefine.UILayoutStatus_IPC ui_layout_status = default(ConstDefine.UILayoutStatus_IPC);
            ui_layout_status.MenuMessage.IsChoose = status.MenuMessage.IsChoose;
            ui_layout_status.MenuMessage.IsNew = status.MenuMessage.IsNew;
            ui_layout_status.MenuDoc.IsChoose = status.MenuDoc.IsChoose;
            ui_layout_status.MenuDoc.IsNew = status.MenuDoc.IsNew;
            ui_layout_status.MenuClipboard.IsChoose = status.MenuClipboard.IsChoose;
            ui_layout_status.MenuClipboard.IsNew = status.MenuClipboard.IsNew;
            Common.CommonTools.SendUILayoutSync(ui_layout_status);
        }

        /// <summary>
        /// Forwards the layout status unchanged to OnRecvUILayoutStatusEvent subscribers.
        /// </summary>
        private void CommonVM_OnRecvUILayoutStatusEvent(MessageCenterUI.Model.UILayoutStatus status)
        {
            if (OnRecvUILayoutStatusEvent != null)
            {
                OnRecvUILayoutStatusEvent(status);
            }
        }
        private void CommonVM_OnRecvPerformanceStatusEvent(PerformanceStatusMessage performance_status)
        {
            // 监听传过来的 PerformanceStatus 数据 用于初次打开 发送端性能模块时接收数据
            OnRecvPerformanceStatusEvent?.Invoke(performance_status);
        }
        /// <summary>
        /// ui_sync is true when the result comes from the bundled authorization sync and false when
        /// it comes from a single authorization result.
        /// </summary>
        public delegate void OnRecvPhoneAuthorizeResultEventHandler(PhoneAuthorizeResult result, bool ui_sync);
        /// <summary>
        /// Order matters: both authorizations are cached first, then the sync status is decided,
        /// then both authorization events are raised, and the sync result is stored and forwarded
        /// last. Here any phone status other than Connected forces the sync status to NONE, and so
        /// does a document authorization that is neither SUCCESS nor SUCCESS_COMPLETE. Example:
        /// Connected with document SUCCESS keeps the reported status and asks DocVM to start
        /// syncing; Disconnected with SUCCESS forwards NONE and requests nothing.
        /// </summary>
        private void CommonVM_OnRecvUIAuthorizeSyncEvent(PhoneAuthorizeResult doc_authorize, PhoneAuthorizeResult clipboard_authorize, DocSyncResult result)
        {
            DocAuthorize = doc_authorize.SyncStatus;
            ClipboardAuthorize = clipboard_authorize.SyncStatus;
            LogTools.LOGGER_DEBUG("DocAuthorize is:" + DocAuthorize.ToString() + ", ClipboardAuthorize is:" + ClipboardAuthorize + ", result.Status is:" + result.Status.ToString());
            if (PhoneStatus != ConstDefine.PHONE_STATUS.Connected || (doc_authorize.SyncStatus != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS && doc_authorize.SyncStatus != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE))
            {
                result.Status = ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE;
            }
            else
            {
                // Makes DocVM raise SyncLoadingEvent and send a DOC_SYNC reply, so the UI shows
                // loading as soon as sync can proceed.
                DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC, "");
            }
            if (OnRecvPhoneAuthorizeResultEvent != null)
            {
                // Document first, then clipboard, both flagged as coming from this bundled sync;
                // subscribers tell them apart by the result's SyncType.
                OnRecvPhoneAuthorizeResultEvent(doc_authorize, true);
                OnRecvPhoneAuthorizeResultEvent(clipboard_authorize, true);
            }
            DocSyncStatus = result.Status;
            if (OnRecvDocSyncResultEvent != null)
            {
                OnRecvDocSyncResultEvent(result);
            }
        }
        public delegate void OnRecvDocSyncResultEventHandler(DocSyncResult result);
        /// <summary>
        /// Unlike the bundled handler, only an explicit Disconnected forces NONE here, so another
        /// non-Connected phone status keeps the reported status when document authorization
        /// succeeded.
        /// </summary>
        private void CommonVM_OnRecvDocSyncResultEvent(DocSyncResult result)
        {
            LogTools.LOGGER_DEBUG("result is:" + result.Status.ToString());
            if (PhoneStatus == ConstDefine.PHONE_STATUS.Disconnected || (DocAuthorize != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS && DocAuthorize != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE))
            {
                result.Status = ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE;
            }
            DocSyncStatus = result.Status;
            if (OnRecvDocSyncResultEvent != null)
            {
                OnRecvDocSyncResultEvent(result);
            }
        }
        /// <summary>
        /// Updates only the cache matching SyncType; a result of any other type changes no cache
        /// but is still forwarded. A successful document result starts a sync through DocVM without
        /// checking the phone status.
        /// </summary>
        private void CommonVM_OnRecvPhoneAuthorizeResultEvent(PhoneAuthorizeResult result)
        {
            LogTools.LOGGER_DEBUG("result.SyncType is:" + result.SyncType.ToString() + ", result.SyncStatus:" + result.SyncStatus.ToString());
            if (result.SyncType == ConstDefine.PHONE_AUTHORIZE_TYPE.PHONE_AUTHORIZE_TYPE_DOCUMENT)
            {
                DocAuthorize = result.SyncStatus; 
            }
            if (result.SyncType == ConstDefine.PHONE_AUTHORIZE_TYPE.PHONE_AUTHORIZE_TYPE_CLIPBOARD)
            {
                ClipboardAuthorize = result.SyncStatus;
            }
            if (result.SyncType == ConstDefine.PHONE_AUTHORIZE_TYPE.PHONE_AUTHORIZE_TYPE_DOCUMENT
                && (result.SyncStatus == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS || result.SyncStatus == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE))
            {
                DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC, "");
            }
            if (OnRecvPhoneAuthorizeResultEvent != null)
            {
                OnRecvPhoneAuthorizeResultEvent(result, false);
            }
        }

        public delegate void OnRecvRecordStatusEventHandler(RecordStatusMessage record_status);
        private void CommonVM_OnRecvRecordStatusEvent(RecordStatusMessage record_status)
        {
            if (OnRecvRecordStatusEvent != null)
            {
                OnRecvRecordStatusEvent(record_status);
            }
        }
        public delegate void OnRecvDeviceNameChangeHandler(DeviceNameMessage device);
        private void CommonVM_OnRecvDeviceNameChange(DeviceNameMessage device)
        {
            if (OnRecvDeviceNameChange != null)
            {
                OnRecvDeviceNameChange(device);
            }
        }

        public delegate void OnRecvPhoneStatusEventHandler(PhoneStatusMessage phone_status);
        public delegate void OnRecvPhoneDisconnectedEventHandler();
        /// <summary>
        /// Compares the cached status with the new one before storing it. Example: Connected then
        /// Disconnected raises the disconnect event and then the status event; Disconnected then
        /// Disconnected raises only the status event.
        /// </summary>
        private void CommonVM_OnRecvPhoneStatusEvent(PhoneStatusMessage phone_status)
        {
            if (PhoneStatus == ConstDefine.PHONE_STATUS.Connected && phone_status.Status != ConstDefine.PHONE_STATUS.Connected)
            {
                if (OnRecvPhoneDisconnectedEvent != null)
                {
                    OnRecvPhoneDisconnectedEvent();
                }
            }
            // Stored before OnRecvPhoneStatusEvent is raised, so its subscribers read the new
            // PhoneStatus.
            PhoneStatus = phone_status.Status;
            if (OnRecvPhoneStatusEvent != null)
            {
                OnRecvPhoneStatusEvent(phone_status);
            }
        }

        public delegate void OnRecvPadStatusEventHandler(PadStatusMessage padStatus);
        private void CommonVM_OnRecvPadStatusEvent(PadStatusMessage padStatus)
        {
            if (OnRecvPadStatusEvent != null)
            {
                OnRecvPadStatusEvent(padStatus);
            }
        }

        public delegate void OnRecvAudioPlayDeviceEventHandler(AudioPlayDeviceMessage AudioPlayDevice);
        private void CommonVM_OnRecvAudioPlayDeviceEvent(AudioPlayDeviceMessage AudioPlayDevice)
        {
            if (OnRecvAudioPlayDeviceEvent != null)
            {
                OnRecvAudioPlayDeviceEvent(AudioPlayDevice);
            }
        }

        /// <summary>
        /// 【处理接收到的 chart信息】
        /// </summary>
        /// <param name="message_chart">从chart.exe过来的进程间通讯数据包</param>
        public delegate void OnRecvChartDataEventHandler(ChartMessage message_chart);
        public delegate void OnRecvDFSSearchEnableChangedEventHandler(ulong dfssearchEnable);
        /// <summary>
        /// Forwards chart messages unchanged; with no subscriber they are dropped.
        /// </summary>
        private void CommonVM_OnRecvChartMessageEvent(ChartMessage message_chart)
        {
            OnRecvChartDataEvent?.Invoke(message_chart);
        }

        /// <summary>
        /// Maps the IPC window close notice onto WndStatusChangeEvent with CLOSE.
        /// </summary>
        private void CommonVM_OnRecvWndCloseEvent()
        {
            if (WndStatusChangeEvent != null)
            {
                WndStatusChangeEvent(WND_STATUS.WND_STATUS_CLOSE);
            }
        }

        /// <summary>
        /// Maps the IPC window show notice onto WndStatusChangeEvent with SHOW.
        /// </summary>
        private void CommonVM_OnRecvWndShowEvent()
        {
            WndStatusChangeEvent?.Invoke(WND_STATUS.WND_STATUS_SHOW);
        }
    }
}
