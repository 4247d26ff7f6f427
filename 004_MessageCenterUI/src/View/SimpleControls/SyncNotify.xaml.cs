/*
 * Shows one of four notification panels (open, info, success, fail) according to the
 * AuthorizeStatus dependency property, swapping them through a hide-then-show animation pair.
 * Every status change goes through AuthorizeStatusChangedCallback to SyncAuthorizeStatusChanged,
 * which turns off input on the previous panel and starts the NotifyHide storyboard. Only when that
 * storyboard completes does NotifyHide_Completed reveal the panel for the current status and start
 * NotifyShow. Success and fail panels also start a timer that advances the status to its matching
 * COMPLETE value. before_status carries the last shown status into the next cycle so HideBefore
 * knows which panel to lock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// SyncNotify.xaml 的交互逻辑
    /// </summary>
    public partial class SyncNotify : UserControl
    {
        /// <summary>
        /// Authorize Mobile
        /// </summary>
        public SyncNotify()
        {
            // InitializeComponent must run before the Resources lookup below, because the
            // NotifyHide and NotifyShow storyboards come from the loaded XAML.
            InitializeComponent();
            // One timer is reused for every success or fail display; NotifyHide_Completed starts
            // it and its first tick stops it, so it fires once per start.
            sync_result_timer = new DispatcherTimer();
            sync_result_timer.Interval = new TimeSpan(0, 0, SYNC_RESULT_DELAY_TIME);
            sync_result_timer.Tick += new EventHandler(SyncResultTimer_Tick);
            (this.Resources["NotifyHide"] as Storyboard).Completed += new EventHandler(NotifyHide_Completed);
        }

        /// <summary>
        /// Runs at the end of every hide animation, so the panel is chosen from the status current
        /// at that moment, not from the value that started the hide.
        /// </summary>
        private void NotifyHide_Completed(object sender, EventArgs e)
        {
            // All four panels are hidden first so that only the one matched below becomes visible;
            // NONE and the COMPLETE statuses fall to the default case and leave every panel
            // hidden.
            gridSyncOpen.Visibility = Visibility.Hidden;
            gridSyncInfo.Visibility = Visibility.Hidden;
            gridSyncSuccess.Visibility = Visibility.Hidden;
            gridSyncFail.Visibility = Visibility.Hidden;

            switch (AuthorizeStatus)
            {
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START:
                    gridSyncOpen.Visibility = Visibility.Visible;
                    gridSyncOpen.IsHitTestVisible = true;
                    DoubleAnimationUsingKeyFrames daukf_open = (this.Resources["NotifyShow"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames;
                    // The first key frame of the show animation is set to the panel's content
                    // height, summed from the stack panel margins and the fixed Heights of its
                    // rows; for example, margins of 10 and 10 with rows of 20, 30 and 40 give 110.
                    double height_open = stackpanelSyncOpen.Margin.Top + gridSyncOpenClose.Height + txtSyncOpenTitle.Height + btnSyncOpen.Height + stackpanelSyncOpen.Margin.Bottom;
                    (daukf_open.KeyFrames[0] as EasingDoubleKeyFrame).Value = height_open;
                    (this.Resources["NotifyShow"] as Storyboard).Begin();
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SHOW_INFO:
                    gridSyncInfo.Visibility = Visibility.Visible;
                    gridSyncInfo.IsHitTestVisible = true;
                    DoubleAnimationUsingKeyFrames daukf_info = (this.Resources["NotifyShow"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames;
                    double height_info = stackpanelSyncInfo.Margin.Top + gridSyncInfoClose.Height + txtSyncInfoTitle.Height + btnSyncInfoOK.Height + stackpanelSyncInfo.Margin.Bottom;
                    (daukf_info.KeyFrames[0] as EasingDoubleKeyFrame).Value = height_info;
                    (this.Resources["NotifyShow"] as Storyboard).Begin();
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS:
                    gridSyncSuccess.Visibility = Visibility.Visible;
                    gridSyncSuccess.IsHitTestVisible = true;
                    DoubleAnimationUsingKeyFrames daukf_success = (this.Resources["NotifyShow"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames;
                    // The success and fail sums have no button term, unlike the open and info sums
                    // above.
                    double height_success = stackpanelSyncSuccess.Margin.Top + gridSyncSuccessClose.Height + txtSyncSuccessTitle.Height + stackpanelSyncSuccess.Margin.Bottom;
                    (daukf_success.KeyFrames[0] as EasingDoubleKeyFrame).Value = height_success;
                    (this.Resources["NotifyShow"] as Storyboard).Begin();
                    // Result panels dismiss themselves: SYNC_RESULT_DELAY_TIME seconds after the
                    // show starts, SyncResultTimer_Tick moves the status on.
                    sync_result_timer.Start();
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL:
                    gridSyncFail.Visibility = Visibility.Visible;
                    gridSyncFail.IsHitTestVisible = true;
                    DoubleAnimationUsingKeyFrames daukf_fail = (this.Resources["NotifyShow"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames;
                    double height_fail = stackpanelSyncFail.Margin.Top + gridSyncFailClose.Height + txtSyncFailTitle.Height + stackpanelSyncFail.Margin.Bottom;
                    (daukf_fail.KeyFrames[0] as EasingDoubleKeyFrame).Value = height_fail;
                    (this.Resources["NotifyShow"] as Storyboard).Begin();
                    sync_result_timer.Start();
                    break;
                default:
                    break;
            }

            // Recorded after the panel is shown so that the next HideBefore turns off input on
            // this panel.
            before_status = AuthorizeStatus;
        }

        /// <summary>
        /// If the status is no longer SUCCESS or FAIL when the tick arrives, for example because a
        /// close handler already set a COMPLETE value, nothing changes and the timer only stops.
        /// </summary>
        private void SyncResultTimer_Tick(object sender, EventArgs e)
        {
            if (AuthorizeStatus == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS)
            {
                AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE;
            }
            else if (AuthorizeStatus == ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL)
            {
                AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL_COMPLETE;
            }

            sync_result_timer.Stop();
        }

        //Authorize Events
        public delegate void AuthorizeRequireEventHandler(object sender);
        /// <summary>
        /// Raised after the open button has already moved the status to SHOW_INFO.
        /// </summary>
        public event AuthorizeRequireEventHandler AuthorizeRequireEvent;
        public delegate void AuthorizeStatusChangedEventHandler(object sender, ConstDefine.PHONE_AUTHORIZE_STATUS status);
        /// <summary>
        /// Raised for every status change right after the hide animation begins, before the new
        /// panel appears.
        /// </summary>
        public event AuthorizeStatusChangedEventHandler AuthorizeStatusChangedEvent;

        /// <summary>
        /// Seconds; the constructor passes it as the seconds part of a TimeSpan, so 2 gives a
        /// two-second delay.
        /// </summary>
        private const int SYNC_RESULT_DELAY_TIME = 2;
        private DispatcherTimer sync_result_timer;
        /// <summary>
        /// Written only in NotifyHide_Completed, including for statuses that have no panel, which
        /// HideBefore's default case ignores.
        /// </summary>
        private ConstDefine.PHONE_AUTHORIZE_STATUS before_status;

        //Authorize Status
        public ConstDefine.PHONE_AUTHORIZE_STATUS AuthorizeStatus
        {
            get { return (ConstDefine.PHONE_AUTHORIZE_STATUS)GetValue(AuthorizeStatusProperty); }
            set { SetValue(AuthorizeStatusProperty, value); }
        }

        /// <summary>
        /// Defaults to NONE; WPF calls the change callback only when the new value differs, so
        /// assigning the current status again neither replays the animation nor raises
        /// AuthorizeStatusChangedEvent.
        /// </summary>
        public static readonly DependencyProperty AuthorizeStatusProperty =
        DependencyProperty.Register("AuthorizeStatus", typeof(ConstDefine.PHONE_AUTHORIZE_STATUS), typeof(SyncNotify),
            new PropertyMetadata(ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_NONE,
            new PropertyChangedCallback(AuthorizeStatusChangedCallback)));

        private static void AuthorizeStatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SyncNotify).SyncAuthorizeStatusChanged((ConstDefine.PHONE_AUTHORIZE_STATUS)e.NewValue);
        }

        public void SyncAuthorizeStatusChanged(ConstDefine.PHONE_AUTHORIZE_STATUS status)
        {
            // Hiding starts before listeners are notified; the new panel is shown later from the
            // storyboard's Completed handler.
            HideBefore();

            if (AuthorizeStatusChangedEvent != null)
            {
                AuthorizeStatusChangedEvent(this, status);
            }
        }

        private void HideBefore()
        {
            // Only the previously shown panel loses hit testing, so it cannot be clicked while it
            // animates out.
            switch (before_status)
            {
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START:
                    gridSyncOpen.IsHitTestVisible = false;
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SHOW_INFO:
                    gridSyncInfo.IsHitTestVisible = false;
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL:
                    gridSyncFail.IsHitTestVisible = false;
                    break;
                case ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS:
                    gridSyncSuccess.IsHitTestVisible = false;
                    break;
                default:
                    break;
            }

            (this.Resources["NotifyHide"] as Storyboard).Begin();
        }

        /// <summary>
        /// Moves from the open panel to the info panel, then asks listeners to start authorization.
        /// </summary>
        private void btnSyncOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SHOW_INFO;
            if (AuthorizeRequireEvent != null)
            {
                AuthorizeRequireEvent(this);
            }
        }

        private void gridSyncOpenClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_NONE;
        }

        private void btnSyncInfoOK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both the OK button and the close box of the info panel return to the START panel.
            AuthorizeStatus =ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START;
        }

        private void gridSyncInfoClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_START;
        }

        /// <summary>
        /// Closing a result panel skips the timer wait; the pending tick then finds a COMPLETE
        /// status and only stops the timer.
        /// </summary>
        private void gridSyncSuccessClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_SUCCESS_COMPLETE;
        }

        private void gridSyncFailClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AuthorizeStatus = ConstDefine.PHONE_AUTHORIZE_STATUS.AUTHORIZE_STATUS_FAIL_COMPLETE;
        }
    }
}
