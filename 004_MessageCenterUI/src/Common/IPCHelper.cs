/*
 Wire protocol between MessageCenterUI (client) and the background service (server).
 - Pipe: local named pipe "MessageCenterUI.Ipc"; the service is the server (one instance,
   byte mode, duplex), the UI connects as client and keeps the one connection both ways.
 - Each message is one line of UTF-8 JSON (no BOM) ended by "\n":
     {"msg":"<Name>","data":<data>}
   <data> is written with DataContractJsonSerializer: an object with the public members named
   below (enums as their int values from ConstDefine.cs), an array, or {} when there is none.
   Timestamp = ms since 1970-01-01 UTC; DocTimestamp = seconds; ClipboardMessage.Date =
   "yyyyMMddHHmmssfff". Unknown names and bad lines are logged and skipped.
 Data classes (Model/*.cs unless marked Ipc):
   Value        (Ipc.IpcValue<T>)  {Value}
   Reply        (Ipc.IpcReply)     {Guid, Event, Para}   Event = int of the ConstDefine *_REPLY_EVENT
   Report       (Ipc.IpcReport)    {Code, Value}
   ButtonStatus (Ipc.IpcButtonStatus) {Guid, ButtonName, Enabled}
   AuthSync     (Ipc.IpcAuthorizeSync) {Doc:PhoneAuthorizeResult, Clipboard:PhoneAuthorizeResult, DocSync:DocSyncResult}
   TipsBase     {Guid, GuidDes, Type, ShowMode, Level, Timestamp, Title}
   PopupMessage TipsBase + {ContentTitle, Content, HyperlinkContent, TotalText, CheckboxText,
                FirstBtnText, SecondBtnText, ThirdBtnText, FoldStatus, ItemsTxt:[{Title, Description, Selected}],
                IsCheckboxListEnabled, IsChecked, CloseDelay(ms), AutoClose, ProgressValue(0..100), ProgressDescription,
                PicturePath, FirstBtnDroplist, SecondBtnDroplist, ThirdBtnDroplist:[option texts]}
   DocMessage   TipsBase + {Index, Progress(0..100), ImagePath, FilePath, DocTimestamp, IsTitle}
   ClipboardMessage TipsBase + {Date, Body}
   PowerMessage TipsBase + {Items:[{IconPath, Name, Type, Remark, SelectStatus}]}
   ChartMessage {ChartType, ValueCur, ValueMin, ValueMax}     MessageNewFunc {Key, VideoPath}
   PerformanceStatusMessage / PhoneStatusMessage / DocSyncResult {Status}
   PhoneAuthorizeResult {SyncType, SyncStatus}   UILayoutStatus {MenuMessage, MenuDoc, MenuClipboard: {IsChoose, IsNew}}
   PadStatusMessage {Status:int}  AudioPlayDeviceMessage {Device:int}  RecordStatusMessage {Status:bool}
   DeviceNameMessage {DeviceId, Name}  PhoneClickEnableMessage {Enable}
 Service -> UI (msg: data):
   ModeSetting: {}   WndShow: {}   WndClose: {}   DeviceNameChange: DeviceNameMessage
   Chart: ChartMessage   PhoneStatus: PhoneStatusMessage   PadStatus: PadStatusMessage
   AudioPlayDevice: AudioPlayDeviceMessage   RecordStatus: RecordStatusMessage
   PhoneAuthorizeResult: PhoneAuthorizeResult   AutoRecordDocsResult: Value<bool>
   AutoRecordClipboardsResult: Value<bool>   DocSyncResult: DocSyncResult   UIAuthorizeSync: AuthSync
   UILayoutStatus: UILayoutStatus   PerformanceStatus: PerformanceStatusMessage
   PhoneClickEnable: PhoneClickEnableMessage   DFSSearchEnableChanged: Value<ulong>
   RefreshDoc: [DocMessage]   AddDoc: DocMessage   RemoveDoc: Value<int>   UpdateDocProgress: DocMessage
   Tips: PopupMessage (create/update any card kind)   TipsRemove: Value<string guid>   TipsClear: {}
   Power: PowerMessage   NewFuncShow: MessageNewFunc   NewFuncHide: {}   ButtonStatus: ButtonStatus
   ClipboardRefresh: [ClipboardMessage]   ClipboardAdd: ClipboardMessage
   ClipboardRemove: Value<string date>   ClipboardClear: {}
 UI -> service (msg: data):
   UIStatusChange: Value<bool shown>   SyncRequire: Reply(PHONE_REPLY_EVENT, "")
   ToolsReply: Reply(TOOLS_REPLY_EVENT, "0|1|2")   UILayoutSync: UILayoutStatus
   DocReply: Reply(DOC_REPLY_EVENT, index|"")   UICloseTips: Value<string guid>
   ModeChange: Value<int MODE_TYPE>   AudioDevice: Value<int, -2 = query>   DataReport: Report
   UIReply: Reply(guid, REPLY_EVENT, para)   NewFuncReply: Reply(NEW_FUNC_REPLY_EVENT, key)
   ClipboardReply: Reply(CLIPBOARD_REPLY_EVENT, date|"")
*/
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using MessageCenterUI.Ipc;
using MessageCenterUI.Model;

namespace MessageCenterUI.Common
{
    /// <summary>
    /// Client end of the service pipe: StartMonitor connects and reads on its own thread, raising
    /// each event on that thread; Send writes a reply line back on the same pipe.
    /// </summary>
    public class IPCHelper
    {
        /// <summary>
        /// Must match the name under which the service creates the pipe.
        /// </summary>
        public const string PIPE_NAME = "MessageCenterUI.Ipc";

        public delegate void OnRecvModeSettingEventHandler();
        public delegate void OnRecvWndShowEventHandler();
        public delegate void OnRecvWndCloseEventHandler();
        public delegate void OnRecvDeviceNameChangeHandler(DeviceNameMessage device);
        public delegate void OnRecvChartMessageEventHandler(ChartMessage message_chart);
        public delegate void OnRecvPhoneStatusEventHandler(PhoneStatusMessage phone_status);
        public delegate void OnRecvPadStatusEventHandler(PadStatusMessage pad_status);
        public delegate void OnRecvAudioPlayDeviceEventHandler(AudioPlayDeviceMessage device);
        public delegate void OnRecvRecordStatusEventHandler(RecordStatusMessage record_status);
        public delegate void OnRecvPhoneAuthorizeResultEventHandler(PhoneAuthorizeResult result);
        public delegate void OnRecvAutoRecordDocsResultEventHandler(bool isOpen);
        public delegate void OnRecvAutoRecordClipboardsResultEventHandler(bool isOpen);
        public delegate void OnRecvDocSyncResultEventHandler(DocSyncResult result);
        public delegate void OnRecvUIAuthorizeSyncEventHandler(PhoneAuthorizeResult doc_authorize, PhoneAuthorizeResult clipboard_authorize, DocSyncResult result);
        public delegate void OnRecvUILayoutStatusEventHandler(UILayoutStatus status);
        public delegate void OnRecvPerformanceStatusEventHandler(PerformanceStatusMessage performance_status);
        public delegate void OnRecvPhoneClickEnableEventHandler(PhoneClickEnableMessage message);
        public delegate void OnRecvDFSSearchEnableChangedEventHandler(ulong enable);
        public delegate void OnRecvRefreshDocEventHandler(List<DocMessage> doc_items);
        public delegate void OnRecvAddDocEventHandler(DocMessage doc);
        public delegate void OnRecvRemoveDocEventHandler(int index);
        public delegate void OnRecvUpdateDocProgressEventHandler(DocMessage doc);
        public delegate void OnRecvClearEventHandler();
        public delegate void OnRecvTipsEventHandler(TipsBase message);
        public delegate void OnRecvTipsRemoveEventHandler(string guid);
        public delegate void OnRecvPowerEventHandler(PowerMessage message);
        public delegate void OnRecvNewFuncShowEventHandler(MessageNewFunc message);
        public delegate void OnRecvButtonStatusEventHandler(string guid, string buttonName, bool enabled);
        public delegate void OnRecvClipboardRefreshEventHandler(List<ClipboardMessage> items);
        public delegate void OnRecvClipboardAddEventHandler(ClipboardMessage item);
        public delegate void OnRecvClipboardRemoveEventHandler(string date);

        public event OnRecvModeSettingEventHandler OnRecvModeSettingEvent;
        public event OnRecvWndShowEventHandler OnRecvWndShowEvent;
        public event OnRecvWndCloseEventHandler OnRecvWndCloseEvent;
        public event OnRecvDeviceNameChangeHandler OnRecvDeviceNameChange;
        public event OnRecvChartMessageEventHandler OnRecvChartMessageEvent;
        public event OnRecvPhoneStatusEventHandler OnRecvPhoneStatusEvent;
        public event OnRecvPadStatusEventHandler OnRecvPadStatusEvent;
        public event OnRecvAudioPlayDeviceEventHandler OnRecvAudioPlayDeviceEvent;
        public event OnRecvRecordStatusEventHandler OnRecvRecordStatusEvent;
        public event OnRecvPhoneAuthorizeResultEventHandler OnRecvPhoneAuthorizeResultEvent;
        public event OnRecvAutoRecordDocsResultEventHandler OnRecvAutoRecordDocsResultEvent;
        public event OnRecvAutoRecordClipboardsResultEventHandler OnRecvAutoRecordClipboardsResultEvent;
        public event OnRecvDocSyncResultEventHandler OnRecvDocSyncResultEvent;
        public event OnRecvUIAuthorizeSyncEventHandler OnRecvUIAuthorizeSyncEvent;
        public event OnRecvUILayoutStatusEventHandler OnRecvUILayoutStatusEvent;
        public event OnRecvPerformanceStatusEventHandler OnRecvPerformanceStatusEvent;
        public event OnRecvPhoneClickEnableEventHandler OnRecvPhoneClickEnableEvent;
        public event OnRecvDFSSearchEnableChangedEventHandler OnRecvDFSSearchEnableChangedEvent;
        public event OnRecvRefreshDocEventHandler OnRecvRefreshDocEvent;
        public event OnRecvAddDocEventHandler OnRecvAddDocEvent;
        public event OnRecvRemoveDocEventHandler OnRecvRemoveDocEvent;
        public event OnRecvUpdateDocProgressEventHandler OnRecvUpdateDocProgressEvent;
        public event OnRecvTipsEventHandler OnRecvTipsEvent;
        public event OnRecvTipsRemoveEventHandler OnRecvTipsRemoveEvent;
        public event OnRecvClearEventHandler OnRecvTipsClearEvent;
        public event OnRecvPowerEventHandler OnRecvPowerEvent;
        public event OnRecvNewFuncShowEventHandler OnRecvNewFuncShowEvent;
        public event OnRecvClearEventHandler OnRecvNewFuncHideEvent;
        public event OnRecvButtonStatusEventHandler OnRecvButtonStatusEvent;
        public event OnRecvClipboardRefreshEventHandler OnRecvClipboardRefreshEvent;
        public event OnRecvClipboardAddEventHandler OnRecvClipboardAddEvent;
        public event OnRecvClipboardRemoveEventHandler OnRecvClipboardRemoveEvent;
        public event OnRecvClearEventHandler OnRecvClipboardClearEvent;

        /// <summary>
        /// One instance per process, so every subscriber shares the same events and the same
        /// connection.
        /// </summary>
        static readonly IPCHelper instance = new IPCHelper();
        public static IPCHelper GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Null until connected and again once the reader stops. Send treats null as "not
        /// connected".
        /// </summary>
        private NamedPipeClientStream pipe;
        private readonly object writeLocker = new object();
        private Thread reader;

        public void StartMonitor()
        {
            // A second call does nothing. reader is never reset, so a stopped monitor is not
            // restarted by calling again.
            if (reader != null)
            {
                return;
            }
            // A background thread, so a pending Connect or read does not keep the process alive.
            reader = new Thread(Monitor) { IsBackground = true, Name = "IPCHelper" };
            reader.Start();
        }

        private void Monitor()
        {
            try
            {
                // Asynchronous so the blocking read does not hold up writes on the same handle.
                var client = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.InOut, PipeOptions.Asynchronous);
                // With no timeout this blocks until the service has created the pipe, which is why
                // it runs on its own thread.
                client.Connect();
                // Published only after the connect, so Send drops anything sent before the link
                // exists.
                pipe = client;
                LogTools.LOGGER_INFO("connected to " + PIPE_NAME);
                // Disposing the reader also disposes the pipe stream. ReadLine ends a line at
                // "\n", "\r\n" or "\r".
                using (var lines = new StreamReader(client, new UTF8Encoding(false)))
                {
                    string line;
                    // ReadLine returns null once the service closes its end.
                    while ((line = lines.ReadLine()) != null)
                    {
                        Dispatch(line);
                    }
                }
                LogTools.LOGGER_WARN("service closed the pipe");
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR("IPC monitor stopped: " + e.Message);
            }
            // Reached on every exit, so Send drops messages from then on.
            pipe = null;
        }

        /// <summary>
        /// Decodes one line and raises its event; a bad line or a failing handler is logged and
        /// skipped so the reader keeps going.
        /// </summary>
        private void Dispatch(string line)
        {
            try
            {
                XElement root;
                // The JSON becomes an XML tree whose members are child elements of the root. Max
                // quotas stop large lists from being rejected by the default limits.
                using (var json = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(line), XmlDictionaryReaderQuotas.Max))
                {
                    root = XElement.Load(json);
                }
                // A missing "msg" gives null and ends up in the unknown-message branch.
                string msg = (string)root.Element("msg");
                XElement data = root.Element("data");
                // Handlers run on this reader thread, and the next line waits until they return.
                // UI work must be moved to the UI thread by the handler.
                switch (msg)
                {
                    case "ModeSetting": OnRecvModeSettingEvent?.Invoke(); break;
                    case "WndShow": OnRecvWndShowEvent?.Invoke(); break;
                    case "WndClose": OnRecvWndCloseEvent?.Invoke(); break;
                    case "DeviceNameChange": OnRecvDeviceNameChange?.Invoke(Read<DeviceNameMessage>(data)); break;
                    case "Chart": OnRecvChartMessageEvent?.Invoke(Read<ChartMessage>(data)); break;
                    case "PhoneStatus": OnRecvPhoneStatusEvent?.Invoke(Read<PhoneStatusMessage>(data)); break;
                    case "PadStatus": OnRecvPadStatusEvent?.Invoke(Read<PadStatusMessage>(data)); break;
                    case "AudioPlayDevice": OnRecvAudioPlayDeviceEvent?.Invoke(Read<AudioPlayDeviceMessage>(data)); break;
                    case "RecordStatus": OnRecvRecordStatusEvent?.Invoke(Read<RecordStatusMessage>(data)); break;
                    case "PhoneAuthorizeResult": OnRecvPhoneAuthorizeResultEvent?.Invoke(Read<PhoneAuthorizeResult>(data)); break;
                    // A missing "data" member makes Read fail; the catch below logs the line and
                    // goes on.
                    case "AutoRecordDocsResult": OnRecvAutoRecordDocsResultEvent?.Invoke(Read<IpcValue<bool>>(data).Value); break;
                    case "AutoRecordClipboardsResult": OnRecvAutoRecordClipboardsResultEvent?.Invoke(Read<IpcValue<bool>>(data).Value); break;
                    case "DocSyncResult": OnRecvDocSyncResultEvent?.Invoke(Read<DocSyncResult>(data)); break;
                    case "UIAuthorizeSync":
                        var sync = Read<IpcAuthorizeSync>(data);
                        OnRecvUIAuthorizeSyncEvent?.Invoke(sync.Doc, sync.Clipboard, sync.DocSync);
                        break;
                    case "UILayoutStatus": OnRecvUILayoutStatusEvent?.Invoke(Read<UILayoutStatus>(data)); break;
                    case "PerformanceStatus": OnRecvPerformanceStatusEvent?.Invoke(Read<PerformanceStatusMessage>(data)); break;
                    case "PhoneClickEnable": OnRecvPhoneClickEnableEvent?.Invoke(Read<PhoneClickEnableMessage>(data)); break;
                    case "DFSSearchEnableChanged": OnRecvDFSSearchEnableChangedEvent?.Invoke(Read<IpcValue<ulong>>(data).Value); break;
                    case "RefreshDoc": OnRecvRefreshDocEvent?.Invoke(Read<List<DocMessage>>(data)); break;
                    case "AddDoc": OnRecvAddDocEvent?.Invoke(Read<DocMessage>(data)); break;
                    case "RemoveDoc": OnRecvRemoveDocEvent?.Invoke(Read<IpcValue<int>>(data).Value); break;
                    case "UpdateDocProgress": OnRecvUpdateDocProgressEvent?.Invoke(Read<DocMessage>(data)); break;
                    // Every card kind is decoded as PopupMessage, the widest shape, and raised as
                    // TipsBase.
                    case "Tips": OnRecvTipsEvent?.Invoke(Read<PopupMessage>(data)); break;
                    case "TipsRemove": OnRecvTipsRemoveEvent?.Invoke(Read<IpcValue<string>>(data).Value); break;
                    case "TipsClear": OnRecvTipsClearEvent?.Invoke(); break;
                    case "Power": OnRecvPowerEvent?.Invoke(Read<PowerMessage>(data)); break;
                    case "NewFuncShow": OnRecvNewFuncShowEvent?.Invoke(Read<MessageNewFunc>(data)); break;
                    case "NewFuncHide": OnRecvNewFuncHideEvent?.Invoke(); break;
                    case "ButtonStatus":
                        var status = Read<IpcButtonStatus>(data);
                        OnRecvButtonStatusEvent?.Invoke(status.Guid, status.ButtonName, status.Enabled);
                        break;
                    case "ClipboardRefresh": OnRecvClipboardRefreshEvent?.Invoke(Read<List<ClipboardMessage>>(data)); break;
                    case "ClipboardAdd": OnRecvClipboardAddEvent?.Invoke(Read<ClipboardMessage>(data)); break;
                    case "ClipboardRemove": OnRecvClipboardRemoveEvent?.Invoke(Read<IpcValue<string>>(data).Value); break;
                    case "ClipboardClear": OnRecvClipboardClearEvent?.Invoke(); break;
                    default: LogTools.LOGGER_WARN("unknown IPC message: " + msg); break;
                }
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR("bad IPC line " + line + ": " + e.Message);
            }
        }

        /// <summary>
        /// The root name "data" is the element name the JSON reader gives that member, so the
        /// serializer reads it as its root.
        /// </summary>
        private static T Read<T>(XElement data)
        {
            using (var xml = data.CreateReader())
            {
                return (T)new DataContractJsonSerializer(typeof(T), "data").ReadObject(xml);
            }
        }

        /// <summary>
        /// Writes one message line to the service; dropped (and logged) while not connected.
        /// </summary>
        public void Send(string msg, object data)
        {
            // Serialising happens outside the lock. Only the write is locked, so lines from
            // different threads never interleave.
            var body = new MemoryStream();
            new DataContractJsonSerializer(data.GetType()).WriteObject(body, data);
            // msg is inserted without escaping, so it must be a plain name with no quotes or
            // backslashes. The serializer escapes line breaks inside strings, so each message
            // stays one line, e.g. {"msg":"UICloseTips","data":{"Value":"g1"}} followed by "\n".
            byte[] line = Encoding.UTF8.GetBytes("{\"msg\":\"" + msg + "\",\"data\":" + Encoding.UTF8.GetString(body.ToArray()) + "}\n");
            lock (writeLocker)
            {
                try
                {
                    if (pipe == null)
                    {
                        LogTools.LOGGER_WARN("not connected, dropped " + msg);
                        return;
                    }
                    // Write errors are only logged. pipe is not cleared here; it is cleared when
                    // the reader thread stops.
                    pipe.Write(line, 0, line.Length);
                    pipe.Flush();
                }
                catch (Exception e)
                {
                    LogTools.LOGGER_ERROR("send " + msg + " failed: " + e.Message);
                }
            }
        }
    }
}
