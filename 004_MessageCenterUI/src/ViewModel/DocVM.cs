/*
 * Holds the document list shown by the UI in a dictionary keyed by each DocMessage's Index and
 * raises an event for each change so views can follow it. The private constructor, run once
 * through GetInstance, attaches handlers to IPCHelper's refresh, add, remove and progress events,
 * and these feed the private Clear, Remove, Add, Update and Refresh methods. Each of them changes
 * the dictionary under locker, and all raise their event after leaving the lock except Update,
 * which raises MoveDocEvent while still holding it. SetUIReply applies UI actions locally first
 * and then forwards the reply through CommonTools.SendDocReply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessageCenterUI.Model;
using MessageCenterUI.Common;
using System.IO;
namespace MessageCenterUI.ViewModel
{
    class DocVM
    {
        public event AddDocEventHandler AddDocEvent;
        public event RemoveDocEventHandler RemoveDocEvent;
        public event ClearDocEventHandler ClearDocEvent;
        public event MoveDocEventHandler MoveDocEvent;
        public event SyncLoadingEventHandler SyncLoadingEvent;
        public event RefreshDocEventHandler RefreshDocEvent;
        #region 单例模式
        static DocVM instance;
        public static DocVM GetInstance()
        {
            if (instance == null)
            {
                instance = new DocVM();
                // ipc消息监听器里 也定义了许多事件及监听器
            }
            return instance;
        }
        private DocVM()
        {
            IPCHelper.GetInstance().OnRecvRefreshDocEvent += new IPCHelper.OnRecvRefreshDocEventHandler(DocVM_OnRecvRefreshDocEvent);//主动发起刷新
            IPCHelper.GetInstance().OnRecvAddDocEvent += new IPCHelper.OnRecvAddDocEventHandler(DocVM_OnRecvAddDocEvent);
            IPCHelper.GetInstance().OnRecvRemoveDocEvent += new IPCHelper.OnRecvRemoveDocEventHandler(DocVM_OnRecvRemoveDocEvent);
            IPCHelper.GetInstance().OnRecvUpdateDocProgressEvent += new IPCHelper.OnRecvUpdateDocProgressEventHandler(DocVM_OnRecvUpdateDocProgressEvent);
        }
        #endregion

        #region 收包

        /// <summary>
        /// 【设置反馈事件】 收到文档模块相关事件的logic层反馈事件 dispose掉
        /// </summary>
        public void SetUIReply(ConstDefine.DOC_REPLY_EVENT reply_event, String para = "")
        {
            LogTools.LOGGER_DEBUG("SetUIReply reply_event:" + reply_event.ToString() + " para:" + para);
            // Local handling runs before the reply is sent, so views are updated before the other
            // process hears of the action.
            switch (reply_event)
            {
                case ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_CLEAR:
                    Clear();
                    break;
                case ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_REMOVE:
                case ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_IGNORE:
                    int index = 0;
                    // Only a numeric para removes anything: "3" closes tips for entry 3 and
                    // removes it, while "abc" changes nothing locally but is still forwarded
                    // below.
                    if (int.TryParse(para, out index))
                    {
                        lock (locker)
                        {
                            if (messages.ContainsKey(index))
                            {
                                // Read the Guid before Remove below drops the entry, under the
                                // lock that the IPC thread's changes take.
                                CommonTools.SendUICloseTips(messages[index].Guid);
                            }
                        }
                        // Runs after the lock above is released and takes the lock itself; it
                        // raises RemoveDocEvent even when the index was not stored.
                        Remove(index);
                    }
                    break;
                case ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC:
                    // CommonVM calls this branch when document authorization succeeds; it only
                    // raises SyncLoadingEvent and leaves the list unchanged.
                    if (SyncLoadingEvent != null)
                    {
                        SyncLoadingEvent();
                    }
                    break;
                case ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DISCONNECT:
                    break;
            }
            // Sent for every reply value, including DISCONNECT and values with no case above.
            CommonTools.SendDocReply(reply_event, para);
        }
        #endregion

        #region 数据管理

        /// <summary>
        /// Empties the whole list and then tells views through ClearDocEvent.
        /// </summary>
        private void Clear()
        {
            lock (locker)
            {
                messages.Clear();
            }
            if (ClearDocEvent != null)
            {
                ClearDocEvent();
            }
        }
        /// <summary>
        /// Returns true only when the index was stored, but raises RemoveDocEvent either way so
        /// views drop the entry even if this list never had it.
        /// </summary>
        private bool Remove(int index)
        {
            bool ret = false;
            lock (locker)
            {
                if (messages.ContainsKey(index))
                {
                    messages.Remove(index);
                    ret = true;
                }
                else
                {
                    LogTools.LOGGER_DEBUG("index:" + index.ToString() + " is not exist");
                }
            }
            if (RemoveDocEvent != null)
            {
                RemoveDocEvent(index);
            }
            return ret;
        }
        /// <summary>
        /// The icon is set before locking. On a duplicate index the first entry stays and false is
        /// returned, yet AddDocEvent still carries the new doc, so views can differ from the
        /// dictionary.
        /// </summary>
        private bool Add(DocMessage doc)
        {
            bool ret = false;
            SetFileIcon(doc);
            lock (locker)
            {
                if (!messages.ContainsKey(doc.Index))
                {
                    messages.Add(doc.Index, doc);
                    ret = true;
                }
                else
                {
                    LogTools.LOGGER_DEBUG("doc.index:" + doc.Index.ToString() + " is already exist");
                }
            }
            if (AddDocEvent != null)
            {
                AddDocEvent(doc);
            }
            return ret;
        }
        /// <summary>
        /// Only changes an existing entry: progress is always overwritten, image and file paths
        /// only when non-empty. A moved timestamp raises MoveDocEvent with the stored entry; a
        /// progress-only change raises no event here. Example: stored timestamp 100 and incoming 0
        /// leaves it at 100; incoming 200 stores 200 and raises the move.
        /// </summary>
        private bool Update(DocMessage doc)
        {
            bool ret = false;
            lock (locker)
            {
                if (messages.ContainsKey(doc.Index))
                {
                    messages[doc.Index].Progress = doc.Progress;
                    if (!String.IsNullOrEmpty(doc.ImagePath))
                    {
                        messages[doc.Index].ImagePath = doc.ImagePath;
                    }
                    if (!String.IsNullOrEmpty(doc.FilePath))
                    {
                        messages[doc.Index].FilePath = doc.FilePath;
                        // Recomputes the icon from the new path on the stored entry, not on the
                        // incoming message.
                        SetFileIcon(messages[doc.Index]);
                    }
                    if (doc.DocTimestamp != 0 && messages[doc.Index].DocTimestamp != doc.DocTimestamp)
                    {
                        messages[doc.Index].DocTimestamp = doc.DocTimestamp;
                        if(MoveDocEvent!=null)
                        {
                            MoveDocEvent(messages[doc.Index]);
                        }
                    }
                    ret = true;
                }
                else
                {
                    LogTools.LOGGER_DEBUG("doc.Index:" + doc.Index.ToString() + " is not exist");
                }
            }
            return ret;
        }
        /// <summary>
        /// Replaces the whole list; on duplicate indexes the first item wins. Returns true if at
        /// least one item was stored, so an empty list clears everything and returns false.
        /// RefreshDocEvent gets the full input list, duplicates included.
        /// </summary>
        private bool Refresh(List<DocMessage> doc_items)
        {
            bool ret = false;
            doc_items.ForEach(SetFileIcon);
            lock (locker)
            {
                messages.Clear();
                for(int i=0;i<doc_items.Count;i++)
                {
                    if (!messages.ContainsKey(doc_items[i].Index))
                    {
                        messages.Add(doc_items[i].Index, doc_items[i]);
                        ret = true;
                    }
                    else
                    {
                        LogTools.LOGGER_DEBUG("doc.index:" + doc_items[i].Index.ToString() + " is already exist");
                    }
                }
            }
            if (RefreshDocEvent != null)
            {
                RefreshDocEvent(doc_items);
            }
            return ret;
        }

        /// <summary>
        /// The icon is set only when the file already exists on disk, so a path reported before
        /// the file is written keeps the old icon.
        /// </summary>
        private static void SetFileIcon(DocMessage doc)
        {
            if (File.Exists(doc.FilePath))
            {
                doc.FileIcon = UICommonTools.GetIconImageByFileName(doc.FilePath);
            }
        }

        public delegate void AddDocEventHandler(DocMessage doc);
        public delegate void RemoveDocEventHandler(int index);
        public delegate void ClearDocEventHandler();
        public delegate void MoveDocEventHandler(DocMessage doc);
        public delegate void SyncLoadingEventHandler();
        public delegate void RefreshDocEventHandler(List<DocMessage> doc_items);

        /// <summary>
        /// Every read and write of this dictionary shown here happens under locker, since IPC
        /// handlers and SetUIReply can both reach it.
        /// </summary>
        private Dictionary<int, DocMessage> messages = new Dictionary<int, DocMessage>();
        private object locker = new object();

        #endregion

        #region 事件处理
        /// <summary>
        /// Progress messages go straight to Update, which ignores indexes not already stored.
        /// </summary>
        private void DocVM_OnRecvUpdateDocProgressEvent(DocMessage message)
        {
            Update(message);
        }
        private void DocVM_OnRecvRemoveDocEvent(int index)
        {
            Remove(index);
        }
        private void DocVM_OnRecvAddDocEvent(DocMessage message)
        {
            Add(message);
        }
        private void DocVM_OnRecvRefreshDocEvent(List<DocMessage> doc_items)
        {
            Refresh(doc_items);
        }
        #endregion
    }
}
