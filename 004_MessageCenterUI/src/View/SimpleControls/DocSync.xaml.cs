/*
 * Shows a document-sync notification whose panel follows the Status dependency property. Success
 * shows a refresh panel, fail and unsupported show a retry panel, loading shows an animated
 * spinner, and none shows nothing. Each status change first plays the NotifyHide storyboard. Only
 * when that storyboard completes is the panel for the then-current Status made visible and
 * NotifyShow played up to a height computed for that panel. before_status remembers what is on
 * screen, so the next hide can disable that panel's hit testing or stop the spinner timer. Button
 * clicks are passed outward through the retry, cancel and refresh events.
 */
using MessageCenterUI.Common;
using MessageCenterUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// DocSync.xaml 的交互逻辑
    /// 用于显示同步documents的进度工具
    /// </summary>
    public partial class DocSync : UserControl
    {
        /// <summary>
        /// NONE hides every panel; each other value picks one panel, with FAIL and UNSUPPORT
        /// sharing gridRetry.
        /// </summary>
        public enum DOC_SYNC_STATUS
        {
            DOC_SYNC_STATUS_NONE,
            DOC_SYNC_STATUS_SUCCESS,
            DOC_SYNC_STATUS_FAIL,
            DOC_SYNC_STATUS_LOADING,
            DOC_SYNC_STATUS_UNSUPPORT,
        }

        /// <summary>
        /// Each handler receives only the DocSync that raised it, with no event data.
        /// </summary>
        public delegate void DocSyncCancelEventHandler(object sender);
        public delegate void DocSyncRefreshEventHandler(object sender);
        public delegate void DocSyncRetryEventHandler(object sender);

        /// <summary>
        /// Updated only when the hide animation completes, so if Status changes again while a hide
        /// is still running, HideBefore still treats the older status as the one on screen.
        /// </summary>
        private DOC_SYNC_STATUS before_status;

        /// <summary>
        /// The tooltip offset below the refresh button.
        /// </summary>
        private const int POPUP_BTN_DESCRIPTION = 32;
        /// <summary>
        /// These five values are summed with the measured height of txtSyncFail to size the retry
        /// panel: 16 + 28 + 6 + 28 + 6 = 84 plus the text height.
        /// </summary>
        private const int RETRY_PADDING_HEIGHT = 16;
        private const int RETRY_TOP_HEIGHT = 28;
        private const int RETRY_TXT_PADDING = 6;
        private const int RETRY_BUTTON_HEIGHT = 28;
        private const int RETRY_BOTTOM_HEIGHT = 6;
        

        /// <summary>
        /// Fixed target heights for the refresh and loading panels, which, unlike the retry panel,
        /// do not depend on text.
        /// </summary>
        private const int REFRESH_CONTENT_HEIGHT = 32;
        private const int LOADING_CONTENT_HEIGHT = 90;

        /// <summary>
        /// At 40 ms per frame, the 30 frames make one loop of the spinner take 1.2 seconds.
        /// </summary>
        private const int LOADING_ANIMATION_INTERVAL = 40;       //loading动画的播放间隔
        private const int LOADING_PIC_TOTAL = 30;                //loading动画的图片数量

        public event DocSyncRetryEventHandler DocSyncRetryEvent;
        public event DocSyncCancelEventHandler DocSyncCancelEvent;
        public event DocSyncRefreshEventHandler DocSyncRefreshEvent;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, so frame changes are
        /// marshalled to the UI thread through the Dispatcher.
        /// </summary>
        private System.Timers.Timer timer_loading = new System.Timers.Timer();
        /// <summary>
        /// Frame number in the range 1 to LOADING_PIC_TOTAL; it is not reset when loading restarts,
        /// so the spinner resumes from the last frame.
        /// </summary>
        private int loading_index = 1;

        public DocSync()
        {
            InitializeComponent();

            //初始化动画
            this.timer_loading.Interval = LOADING_ANIMATION_INTERVAL;
            this.timer_loading.Elapsed += Timer_loading_Elapsed;
            // The same hide storyboard resource is begun on every status change, so subscribing
            // once here ties each finished hide to showing the next panel.
            Storyboard sb_notify_hide = (Storyboard)this.Resources["NotifyHide"];
            sb_notify_hide.Completed += NotifyHide_Completed;
        }

        /// <summary>
        /// loading的动画定时器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_loading_Elapsed(Object sender, System.Timers.ElapsedEventArgs e)
        {
            Action<int> loading_callback = (index) =>
            {
                this.pathLoading.Fill = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/loading/loading_" + index + ".png")));
            };
            // Ticks may overlap on pool threads, so the frame is taken and advanced under a lock.
            lock (this.timer_loading)
            {
                // The current index is passed as the BeginInvoke argument, so the queued callback
                // gets this frame's number even though the field is advanced right after.
                this.Dispatcher.BeginInvoke(loading_callback, loading_index);
                loading_index += 1;
                if (loading_index > LOADING_PIC_TOTAL)
                    loading_index = 1;
            }
        }

        /// <summary>
        /// 隐藏动画结束之后执行的回调函数
        /// 所有的组件都是先hide，再显示。
        /// 本质上也是通过state改变的时候来实现的显示控制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyHide_Completed(Object sender, EventArgs e)
        {
            Common.LogTools.LOGGER_DEBUG("NotifyHide_Completed before_status:" + this.before_status.ToString()+" Status:" + this.Status.ToString());
            // All three panels are hidden first so that only the one chosen below is visible
            // afterwards.
            this.gridRefresh.Visibility = Visibility.Hidden;
            this.gridRetry.Visibility = Visibility.Hidden;
            this.gridLoading.Visibility = Visibility.Hidden;
            switch(this.Status)
            {
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_SUCCESS:
                    {
                        this.gridRefresh.Visibility = Visibility.Visible;
                        this.gridRefresh.IsHitTestVisible = true;//恢复可选中状态，以便能够收到mouseEnter等消息
                        Storyboard sb_notify_show = (Storyboard)this.Resources["NotifyShow"];
                        // The first keyframe of NotifyShow's first child animation receives the
                        // panel height before Begin, so the same storyboard grows to a different
                        // height per status.
                        DoubleAnimationUsingKeyFrames key_frame_animation = (DoubleAnimationUsingKeyFrames)sb_notify_show.Children[0];
                        double height = REFRESH_CONTENT_HEIGHT;
                        ((EasingDoubleKeyFrame)(key_frame_animation.KeyFrames[0])).Value = height;
                        sb_notify_show.Begin();
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL:
                    {
                        // The retry panel is shown only while the phone is connected, but the
                        // height is still computed and the show animation still runs either way.
                        if(CommonVM.GetInstance().PhoneStatus == ConstDefine.PHONE_STATUS.Connected)
                        {
                            this.gridRetry.Visibility = Visibility.Visible;
                            this.gridRetry.IsHitTestVisible = true;//恢复可选中状态，以便能够收到mouseEnter等消息
                        }               
                        Storyboard sb_notify_show = (Storyboard)this.Resources["NotifyShow"];
                        DoubleAnimationUsingKeyFrames key_frame_animation = (DoubleAnimationUsingKeyFrames)sb_notify_show.Children[0];
                        // With the fixed parts totalling 84, a failure message measuring 40 high
                        // gives a target height of 124.
                        double height = RETRY_TOP_HEIGHT +
                            UICommonTools.GetNormalStringSize(this.txtSyncFail.Text, this.txtSyncFail, this.txtSyncFail.Width).Height +
                            RETRY_TXT_PADDING +
                            RETRY_BUTTON_HEIGHT + RETRY_BOTTOM_HEIGHT +
                            RETRY_PADDING_HEIGHT;
                        ((EasingDoubleKeyFrame)(key_frame_animation.KeyFrames[0])).Value = height;
                        sb_notify_show.Begin();
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_LOADING:
                    {
                        this.gridLoading.Visibility = Visibility.Visible;
                        Storyboard sb_notify_show = (Storyboard)this.Resources["NotifyShow"];
                        DoubleAnimationUsingKeyFrames key_frame_animation = (DoubleAnimationUsingKeyFrames)sb_notify_show.Children[0];
                        double height = LOADING_CONTENT_HEIGHT;
                        ((EasingDoubleKeyFrame)(key_frame_animation.KeyFrames[0])).Value = height;
                        // The spinner timer is started after this show animation begins, and
                        // HideBefore stops it when the next status change arrives.
                        sb_notify_show.Begin();
                        //每次出现之前，都重新播放一次动画比较好
                        this.timer_loading.Start();
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_UNSUPPORT:     //显示不支持的状态
                    {
                        this.gridRetry.Visibility = Visibility.Visible;
                        this.gridRetry.IsHitTestVisible = true;//恢复可选中状态，以便能够收到mouseEnter等消息
                        Storyboard sb_notify_show = (Storyboard)this.Resources["NotifyShow"];
                        DoubleAnimationUsingKeyFrames key_frame_animation = (DoubleAnimationUsingKeyFrames)sb_notify_show.Children[0];
                        double height = RETRY_TOP_HEIGHT +
                            UICommonTools.GetNormalStringSize(this.txtSyncFail.Text, this.txtSyncFail, this.txtSyncFail.Width).Height +
                            RETRY_TXT_PADDING +
                            RETRY_BUTTON_HEIGHT + RETRY_BOTTOM_HEIGHT +
                            RETRY_PADDING_HEIGHT;
                        ((EasingDoubleKeyFrame)(key_frame_animation.KeyFrames[0])).Value = height;
                        sb_notify_show.Begin();
                    }
                    break;
                // NONE leaves every panel hidden and plays no show animation.
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE:
                    break;
            }
            // Recorded here, after the new panel is shown, so the next HideBefore knows which
            // panel to disable.
            this.before_status = this.Status;

        }
        public DOC_SYNC_STATUS Status
        {
            get { return (DOC_SYNC_STATUS)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(DOC_SYNC_STATUS), typeof(DocSync),
            new PropertyMetadata(DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE, StatusChangedCallback));

        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DocSync).StatusChanged((DOC_SYNC_STATUS)e.NewValue);
        }

        /// <summary>
        /// The new value itself is not used; NotifyHide_Completed reads Status when the hide
        /// animation ends.
        /// </summary>
        private void StatusChanged(DOC_SYNC_STATUS status)
        {
            this.HideBefore();
        }

        /// <summary>
        /// 收起动画使用
        /// </summary>
        private void HideBefore()
        {
            Common.LogTools.LOGGER_DEBUG("HideBefore before_status:" + this.before_status.ToString() + " Status:" + this.Status.ToString()); 
            // Turning off hit testing on the outgoing panel stops it from receiving mouse events
            // while it animates away; NotifyHide_Completed turns it back on when that panel is
            // shown again.
            switch (this.before_status)
            {
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_SUCCESS:
                    {
                        this.gridRefresh.IsHitTestVisible = false;
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_FAIL:
                    {
                        this.gridRetry.IsHitTestVisible = false;
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_LOADING:
                    {
                        this.timer_loading.Stop();
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_UNSUPPORT:
                    {
                        this.gridRetry.IsHitTestVisible = false;
                    }
                    break;
                case DOC_SYNC_STATUS.DOC_SYNC_STATUS_NONE:
                    break;
            }
            Storyboard sb_notify_hide = (Storyboard)this.Resources["NotifyHide"];
            sb_notify_hide.Begin();
        }

        private void btnDocSyncRetry_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A missing subscriber is only logged, and the click then does nothing.
            if (null == this.DocSyncRetryEvent)
            {   
                Common.LogTools.LOGGER_DEBUG("DocSyncRetryEvent null");
            }
            if (null != this.DocSyncRetryEvent)
            {
                this.DocSyncRetryEvent(this);
            }
        }

        private void gridDocSyncClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Raised from the close area; with no subscriber the click does nothing.
            if (null != this.DocSyncCancelEvent)
            {
                this.DocSyncCancelEvent(this);
            }
        }

        private void BtnRefreshMouseEnter(object sender, MouseEventArgs e)
        {
            this.imageRefresh.Source = new BitmapImage(new Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_refresh_hover.png")); 
            // The description popup is centred on the refresh button and shifted down by
            // POPUP_BTN_DESCRIPTION so it appears below it.
            this.popupRefreshDes.PlacementTarget = this.btnRefresh;
            this.popupRefreshDes.Placement = PlacementMode.Center;
            this.popupRefreshDes.VerticalOffset = POPUP_BTN_DESCRIPTION;
            this.popupRefreshDes.IsOpen = true;//描述
        }

        private void BtnRefreshMouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the normal icon and closes the description popup opened on enter.
            this.imageRefresh.Source = new BitmapImage(new Uri("pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_refresh_normal.png"));
            this.popupRefreshDes.IsOpen = false;//描述
        }

        private void BtnRefreshMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Refresh is raised only to subscribers; this handler does not change Status itself.
            if (null != this.DocSyncRefreshEvent)
            {
                this.DocSyncRefreshEvent(this);
            }
        }
    }
}
