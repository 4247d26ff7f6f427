/*
 * Shows a chart tile for one ChartMessage with a title and a performance-mode selector. The title
 * reads power or CPU usage depending on App.is_support_power. DataBinding hands the message to
 * powerChart, and DrawLine later asks the same chart to draw. SetPerformanceStatus is the single
 * place that stores the mode, updates the label, marks the matching option and shows or hides the
 * selector. The popup click handler and RefreshPerformanceStatus both go through it. A tooltip
 * with the full text appears only when the measured text is wider than the space it has.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using MessageCenterUI.Model;
using MessageCenterUI.ViewModel;
using MessageCenterUI.Common;
using MessageCenterUI.View.SimpleControls;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// TipsDefault.xaml 的交互逻辑
    /// </summary>
    public partial class TipsDefault : UserControl
    {
        private ChartMessage data_context;
        /// <summary>
        /// Starts at TOOLS_NONE, so calling RefreshPerformanceStatus before any mode is set
        /// collapses the selector grid.
        /// </summary>
        private ConstDefine.TOOLS_PERFORMANCE_TYPE performanceStatus = ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_NONE;
        public TipsDefault()
        {
            InitializeComponent();
            // InitUI must follow InitializeComponent because it reads the named elements txtTitle,
            // imageTitleIcon and tip.
            InitUI();
        }
        public void InitUI()
        {
            if (App.is_support_power)
            {
                txtTitle.Text = MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_DEFAULT_POWER_TITLE").ToString();
            }
            else
            {
                txtTitle.Text = MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_DEFAULT_CPU_USAGE_TITLE").ToString();
            }
            //阿文右对齐
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(App.currentLang, false);
            // Only the title icon is mirrored for right-to-left cultures; the rest of the layout
            // keeps its direction.
            if (cultureInfo.TextInfo.IsRightToLeft)
            {
                this.imageTitleIcon.FlowDirection = FlowDirection.RightToLeft;
            }
            //Tooltips
            this.tip.Visibility = Visibility.Hidden;
            int MAX_ITEM_HEIGHT = 30;
            FormattedText formatText = UICommonTools.GetNormalStringWidth(txtTitle.Text, txtTitle, MAX_ITEM_HEIGHT);
            // The width is truncated to int before comparing. With NaN (Auto) as txtTitle.Width
            // the comparison is false, so the tooltip stays hidden.
            if ((int)formatText.Width > txtTitle.Width)
            {
                tip.Content = txtTitle.Text;
                tip.Visibility = Visibility.Visible;
            }
        }
        public void DataBinding(ChartMessage message_chart)
        {
            // DataContext is set before the chart gets the message, so XAML bindings and the chart
            // see the same object.
            this.DataContext = message_chart;
            data_context = message_chart;
            this.powerChart.AddMessage(message_chart);
        }
        public void DrawLine()
        {
            this.powerChart.DrawLine();
        }
        public void RefreshPerformanceStatus()
        {
            SetPerformanceStatus(performanceStatus);
        }
        public void SetPerformanceStatus(ConstDefine.TOOLS_PERFORMANCE_TYPE status)
        {
            performanceStatus = status;
            // Any mode other than TOOLS_NONE makes the selector visible, including values the
            // switch below does not handle.
            gridPerformance.Visibility = status == ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_NONE ? Visibility.Collapsed : Visibility.Visible;
            // All three are cleared first so that at most one option stays selected. In the
            // default case none is selected and txtPerformance keeps its previous text.
            performanceOption0.OptionSelected = false;
            performanceOption1.OptionSelected = false;
            performanceOption2.OptionSelected = false;
            switch (status)
            {
                case ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_BALANCE:
                    txtPerformance.Text = MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_CPU_MODE_0").ToString();
                    performanceOption0.OptionSelected = true;
                    break;
                case ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_PERFORMANCE:
                    txtPerformance.Text = MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_CPU_MODE_1").ToString();
                    performanceOption1.OptionSelected = true;
                    break;
                case ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_ENERGY:
                    txtPerformance.Text = MessageCenterUI.Common.UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_CPU_MODE_2").ToString();
                    performanceOption2.OptionSelected = true;
                    break;
                default:
                    break;
            }
            //Tooltips
            int MAX_ITEM_HEIGHT = 30;
            // The performance label uses a fixed 110 limit rather than the control's own width. A
            // label measuring 120.7 truncates to 120 > 110, so the tooltip shows. One measuring
            // 110.9 truncates to 110, so it hides.
            int MAX_PERFORMANCE_WIDTH = 110;
            FormattedText formatText = UICommonTools.GetNormalStringWidth(txtPerformance.Text, txtPerformance, MAX_ITEM_HEIGHT);
            if ((int)formatText.Width > MAX_PERFORMANCE_WIDTH)
            {
                // Uses the measured string, which is the same text as txtPerformance.Text.
                tipPerformance.Content = formatText.Text;
                tipPerformance.Visibility = Visibility.Visible;
            }
            else
            {
                tipPerformance.Visibility = Visibility.Hidden;
            }

        }
        private void performanceOption_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupPerformance.IsOpen = false;
            // Expects the sender to be a PerformanceOptionButton. The digit in its name is the
            // index sent to CommonVM and maps to the mode applied locally.
            switch ((sender as PerformanceOptionButton).Name)
            {
                case "performanceOption0":
                    CommonVM.GetInstance().SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_PERFORMANCE_SET, "0");
                    // The new mode is shown at once, without waiting for any answer to the reply
                    // sent just before.
                    SetPerformanceStatus(ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_BALANCE);
                    break;
                case "performanceOption1":
                    CommonVM.GetInstance().SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_PERFORMANCE_SET, "1");
                    SetPerformanceStatus(ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_PERFORMANCE);
                    break;
                case "performanceOption2":
                    CommonVM.GetInstance().SetUIReply(CommonVM.WND_UI_REPLY_EVENT.WND_UI_REPLY_EVENT_PERFORMANCE_SET, "2");
                    SetPerformanceStatus(ConstDefine.TOOLS_PERFORMANCE_TYPE.TOOLS_ENERGY);
                    break;
                default:
                    break;
            }
        }
        private void gridPerformance_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every option takes the widest option's width so the list lines up. Widths 80, 95 and
            // 70 all become 95.
            double widestOption = Math.Max(Math.Max(performanceOption0.GetOptionWidth(), performanceOption1.GetOptionWidth()), performanceOption2.GetOptionWidth());
            performanceOption0.Width = widestOption;
            performanceOption1.Width = widestOption;
            performanceOption2.Width = widestOption;
            popupPerformance.PlacementTarget = gridPerformance;
            popupPerformance.Placement = PlacementMode.Bottom;
            popupPerformance.VerticalOffset = 0;
            popupPerformance.PopupAnimation = PopupAnimation.Fade;
            popupPerformance.IsOpen = true;
            // StaysOpen is false, so a click outside the popup closes it without choosing a mode.
            popupPerformance.StaysOpen = false;
        }

    }
}
