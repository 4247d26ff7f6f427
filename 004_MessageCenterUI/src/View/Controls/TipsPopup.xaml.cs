/*
 * Shows one message popup inside a host panel. It binds a popup message model, measures its
 * content and button texts, and animates its height when it opens, folds, unfolds or closes.
 * InsertIntoParent calls UpdateContext, which runs InitUI to build the item list, measure the
 * content into formatted_content_text and size the bottom buttons, and only then applies the fold
 * state, whose heights depend on those results. User actions and the close-delay countdown are
 * reported through MessageVM.SetUIReply with the message Guid. RemoveTips stops the countdown and
 * takes the control out of the panel it was inserted into, either directly or after the close
 * animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using MessageCenterUI.ViewModel;
using MessageCenterUI.View.SimpleControls;
using MessageCenterUI.Common;

using System.Timers;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// TipsPopup.xaml 的交互逻辑
    /// </summary>
    public partial class TipsPopup : UserControl, ITipsBase
    {
        #region CONST_VALUES
        /// <summary>
        /// Pixel sizes that the animation targets are summed from. The open, fold and unfold
        /// heights are built from these values and measured text rather than from a layout pass, so
        /// changing one changes the height the popup animates to.
        /// </summary>
        private const int CONTAINER_TOP_BOTTOM_MARGIN = 20;
        private const int TITLE_HEIGHT = 32;
        private const int TITLE_CONTENT_GAP = 4;
        private const int CONTENT_MARGIN_TOP = 4;
        private const int LIST_MARGIN_TOP = 4;
        private const int NO_BUTTON_MARGIN_BOTTOM = 16;
        private const int CHECKBOX_CONTAINER_HEIGHT = 32;
        /// <summary>
        /// Content measured taller than 36 gets the inline fold button. When unfolded, that content
        /// is held at 54 high, three times the 18 single-line height.
        /// </summary>
        private const int TXTCONTENT_TWO_LINES_HEIGHT = 36;
        private const int TXTCONTENT_MAX_HEIGHT = 54;
        private const int TXTCONTENT_SINGLE_HEIGHT = 18;
        private const int TXTCONTENT_ELLIPSIS_WIDTH = 232;
        private const int CONTENT_SINGLE_HEIGHT = 24;
        private const int INTERVAL = 1000;
        private const int ITEM_TYPE2_HEIGHT = 28;
        /// <summary>
        /// These offsets shift the drop list 4 up and 10 left of its spot below the clicked button.
        /// </summary>
        private const int DROPLIST_VERTICAL_OFFSET = -4;
        private const int DROPLIST_HORIZONTAL_OFFSET = -10;
        private const int MARGIN_BOTTOM_DROP_BUTTON = 10;
        private const int MARGIN_COUNT_DOWN = 4;
        /// <summary>
        /// Used both as the unfolded content MaxWidth and as the base width shared out among the
        /// bottom buttons in AverageDivideMaxWidth.
        /// </summary>
        private const int AVAILABLE_WIDTH = 264;
        private const int MARGIN_BOTTOM_BUTTON = 40;
        private const int COUNT_DOWN_HEIGHT = 22;
        private const int MAX_BOTTOM_BUTTON_HEIGHT = 36;
        private const int NO_BUTTON_MARGIN_LEFT = 8;
        #endregion

        #region Image_Resource
        /// <summary>
        /// The expand arrow is shown while folded and the fold arrow while unfolded, on both
        /// btnFold and txtContentBtnFold.
        /// </summary>
        readonly string expand = "pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_Public_arrow_expend_grey.png";
        readonly string fold = "pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_Public_arrow_pack up_grey.png";
        readonly string closeHover = "pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_hover.png";
        readonly string closeNormal = "pack://application:,,,/MessageCenterUI;component/Resource/Image/ic_notification_close_normal.png";
        #endregion

        /// <summary>
        /// The message on display. It is null until UpdateContext runs, so the ITipsBase methods
        /// and several handlers check it before use.
        /// </summary>
        MessageCenterUI.Model.PopupMessage data_context = null;

        /// <summary>
        /// Measured size of the content text, set in InitUI. The open, fold and unfold heights and
        /// the fold button visibility are all derived from its Height.
        /// </summary>
        private FormattedText formatted_content_text = null;

        /// <summary>
        /// Counts down CloseDelay. It is created in UserControl_Loaded and stopped by RemoveTips or
        /// when the delay reaches zero.
        /// </summary>
        private System.Timers.Timer autoCloseTimer;

        #region Fold_DependencyProperty
        /// <summary>
        /// True means folded. The default is true, and each change re-runs the fold layout through
        /// the property callback.
        /// </summary>
        public bool FoldTag
        {
            get { return (bool)GetValue(FoldTagProperty); }
            set { SetValue(FoldTagProperty, value); }
        }
        public static readonly DependencyProperty FoldTagProperty = DependencyProperty.Register("FoldTag", typeof(bool), typeof(TipsPopup),
            new PropertyMetadata(true, new PropertyChangedCallback(OnFoldTagChangedCallback)));

        /// <summary>
        /// A dependency property callback fires only when the value actually changes, so assigning
        /// FoldTag its current value does nothing here. UpdateContext calls SetFoldTagStatus
        /// directly to cover that case.
        /// </summary>
        private static void OnFoldTagChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TipsPopup).SetFoldTagStatus((bool)e.NewValue);
        }

        /// <summary>
        /// Computes the target height for the FoldAction storyboard's first keyframe, switches the
        /// controls between folded and unfolded layout, then starts the animation. It relies on
        /// InitUI having already set formatted_content_text, the item list and the bottom button
        /// visibility. The keyframe is the same object on every run, so it is reset to 0 before
        /// each sum.
        /// </summary>
        private void SetFoldTagStatus(bool fold_tag)
        {
            DoubleAnimationUsingKeyFrames doubleAnimation = ((this.Resources["FoldAction"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames);
            EasingDoubleKeyFrame keyFrame = doubleAnimation.KeyFrames[0] as EasingDoubleKeyFrame;
            keyFrame.Value = 0;
            // The inline fold button's visibility is only revisited when there is no content
            // title; with a title it keeps its earlier state.
            if (!String.IsNullOrEmpty(data_context.ContentTitle))
            {
                // The content-title row is one single line high and stays visible even when folded.
                keyFrame.Value = CONTENT_SINGLE_HEIGHT;
            }
            else if (formatted_content_text != null && formatted_content_text.Height > TXTCONTENT_TWO_LINES_HEIGHT)
            {
                // Without a content title, text taller than 36 gets the inline fold button. The
                // fold and unfold steps then test that visibility to pick docking and size.
                txtContentBtnFold.Visibility = Visibility.Visible;
            }
            else
            {
                txtContentBtnFold.Visibility = Visibility.Collapsed;
            }
            if (fold_tag)
            {
                FrameFoldUI(keyFrame);
            }
            else
            {
                FrameUnFoldUI(keyFrame);
            }
            (this.Resources["FoldAction"] as Storyboard).Begin();
            // Forces a layout pass at once so the new wrapping, docking and sizes are in place as
            // the storyboard starts.
            this.UpdateLayout();
        }
        /// <summary>
        /// Folded layout: text on one line, a fixed 28 added for any content and 32 for any list.
        /// For example, with no content title, some content and three items, the target is 0 + 28 +
        /// 32 = 60. When TotalText is set, the item list is swapped for the total-text panel.
        /// </summary>
        private void FrameFoldUI(EasingDoubleKeyFrame frame)
        {
            btnFold.Fill = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(expand)));
            txtContentBtnFold.Fill = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(expand)));
            if (formatted_content_text != null && formatted_content_text.Height > 0)
            {
                frame.Value += 28;
            }
            if (stackpanelItemType2.Children.Count > 0)
            {
                frame.Value += 32;
            }
            txtContent.TextWrapping = TextWrapping.NoWrap;
            if (!String.IsNullOrEmpty(data_context.TotalText))
            {
                totalTextPanel.Visibility = Visibility.Visible;
                stackpanelItemType2.Visibility = Visibility.Collapsed;
            }
            // With the inline fold button shown, the text is held to one 18-high line, 232 wide,
            // and docked left instead of top.
            if (txtContentBtnFold.Visibility == Visibility.Visible)
            {
                txtContent.MaxWidth = TXTCONTENT_ELLIPSIS_WIDTH;
                txtContent.Height = TXTCONTENT_SINGLE_HEIGHT;
                DockPanel.SetDock(txtContent, Dock.Left);
            }
        }
        /// <summary>
        /// Unfolded layout: the target grows by the real content height, the inline fold button
        /// row, every list item, a bottom margin when there are no buttons, and the checkbox row.
        /// For example, with no content title, one 18-high line, two items under a 4-pixel list
        /// margin, visible buttons and no checkbox: 0 + max(18, 24) + 4 + 4 + 2 × 28 = 88.
        /// </summary>
        private void FrameUnFoldUI(EasingDoubleKeyFrame frame)
        {
            btnFold.Fill = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(fold)));
            txtContentBtnFold.Fill = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri(fold)));
            if (formatted_content_text != null && formatted_content_text.Height > 0)
            {
                txtContent.TextWrapping = TextWrapping.Wrap;
                // Text over 36 is capped at 54 high and 264 wide and adds a fixed 58. Shorter text
                // uses its own height, at least 24, plus the 4 gap, so text exactly 36 high adds
                // 40.
                if (formatted_content_text.Height > TXTCONTENT_TWO_LINES_HEIGHT)
                {
                    frame.Value += 58;
                    txtContent.MaxWidth = AVAILABLE_WIDTH;
                    txtContent.Height = TXTCONTENT_MAX_HEIGHT;
                }
                else
                {
                    frame.Value += Math.Max(formatted_content_text.Height, CONTENT_SINGLE_HEIGHT) + TITLE_CONTENT_GAP;
                    txtContent.Height = formatted_content_text.Height;
                }
            }
            if (txtContentBtnFold.Visibility == Visibility.Visible)
            {
                // Docking the text to the top puts the button row under it, which adds 24.
                frame.Value += 24;
                DockPanel.SetDock(txtContent, Dock.Top);
            }
            if (stackpanelItemType2.Children.Count > 0)
            {
                frame.Value += stackpanelItemType2.Margin.Top + stackpanelItemType2.Children.Count * ITEM_TYPE2_HEIGHT;
            }
            // Bottom button visibility was set by InitUI, which runs before this, so it is already
            // current here.
            if (gridBottomBtn.Visibility == Visibility.Collapsed)
            {
                frame.Value += NO_BUTTON_MARGIN_BOTTOM;
            }
            if (!String.IsNullOrEmpty(data_context.CheckboxText))
            {
                frame.Value += CHECKBOX_CONTAINER_HEIGHT;
            }
            // The unfolded state always shows the full list and never the total-text summary.
            totalTextPanel.Visibility = Visibility.Collapsed;
            stackpanelItemType2.Visibility = Visibility.Visible;
        }
        #endregion
        /// <summary>
        /// The open and close storyboards' Completed events are hooked once here, since the same
        /// storyboards are restarted on every open and close.
        /// </summary>
        public TipsPopup()
        {
            InitializeComponent();

            (this.Resources["OpenAction"] as Storyboard).Completed += OpenAction_Completed;
            (this.Resources["CloseAction"] as Storyboard).Completed += CloseAction_Completed;

            // The countdown format string is read once and reused for every countdown text.
            countDownDesc = UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_COUNT_DOWN").ToString();
        }

        /// <summary>
        /// Stopping the storyboard drops its animated Height, reverting to the local 0 set before
        /// opening. NaN then lets the popup size to its content.
        /// </summary>
        private void OpenAction_Completed(object sender, EventArgs e)
        {
            (this.Resources["OpenAction"] as Storyboard).Stop();
            this.Height = Double.NaN;
            if (data_context == null)
            {
                return;
            }
        }
        /// <summary>
        /// Binds a new message: the context must be a PopupMessage with non-null button texts,
        /// since ToUpper is called on each in the model itself. InitUI rebuilds the view, and
        /// FoldStatus picks the fold state; a value other than the three handled ones keeps the
        /// current FoldTag. SetFoldTagStatus is called directly because an unchanged FoldTag fires
        /// no callback, and when FoldTag does change, the fold layout runs twice.
        /// </summary>
        public void UpdateContext(Object context)
        {
            data_context = context as MessageCenterUI.Model.PopupMessage;
            data_context.FirstBtnText = data_context.FirstBtnText.ToUpper();
            data_context.SecondBtnText = data_context.SecondBtnText.ToUpper();
            data_context.ThirdBtnText = data_context.ThirdBtnText.ToUpper();
            this.DataContext = data_context;
            InitUI();
            if (data_context.FoldStatus == ConstDefine.FOLD_STATUS.FOLD_STATUS_FOLD)
            {
                FoldTag = true;
            }
            else if (data_context.FoldStatus == ConstDefine.FOLD_STATUS.FOLD_STATUS_UNFOLD || data_context.FoldStatus == ConstDefine.FOLD_STATUS.FOLD_STATUS_NONE)
            {
                FoldTag = false;
            }
            SetFoldTagStatus(FoldTag);
        }

        Panel parent_container = null;
        /// <summary>
        /// Places this popup in the panel at index, clamped to 0..Count; for example, index 9 in a
        /// panel of 3 children inserts at 3. A null data context adds nothing. With animation,
        /// Height starts at 0 and OpenAction grows it to a summed target; without animation, the
        /// height is left to the layout.
        /// </summary>
        public void InsertIntoParent(Panel parent_container, Object dataContext, bool animation, int index = 0)
        {
            if (dataContext == null)
            {
                return;
            }
            if (index < 0)
            {
                index = 0;
            }
            if (index > parent_container.Children.Count)
            {
                index = parent_container.Children.Count;
            }
            this.parent_container = parent_container;
            if (animation)
            {
                // Height is set to 0 before insertion so the popup doesn't appear at full size
                // before OpenAction starts.
                this.Height = 0;
                // UpdateContext runs before the insert, so data_context is bound by the time
                // UserControl_Loaded reads it.
                UpdateContext(dataContext);

                parent_container.Children.Insert(index, this);
                DoubleAnimationUsingKeyFrames doubleAnimation = ((this.Resources["OpenAction"] as Storyboard).Children[0] as DoubleAnimationUsingKeyFrames);
                EasingDoubleKeyFrame KeyFrame = doubleAnimation.KeyFrames[0] as EasingDoubleKeyFrame;
                // The open target starts from a base of 20 + 32 + 4 = 56, then adds the title row,
                // the measured content plus the 4 gap, the button grid or a 16 margin, and the
                // checkbox row. For example, with a title, 36-high content, a button grid whose
                // ActualHeight is 40 and no checkbox: 56 + 24 + 40 + 40 = 160.
                KeyFrame.Value = CONTAINER_TOP_BOTTOM_MARGIN + TITLE_HEIGHT + CONTENT_MARGIN_TOP;

                if (!string.IsNullOrEmpty(data_context.ContentTitle))
                {
                    KeyFrame.Value += CONTENT_SINGLE_HEIGHT;
                }
                if (formatted_content_text != null && formatted_content_text.Height > 0)
                {
                    KeyFrame.Value += formatted_content_text.Height + TITLE_CONTENT_GAP;
                }
                if (!String.IsNullOrEmpty(data_context.FirstBtnText))
                {
                    // The grid's height is taken from its last measured ActualHeight rather than
                    // computed.
                    KeyFrame.Value += gridBottomBtn.ActualHeight;
                }
                else
                {
                    KeyFrame.Value += NO_BUTTON_MARGIN_BOTTOM;
                }
                if (!String.IsNullOrEmpty(data_context.CheckboxText))
                {
                    KeyFrame.Value += CHECKBOX_CONTAINER_HEIGHT;
                }
                (this.Resources["OpenAction"] as Storyboard).Begin();
            }
            else
            {
                this.Height = Double.NaN;
                UpdateContext(dataContext);
                parent_container.Children.Insert(index, this);
            }
        }
        /// <summary>
        /// Hit testing is turned off first so no clicks reach the popup while it closes, and the
        /// countdown is stopped. The animated path sets the third CloseAction animation's first
        /// keyframe to gridContent.Height and removes the control in CloseAction_Completed; the
        /// direct path removes it now. Without an earlier InsertIntoParent there is no panel to
        /// remove from.
        /// </summary>
        public void RemoveTips(bool animation = true)
        {
            this.IsHitTestVisible = false;
            this.autoCloseTimer?.Stop();
            if (animation)
            {
                DoubleAnimationUsingKeyFrames doubleanimation = ((this.Resources["CloseAction"] as Storyboard).Children[2] as DoubleAnimationUsingKeyFrames);
                EasingDoubleKeyFrame KeyFrame = doubleanimation.KeyFrames[0] as EasingDoubleKeyFrame;
                KeyFrame.Value = gridContent.Height;
                (this.Resources["CloseAction"] as Storyboard).Begin();
            }
            else
            {
                if (parent_container != null)
                {
                    parent_container.Children.Remove(this);
                }
            }
        }

        #region ITipsBase
        /// <summary>
        /// Reports TIPS_LEVEL_NONE while no message is bound.
        /// </summary>
        public ConstDefine.TIPS_LEVEL GetTipsLevel()
        {
            if (data_context == null)
            {
                return ConstDefine.TIPS_LEVEL.TIPS_LEVEL_NONE;
            }
            return data_context.Level;
        }

        /// <summary>
        /// Returns -1 to mark a popup with no message bound.
        /// </summary>
        public long GetTipsTimestamp()
        {
            if (data_context == null)
            {
                return -1;
            }
            return data_context.Timestamp;
        }
        #endregion
        string countDownDesc = string.Empty;
        /// <summary>
        /// Formats the countdown text through CommonTools from a raw resource string and a seconds
        /// count, in the current language, into a 1024-byte buffer. The buffer is read as UTF-16,
        /// so it holds up to 512 characters, and is cut at the first zero character, which the
        /// output must contain. On failure it logs and returns an empty string; on success the text
        /// is upper-cased like the button texts.
        /// </summary>
        private string GetTranslatedCountdownText(string rawString, int seconds)
        {
            int[] arguments = { seconds };

            byte[] textData = new byte[1024];

            string targetString = string.Empty;
            bool retVal = CommonTools.GetMultiVarStrForDotnet(rawString, arguments, arguments.Length, App.currentLang, textData, 1024);
            if (!retVal)
            {
                LogTools.LOGGER_ERROR("GetTranslatedCountdownText GetMultiVarStrForDotnet  returns false");
                return targetString;
            }
            targetString = Encoding.Unicode.GetString(textData);
            targetString = targetString.Substring(0, targetString.IndexOf('\0'));

            return targetString.ToUpper();
        }

        private void AverageDivideMaxWidth(int extraMinus, bool isCountDown = false)
        {
            int btnNum = 0;
            if (!string.IsNullOrEmpty(data_context.FirstBtnText))
            {
                btnNum++;
            }
            if (!string.IsNullOrEmpty(data_context.SecondBtnText))
            {
                btnNum++;
            }
            if (!string.IsNullOrEmpty(data_context.ThirdBtnText))
            {
                btnNum++;
            }
            if (btnNum == 0)
            {
                return;
            }
            // Width shared by the buttons: 264, minus extraMinus per button, plus 24. For example,
            // three buttons with extraMinus 40 give 264 - 120 + 24 = 168.
            int availableWidth = AVAILABLE_WIDTH - extraMinus * btnNum + NO_BUTTON_MARGIN_BOTTOM + NO_BUTTON_MARGIN_LEFT;
            // The division is done in integers before the conversion to double, so any remainder
            // is dropped: 168 / 3 = 56, and 170 / 3 would also give 56.
            double average = availableWidth / btnNum;
            double countdownWidth = 0.0;
            // With a countdown, its text width plus the 4 margin is split evenly and taken off
            // each button's share. For example, a 62-wide countdown over two buttons removes (62 +
            // 4) / 2 = 33 from each.
            if (isCountDown)
            {
                double spans = System.TimeSpan.FromMilliseconds(data_context.CloseDelay).TotalSeconds;
                // Seconds are rounded half away from zero: 2500 ms shows 3 and 2400 ms shows 2.
                int seconds = (int)Math.Round(spans, MidpointRounding.AwayFromZero);

                txtCountdown.Text = GetTranslatedCountdownText(countDownDesc, seconds);
                FormattedText countdown_text = UICommonTools.GetNormalStringWidth(txtCountdown.Text, txtCountdown, COUNT_DOWN_HEIGHT);
                if (countdown_text != null)
                {
                    countdownWidth = (countdown_text.Width + MARGIN_COUNT_DOWN) / btnNum;
                    txtCountdown.Width = countdown_text.Width;
                }
            }
            FormattedText first_text = UICommonTools.GetNormalStringWidth(data_context.FirstBtnText, txtFirstButton, MAX_BOTTOM_BUTTON_HEIGHT);
            FormattedText second_text = UICommonTools.GetNormalStringWidth(data_context.SecondBtnText, txtSecondButton, MAX_BOTTOM_BUTTON_HEIGHT);
            FormattedText third_text = UICommonTools.GetNormalStringWidth(data_context.ThirdBtnText, txtThirdButton, MAX_BOTTOM_BUTTON_HEIGHT);
            // With no first button text, the second button gets a -16 left margin; with no second
            // text either, the third does too. This moves the leading shown button left.
            if (String.IsNullOrEmpty(data_context.FirstBtnText))
            {
                secondBtn.Margin = new Thickness(-16, 4, 0, 8);
                if (String.IsNullOrEmpty(data_context.SecondBtnText))
                {
                    thirdBtn.Margin = new Thickness(-16, 4, 0, 8);
                }
            }
            // Buttons keep their measured widths when all of them fit. Otherwise each is capped at
            // the average share less the countdown share, so a short one stays narrow. For
            // example, widths 80, 50 and 70 against 168 with no countdown become 56, 50 and 56.
            if (first_text.Width + second_text.Width + third_text.Width > availableWidth)
            {
                txtFirstButton.Width = Math.Min(first_text.Width, average - countdownWidth);
                txtSecondButton.Width = Math.Min(second_text.Width, average - countdownWidth);
                txtThirdButton.Width = Math.Min(third_text.Width, average - countdownWidth);
            }
            else
            {
                txtFirstButton.Width = first_text.Width;
                txtSecondButton.Width = second_text.Width;
                txtThirdButton.Width = third_text.Width;
            }
            SetButtonTextMaxWidth();
        }

        /// <summary>
        /// Copies each button text's Width into its MaxWidth, so both hold the width
        /// AverageDivideMaxWidth chose.
        /// </summary>
        private void SetButtonTextMaxWidth()
        {
            txtFirstButton.MaxWidth = txtFirstButton.Width;
            txtSecondButton.MaxWidth = txtSecondButton.Width;
            txtThirdButton.MaxWidth = txtThirdButton.Width;
        }
        /// <summary>
        /// Picks the per-button margin for the width split by popup type: 40 for common and list
        /// popups, 50 for drop-list popups. The countdown variant is used only for common popups
        /// whose CloseDelay is above 0 and whose AutoClose is false, the same test
        /// UserControl_Loaded uses to show the countdown. Picture popups and any unlisted type
        /// leave the button widths untouched.
        /// </summary>
        private void CalculateBottomButtonMaxWidth()
        {
            switch (data_context.Type)
            {
                case ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_COMMON:
                    if (data_context.CloseDelay > 0 && !data_context.AutoClose)
                    {
                        AverageDivideMaxWidth(MARGIN_BOTTOM_BUTTON, true);
                    }
                    else
                    {
                        AverageDivideMaxWidth(MARGIN_BOTTOM_BUTTON);
                    }
                    break;
                case ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_DROPLIST:
                    AverageDivideMaxWidth(50);
                    break;
                case ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_LIST:
                    AverageDivideMaxWidth(MARGIN_BOTTOM_BUTTON);
                    break;
                case ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_PICTURE:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the view from data_context. UpdateContext calls it before applying the fold
        /// state because SetFoldTagStatus reads what it sets.
        /// </summary>
        private void InitUI()
        {
            if (data_context == null)
            {
                return;
            }
            // Items are recreated from ItemsTxt each time. Each gets the message as Tag and its
            // position as Index, which Button_Click later reports for selected items.
            stackpanelItemType2.Children.Clear();
            for (int i = 0; i < data_context.ItemsTxt.Count; i++)
            {
                DataItemType2 item = new DataItemType2();
                stackpanelItemType2.Children.Add(item);
                item.Tag = data_context;
                item.Index = i;
                item.DataBinding(data_context.ItemsTxt[i]);
            }
            // Without a content title, the content text itself is shown bold in near-black (alpha
            // 230).
            if (String.IsNullOrEmpty(data_context.ContentTitle))
            {
                txtContent.FontWeight = FontWeights.Bold;
                txtContent.Foreground = new SolidColorBrush(Color.FromArgb(230, 0, 0, 0));
            }

            // Hyperlink content is laid out first. Plain Content, when also set, replaces both the
            // text and its measurement, so it is what decides the heights.
            if ((data_context.HyperlinkContent != null) && (data_context.HyperlinkContent != string.Empty))
            {
                UICommonTools.SetHTMLLanguage(txtContent, data_context.HyperlinkContent, HyperlinkClickEvent, txtContent.Width, out formatted_content_text);
                txtContent.Visibility = Visibility.Visible;
            }
            if ((data_context.Content != null) && (data_context.Content != string.Empty))
            {
                txtContent.Text = data_context.Content;
                formatted_content_text = UICommonTools.GetNormalStringSize(data_context.Content, txtContent, txtContent.Width);
                txtContent.Visibility = Visibility.Visible;
            }
            checkboxContainer.Visibility = String.IsNullOrEmpty(data_context.CheckboxText) ? Visibility.Collapsed : Visibility.Visible;
            if (!String.IsNullOrEmpty(data_context.CheckboxText))
            {
                // Called with null arguments only to set the checkbox image for the current
                // IsChecked state.
                CheckboxContainer_MouseLeave(null, null);
            }
            // Button widths are computed before the grid's visibility is set. String concatenation
            // treats null texts as empty, so the grid hides only when all three texts are null or
            // empty.
            CalculateBottomButtonMaxWidth();
            string btnText = data_context.FirstBtnText + data_context.SecondBtnText + data_context.ThirdBtnText;
            bool isNoneButton = String.IsNullOrEmpty(btnText);
            gridBottomBtn.Visibility = isNoneButton ? Visibility.Collapsed : Visibility.Visible;

            // The fold button shows when the content is taller than one 24-high row or there is
            // more than one item. With no measured content the lifted comparison is false, so only
            // the item count decides.
            btnFold.Visibility = (formatted_content_text?.Height > CONTENT_SINGLE_HEIGHT) | stackpanelItemType2.Children.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            // The total-text panel is hidden for a single item or an empty TotalText; otherwise
            // FrameFoldUI and FrameUnFoldUI set its visibility.
            if (stackpanelItemType2.Children.Count == 1 || String.IsNullOrEmpty(data_context.TotalText))
            {
                totalTextPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Takes the popup out of its panel once the close animation that RemoveTips began has
        /// ended.
        /// </summary>
        private void CloseAction_Completed(object sender, EventArgs e)
        {
            if (parent_container != null)
            {
                parent_container.Children.Remove(this);
            }
        }

        /// <summary>
        /// Sends the clicked link's Tag as the reply value and marks the event handled so it goes
        /// no further up the tree.
        /// </summary>
        private void HyperlinkClickEvent(object sender, RoutedEventArgs e)
        {
            if (data_context == null)
            {
                return;
            }
            MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CONTENT_LINK, (sender as Hyperlink).Tag.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// Replies with the option's tag built in Button_Click. An item without a Tag sends
        /// nothing.
        /// </summary>
        private void DroplistItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DroplistItem item = sender as DroplistItem;
            if (item != null && item.Tag != null)
            {
                MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_DROPLIST_BTN, item.Tag.ToString());
            }
        }

        /// <summary>
        /// FoldTag is toggled before the null check, and its callback redoes the fold layout. The
        /// reply carries 1 for folded and 0 for unfolded.
        /// </summary>
        private void btnFold_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FoldTag = !FoldTag;
            if (data_context == null)
            {
                return;
            }
            MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_FOLD_BTN, FoldTag ? "1" : "0");
            e.Handled = true;
        }

        /// <summary>
        /// Only reports the close click; the popup stays in place until RemoveTips is called.
        /// </summary>
        private void btnClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (data_context == null)
            {
                return;
            }
            MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CLOSE_BTN, "");
        }

        /// <summary>
        /// Starts the visible countdown when the message has a CloseDelay and AutoClose is false.
        /// data_context must already be bound, which InsertIntoParent ensures by calling
        /// UpdateContext before inserting.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LogTools.LOGGER_DEBUG("UserControl_Loaded Start.");
            if (data_context.CloseDelay > 0 && !data_context.AutoClose)
            {
                txtCountdown.Visibility = Visibility.Visible;
                double spans = System.TimeSpan.FromMilliseconds(data_context.CloseDelay).TotalSeconds;
                int seconds = (int)Math.Round(spans, MidpointRounding.AwayFromZero);
                txtCountdown.Text = GetTranslatedCountdownText(countDownDesc, seconds);
                // A one-second tick, matching INTERVAL, so each Elapsed call takes 1000 ms off
                // CloseDelay. A timer from an earlier Loaded is closed first, so only one counts.
                this.autoCloseTimer?.Close();
                this.autoCloseTimer = new System.Timers.Timer(INTERVAL);

                this.autoCloseTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.AutoCloseTimer_Elapsed);

                this.autoCloseTimer.Start();

            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the countdown text is
        /// updated through the Dispatcher. CloseDelay is unsigned, and the subtraction stops at
        /// zero instead of wrapping. For example, 2500 ms ticks to 1500 (shows 2), then 500 (shows
        /// 1), then 0, which stops the timer and sends the same reply as the close button.
        /// </summary>
        private void AutoCloseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ulong interval = Convert.ToUInt64(INTERVAL);
            data_context.CloseDelay = data_context.CloseDelay > interval ? data_context.CloseDelay - interval : 0;
            if (data_context.CloseDelay <= 0)
            {
                this.autoCloseTimer?.Stop();
                this.autoCloseTimer?.Close();
                MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CLOSE_BTN, "");
            }
            else
            {
                double spans = System.TimeSpan.FromMilliseconds(data_context.CloseDelay).TotalSeconds;
                int seconds = (int)Math.Round(spans, MidpointRounding.AwayFromZero);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtCountdown.Text = GetTranslatedCountdownText(countDownDesc, seconds);
                }));
            }
        }
        /// <summary>
        /// Passes the refresh on to the bound message, if there is one.
        /// </summary>
        public void UpdateTimestampDescription()
        {
            data_context?.UpdateTimestampDescription();
        }

        /// <summary>
        /// Swaps the close icon to its hover image; GridClose_MouseLeave restores the normal one.
        /// </summary>
        private void GridClose_MouseEnter(object sender, MouseEventArgs e)
        {
            btnClose.Fill = new System.Windows.Media.ImageBrush()
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(closeHover, UriKind.Absolute)),
            };
        }
        private void GridClose_MouseLeave(object sender, MouseEventArgs e)
        {
            btnClose.Fill = new System.Windows.Media.ImageBrush()
            {
                ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(closeNormal, UriKind.Absolute)),
            };
        }

        /// <summary>
        /// A button whose Tag is a non-empty string list opens a drop list of its options instead
        /// of replying. Any other button replies with its Name. When the checkbox list is enabled,
        /// it replies instead with the comma-separated indexes of the selected items, whichever
        /// button was pressed: for example, items 0 and 2 give 0,2, and no selection gives an empty
        /// string.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = sender as FrameworkElement;
            if (button == null)
            {
                return;
            }
            List<string> droplistCtxs = button.Tag as List<string>;
            if (droplistCtxs != null && droplistCtxs.Count > 0)
            {
                // The drop list is rebuilt on each click, so options from another button don't
                // linger.
                droplistContainer.Children.Clear();
                for (int i = 0; i < droplistCtxs.Count; i++)
                {
                    string ctx = droplistCtxs[i];
                    if (!String.IsNullOrEmpty(ctx))
                    {
                        DroplistItem item = new DroplistItem();                        
                        // The option tag is "buttonName_index", for example "secondBtn_1", with
                        // the option's own position, so repeated option texts keep their own
                        // index. Empty options are skipped but still count in the numbering.
                        item.Tag = string.Format("{0}_{1}", button.Name, i);
                        item.MouseLeftButtonUp += DroplistItem_MouseLeftButtonUp;
                        item.optionText.Text = ctx;
                        droplistContainer.Children.Add(item);
                    }
                }

                droplist.PlacementTarget = button;
                droplist.Placement = PlacementMode.Bottom;
                droplist.VerticalOffset = DROPLIST_VERTICAL_OFFSET;
                droplist.HorizontalOffset = DROPLIST_HORIZONTAL_OFFSET;
                droplist.IsOpen = true;
                // With StaysOpen false, a click outside the drop list closes it.
                droplist.StaysOpen = false;
            }
            else
            {
                string buttonResult = string.Empty;
                if (data_context.IsCheckboxListEnabled)
                {
                    foreach (object child in stackpanelItemType2.Children)
                    {
                        DataItemType2 item = child as DataItemType2;
                        if (item != null)
                        {
                            if (item.Data.Selected)
                            {
                                buttonResult += string.Format("{0},", item.Index);
                            }
                        }
                    }
                    buttonResult = buttonResult.TrimEnd(',');
                }
                else
                {
                    buttonResult = button.Name;
                }
                MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_POPUP_BTN, buttonResult);
            }
        }

        /// <summary>
        /// Shows the hover image for the current checked state.
        /// </summary>
        private void CheckboxContainer_MouseEnter(object sender, MouseEventArgs e)
        {
            string path = data_context.IsChecked ? "Checkbox_Selected_Hover@1.5x.png" : "Checkbox_Unselected_Hover@1.5x.png";
            path = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + path;
            BitmapImage image = new BitmapImage(new Uri(path));
            checkboxImage.Source = image;
        }

        /// <summary>
        /// Restores the normal image for the current state; InitUI also calls this to set the first
        /// image.
        /// </summary>
        private void CheckboxContainer_MouseLeave(object sender, MouseEventArgs e)
        {
            string path = data_context.IsChecked ? "Checkbox_selected_Enabled@1.5x.png" : "Checkbox_Unselected_Enabled@1.5x.png";
            path = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + path;
            BitmapImage image = new BitmapImage(new Uri(path));
            checkboxImage.Source = image;
        }

        /// <summary>
        /// Toggles IsChecked in the model, shows the pressed image, and reports 1 for checked or 0
        /// for unchecked.
        /// </summary>
        private void CheckboxContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            data_context.IsChecked = !data_context.IsChecked;
            string path = data_context.IsChecked ? "Checkbox_Selected_Pressed@1.5x.png" : "Checkbox_Unselected_Pressed@1.5x.png";
            path = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + path;
            BitmapImage image = new BitmapImage(new Uri(path));
            checkboxImage.Source = image;
            MessageVM.GetInstance().SetUIReply(data_context.Guid,
                ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CHECKBOX, data_context.IsChecked ? "1" : "0");
        }
    }
}
