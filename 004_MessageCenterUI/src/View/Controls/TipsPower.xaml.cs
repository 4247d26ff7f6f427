/*
 * A battery panel that builds one row control per PowerMessage item, puts the item count in the
 * title and sizes the chart to match the rows. Chart data comes in through the ChartMessage
 * overload. Clicks on the main button and on the control are sent to MessageVM with the stored
 * message's Guid.
 */
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using MessageCenterUI.View.SimpleControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageCenterUI.View.Controls
{
    /// <summary>
    /// 电池电量
    /// </summary>
    public partial class TipsPower : UserControl
    {
        /// <summary>
        /// 常数定义
        /// </summary>
        private const int DATA_ITEM_TYPE1_HEIGHT = 28;              /*列表子项高度*/
        private const int BOTTOM_AND_SPLIT_HEIGHT = 38;             /*底部区域正文和底部按钮总高度*/

        /// <summary>
        /// Set by DataBinding(PowerMessage), and used by the title refresh and the click handlers,
        /// which all do nothing while it is null.
        /// </summary>
        PowerMessage data_context = null;       /*数据上下文*/

        /// <summary>
        /// 构造函数
        /// </summary>
        public TipsPower()
        {
            InitializeComponent();
            powerChart.SetChartDesStatus(false);
        }

        /// <summary>
        /// 根据数值刷新UI
        /// </summary>
        /// <param name="message_power">内容信息对象</param>
        public void DataBinding(PowerMessage message_power)
        {
            //更换为新的上下文
            DataContext = message_power;
            // The list is cleared and rebuilt on every call, so each item gets exactly one row.
            data_context = message_power;
            //刷新列表
            stackpanelItemType1.Children.Clear();
            for (int i = 0; i < message_power.Items.Count; i++)
            {
                SimpleControls.DataItemType1 item = new SimpleControls.DataItemType1();
                // Each row is added to the panel before its own DataBinding is called.
                stackpanelItemType1.Children.Add(item);
                item.DataBinding(message_power.Items[i]);
            }
            //刷新标题栏
            txtTitle.Text = string.Format(UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_POWER_TITLE").ToString(), message_power.Items.Count);
            //刷新图标高度
            powerChart.SetChartHeight(message_power.Items.Count * DATA_ITEM_TYPE1_HEIGHT + BOTTOM_AND_SPLIT_HEIGHT);
            // The height is 28 per item plus 38, so 3 items give 122, and it is applied both
            // through SetChartHeight and to the chart's Height.
            powerChart.Height = message_power.Items.Count * DATA_ITEM_TYPE1_HEIGHT + BOTTOM_AND_SPLIT_HEIGHT;
        }

        /// <summary>
        /// 刷新标题栏电池数目
        /// </summary>
        public void RefreshPowerTitle()
        {
            if (data_context != null)
            {
                // The title uses the item count of the stored message again, through the same
                // resource format string as DataBinding.
                txtTitle.Text = string.Format(UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_POWER_TITLE").ToString(), data_context.Items.Count);
            }
        }

        /// <summary>
        /// 通过图表信息设置图表数据
        /// </summary>
        /// <param name="message_chart">图表信息</param>
        public void DataBinding(ChartMessage message_chart)
        {
            // Only the chart gets this data, and the item list and the title stay as they are.
            powerChart.AddMessage(message_chart);
        }

        /// <summary>
        /// 提醒按钮点击
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">附加参数</param>
        private void btnMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The main button reply has an empty payload.
            if (data_context == null)
            {
                return;
            }
            //触发主按钮点击事件
            ViewModel.MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_MAIN_BTN, "");
        }

        /// <summary>
        /// Item部分点击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">附加参数</param>
        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A left-button release anywhere on the control sends an item-click reply, as long as
            // a message is bound.
            if (data_context == null)
            {
                return;
            }
            //触发Item点击事件
            ViewModel.MessageVM.GetInstance().SetUIReply(data_context.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_ITEM, "");
        }
    }
}
