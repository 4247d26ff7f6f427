/*
 * Shows recent documents grouped under today, yesterday and last-week headings, with refresh,
 * clear, retry and authorization controls. The view model pushes documents in through AddDocItems,
 * RemoveDocItem, MoveDocItem and ClearDocItems, and sync outcomes through SetDocSyncResult,
 * SetDocSyncLoading and SetAuthorizeStatus. User actions go back out as SetUIReply calls on DocVM
 * or CommonVM. Headings are DocMessage rows flagged IsTitle that sit in the same bound collection
 * as the documents, kept in descending timestamp order. SetContentStatus adds or removes headings
 * after each change so that only non-empty groups have one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Windows.Input;
using MessageCenterUI.Common;
using MessageCenterUI.ViewModel;
using System.Collections.ObjectModel;
using MessageCenterUI.Model;


namespace MessageCenterUI.View.Controls
{

    public partial class GroupTipsDoc : UserControl
    {
        /// <summary>
        /// Heading rows kept for the life of the control. SetContentStatus finds them with
        /// Contains, so InitTitleItems resets these same three instances rather than replacing
        /// them. Their DocTimestamp values act as the group boundaries within the sorted list.
        /// </summary>
        DocMessage title_today = new DocMessage();
        DocMessage title_yesterday = new DocMessage();
        DocMessage title_week = new DocMessage();

        /// <summary>
        /// Bound to lstContent. It holds documents and headings together in descending DocTimestamp
        /// order; AddDocItems keeps that order and SetContentStatus relies on it when placing
        /// headings.
        /// </summary>
        ObservableCollection<DocMessage> binding_items = new ObservableCollection<DocMessage>();
        Dictionary<int, TipsDoc> ui_items = new Dictionary<int, TipsDoc>();
        private const int BTN_REFRESH_BK_LIMIT_HEIGHT = 16;
        private const int POPUP_BTN_DESCRIPTION = 32;

        private Boolean isSyncBtnClick = false;

        public GroupTipsDoc()
        {
            InitializeComponent();

            InitTitleItems();

            lstContent.ItemsSource = binding_items;

            // When the system clock changes, the handler asks for a full refresh so the grouping
            // by day is recomputed.
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);
        }

        void InitTitleItems()
        {
            title_today.IsTitle = true;
            // Int64.MaxValue keeps this heading above every document, because AddDocItems inserts
            // only before an item with a strictly smaller timestamp.
            title_today.DocTimestamp = Int64.MaxValue;
            title_today.Title = Application.Current.FindResource("IDS_MESSAGE_TIPS_TODAY").ToString();

            title_yesterday.IsTitle = true;
            // Documents with a timestamp above this value count as today. A document with exactly
            // this timestamp sorts after this heading and counts as yesterday.
            title_yesterday.DocTimestamp = DateTimeTools.GetNowZeroTimestampWithSec();
            title_yesterday.Title = Application.Current.FindResource("IDS_MESSAGE_TIPS_YESTERDAY").ToString();

            title_week.IsTitle = true;
            // One day (TOTAL_SECOND_PER_DAY) below the yesterday boundary. Documents at or below
            // it go under this heading, with no lower limit.
            title_week.DocTimestamp = DateTimeTools.GetNowZeroTimestampWithSec() - DateTimeTools.TOTAL_SECOND_PER_DAY;
            title_week.Title = Application.Current.FindResource("IDS_MESSAGE_TIPS_LAST_WEEK").ToString();
        }

        private void GroupTipsDoc_Loaded(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_DEBUG("GroupTipsDoc_Loaded Start.");
           
            this.InitTipsPromptPanel();

            MainWindow.isRecDocHasOpened = true;
        }

        /// <summary>
        /// Called on load and on every visibility change, so once TxtTipsConfirm clears
        /// MainWindow.isShowRecDocRequired, the prompt stays hidden each later time the control is
        /// shown.
        /// </summary>
        public void InitTipsPromptPanel()
        {
            if (MainWindow.isShowRecDocRequired)
            {
                this.txtTipsPrompt.Text = GetTipsPromptText();      
                this.stackpanelTips.Visibility = Visibility.Visible;
            }
            else
            {
                this.stackpanelTips.Visibility = Visibility.Collapsed;
            }
        }


        private string GetTipsPromptText()
        {
            string strTipsPrompt = UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_RECENT_DOCS_TIPS").ToString();
            // The recent-docs resource is used as a format string, and its placeholder is filled
            // with the setting-center resource text.
            return string.Format(strTipsPrompt, UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_SETTING_CENTER").ToString());
        }

        private void TxtTipsConfirm_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            this.stackpanelTips.Visibility = Visibility.Collapsed;

            MainWindow.isShowRecDocRequired = false;
            UICommonTools.SetRecDocRequireRegValue(0);
        }

        public void ClearDocItems()
        {
            binding_items.Clear();
            // The day boundaries are taken anew, so a refresh after midnight or a clock change
            // groups the documents under the right headings.
            InitTitleItems();
            // A refresh to an empty list adds nothing, so the clear button and the empty-list
            // notice are set here.
            SetClearBtnStatus();
        }

        public void AddDocItems(DocMessage doc)
        {
            // Finds the first item, document or heading, that is older than doc and inserts doc
            // before it; equal timestamps place the new doc after the existing ones. Example: with
            // [today(Max), doc 500, yesterday(400), doc 300], adding doc 450 finds the yesterday
            // heading at index 2 and inserts there. If nothing is older, doc goes at the end.
            DocMessage firstOlder = binding_items.FirstOrDefault(u => u.DocTimestamp < doc.DocTimestamp );
            if (firstOlder != null)
            {
                int nIndex = binding_items.IndexOf(firstOlder);
                binding_items.Insert(nIndex, doc);
            }
            else
            {
                binding_items.Add(doc);
            }

            // Runs before SetClearBtnStatus so the count that method checks already includes any
            // heading added here.
            SetContentStatus();

            SetClearBtnStatus();
        }

        public bool RemoveDocItem(int index)
        {
            // Headings are excluded, so no index can remove one. If no document matches, the list
            // is unchanged and true is still returned.
            DocMessage found = binding_items.FirstOrDefault(s => s.Index == index && s.IsTitle == false);
            if (found != null)
            {
                binding_items.Remove(found);
            }

            // Drops the heading of a group this removal left empty. Running it first lets the
            // count seen by SetClearBtnStatus reach zero when the last document goes.
            SetContentStatus();

            // While a refresh started from the button is in progress, the clear button and
            // empty-list notice are left as they are. Any sync result resets the flag.
            if (this.isSyncBtnClick == false)
            {
                SetClearBtnStatus();
            }

            return true;
        }

        /// <summary>
        /// Re-sorts a document already in the list by removing it and adding it back through
        /// AddDocItems, which also fixes the headings. A document not found in the list is not
        /// added.
        /// </summary>
        public bool MoveDocItem(DocMessage doc)
        {
            DocMessage found = binding_items.FirstOrDefault(s => s == doc);
            if (found != null)
            {
                binding_items.Remove(found);
                AddDocItems(doc);
            }

            this.SetClearBtnStatus();

            return true;
        }

        public void SetAuthorizeStatus(ConstDefine.PHONE_AUTHORIZE_STATUS status)
        {
            if (UICommonTools.DevicePairedIsAuthorized() == false)
            {
                // The notification control gets the status only while the paired device is not yet
                // authorized.
                syncNotify.AuthorizeStatus = status;
            }

            // Any status other than the two success values also resets the sync display through
            // the NONE case.
            if (status != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS &&
                status != ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE)
            {
                SetDocSyncResult(ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE);
            }
        }

        private void DocSyncRetryDocSyncCancelEvent(object sender)
        {
            SetDocSyncResult(ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL_CANCEL);
        }

        public void SetDocSyncResult(ConstDefine.DOC_SYNC_STATUS status)
        {
            // Each result starts from a hidden, disabled, dimmed refresh button and a hidden retry
            // control. Each case then shows only what it needs, mostly only while the phone is
            // connected. A status with no case leaves both hidden.
            SetBtnRefreshStatus(false, 0.4, Visibility.Collapsed);
            docSyncRetry.Visibility = Visibility.Collapsed;
            // Any result ends the refresh the button started.
            this.isSyncBtnClick = false;

            switch (status)
            {
                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE:
                    this.SetClearBtnStatus();
                    docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE;
                    break;

                // Unlike RESTART, this case leaves the clear button and empty-list notice as they
                // are.
                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_SUCCESS:
                    {
                        if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                        {
                            SetBtnRefreshStatus(true, 1, Visibility.Visible);
                        }
                        LogTools.LOGGER_DEBUG("count" + binding_items.Count);
                        docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_SUCCESS;
                    }
                    break;

                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL:
                    {
                        if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                        {
                            docSyncRetry.Visibility = Visibility.Visible;
                            SetBtnRefreshStatus(false, 0.4, Visibility.Visible);
                        }
                        this.SetClearBtnStatus();
                        docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL;
                    }
                    break;

                // The retry control stays collapsed and returns to its idle status, while the
                // refresh button is shown but disabled.
                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL_CANCEL:
                    {
                        if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                        {
                            SetBtnRefreshStatus(false, 0.4, Visibility.Visible);
                        }

                        docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE;
                    }
                    break;

                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_UNSUPPORT:
                    if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                    {
                        docSyncRetry.Visibility = Visibility.Visible;
                        SetBtnRefreshStatus(false, 0.4, Visibility.Visible);
                    }

                    docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_UNSUPPORT;
                    break;

                case ConstDefine.DOC_SYNC_STATUS.DOC_SYNC_STATUS_RESTART:
                  {
                        if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                        {
                            SetBtnRefreshStatus(true, 1, Visibility.Visible);
                        }
                        this.SetClearBtnStatus();

                        docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_SUCCESS;
                    }
                    break;
            }
        }

        /// <summary>
        /// Changes only the retry control's status; its visibility is left to SetDocSyncResult.
        /// </summary>
        public void SetDocSyncLoading()
        {
            docSyncRetry.Status = SimpleControls.DocSync.DOC_SYNC_STATUS.DOC_SYNC_STATUS_LOADING;
        }

        /// <summary>
        /// Works out from the documents alone which day groups are non-empty, then removes headings
        /// of empty groups and inserts missing ones. Each heading goes before the first, and so
        /// newest, document of its group, which is where the group starts in the descending list.
        /// Example: with boundaries 1000 and 900, a list [doc 1200, doc 950, doc 100] becomes
        /// [today, 1200, yesterday, 950, week, 100].
        /// </summary>
        private void SetContentStatus()
        {
            bool bTitleTodayShow = false;
            bool bTitleYesterdayShow = false;
            bool bTitleWeekShow = false;

            // Membership is read before any change, so each heading is either removed or inserted
            // at most once per call. Insert positions are looked up with IndexOf at the moment of
            // insertion, so earlier insertions cannot shift them.
            Boolean bTitleTodayContained = binding_items.Contains(title_today);
            Boolean bTitleYesterdayContained = binding_items.Contains(title_yesterday);
            Boolean bTitleWeekContained = binding_items.Contains(title_week);

            bTitleTodayShow = binding_items.FirstOrDefault(u => u.IsTitle == false && u.DocTimestamp > title_yesterday.DocTimestamp) != null;

            DocMessage firstYesterdayDoc = binding_items.FirstOrDefault(u => u.IsTitle == false && u.DocTimestamp <= title_yesterday.DocTimestamp && u.DocTimestamp > title_week.DocTimestamp );
            bTitleYesterdayShow = firstYesterdayDoc != null;

            DocMessage firstWeekDoc = binding_items.FirstOrDefault(u => u.IsTitle == false && u.DocTimestamp <= title_week.DocTimestamp);
            bTitleWeekShow = firstWeekDoc != null;

            if (bTitleTodayContained && !bTitleTodayShow)
            {
                binding_items.Remove(title_today);
            }
            else if (!bTitleTodayContained && bTitleTodayShow )
            {
                binding_items.Insert(0, title_today);
            }

            if( bTitleYesterdayContained && !bTitleYesterdayShow )
            {
                binding_items.Remove(title_yesterday);
            }
            else if( !bTitleYesterdayContained && bTitleYesterdayShow )
            {
                int nPos = binding_items.IndexOf(firstYesterdayDoc);
                binding_items.Insert(nPos, title_yesterday);
            }

            if ( bTitleWeekContained && !bTitleWeekShow )
            {
                binding_items.Remove(title_week);
            }
            else if( !bTitleWeekContained && bTitleWeekShow )
            {
                int nPos = binding_items.IndexOf(firstWeekDoc);
                binding_items.Insert(nPos, title_week);
            }
        }

        private void SetBtnRefreshStatus(bool isEnabled, double opacity, Visibility isVisible)
        {
            this.gridRefresh.IsEnabled = isEnabled;
            this.gridRefresh.Opacity = opacity;
            this.gridRefresh.Visibility = isVisible;
        }

        /// <summary>
        /// Returns the index at which an item with this timestamp would go in a panel ordered
        /// newest first: the first child whose timestamp is less than or equal to it, or the child
        /// count if there is none. Children [900, 700, 500] with 700 give 1. Each child is cast to
        /// TipsDoc, so a child of any other type throws InvalidCastException.
        /// </summary>
        int SortItemByTime(Panel parent, long timestamp)
        {
            int position = 0;
            for (int i = 0; i < parent.Children.Count; ++i)
            {
                TipsDoc child = (TipsDoc)parent.Children[i];
                if (timestamp >= child.GetDocTimestamp())
                {
                    break;
                }

                ++position;
            }

            return position;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from moving the window when touch scrolling
            // reaches the end of the content.
            e.Handled = true;
        }

        private void syncNotify_AuthorizeRequireEvent(object sender)
        {
            CommonVM.GetInstance().SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_DOC_AUTHORZIE_REQUIRE, "");
        }

        private void syncNotify_AuthorizeStatusChangedEvent(object sender, ConstDefine.PHONE_AUTHORIZE_STATUS status)
        {
            // After authorization fails completely on a connected phone, the status goes back to
            // START. Because START is not a success value, SetAuthorizeStatus also resets the sync
            // display.
            if (status == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL_COMPLETE)
            {
                if (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                {
                    this.SetAuthorizeStatus(ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START);
                }
            }
        }

        private void DocSyncRetryDocSyncRetryEvent(object sender)
        {
            DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC, "");
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            // Cached time-zone data is dropped first so that local-time conversions during the
            // refresh use the new settings.
            TimeZoneInfo.ClearCachedData();
            DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_REFRESH, "");
        }

        private void DocSyncRetryDocSyncRefreshEvent(object sender)
        {
            DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC, "");
        }

        private void ClearDocs(Panel panel)
        {
            // Two passes: the first gathers the DocMessage context of each TipsDoc child, skipping
            // other children and those without one. The second sends one IGNORE reply per gathered
            // document, passing its Index as a string.
            List<DocMessage> deleteDocs = new List<DocMessage>();
            foreach (var child in panel.Children)
            {
                TipsDoc tips = child as TipsDoc;
                if (tips != null)
                {
                    var doc = tips.DataContext as DocMessage;
                    if (doc != null)
                    {
                        deleteDocs.Add(doc);
                    }
                }
            }

            foreach (var doc in deleteDocs)
                DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_IGNORE, doc.Index.ToString());
        }

        private void GroupTipsDoc_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.InitTipsPromptPanel();
        }

        private void BtnRefreshMouseEnter(object sender, MouseEventArgs e)
        {
            // Centers the description popup on the button and shifts it down by
            // POPUP_BTN_DESCRIPTION.
            this.popupRefreshDes.PlacementTarget = this.btnRefresh;
            this.popupRefreshDes.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            this.popupRefreshDes.VerticalOffset = POPUP_BTN_DESCRIPTION;
            this.popupRefreshDes.IsOpen = true;
        }

        private void BtnRefreshMouseLeave(object sender, MouseEventArgs e)
        {
           // Restores the normal image even when the button was released outside this element.
           const string strBtnRefreshNormal = @"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_refresh_normal.png";
           imageRefresh.Source = new BitmapImage(new Uri(strBtnRefreshNormal));
           this.popupRefreshDes.IsOpen = false;
        }

        private void BtnRefreshMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks that the refresh was user-initiated until a sync result arrives. The hover
            // image stays until the button is released or the mouse leaves.
            this.isSyncBtnClick = true;
            const string strBtnRefreshHover = @"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_refresh_hover.png";
            imageRefresh.Source = new BitmapImage(new Uri(strBtnRefreshHover));
            this.popupRefreshDes.IsOpen = false;
            // The request goes out after the flag is set, so a result delivered during this call
            // still finds the flag and clears it.
            DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOC_SYNC, "");
        }

        private void BtnRefreshMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            const string strBtnRefreshNormal = @"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_refresh_normal.png";
            imageRefresh.Source = new BitmapImage(new Uri(strBtnRefreshNormal));
        }

        private void btnClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The view model is told first, and the shown list is cleared straight away.
            // ClearDocItems also resets the headings and shows the empty-list notice.
            DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_CLEAR, "");
            this.ClearDocItems();
        }

        private void SetClearBtnStatus()
        {
            // The count includes heading rows. It still reaches zero with no documents left
            // because callers either run SetContentStatus first or have just cleared the list.
            this.gridClear.Visibility = binding_items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            this.gridNoDocRecords.Visibility = binding_items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void btnClear_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover image and description popup, placed the same way as the refresh popup.
            this.imageClear.Source = new BitmapImage(new Uri(@"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_msg_empty_hover.png"));

            this.popupClearDes.PlacementTarget = this.btnClear;
            this.popupClearDes.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            this.popupClearDes.VerticalOffset = POPUP_BTN_DESCRIPTION;
            this.popupClearDes.IsOpen = true;
        }

        private void btnClear_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal image and closes the popup opened on mouse enter.
            this.imageClear.Source = new BitmapImage(new Uri(@"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_msg_empty_normal.png"));
            this.popupClearDes.IsOpen = false;
        }
    }
}
