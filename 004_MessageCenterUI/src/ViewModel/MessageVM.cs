using System;
using MessageCenterUI.Model;
using MessageCenterUI.Common;
namespace MessageCenterUI.ViewModel
{
    /// <summary>
    /// Singleton for the Messages page: re-raises the card, power, new-function and button IPC
    /// events (on the IPC thread) and sends the cards' replies. The service decides removals.
    /// </summary>
    class MessageVM
    {
        public event IPCHelper.OnRecvTipsEventHandler RefreshTipsEvent;
        public event IPCHelper.OnRecvTipsRemoveEventHandler RemoveTipsEvent;
        public event IPCHelper.OnRecvClearEventHandler ClearTipsEvent;
        public event IPCHelper.OnRecvPowerEventHandler PowerEvent;
        public event IPCHelper.OnRecvNewFuncShowEventHandler NewFuncShowEvent;
        public event IPCHelper.OnRecvClearEventHandler NewFuncHideEvent;
        public event IPCHelper.OnRecvButtonStatusEventHandler ButtonStatusEvent;

        static readonly MessageVM instance = new MessageVM();
        public static MessageVM GetInstance()
        {
            return instance;
        }
        private MessageVM()
        {
            IPCHelper ipc = IPCHelper.GetInstance();
            ipc.OnRecvTipsEvent += message => RefreshTipsEvent?.Invoke(message);
            ipc.OnRecvTipsRemoveEvent += guid => RemoveTipsEvent?.Invoke(guid);
            ipc.OnRecvTipsClearEvent += () => ClearTipsEvent?.Invoke();
            ipc.OnRecvPowerEvent += message => PowerEvent?.Invoke(message);
            ipc.OnRecvNewFuncShowEvent += message => NewFuncShowEvent?.Invoke(message);
            ipc.OnRecvNewFuncHideEvent += () => NewFuncHideEvent?.Invoke();
            ipc.OnRecvButtonStatusEvent += (guid, name, enabled) => ButtonStatusEvent?.Invoke(guid, name, enabled);
        }

        /// <summary>
        /// Sends a card's reply; safe from any thread (the countdown timer calls it from a worker).
        /// </summary>
        public void SetUIReply(string guid, ConstDefine.REPLY_EVENT reply_event, String para)
        {
            LogTools.LOGGER_DEBUG("SetUIReply guid:" + guid + " reply_event:" + reply_event.ToString() + " para:" + para);
            CommonTools.SendUIReply(guid, reply_event, para);
        }

        public void SetNewFuncReply(ConstDefine.NEW_FUNC_REPLY_EVENT reply_event, String key)
        {
            LogTools.LOGGER_DEBUG("SetNewFuncReply reply_event:" + reply_event.ToString() + " key:" + key);
            CommonTools.SendNewFuncReply(reply_event, key);
        }
    }
}
