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
                IsCheckboxListEnabled, IsChecked, CloseDelay(ms), AutoClose, ProgressValue(0..100), ProgressDescription}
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
