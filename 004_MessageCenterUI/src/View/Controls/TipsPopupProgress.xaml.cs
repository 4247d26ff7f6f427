/*
 * A notification tip shown inside a parent panel, with a progress bar, a percentage label, up to
 * three bottom buttons and a close button. InsertIntoParent binds a PopupMessage through
 * UpdateContext and InitUI, then inserts the control, either at full auto height or growing from
 * zero with the OpenAction storyboard. RemoveTips either removes the control at once or plays
 * CloseAction, whose Completed handler removes it. The message and the parent panel are kept in
 * fields, so removal only works after an insert. Clicks on links, buttons and the X are reported
 * to MessageVM as replies tagged with the message Guid.
 */
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// 弹窗Tips进度条
    /// </summary>
    public partial class TipsPopupProgress : UserControl, ITipsBase
    {
        #region 常数定义

        /// <summary>
        /// TITLE_HEIGHT, CONTENT_PADDING_TOP and SPLIT_HEIGHT add up to 59, the base height used by
        /// the open animation.
        /// </summary>
        private const int CONTENT_PADDING_TOP = 8;              /*内容控件上边距*/
        private const int TITLE_HEIGHT = 46;                    /*标题高度*/
        private const int CONTENT_SINGLE_HEIGHT = 20;           /*单行正文文本高度*/
        private const int CONTENT_SPLIT_HEIGHT = 4;             /*正文与进度条Split高度*/
        private const int BOTTOM_BTN_HEIGHT = 33;               /*底部按钮区域高度*/
        private const int SPLIT_HEIGHT = 5;                     /*底部按钮区域上部分割线高度*/
        /// <summary>
        /// At a ratio of 1 the bar is this wide, so the bar width is the ratio times 268.
        /// </summary>
        private const int MAX_PROGRESS = 268;                   /*进度条最大长度*/
        private const int AVAILABLE_WIDTH = 274;                /*底部按钮文字可用宽度*/
        private const int MARGIN_BOTTOM_BUTTON = 10;            /*按钮之间距离*/
        private const int COUNT_DOWN_HEIGHT = 22;               /*倒计时区域高度*/
        private const int MAX_BOTTOM_BUTTON_HEIGHT = 36;        /*按钮最大高*/

        #endregion

        #region 内部变量

        /// <summary>
        /// Stays null until UpdateContext runs, and the getters and click handlers check for that
        /// case.
        /// </summary>
        private PopupMessage data_context = null;           /*数据绑定上下文*/
        /// <summary>
        /// Set only by InsertIntoParent, so RemoveTips and CloseAction_Completed remove nothing
        /// before an insert.
        /// </summary>
        private Panel parent_container = null;              /*父容器*/

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public TipsPopupProgress()
        {
            // Both Completed handlers are attached once here, so every later Begin of either
            // storyboard ends in the matching handler.
            InitializeComponent();
            (Resources["OpenAction"] as Storyboard).Completed += OpenAction_Completed;
            (Resources["CloseAction"] as Storyboard).Completed += CloseAction_Completed;
        }

        #region 控件事件

        /// <summary>
        /// 打开动效播放完成事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenAction_Completed(object sender, System.EventArgs e)
        {
            (Resources["OpenAction"] as Storyboard).Stop();
            // Stopping drops the animated height, so Height is set to NaN to let the control size
            // to its content instead of going back to the 0 set before the animation.
            this.Height = double.NaN;
        }

        #endregion

        #region 公共接口

        /// <summary>
        /// 使用指定的数据刷新Tips
        /// </summary>
        /// <param name="context">更新数据</param>
        public void UpdateContext(object context)
        {
            // The button texts are upper-cased on the message object itself, so both the binding
            // and the width measurement in CalculateBottomButtonMaxWidth use the upper-case form.
            data_context = context as PopupMessage;
            //按钮文字变大写
            data_context.FirstBtnText = data_context.FirstBtnText.ToUpper();
            data_context.SecondBtnText = data_context.SecondBtnText.ToUpper();
            data_context.ThirdBtnText = data_context.ThirdBtnText.ToUpper();
            //数据绑定操作
            this.DataContext = data_context;
            //刷新UI信息
            InitUI();
        }

        /// <summary>
        /// 将Tips插入到父容器内
        /// </summary>
        /// <param name="parent_container">父容器</param>
        /// <param name="data_context">数据上下文</param>
        /// <param name="animation">是否使用动效</param>
        /// <param name="index">插入的位置位置</param>
        public void InsertIntoParent(Panel parent_container, object data_context, bool animation, int index = 0)
        {
            // A null context makes this a no-op, and parent_container is not stored either.
            if (data_context == null)
            {
                return;
            }
            //修正插入的位置
            if (index < 0)
            {
                // The index is clamped to the range 0 to Count, so a negative value inserts first.
                index = 0;
            }
            if (index > parent_container.Children.Count)
            {
                // For example, with 3 children an index of 7 becomes 3, which appends at the end.
                index = parent_container.Children.Count;
            }
            //从参数中获取父容器
            this.parent_container = parent_container;
            //执行插入操作
            if (animation)
            {
                // The control starts collapsed so that OpenAction can grow it, and the data is
                // bound before the insert so its text has content.
                Height = 0;
                UpdateContext(data_context);
                parent_container.Children.Insert(index, this);
                //计算动效起始参数
                DoubleAnimationUsingKeyFrames doubleAnimation = (Resources["OpenAction"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames;
                // The first key frame of the first animation in OpenAction receives the height
                // computed for this message.
                EasingDoubleKeyFrame keyFrame = doubleAnimation.KeyFrames[0] as EasingDoubleKeyFrame;
                // The value is built from the 59 base, plus txtContent's current ActualHeight when
                // there is a progress description, plus 33 when a first button exists; with a
                // button and no description that gives 92.
                keyFrame.Value = TITLE_HEIGHT + CONTENT_PADDING_TOP + SPLIT_HEIGHT;       //正文上下文Margin
                if (!string.IsNullOrEmpty((data_context as PopupMessage).ProgressDescription))
                {
                    keyFrame.Value += txtContent.ActualHeight;                //内容描述文本高度
                }
                if (!string.IsNullOrEmpty((data_context as PopupMessage).FirstBtnText))
                {
                    keyFrame.Value += BOTTOM_BTN_HEIGHT;                           //左侧按钮
                }
                //播放动效
                (Resources["OpenAction"] as Storyboard).Begin();
            }
            else
            {
                // Without animation the control is at auto height from the start, so
                // OpenAction_Completed is not needed.
                Height = double.NaN;
                UpdateContext(data_context);
                parent_container.Children.Insert(index, this);
            }
        }

        /// <summary>
        /// 将Tips从父容器中移除
        /// </summary> 
        /// <param name="animation">是否使用动效</param>
        public void RemoveTips(bool animation = true)
        {
            // Hit testing is turned off first so that no clicks reach a tip that is being removed.
            IsHitTestVisible = false;
            //执行移除操作
            if (animation)
            {
                // The third animation in CloseAction takes the current rendered height as its
                // first key frame value.
                DoubleAnimationUsingKeyFrames doubleAnimation = (Resources["CloseAction"] as Storyboard).Children[2] as DoubleAnimationUsingKeyFrames;
                EasingDoubleKeyFrame keyFrame = doubleAnimation.KeyFrames[0] as EasingDoubleKeyFrame;
                // gridContent has no Height set in XAML, so its rendered height is taken.
                keyFrame.Value = gridContent.ActualHeight;       //整个控件初始高度
                //播放动效
                (Resources["CloseAction"] as Storyboard).Begin();
            }
            else
            {
                //直接清空
                if (parent_container != null)
                {
                    // Only removes the control when InsertIntoParent has stored a parent.
                    parent_container.Children.Remove(this);
                }
            }
        }

        /// <summary>
        /// 获取当前Tips的等级
        /// </summary> 
        /// <returns>当前Tips等级</returns>
        public ConstDefine.TIPS_LEVEL GetTipsLevel()
        {
            if (data_context == null)
            {
                // Before any context is bound the level reads as NONE.
                return ConstDefine.TIPS_LEVEL.TIPS_LEVEL_NONE;
            }
            return data_context.Level;
        }

        /// <summary>
        /// 获取Tips的时间戳
        /// </summary>
        /// <returns>当前Tips的时间戳</returns>
        public long GetTipsTimestamp()
        {
            if (data_context == null)
            {
                // -1 marks a tip that has no bound message yet.
                return -1;
            }
            return data_context.Timestamp;
        }

        #endregion

        #region 内部函数

        /// <summary>
        /// 重新计算底部工具栏按钮最大宽度
        /// </summary>
        /// <param name="extra_minus">按钮之间额外的减去宽度</param>
        private void CalculateBottomButtonMaxWidth(double extra_minus)
        {
            //数可见按钮个数
            int visible_count = 0;
            // Each non-empty button text counts as one visible button.
            visible_count += (!string.IsNullOrEmpty(data_context.FirstBtnText)) ? 1 : 0;
            visible_count += (!string.IsNullOrEmpty(data_context.SecondBtnText)) ? 1 : 0;
            visible_count += (!string.IsNullOrEmpty(data_context.ThirdBtnText)) ? 1 : 0;
            // With no visible button the text widths and margins are left as they were.
            if (visible_count == 0)
            {
                return;
            }
            //计算每个按钮可用宽度
            double available_width = (AVAILABLE_WIDTH - visible_count * extra_minus) / visible_count;
            //计算每个按钮文字的长度
            FormattedText first_size = UICommonTools.GetNormalStringWidth(data_context.FirstBtnText, txtFirstButton, MAX_BOTTOM_BUTTON_HEIGHT);
            // All three texts are measured, empty ones included, because every width is assigned
            // below.
            FormattedText second_size = UICommonTools.GetNormalStringWidth(data_context.SecondBtnText, txtSecondButton, MAX_BOTTOM_BUTTON_HEIGHT);
            FormattedText third_size = UICommonTools.GetNormalStringWidth(data_context.ThirdBtnText, txtThirdButton, MAX_BOTTOM_BUTTON_HEIGHT);
            //调整按钮位置
            if (string.IsNullOrEmpty(data_context.FirstBtnText))
            {
                // With no first button, the second gets a left margin of -12 to move into the
                // space left by the missing first one.
                secondBtn.Margin = new Thickness(-1 * MARGIN_BOTTOM_BUTTON - 2, 8, 0, 8);
            }
            if (string.IsNullOrEmpty(data_context.SecondBtnText))
            {
                // Only the button just before the third is checked, so a missing first button
                // alone does not move the third.
                thirdBtn.Margin = new Thickness(-1 * MARGIN_BOTTOM_BUTTON - 2, 8, 0, 8);
            }
            //使用宽度较低者
            txtFirstButton.Width = System.Math.Min(first_size.Width, available_width);
            // Each text gets the smaller of its measured width and its share; with 3 buttons the
            // share is (274 - 3*10)/3, about 81.3, so a 120-wide text is cut to about 81.3.
            txtSecondButton.Width = System.Math.Min(second_size.Width, available_width);
            txtThirdButton.Width = System.Math.Min(third_size.Width, available_width);
            //设置文本最大宽度
            SetButtonTextMaxWidth();
        }

        /// <summary>
        /// 设置进度条按钮文字最大宽度
        /// </summary>
        private void SetButtonTextMaxWidth()
        {
            // MaxWidth is copied from Width so that a text cannot grow past the width just
            // computed.
            txtFirstButton.MaxWidth = txtFirstButton.Width;
            txtSecondButton.MaxWidth = txtSecondButton.Width;
            txtThirdButton.MaxWidth = txtThirdButton.Width;
        }

        /// <summary>
        /// 刷新UI信息
        /// </summary>
        private void InitUI()
        {
            // InitUI formats ProgressValue/100 with "#0.##%" in the App.currentLang culture, sets
            // the bar to that ratio times 268 (a value of 100 gives "100%" and 268), and collapses
            // the button row when all three texts are empty.
            if (data_context == null)
            {
                return;
            }
            //刷新文本信息
            double progress_ratio = data_context.ProgressValue / 100;
            //处理不同语言会引起部分客户百分比发生缺失的问题
            txtProgress.Text = progress_ratio.ToString("#0.##%", System.Globalization.CultureInfo.CreateSpecificCulture(App.currentLang));
            //调整按钮最大宽度
            CalculateBottomButtonMaxWidth(MARGIN_BOTTOM_BUTTON);
            //刷新进度条
            progressBar.Width = progress_ratio * MAX_PROGRESS;

            //按钮区域展示设计
            gridBottomBtn.Visibility = string.IsNullOrEmpty((data_context.FirstBtnText + data_context.SecondBtnText + data_context.ThirdBtnText)) ? Visibility.Collapsed : Visibility.Visible;

        }

        /// <summary>
        /// 关闭动效播放完成事件
        /// </summary>
        /// <param name="sender">动效对象</param>
        /// <param name="e">附加参数</param>
        private void CloseAction_Completed(object sender, System.EventArgs e)
        {
            //清除父容器中的元素
            if (parent_container != null)
            {
                // This runs when CloseAction ends, so an animated removal takes the control off
                // the panel only after the animation has finished.
                parent_container.Children.Remove(this);
            }
        }

        /// <summary>
        /// 处理超链接点击
        /// </summary>
        /// <param name="sender">超链接对象</param>
        /// <param name="e">附加参数</param>
        private void HyperlinkClickEvent(object sender, System.Windows.RoutedEventArgs e)
        {
            if (data_context == null)
            {
                return;
            }
            // The link's Tag is sent as the reply payload, and the event is marked handled so it
            // is not routed any further.
            System.Windows.Documents.Hyperlink link = sender as System.Windows.Documents.Hyperlink;
            //触发内容中超链接点击
            ViewModel.MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CONTENT_LINK, link.Tag.ToString());
            //超链接已被处理
            e.Handled = true;
        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">附加参数</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The name of the clicked element is sent as the payload, which tells the receiver
            // which of the three buttons was pressed.
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }
            //触发底部按钮点击
            ViewModel.MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_POPUP_BTN, element.Name);
        }

        /// <summary>
        /// 鼠标进入关闭按钮区域事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">附加参数</param>
        private void GridClose_MouseEnter(object sender, MouseEventArgs e)
        {
            // On hover the close icon is swapped for the hover image, loaded from a pack URI in
            // this assembly.
            btnClose.Fill = new System.Windows.Media.ImageBrush
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(
                    new System.Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_hover.png", System.UriKind.Absolute))
            };
        }

        /// <summary>
        /// 鼠标离开关闭按钮区域事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">附加参数</param>
        private void GridClose_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the area puts back the normal close image.
            btnClose.Fill = new System.Windows.Media.ImageBrush
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(
                    new System.Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_normal.png", System.UriKind.Absolute))
            };
        }

        /// <summary>
        /// 刷新时间戳描述
        /// </summary>
        public void UpdateTimestampDescription()
        {
            // Before any message is bound this does nothing.
            data_context?.UpdateTimestampDescription();
        }

        /// <summary>
        /// X按钮点击
        /// </summary>
        /// <param name="sender">事件触发对象</param>
        /// <param name="e">附加参数</param>
        private void btnClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The X click only sends a reply with an empty payload and does not remove the tip
            // itself.
            if (data_context == null)
            {
                return;
            }
            //触发X按钮点击
            ViewModel.MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CLOSE_BTN, "");
        }

        #endregion
    }
}
