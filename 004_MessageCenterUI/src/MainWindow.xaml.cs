/*
 * Builds the panel, ties every view model event to a page method through OnUI, and starts the IPC
 * monitor only after all handlers are attached. Page methods therefore run on the UI thread in the
 * order the events were queued, never on the thread that raised them. Tab state moves both ways:
 * SetLayout applies the layout the service sends, and a tab click rebuilds a UILayoutStatus from
 * the tabs and sends it back. Show and hide requests are answered with a status reply of "1" or
 * "0", and closing always sends "0".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using MessageCenterUI.View.SimpleControls;
using MessageCenterUI.ViewModel;

namespace MessageCenterUI
{
    /// <summary>
    /// The panel: three tabs over the Messages, Documents and Clipboard pages. It owns the view
    /// models, starts the IPC monitor and hands each event (raised on the IPC thread) to its page
    /// on the UI thread.
    /// </summary>
    public partial class MainWindow : Window
    {
        // Page flags read by GroupTipsDoc and GroupTipsClipboard: whether each page has been
        // shown, and whether its first-use prompt is still wanted (registry setting).
        public static bool isRecDocHasOpened = false;
        /// <summary>
        /// Static initialisers run once per process when the class is first used, so these registry
        /// values are read a single time, before any window exists.
        /// </summary>
        public static bool isShowRecDocRequired = UICommonTools.GetRecDocRequireRegValue();
        public static bool isRecClipboardHasOpened = false;
        public static bool isShowRecClipboardRequired = UICommonTools.GetRecClipboardRequireRegValue();

        /// <summary>
        /// Maps each tab control to its page; SelectTab walks this map so one page is visible and
        /// the rest are collapsed.
        /// </summary>
        private readonly Dictionary<MainOption, UIElement> pages;
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the message cards' relative times (for
        /// example "5 minutes ago") keep advancing while no new message arrives.
        /// </summary>
        private readonly DispatcherTimer minuteTimer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };
        private readonly CommonVM commonVM;

        public MainWindow()
        {
            // The pages read their texts from the language dictionary while they are built.
            UICommonTools.SetLanguage(UICommonTools.GetLanguage());
            InitializeComponent();
            pages = new Dictionary<MainOption, UIElement>
            {
                { optionMessage, groupTipsMessage }, { optionDoc, groupTipsDoc }, { optionClipboard, groupTipsClipboard }
            };
            // The Messages tab is selected until the service sends a layout.
            SelectTab(optionMessage);
            minuteTimer.Tick += (s, e) => groupTipsMessage.RefreshTimestampDescription();
            minuteTimer.Start();

            // Every view model subscribes to IPCHelper in its constructor, so all exist before the
            // monitor starts and no early message is lost.
            commonVM = CommonVM.GetInstance();
            // Calling GetInstance is what creates each singleton and its IPC subscriptions; the
            // locals are only used to attach the handlers below.
            DocVM docVM = DocVM.GetInstance();
            MessageVM messageVM = MessageVM.GetInstance();
            ClipboardVM clipboardVM = ClipboardVM.GetInstance();

            commonVM.WndStatusChangeEvent += status => OnUI(() => SetWndStatus(status));
            commonVM.OnRecvModeSettingEvent += () => OnUI(Restart);
            commonVM.OnRecvChartDataEvent += message => OnUI(() => groupTipsMessage.RefreshChartMessage(message));
            commonVM.OnRecvPerformanceStatusEvent += message => OnUI(() => groupTipsMessage.SetPerformanceStatus(message));
            commonVM.OnRecvUILayoutStatusEvent += status => OnUI(() => SetLayout(status));
            // The second argument is not used here; only the result's sync type and status reach
            // the pages.
            commonVM.OnRecvPhoneAuthorizeResultEvent += (result, ui_sync) => OnUI(() => SetAuthorizeResult(result));
            commonVM.OnRecvDocSyncResultEvent += result => OnUI(() => groupTipsDoc.SetDocSyncResult(result.Status));
            // When the phone disconnects, the document page's sync indicator goes back to none.
            commonVM.OnRecvPhoneDisconnectedEvent += () => OnUI(() => groupTipsDoc.SetDocSyncResult(ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE));

            // IsActive is read when the queued action runs on the UI thread, not at the moment the
            // IPC event fired.
            messageVM.RefreshTipsEvent += message => OnUI(() => groupTipsMessage.RefreshBaseTips(message, IsActive));
            messageVM.RemoveTipsEvent += guid => OnUI(() => groupTipsMessage.RemoveBaseTips(guid));
            messageVM.ClearTipsEvent += () => OnUI(groupTipsMessage.ClearBaseTips);
            messageVM.PowerEvent += message => OnUI(() => groupTipsMessage.RefreshPowerTips(message));
            messageVM.NewFuncShowEvent += message => OnUI(() => groupTipsMessage.RefreshNewFunc(message));
            messageVM.NewFuncHideEvent += () => OnUI(groupTipsMessage.RemoveNewFunc);
            messageVM.ButtonStatusEvent += (guid, name, enabled) => OnUI(() => groupTipsMessage.UpdateButtonStatus(guid, name, enabled));

            docVM.AddDocEvent += doc => OnUI(() => groupTipsDoc.AddDocItems(doc));
            docVM.RemoveDocEvent += index => OnUI(() => groupTipsDoc.RemoveDocItem(index));
            docVM.MoveDocEvent += doc => OnUI(() => groupTipsDoc.MoveDocItem(doc));
            docVM.ClearDocEvent += () => OnUI(groupTipsDoc.ClearDocItems);
            docVM.SyncLoadingEvent += () => OnUI(groupTipsDoc.SetDocSyncLoading);
            // A refresh replaces the whole list: the page is cleared first so that no item appears
            // twice. For example, a refresh with 3 documents leaves exactly 3 items, whatever was
            // shown before.
            docVM.RefreshDocEvent += docs => OnUI(() =>
            {
                groupTipsDoc.ClearDocItems();
                docs.ForEach(groupTipsDoc.AddDocItems);
            });

            clipboardVM.AddClipboardEvent += item => OnUI(() => groupTipsClipboard.AddClipboardItem(item));
            clipboardVM.RemoveClipboardEvent += date => OnUI(() => groupTipsClipboard.RemoveClipboardItem(date));
            clipboardVM.ClearClipboardEvent += () => OnUI(groupTipsClipboard.ClearClipboardItems);
            clipboardVM.RefreshClipboardEvent += items => OnUI(() =>
            {
                groupTipsClipboard.ClearClipboardItems();
                items.ForEach(item => groupTipsClipboard.AddClipboardItem(item));
            });

            // This must be the last step, so that no message is lost to a handler that is not yet
            // attached.
            commonVM.StartIPCMonitor();
        }

        /// <summary>
        /// Queued, not waited for: DocVM raises MoveDocEvent while holding its lock.
        /// </summary>
        private void OnUI(Action action)
        {
            // BeginInvoke returns at once; actions queued at the same priority run in the order
            // they were queued.
            Dispatcher.BeginInvoke(action);
        }

        private void SetWndStatus(CommonVM.WND_STATUS status)
        {
            switch (status)
            {
                case CommonVM.WND_STATUS.WND_STATUS_SHOW:
                    Show();
                    Activate();
                    // Tells the service that the window is now shown ("1"); the hide branch
                    // reports "0".
                    commonVM.SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_STATUS_CHANGE, "1");
                    break;
                case CommonVM.WND_STATUS.WND_STATUS_HIDE:
                    Hide();
                    commonVM.SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_STATUS_CHANGE, "0");
                    break;
                case CommonVM.WND_STATUS.WND_STATUS_CLOSE:
                    // Close raises Window_Closing, which sends the "0" reply, so this branch needs
                    // no reply of its own.
                    Close();
                    break;
            }
        }

        /// <summary>
        /// A screen-mode change needs a fresh start of the panel.
        /// </summary>
        private void Restart()
        {
            // Starts a new copy of the same executable and then shuts this one down; the new
            // process builds its view models and IPC monitor from scratch.
            Process.Start(Assembly.GetEntryAssembly().Location);
            Application.Current.Shutdown();
        }

        private void SetAuthorizeResult(PhoneAuthorizeResult result)
        {
            // Authorisation results of any other sync type are ignored.
            if (result.SyncType == ConstDefine.PHONE_AUTHORIZE_TYPE.PHONE_AUTHORIZE_TYPE_DOCUMENT)
            {
                groupTipsDoc.SetAuthorizeStatus(result.SyncStatus);
            }
            else if (result.SyncType == ConstDefine.PHONE_AUTHORIZE_TYPE.PHONE_AUTHORIZE_TYPE_CLIPBOARD)
            {
                groupTipsClipboard.SetAuthorizeStatus(result.SyncStatus);
            }
        }

        private void SelectTab(MainOption option)
        {
            foreach (var page in pages)
            {
                // Only the matching tab is marked selected and made visible; Collapsed pages also
                // take no layout space.
                page.Key.OptSelected = page.Key == option;
                page.Value.Visibility = page.Key == option ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the status's own MenuStatus objects, so writing through the values changes the
        /// status itself, which the click handler relies on.
        /// </summary>
        private Dictionary<MainOption, UILayoutStatus.MenuStatus> Menus(UILayoutStatus status)
        {
            return new Dictionary<MainOption, UILayoutStatus.MenuStatus>
            {
                { optionMessage, status.MenuMessage }, { optionDoc, status.MenuDoc }, { optionClipboard, status.MenuClipboard }
            };
        }

        /// <summary>
        /// The service's layout: the chosen tab, then each tab's new-message dot.
        /// </summary>
        private void SetLayout(UILayoutStatus status)
        {
            foreach (var menu in Menus(status))
            {
                // If no entry is chosen, the current tab stays selected. The new-message dot is
                // still updated for every tab.
                if (menu.Value.IsChoose)
                {
                    SelectTab(menu.Key);
                }
                menu.Key.HasNewMessage = menu.Value.IsNew;
            }
        }

        private void Option_OptSelectedEvent(object sender)
        {
            SelectTab(sender as MainOption);
            // A new status is built; its three MenuStatus entries already exist and are filled
            // through the references that Menus returns.
            var status = new UILayoutStatus();
            foreach (var menu in Menus(status))
            {
                menu.Value.IsChoose = menu.Key.OptSelected;
                menu.Value.IsNew = menu.Key.HasNewMessage;
            }
            // For example, clicking Documents sends MenuDoc.IsChoose true and the other two false,
            // each with IsNew as its tab currently shows it.
            commonVM.SendUILayoutSync(status);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs on every close, including a close that the service requested.
            commonVM.SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_STATUS_CHANGE, "0");
        }
    }
}
