/*
 * Shows one DocMessage, held as DataContext, as a document tip in the ITipsBase form. Double-click
 * and the download, ignore and open-path buttons each send a DOC_REPLY_EVENT to the DocVM
 * singleton, with the message Index as a string. Ignore and open-path also call
 * CommonTools.DataReport. RemoveTips only starts the CloseAction storyboard; the ignore reply goes
 * out when that storyboard completes. Hovering a button opens a description popup over it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MessageCenterUI.Common;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MessageCenterUI.Model;
using MessageCenterUI.ViewModel;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// TipsDoc.xaml 的交互逻辑
    /// </summary>
    public partial class TipsDoc : UserControl, ITipsBase
    {
        public TipsDoc()
        {
            InitializeComponent();
            ((Storyboard)this.Resources["CloseAction"]).Completed += new EventHandler(CloseAction_Completed);     
        }

        /// <summary>
        /// Runs at the end of every CloseAction run and needs DataContext to be a DocMessage at
        /// that moment.
        /// </summary>
        private void CloseAction_Completed(object sender, EventArgs e)
        {
            MessageCenterUI.ViewModel.DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_IGNORE, (this.DataContext as DocMessage).Index.ToString());
        }

        private const int TIPS_DOC_FIXED_HEIGHT = 124;
        /// <summary>
        /// Vertical offset that moves the description popup down from the centre of the hovered
        /// button.
        /// </summary>
        private const int TIPS_DOC_POPUP_BTN_DESCRIPTION = 30;

        private bool effectAnimationTag = true;
        public bool EffectAnimationTag
        {
            get { return effectAnimationTag; }
            set { this.effectAnimationTag = value; }
        }

        /// <summary>
        /// Every getter and handler reads its DocMessage from DataContext, so replacing it
        /// retargets them all.
        /// </summary>
        public void UpdateContext(object context)
        {
            this.DataContext = context;
        }

        public void InsertIntoParent(System.Windows.Controls.Panel parent_container, object data_context, bool animation, int index = 0)
        {
        }

        public void RemoveTips(bool animation = true)
        {
            // Hit testing is turned off before the fade so no button can send another reply while
            // the tip closes.
            this.IsHitTestVisible = false;
            ((Storyboard)this.Resources["CloseAction"]).Begin();
        }

        /// <summary>
        /// A null DataContext gives TIPS_LEVEL_NONE. Any non-null DataContext is taken to be a
        /// DocMessage.
        /// </summary>
        public ConstDefine.TIPS_LEVEL GetTipsLevel()
        {
            if (this.DataContext == null)
            {
                return ConstDefine.TIPS_LEVEL.TIPS_LEVEL_NONE;
            }
            else
            {
                return (this.DataContext as DocMessage).Level;
            }
        }

        public long GetTipsTimestamp()
        {
            if (this.DataContext == null)
            {
                // -1 stands for no message.
                return -1;
            }
            else
            {
                return (this.DataContext as DocMessage).Timestamp;
            }
        }

        public long GetDocTimestamp()
        {
            if (this.DataContext == null)
            {
                return -1;
            }
            else
            {
                // Returns DocTimestamp, a separate field from the Timestamp used by
                // GetTipsTimestamp.
                return (this.DataContext as DocMessage).DocTimestamp;
            }
        }

        private void ShowTooltips(UIElement element, string tooltips)
        {
            txtBtnDes.Text = tooltips;
            // Layout is updated so the popup is measured with the new text before it is placed and
            // opened.
            this.UpdateLayout();
            popupBtnDes.PlacementTarget = element;
            popupBtnDes.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            popupBtnDes.VerticalOffset = TIPS_DOC_POPUP_BTN_DESCRIPTION;
            popupBtnDes.IsOpen = true;
        }

        private void userControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            MessageCenterUI.ViewModel.DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_OPEN, (this.DataContext as DocMessage).Index.ToString());
            // The progress grid shows only when Progress differs from 100. A message at 40 shows
            // it; one at 100 leaves it as it was.
            if ((this.DataContext as DocMessage).Progress != 100)
            {
                gridProgress.Visibility = Visibility.Visible;
            }
        }

        private void btnDownload_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            MessageCenterUI.ViewModel.DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_DOWNLOAD, (this.DataContext as DocMessage).Index.ToString());
            // Same rule as on double-click.
            if ((this.DataContext as DocMessage).Progress != 100)
            {
                gridProgress.Visibility = Visibility.Visible;
            }
        }

        private void btnIgnore_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            MessageCenterUI.ViewModel.DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_IGNORE, (this.DataContext as DocMessage).Index.ToString());
            // The data report is sent after the ignore reply, with an empty second argument.
            CommonTools.DataReport(ConstDefine.IGNORE_RECENT_DOC, "");
        }

        private void btnOpenPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext == null)
            {
                return;
            }
            MessageCenterUI.ViewModel.DocVM.GetInstance().SetUIReply(ConstDefine.DOC_REPLY_EVENT.DOC_REPLY_EVENT_OPEN_PATH, (this.DataContext as DocMessage).Index.ToString());
            CommonTools.DataReport(ConstDefine.OPEN_PATH_DOC, "");
        }

        private void btnOperation_MouseEnter(object sender, MouseEventArgs e)
        {
            // Names other than the three buttons fall through with no popup.
            switch ((sender as System.Windows.Shapes.Rectangle).Name)
            {
                case "btnIgnore":
                    ShowTooltips(sender as System.Windows.Shapes.Rectangle, MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_DOC_IGNORE").ToString());
                    break;
                case "btnDownload":
                    ShowTooltips(sender as System.Windows.Shapes.Rectangle, MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_DOC_DOWNLOAD").ToString());
                    break;
                case "btnOpenPath":
                    ShowTooltips(sender as System.Windows.Shapes.Rectangle, MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_DOC_OPEN_PATH").ToString());
                    break;
                default:
                    break;
            }
        }

        private void btnOperation_MouseLeave(object sender, MouseEventArgs e)
        {
            // The popup closes as soon as the pointer leaves the button.
            popupBtnDes.IsOpen = false;
        }

        public void UpdateTimestampDescription()
        {
        }
    }
}
