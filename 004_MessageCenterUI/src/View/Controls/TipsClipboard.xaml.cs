/*
 * A clipboard card that grows into a panel, shows a clipboard entry's text and lets the user copy
 * or ignore that entry. InsertIntoParent stores the panel and the ClipboardMessage. It then either
 * places the card at full height or starts OpenAction from height zero up to a height measured
 * from the text. RemoveTips either removes the card at once or plays CloseAction, whose Completed
 * handler removes it from the stored panel. The copy and close buttons report the choice to
 * ClipboardVM, identifying the entry by its Date string, and hovering over either button opens a
 * description popup.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using MessageCenterUI.ViewModel;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MessageCenterUI.View.Controls
{
    public partial class TipsClipboard : UserControl,ITipsBase
    {
        /// <summary>
        /// Set by UpdateContext; it is null until then, or when the context is not a
        /// ClipboardMessage, and every method that reads it checks for null first.
        /// </summary>
        private ClipboardMessage data_context;

        //显示文本最大宽度
        private const int TEXT_CONTENT_WIDTH = 300;
        //标题高度
        private const int TITLE_HEIGHT = 38;
        //底部高度
        private const int BOTTOM_HEIGHT = 14;
        //右下角按钮显示文本的Popup高度
        private const int TIPS_CLIPBOARD_POPUP_BTN_DESCRIPTION = 30;

        //动画标志
        private bool effectAnimationTag = true;

        //父容器
        private Panel parent_container;

        public TipsClipboard()
        {
            InitializeComponent();

            (this.Resources["OpenAction"] as Storyboard).Completed += OpenAction_Completed;
            (this.Resources["CloseAction"] as Storyboard).Completed += CloseAction_Completed;
        }

        /// <summary>
        /// Stopping the storyboard releases the animated Height, which would otherwise keep
        /// overriding the local value; NaN then lets the card size itself to its content.
        /// </summary>
        private void OpenAction_Completed(object sender, EventArgs e)
        {
            (this.Resources["OpenAction"] as Storyboard).Stop();
            //解除固定高度
            this.Height = Double.NaN;
        }

        private void CloseAction_Completed(object sender, EventArgs e)
        {
            // Null only when the card was never inserted.
            if (this.parent_container != null)
            {
                this.parent_container.Children.Remove(this);
            }
        }

        public bool EffectAnimationTag {
            get { return effectAnimationTag; }
            set { effectAnimationTag = value; }
        }

        /// <summary>
        /// Sets the binding context and the typed copy used by the level, timestamp and button
        /// code.
        /// </summary>
        public void UpdateContext(Object context)
        {
            this.DataContext = context;
            data_context = context as ClipboardMessage;
        }

        public void InsertIntoParent(Panel parent_container, Object data_context, bool animation, int index = 0)
        {
            // Clamps index into 0..Count so Insert cannot throw; for example, index 7 with 3
            // children becomes 3, which appends the card.
            if (index < 0)
            {
                index = 0;
            }
            if (index > parent_container.Children.Count)
            {
                index = parent_container.Children.Count;
            }
            // Kept for removal later, by RemoveTips or by CloseAction_Completed.
            this.parent_container = parent_container;

            if (animation)
            {
                //设置控件高度为0，显示动画
                this.Height = 0;
                UpdateContext(data_context);
                parent_container.Children.Insert(index, this);

                //计算剪贴板显示Tips内容的实际大小
                var content_size = UICommonTools.GetNormalStringSize((data_context as ClipboardMessage).Body, txtContent, TEXT_CONTENT_WIDTH);

                //计算Tips的实际大小，写入到动画的动态帧里面
                DoubleAnimationUsingKeyFrames action = ((Storyboard)this.Resources["OpenAction"]).Children[0] as DoubleAnimationUsingKeyFrames;
                // The first key frame's target becomes title plus measured text plus bottom; for
                // example, a 40-pixel-high text gives 38 + 40 + 14 = 92. The body is measured with
                // txtContent at most 300 wide, and data_context must be a ClipboardMessage here.
                EasingDoubleKeyFrame open_action_last = action.KeyFrames[0] as EasingDoubleKeyFrame;
                open_action_last.Value = TITLE_HEIGHT + content_size.Height + BOTTOM_HEIGHT;

                //启动动画
                ((Storyboard)this.Resources["OpenAction"]).Begin();
            }
            else
            {
                //不显示动画，直接设置控件正常的高度
                this.Height = double.NaN;
                UpdateContext(data_context);
                
                parent_container.Children.Insert(index, this);
            }
        }

        public void RemoveTips(bool animation = true)
        {
            // The card stops taking hits first, so it cannot be clicked while it closes.
            this.IsHitTestVisible = false;
            // With animation, removal waits for CloseAction_Completed; without it, the card leaves
            // the panel now.
            if (animation == true)
            {
                //执行动画
                ((Storyboard)this.Resources["CloseAction"]).Begin();
            }
            else
            {
                //父容器不为null
                if (this.parent_container != null)
                {
                    this.parent_container.Children.Remove(this);
                }
            }
        }

        public ConstDefine.TIPS_LEVEL GetTipsLevel()
        {
            // A card with no context sorts as TIPS_LEVEL_NONE.
            if (data_context == null)
            {
                return ConstDefine.TIPS_LEVEL.TIPS_LEVEL_NONE;
            }

            return data_context.Level;
        }

        public long GetTipsTimestamp()
        {
            // -1 marks a card with no context.
            if (data_context == null)
            {
                return -1;
            }

            return data_context.Timestamp;
        }

        public long GetClipboardTimestamp()
        {
            if (data_context == null)
            {
                return -1;
            }

            //转换时间戳的字符串
            CultureInfo provider = new CultureInfo("en-US");
            // Date must be 17 digits running from year to milliseconds; ParseExact throws
            // FormatException for any other form. The result is turned into a millisecond
            // timestamp by DateTimeTools.
            DateTime date = DateTime.ParseExact(this.data_context.Date, "yyyyMMddHHmmssfff", provider);
            return DateTimeTools.GetTimestampWithMil(date);
        }

        /// <summary>
        /// 显示tips
        /// </summary>
        private void ShowTooltips(UIElement element, string tooltips)
        {
            // Layout is updated after the new text is set and before the popup opens, so the popup
            // is placed with the text already measured. It is centered on the button and pushed 30
            // pixels down.
            this.txtBtnDes.Text = tooltips;
            this.UpdateLayout();
            this.popupBtnDes.PlacementTarget = element;
            this.popupBtnDes.Placement = PlacementMode.Center;
            this.popupBtnDes.VerticalOffset = TIPS_CLIPBOARD_POPUP_BTN_DESCRIPTION;
            this.popupBtnDes.IsOpen = true;
        }

        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (data_context == null)
            {
                return;
            }

            // Date identifies the entry in the reply, and a data report is sent alongside it.
            ClipboardVM.GetInstance().SetUIReply(ConstDefine.CLIPBOARD_REPLY_EVENT.CLIPBOARD_REPLY_EVENT_REMOVE, this.data_context.Date);
            CommonTools.DataReport(ConstDefine.IGNORE_CLIPBOARD, "");
        }

        private void btnCopy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (data_context == null)
            {
                return;
            }

            // Same reply path as close but with the CHOOSE event, followed by the CopyInfoShow
            // storyboard.
            ClipboardVM.GetInstance().SetUIReply(ConstDefine.CLIPBOARD_REPLY_EVENT.CLIPBOARD_REPLY_EVENT_CHOOSE, this.data_context.Date);
            CommonTools.DataReport(ConstDefine.COPY_CLIPBOARD, "");

            (this.Resources["CopyInfoShow"] as Storyboard).Begin();
        }

        private void btnOperation_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both buttons share this handler and are told apart by Name; any other name opens no
            // popup. The sender must be a Rectangle.
            string name = (sender as System.Windows.Shapes.Rectangle).Name;
            if (name == "btnCopy")
            {
                //显示“复制到剪贴板”
                this.ShowTooltips((sender as System.Windows.Shapes.Rectangle), UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_CLIPBOARD_COPY").ToString());
            }
            else if (name == "btnClose")
            {
                //显示“忽略”
                this.ShowTooltips((sender as System.Windows.Shapes.Rectangle), UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_CLIPBOARD_CLOSE").ToString());
            }
        }

        private void btnOperation_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving either button closes the shared popup.
            this.popupBtnDes.IsOpen = false;
        }

        /// <summary>
        /// Does nothing, so a timestamp refresh leaves this card unchanged.
        /// </summary>
        public void UpdateTimestampDescription()
        {
        }
    }
}
