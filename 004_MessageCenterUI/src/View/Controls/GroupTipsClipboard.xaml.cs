/*
 * Shows a scrollable list of clipboard entries, newest first, along with a dismissible prompt, a
 * clear button and an authorization notice. AddClipboardItem and RemoveClipboardItem keep ui_items
 * and stackpanelContent in step, and each ends with SetClearBtnStatus so that the clear button and
 * the empty-list placeholder follow the item count. The prompt's visibility comes from the static
 * MainWindow.isShowRecClipboardRequired flag. It is re-read on load and on every visibility
 * change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using MessageCenterUI.ViewModel;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// GroupTipsClipboard.xaml 的交互逻辑
    /// </summary>
    public partial class GroupTipsClipboard : UserControl
    {
        /// <summary>
        /// Maps each entry's Date string to its control. The key count decides whether the clear
        /// button or the no-records placeholder is shown.
        /// </summary>
        private Dictionary<string, TipsClipboard> ui_items = new Dictionary<string, TipsClipboard>();

        private const int BTN_CLEAR_BK_LIMIT_HEIGHT = 16;
        //弹出窗体对应控件按钮间隔
        private const int POPUP_BTN_DESCRIPTION = 32;

        public GroupTipsClipboard()
        {
            InitializeComponent();
        }

        #region Ui事件
        private void GroupTipsClipboard_Loaded(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_DEBUG("GroupTipsClipboard_Loaded Start.");
            InitTipsPromptPanel();
            // This is set only after the prompt panel has been set up for the first time.
            MainWindow.isRecClipboardHasOpened = true;
        }

        public void InitTipsPromptPanel()
        {
            if (MainWindow.isShowRecClipboardRequired)
            {
                txtTipsPrompt.Text = GetTipsPromptText();
                stackpanelTips.Visibility = Visibility.Visible;
            }
            else
            {
                stackpanelTips.Visibility = Visibility.Collapsed;
            }
        }

        private string GetTipsPromptText()
        {
            string resTip = UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_RECENT_CLIPBOARDS_TIPS").ToString();
            return string.Format(resTip, UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_SETTING_CENTER").ToString());
        }

        private void TxtTipsConfirm_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            stackpanelTips.Visibility = Visibility.Collapsed;
            // The static flag is cleared so that later IsVisibleChanged calls to
            // InitTipsPromptPanel keep the prompt collapsed. The stored value of 0 records the
            // dismissal through UICommonTools.
            MainWindow.isShowRecClipboardRequired = false;
            UICommonTools.SetRecClipboardRequireRegValue(0);
        }

        public void ClearClipboardItems()
        {
            // Both the children and the dictionary are cleared together, so a later
            // AddClipboardItem with a key seen before is accepted again.
            stackpanelContent.Children.Clear();
            ui_items.Clear();
            SetClearBtnStatus();
        }

        public bool AddClipboardItem(ClipboardMessage item)
        {
            // A Date that is already present is rejected and returns false, so an entry is never
            // shown twice.
            if (ui_items.ContainsKey(item.Date))
            {
                return false;
            }

            CultureInfo cul = new CultureInfo("en-US");
            TipsClipboard tips = new TipsClipboard();
            // Date must be exactly 17 digits (year 4, month 2, day 2, hour 2, minute 2, second 2,
            // milliseconds 3). If it is not, ParseExact throws before anything is inserted or
            // recorded.
            DateTime date = DateTime.ParseExact(item.Date, "yyyyMMddHHmmssfff", cul);
            int sortIndex = SortItemByTime(stackpanelContent, DateTimeTools.GetTimestampWithMil(date));
            tips.InsertIntoParent(stackpanelContent, item, false, sortIndex);
            ui_items.Add(item.Date, tips);

            SetClearBtnStatus();
            return true;
        }

        public bool RemoveClipboardItem(string key, bool animation = true)
        {
            if (!ui_items.ContainsKey(key))
            {
                return false;
            }

            // The entry is dropped from the dictionary straight away, whether or not its removal
            // is animated, so SetClearBtnStatus reflects the new count at once.
            ui_items[key].RemoveTips(animation);
            ui_items.Remove(key);

            SetClearBtnStatus();
            return true;
        }

        public void SetAuthorizeStatus(ConstDefine.PHONE_AUTHORIZE_STATUS status)
        {
            // A status is forwarded to syncNotify only while the paired device is not authorized.
            // Once it is authorized, calls have no effect.
            if (!UICommonTools.DevicePairedIsAuthorized())
            {
                syncNotify.AuthorizeStatus = status;
            }
        }

        private void SetClearBtnStatus()
        {
            gridClear.Visibility = ui_items.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            gridNoClipboardRecords.Visibility = ui_items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Returns the position of the first child whose timestamp is not later than the new one,
        /// which keeps the panel in descending order. Example: children at 300, 200 and 100 with a
        /// new value of 250 give index 1, so the new item goes between 300 and 200. Every child
        /// must be a TipsClipboard.
        /// </summary>
        private int SortItemByTime(Panel parent, long timestamp)
        {
            int index = 0;
            for (int i = 0; i < parent.Children.Count; i++)
            {
                TipsClipboard tips = parent.Children[i] as TipsClipboard;
                if (timestamp >= tips.GetClipboardTimestamp())
                {
                    break;
                }
                index++;
            }

            return index;
        }

        private void btnClear_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This only sends a clear request to the view model. The list itself is emptied only
            // when ClearClipboardItems runs.
            ClipboardVM.GetInstance().SetUIReply(ConstDefine.CLIPBOARD_REPLY_EVENT.CLIPBOARD_REPLY_EVENT_CLEAR,"");
            //数据上报点 清空剪切板
            CommonTools.DataReport(ConstDefine.CLEAR_CLIPBOARD, "");

        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from bouncing when touch scrolling
            // reaches the end of the list.
            e.Handled = true;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Once the list has scrolled more than one unit, the top colors get alpha 0xcc. At the
            // top they drop to alpha 0 with the same RGB values, so the overlay appears only over
            // scrolled content.
            if (e.VerticalOffset > 1)
            {
                colorTop1.Color = Color.FromArgb(0xcc, 0xff, 0xff, 0xff);
                colorTop2.Color = Color.FromArgb(0xcc, 0xe3, 0xec, 0xff);
            }
            else
            {
                colorTop1.Color = Color.FromArgb(0x00, 0xff, 0xff, 0xff);
                colorTop2.Color = Color.FromArgb(0x00, 0xe3, 0xec, 0xff);
            }
        }
        #endregion
        #region Ui实例消息处理函数
        private void syncNotify_AuthorizeRequireEvent(object sender)
        {
            CommonVM.GetInstance().SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_CLIPBOARD_AUTHORIZE_REQUIRE, "");
        }

        private void syncNotify_AuthorizeStatusChangedEvent(object sender, ConstDefine.PHONE_AUTHORIZE_STATUS status)
        {
            // After authorization has failed completely while the phone is still connected, the
            // status is set back to start. This only takes effect if the device is still
            // unauthorized.
            if ((status == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL_COMPLETE) &&
                (CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected))
            {
                SetAuthorizeStatus(ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START);
            }
        }

        private void btnClear_MouseEnter(object sender, MouseEventArgs e)
        {
            imageClear.Source = new BitmapImage(new Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_msg_empty_hover.png"));
            popupClearDes.PlacementTarget = btnClear;
            popupClearDes.Placement = PlacementMode.Center;
            // The description popup is centred on the clear button and then moved down by
            // POPUP_BTN_DESCRIPTION units.
            popupClearDes.VerticalOffset = POPUP_BTN_DESCRIPTION;
            popupClearDes.IsOpen = true;
        }

        private void btnClear_MouseLeave(object sender, MouseEventArgs e)
        {
            imageClear.Source = new BitmapImage(new Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_msg_empty_normal.png"));
            popupClearDes.IsOpen = false;
        }

        private void GroupTipsClipboard_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitTipsPromptPanel();
        }
        #endregion
    }

}
