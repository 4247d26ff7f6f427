/*
 * Shows one popup message with a picture area inside a caller-supplied panel and reports link,
 * button and close clicks to the MessageVM singleton, keyed by the message Guid. The flow matches
 * TipsPopupChat: InsertIntoParent clamps the index and binds the message through UpdateContext and
 * InitUI. It then inserts the control, either at automatic height or growing from zero through
 * OpenAction. RemoveTips blocks input and detaches the control directly or after CloseAction
 * completes. Two things differ: the open target also includes gridContent.Height, and InitUI shows
 * gridFills exactly when the button row is hidden.
 */
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using MessageCenterUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// TipsPopupPicture.xaml 的交互逻辑
    /// </summary>
    public partial class TipsPopupPicture : UserControl,ITipsBase
    {
        private const int CONTENT_PADDING_TOP = 8;
        private const int TITLE_HEIGHT = 46;
        private const int CONTENT_SINGLE_HEIGHT = 20;
        private const int CONTENT_SPLIT_HEIGHT = 4;
        private const int BOTTOM_BTN_HEIGHT = 33;
        private const int SPLIT_HEIGHT = 5;
        private const int MAX_PROGRESS = 268;
        private const int AVAILABLE_WIDTH = 274;
        private const int MARGIN_BOTTOM_BUTTON = 40;
        private const int COUNT_DOWN_HEIGHT = 22;
        private const int MAX_BOTTOM_BUTTON_HEIGHT = 36;
        /// <summary>
        /// Bound message, set by UpdateContext; the level and timestamp queries fall back to
        /// defaults while it is null.
        /// </summary>
        private PopupMessage data_context = null;
        /// <summary>
        /// Panel this control was inserted into; both removal paths detach from it.
        /// </summary>
        private Panel parent_container = null;
        /// <summary>
        /// Size of the measured content text; it adds to the open target only when present with a
        /// positive height.
        /// </summary>
        FormattedText formatted_content_text = null;
        public TipsPopupPicture()
        {
            // Hooking the Completed events here means every run of either storyboard ends in the
            // handlers below.
            this.InitializeComponent();            
            ((Storyboard)this.Resources["OpenAction"]).Completed += OpenAction_Completed;
            ((Storyboard)this.Resources["CloseAction"]).Completed += CloseAction_Completed;
        }
        private void OpenAction_Completed(object sender, EventArgs e)
        {
            ((Storyboard)this.Resources["OpenAction"]).Stop();
            // After Stop releases the animated values, NaN hands sizing back to layout rather than
            // leaving the 0 set on insert.
            this.Height = double.NaN;
        }

        public void UpdateContext(object context)
        {
            // Requires a PopupMessage with non-null FirstBtnText, SecondBtnText and ThirdBtnText;
            // each is upper-cased with the current culture.
            this.data_context = context as PopupMessage;
            this.data_context.FirstBtnText = this.data_context.FirstBtnText.ToUpper();
            this.data_context.SecondBtnText = this.data_context.SecondBtnText.ToUpper();
            this.data_context.ThirdBtnText = this.data_context.ThirdBtnText.ToUpper();
            this.DataContext = this.data_context;
            // Must run after the captions are rewritten, because InitUI measures the upper-case
            // text for the label widths.
            this.InitUI();
        }

        /// <summary>
        /// A null message is ignored; parent_container must be non-null, since its child count
        /// bounds the index.
        /// </summary>
        public void InsertIntoParent(Panel parent_container, object data_context, bool animation, int index = 0)
        {
            if (data_context == null)
            {
                return;
            }
            //确保index 不越界
            if (index < 0)
            {
                index = 0;
            }
            // Example: index 9 in a panel holding 2 children becomes 2, so the control goes last.
            if (index > parent_container.Children.Count)
            {
                index = parent_container.Children.Count;
            }
            this.parent_container = parent_container;
            if (animation)
            {
                // Zero height first, so nothing shows until OpenAction starts growing the control.
                this.Height = 0;
                // Binding first fills formatted_content_text and the label sizes that the target
                // below depends on.
                this.UpdateContext(data_context);
                parent_container.Children.Insert(index, this);
                DoubleAnimationUsingKeyFrames double_animation = ((Storyboard)this.Resources["OpenAction"]).Children[0] as DoubleAnimationUsingKeyFrames;
                EasingDoubleKeyFrame open_end_keyframe = double_animation.KeyFrames[0] as EasingDoubleKeyFrame;
                // Target is 59 plus the 160 px picture area plus optional parts, e.g. content
                // title and buttons with no text gives 59 + 160 + 20 + 33 = 272.
                open_end_keyframe.Value = 59 + this.gridContent.Height;
                // Example: no title, content measuring 18 px and no first caption end the keyframe
                // at 59 + gridContent.Height + 18 + 4.
                if (!string.IsNullOrEmpty((data_context as PopupMessage).ContentTitle))
                {
                    open_end_keyframe.Value += CONTENT_SINGLE_HEIGHT;
                }
                if (this.formatted_content_text != null && this.formatted_content_text.Height > 0)
                {
                    open_end_keyframe.Value += this.formatted_content_text.Height + CONTENT_SPLIT_HEIGHT;
                }
                // Only the first caption decides whether the button row height is added.
                if (!string.IsNullOrEmpty((data_context as PopupMessage).FirstBtnText))
                {
                    open_end_keyframe.Value += BOTTOM_BTN_HEIGHT;
                }
                ((Storyboard)this.Resources["OpenAction"]).Begin();
            }
            else
            {
                // Automatic height, so the non-animated insert shows the full control immediately.
                this.Height = double.NaN;
                this.UpdateContext(data_context);
                parent_container.Children.Insert(index, this);
            }
        }
        public void RemoveTips(bool animation = true)
        {
            // Hit testing is off for the rest of the control's life, so no click reaches it while
            // it closes.
            this.IsHitTestVisible = false;
            if (animation)
            {
                // The close animation's first keyframe takes the current gridContent.Height before
                // the storyboard starts.
                DoubleAnimationUsingKeyFrames double_animation = ((Storyboard)this.Resources["CloseAction"]).Children[2] as DoubleAnimationUsingKeyFrames;
                EasingDoubleKeyFrame close_end_keyframe = double_animation.KeyFrames[0] as EasingDoubleKeyFrame;
                close_end_keyframe.Value = this.gridContent.Height;
                 ((Storyboard)this.Resources["CloseAction"]).Begin();
            }
            else
            {
                // Immediate removal; with no recorded parent the call only disables input.
                if (this.parent_container != null)
                {
                    this.parent_container.Children.Remove(this);
                }
            }
        }

        public ConstDefine.TIPS_LEVEL GetTipsLevel()
        {
            if (data_context == null)
            {
                // An unbound control reports TIPS_LEVEL_NONE here and -1 as its timestamp.
                return ConstDefine.TIPS_LEVEL.TIPS_LEVEL_NONE;
            }
            return this.data_context.Level;
        }

        public long GetTipsTimestamp()
        {
            if (data_context == null)
            {
                return -1;
            }
            return this.data_context.Timestamp;
        }

        #region 内部方法
        //计算底部按钮宽度
        private void CalculateBottomButtonMaxWidth(double extraMinus)
        {
            int count = 0;
            if (!string.IsNullOrEmpty(this.data_context.FirstBtnText))
            { count++; }
            if (!string.IsNullOrEmpty(this.data_context.SecondBtnText))
            { count++; }
            if (!string.IsNullOrEmpty(this.data_context.ThirdBtnText))
            { count++; }
            // No captions: widths stay as they were and the row is collapsed by InitUI.
            if (count == 0)
            {
                return;
            }
            // With extraMinus = 40 and one caption the share is (274 - 40) / 1 = 234; with three
            // it is (274 - 120) / 3 ≈ 51.3.
            double maxButtonWidth = (AVAILABLE_WIDTH - extraMinus * count) / count;
            FormattedText firstText = UICommonTools.GetNormalStringWidth(this.data_context.FirstBtnText, this.txtFirstButton, MAX_BOTTOM_BUTTON_HEIGHT);
            FormattedText secondText = UICommonTools.GetNormalStringWidth(this.data_context.SecondBtnText, this.txtSecondButton, MAX_BOTTOM_BUTTON_HEIGHT);
            FormattedText thirdText = UICommonTools.GetNormalStringWidth(this.data_context.ThirdBtnText, this.txtThirdButton, MAX_BOTTOM_BUTTON_HEIGHT);

            if (string.IsNullOrEmpty(this.data_context.FirstBtnText))
            {
               // A button whose preceding caption is empty gets a -12 left margin so the remaining
               // buttons close up.
               this.secondBtn.Margin = new Thickness(-12, 8, 0, 8);
            }
            if (string.IsNullOrEmpty(this.data_context.SecondBtnText))
            {
               this.thirdBtn.Margin = new Thickness(-12, 8, 0, 8);
            }
    
            // Short captions keep their measured width; longer ones are capped at the share.
            this.txtFirstButton.Width = Math.Min(firstText.Width, maxButtonWidth);
            this.txtSecondButton.Width = Math.Min(secondText.Width, maxButtonWidth);
            this.txtThirdButton.Width = Math.Min(thirdText.Width, maxButtonWidth);
            SetButtonTextMaxWidth();

        }
        private void SetButtonTextMaxWidth()
        {
            // Copying Width into MaxWidth keeps each label from growing beyond its computed share.
            this.txtFirstButton.MaxWidth = this.txtFirstButton.Width;
            this.txtSecondButton.MaxWidth = this.txtSecondButton.Width;
            this.txtThirdButton.MaxWidth = this.txtThirdButton.Width;

        }

        //计算内容区域的高度
        private void InitUI()
        {
            if (this.data_context == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(this.data_context.Content))
            {
                this.txtContent.Text = this.data_context.Content;
                // The content height is measured against txtContent.Width, so wrapping is
                // reflected in the open target.
                this.formatted_content_text = UICommonTools.GetNormalStringSize(this.data_context.Content, this.txtContent, this.txtContent.Width);
                this.txtContent.Visibility = Visibility.Visible;
            }
            this.CalculateBottomButtonMaxWidth(MARGIN_BOTTOM_BUTTON);
            // Null captions count as empty in the concatenation, so the row hides only when none
            // has text.
            this.gridBottomBtn.Visibility = (string.IsNullOrEmpty(this.data_context.FirstBtnText + this.data_context.SecondBtnText + this.data_context.ThirdBtnText)) ? Visibility.Collapsed : Visibility.Visible;
            // Exactly one of gridFills and gridBottomBtn is visible: the filler shows when there
            // are no buttons.
            this.gridFills.Visibility = this.gridBottomBtn.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
      
        }

        private void CloseAction_Completed(object sender, EventArgs e)
        {
            if (this.parent_container != null)
            {
                // An animated RemoveTips ends here, when CloseAction completes and the control
                // leaves its panel.
                this.parent_container.Children.Remove(this);
            }
        }
        private void HyperlinkClickEvent(object sender, RoutedEventArgs e)
        {
            if (this.data_context == null)
            {
                return;
            }
            // The link's Tag string is the payload; marking the event handled keeps enclosing
            // elements from seeing the click.
            MessageVM.GetInstance().SetUIReply(this.data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CONTENT_LINK, (sender as System.Windows.Documents.Hyperlink).Tag.ToString());
            e.Handled = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
            // The pressed element's Name is passed as the payload to identify the button.
            MessageVM.GetInstance().SetUIReply(this.data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_POPUP_BTN, element.Name);
        }
        private void btnClose_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.data_context == null)
            {
                return;
            }
            // The close icon only sends an empty-payload reply; removal is not done by this
            // handler.
            MessageVM.GetInstance().SetUIReply(this.data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CLOSE_BTN, "");
        }
        private void GridClose_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        
            // Entering the close area loads the hover icon as a fresh ImageBrush; the leave
            // handler restores the normal icon the same way.
            this.btnClose.Fill = new ImageBrush {ImageSource=new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_hover.png", UriKind.Absolute))};
            

        }
        private void GridClose_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.btnClose.Fill = new ImageBrush { ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_normal.png", UriKind.Absolute)) };
        }





        #endregion 内部方法

        public void UpdateTimestampDescription()
        {
            if (data_context != null)
            {
                // Timestamp text is refreshed by the bound message itself; an unbound control does
                // nothing.
                data_context.UpdateTimestampDescription();
            }
        }
    }

}
