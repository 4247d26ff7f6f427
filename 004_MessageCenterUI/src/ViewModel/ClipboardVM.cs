/*
 * Keeps the UI's clipboard history as a map keyed by Date that mirrors the service. IPC messages
 * add, remove, clear or replace its contents; the UI's own clear and remove requests change it
 * locally before the reply is sent. Each change raises one event that carries only what actually
 * changed, so a duplicate add or an unknown remove raises nothing. Handlers run on whichever
 * thread made the change: the IPC thread, or the caller of SetUIReply.
 */
using System;
using System.Collections.Generic;
using MessageCenterUI.Model;
using MessageCenterUI.Common;
namespace MessageCenterUI.ViewModel
{
    /// <summary>
    /// Singleton holding the clipboard history keyed by Date, fed by IPC add, remove, clear and
    /// refresh messages. Map changes happen under locker; events are raised after it is released.
    /// </summary>
    class ClipboardVM
    {
        public event IPCHelper.OnRecvClipboardAddEventHandler AddClipboardEvent;
        public event IPCHelper.OnRecvClipboardRemoveEventHandler RemoveClipboardEvent;
        public event IPCHelper.OnRecvClearEventHandler ClearClipboardEvent;
        public event IPCHelper.OnRecvClipboardRefreshEventHandler RefreshClipboardEvent;

        /// <summary>
        /// Built on first use of the class. Its constructor subscribes to IPCHelper, so the
        /// instance has to exist before the monitor starts.
        /// </summary>
        static readonly ClipboardVM instance = new ClipboardVM();
        public static ClipboardVM GetInstance()
        {
            return instance;
        }
        private ClipboardVM()
        {
            IPCHelper.GetInstance().OnRecvClipboardRefreshEvent += Refresh;
            IPCHelper.GetInstance().OnRecvClipboardAddEvent += Add;
            IPCHelper.GetInstance().OnRecvClipboardRemoveEvent += Remove;
            IPCHelper.GetInstance().OnRecvClipboardClearEvent += Clear;
        }

        /// <summary>
        /// Date is the only key, so two items with the same Date cannot both be kept.
        /// </summary>
        private Dictionary<string, ClipboardMessage> messages = new Dictionary<string, ClipboardMessage>();
        private object locker = new object();

        /// <summary>
        /// CLEAR and REMOVE (para = Date) act locally first; every reply is then sent to the service.
        /// </summary>
        public void SetUIReply(ConstDefine.CLIPBOARD_REPLY_EVENT reply_event, String para = "")
        {
            LogTools.LOGGER_DEBUG("SetUIReply reply_event:" + reply_event.ToString() + " para:" + para);
            switch (reply_event)
            {
                case ConstDefine.CLIPBOARD_REPLY_EVENT.CLIPBOARD_REPLY_EVENT_CLEAR:
                    Clear();
                    break;
                case ConstDefine.CLIPBOARD_REPLY_EVENT.CLIPBOARD_REPLY_EVENT_REMOVE:
                    Remove(para);
                    break;
            }
            // Sent for every reply event, including events with no local handling and a remove
            // that found nothing.
            CommonTools.SendClipboardReply(reply_event, para);
        }

        private void Clear()
        {
            lock (locker)
            {
                messages.Clear();
            }
            // Raised even when the map was already empty.
            ClearClipboardEvent?.Invoke();
        }

        private void Remove(string date)
        {
            lock (locker)
            {
                // An unknown date raises no event, so the page is never asked to remove a card it
                // does not have.
                if (!messages.Remove(date))
                {
                    LogTools.LOGGER_DEBUG("date:" + date + " is not exist");
                    return;
                }
            }
            RemoveClipboardEvent?.Invoke(date);
        }

        private void Add(ClipboardMessage item)
        {
            lock (locker)
            {
                // The first item with a given Date wins; a later one with the same Date is dropped
                // and does not replace it.
                if (messages.ContainsKey(item.Date))
                {
                    LogTools.LOGGER_DEBUG("date:" + item.Date + " is already exist");
                    return;
                }
                messages.Add(item.Date, item);
            }
            AddClipboardEvent?.Invoke(item);
        }

        private void Refresh(List<ClipboardMessage> items)
        {
            // Example: input dates A, B, A leave the map and this list holding the first A and B,
            // so the event carries two items.
            var fresh = new List<ClipboardMessage>();
            lock (locker)
            {
                messages.Clear();
                foreach (ClipboardMessage item in items)
                {
                    if (!messages.ContainsKey(item.Date))
                    {
                        messages.Add(item.Date, item);
                        fresh.Add(item);
                    }
                }
            }
            RefreshClipboardEvent?.Invoke(fresh);
        }
    }
}
