/*
 * Keeps a vertical panel of tip cards, plus a status area that is either tipsDefault or tipsPower,
 * a new-function banner and a top fade that follows scrolling. Incoming tips go through
 * RefreshBaseTips. It picks a slot, either the slot of a card being replaced or one from
 * SortItem's level-then-time order, and then creates or updates a card through AddTips or
 * UpdateTips. The ui_items dictionary and stackpanelMessage must stay in step: each stored card is
 * a child of the panel, and removals go through the card's own RemoveTips. Chart and power
 * messages feed whichever status area is visible, and RefreshPowerTips decides which one that is.
 */
using System;
using System.Collections.Generic;
using MessageCenterUI.ViewModel;
using System.Linq;
using MessageCenterUI.Model;
using MessageCenterUI.Common;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Input;
using MessageCenterUI.View.SimpleControls;
using MessageCenterUI.View.Controls;

namespace MessageCenterUI.View.Controls
{
    public partial class GroupTipsMessage
    {
        /// <summary>
        /// Maps a tip's key to its control; only AddTips adds entries and only RemoveBaseTips,
        /// ClearBaseTips and a replacing RefreshBaseTips take them out.
        /// </summary>
        private Dictionary<string, ITipsBase> ui_items = new Dictionary<string, ITipsBase>();

        public GroupTipsMessage()
        {
            this.InitializeComponent();
            this.tipsDefault.DrawLine();
        }

        public void RefreshTimestampDescription()
        {
            // Each card recomputes its own time text; a card may do nothing here.
            foreach (var item in ui_items)
            {
                item.Value.UpdateTimestampDescription();
            }
        }

        public void SetPerformanceStatus(PerformanceStatusMessage message_performance)
        {
            this.tipsDefault.SetPerformanceStatus(message_performance.Status);
        }

        public void RefreshNewFunc(MessageNewFunc message)
        {
            this.UINewFunc.Show(message);
        }

        public void RemoveNewFunc()
        {
            this.UINewFunc.Hide();
        }

        public void RefreshChartMessage(ChartMessage message_chart)
        {
            // Which chart kind is dropped depends on power support: without it battery charts are
            // ignored, and with it CPU-usage charts are ignored.
            if (!App.is_support_power)
            {
                if (message_chart.ChartType == ConstDefine.CHART_TYPE.CHART_TYPE_BATTERY)
                {
                    return;
                }
            }
            else
            {
                if (message_chart.ChartType == ConstDefine.CHART_TYPE.CHART_TYPE_CPU_USAGE)
                {
                    return;
                }
            }

            // Only the visible area gets the data; if both areas are collapsed, the chart is
            // dropped.
            if (tipsDefault.Visibility == System.Windows.Visibility.Visible)
            {
                tipsDefault.DataBinding(message_chart);
            }
            else if (tipsPower.Visibility == System.Windows.Visibility.Visible)
            {
                tipsPower.DataBinding(message_chart);
            }
        }

        public void ClearBaseTips()
        {
            // Each card is removed as TipsRemove removes it, so a countdown card stops its timer.
            foreach (ITipsBase tips in ui_items.Values)
            {
                tips.RemoveTips(false);
            }
            this.stackpanelMessage.Children.Clear();
            ui_items.Clear();
        }

        public void RefreshBaseTips(TipsBase message, bool wnd_active)
        {
            // Phone tips are never shown in this panel.
            if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_PHONE)
            {
                return;
            }

            int index = 0;
            bool animation = false;
            // A card already stored under GuidDes keeps its current position and appears without
            // animation; a new one is placed by SortItem and animates in.
            if (ui_items.ContainsKey(message.GuidDes) == true)
            {
                index = this.stackpanelMessage.Children.IndexOf(ui_items[message.GuidDes] as UIElement);
                animation = false;
            }
            else
            {
                index = this.SortItem(this.stackpanelMessage, message);
                animation = true;
            }

            // The old control is removed from the panel without animation, together with its
            // dictionary entry, so AddTips below puts the new control in its slot.
            if (message.GuidDes != "" && ui_items.ContainsKey(message.GuidDes) == true)
            {
                ui_items[message.GuidDes].RemoveTips(false);
                ui_items.Remove(message.GuidDes);
                CommonTools.SendUICloseTips(message.GuidDes);
            }

            // The lookups below use Guid, not GuidDes. UPDATE only changes a card already stored
            // under Guid, and CREATE_AND_UPDATE creates a card when Guid is unknown and updates it
            // otherwise.
            if (message.ShowMode == ConstDefine.SHOW_MODE.SHOW_MODE_UPDATE)
            {
                UpdateTips(message);
            }
            else if (message.ShowMode == ConstDefine.SHOW_MODE.SHOW_MODE_CREATE)
            {
                AddTips(message, animation, index);
            }
            else if (message.ShowMode == ConstDefine.SHOW_MODE.SHOW_MODE_CREATE_AND_UPDATE)
            {
                if (ui_items.ContainsKey(message.Guid) == false)
                {
                    AddTips(message, animation, index);
                }
                else
                {
                    UpdateTips(message);
                }
            }
        }

        public bool RemoveBaseTips(string guid)
        {
            // Returns false when no card has this key. Otherwise the card's RemoveTips runs with
            // its default argument to take it out of the panel, and the entry is dropped at once.
            if (ui_items.ContainsKey(guid) == true)
            {
                ui_items[guid].RemoveTips();
                ui_items.Remove(guid);
                return true;
            }

            return false;
        }

        public void RefreshPowerTips(PowerMessage message_power)
        {
            // An empty item list switches back to tipsDefault and clears tipsPower's rows. The
            // swap only happens while tipsDefault is collapsed, so repeated empty messages do
            // nothing.
            if (message_power.Items.Count == 0)
            {
                if (tipsDefault.Visibility == System.Windows.Visibility.Collapsed)
                {
                    tipsDefault.Visibility = System.Windows.Visibility.Visible;

                    tipsPower.stackpanelItemType1.Children.Clear();
                    tipsPower.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                // A non-empty list makes tipsPower the visible area and rebinds it on every
                // message, even when it was already visible.
                if (tipsPower.Visibility == System.Windows.Visibility.Collapsed)
                {
                    tipsPower.Visibility = System.Windows.Visibility.Visible;
                    tipsDefault.Visibility = System.Windows.Visibility.Collapsed;
                }

                tipsPower.DataBinding(message_power);
            }
        }

        public void UpdateButtonStatus(string guid, string buttonName, bool enabled)
        {
            // FirstOrDefault on the dictionary yields a pair with a null key when nothing matches,
            // which is how the missing case is detected.
            var pair = ui_items.FirstOrDefault(tip => tip.Key == guid);
            if (pair.Key == null)
            {
                LogTools.LOGGER_ERROR($"can't find tip, guid={guid}");
                return;
            }
            // The button lookup and change run later on the dispatcher, so this method returns
            // before the button changes. The captured pair still holds the card even if it leaves
            // ui_items in between.
            this.Dispatcher.BeginInvoke(new Action(() => {
                var ui = pair.Value as FrameworkElement;
                if (ui == null)
                {
                    LogTools.LOGGER_ERROR($"can't convert keyValue.Value as FrameworkElement, guid={guid}");
                    return;
                }
                // FindName looks the name up in the card's XAML name scope; a name that is missing
                // or is not a Button is logged and ignored.
                var button = ui.FindName(buttonName) as Button;
                if (button == null)
                {
                    LogTools.LOGGER_ERROR($"{buttonName} is not a button, guid={guid}");
                    return;
                }
                button.IsEnabled = enabled;
            }));
        }

        private ITipsBase AddTips(TipsBase message, bool animation, int index)
        {
            // A card already stored under this Guid is left alone and null is returned, so the
            // caller's index goes unused.
            if (ui_items.ContainsKey(message.Guid) == true)
            {
                return null;
            }

            ITipsBase child = null;

            if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_NORMAL)
            {
                child = new TipsNormal();
            }
            else if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_PROCESS)
            {
                child = new TipsProgress();
            }
            else if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_COMMON ||
                message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_DROPLIST ||
                message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_LIST)
            {
                child = new TipsPopup();
            }
            else if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_PROCESS)
            {
                child = new TipsPopupProgress();
            }
            else if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_PICTURE)
            {
                child = new TipsPopupPicture();
            }
            else if (message.Type == ConstDefine.TIPS_TYPE.TIPS_TYPE_POPUP_WND_TYPE_CHAT)
            {
                child = new TipsPopupChat();
            }

            // Types not listed above get no card: nothing enters the panel or ui_items, and null
            // is returned.
            if (child == null)
            {
                return null;
            }

            // The card inserts itself at index, then is stored under Guid, the key later used by
            // UpdateTips, RemoveBaseTips and UpdateButtonStatus.
            child.InsertIntoParent(this.stackpanelMessage, message, animation, index);
            ui_items.Add(message.Guid, child);
            return child;
        }

        private void UpdateTips(TipsBase message)
        {
            // An update for an unknown Guid is dropped silently.
            if (ui_items.ContainsKey(message.Guid) == false)
            {
                return;
            }

            ui_items[message.Guid].UpdateContext(message);
        }

        /// <summary>
        /// Counts the children that should sit above the new tip: higher level first, then, within
        /// one level, the larger timestamp first. Example: children at levels 3, 3, 1 with
        /// timestamps 200, 100, 50 and a tip of level 3 at 150 give index 1, between the two
        /// level-3 cards. Every child is scanned, so the result is a correct slot only while the
        /// panel is already in this order. Every child must also be an ITipsBase.
        /// </summary>
        private int SortItem(Panel parent, TipsBase message)
        {
            int index = 0;
            for (int i = 0; i < parent.Children.Count; i++)
            {
                ConstDefine.TIPS_LEVEL level = (parent.Children[i] as ITipsBase).GetTipsLevel();
                long timestamp = (parent.Children[i] as ITipsBase).GetTipsTimestamp();
                if (level > message.Level)
                {
                    index++;
                }
                else if (level == message.Level && timestamp > message.Timestamp)
                {
                    index++;
                }
            }

            return index;
        }

        private void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF from shifting the window when touch scrolling
            // reaches the end of the list.
            e.Handled = true;
        }

        private void ScrollViewer_ScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            // Past one pixel of scroll, the two top gradient stops get alpha 204 (80%) and the top
            // fade shows; at the top they are fully transparent.
            if (e.VerticalOffset > 1)
            {
                this.colorTop1.Color = System.Windows.Media.Color.FromArgb(204, 255, 255, 255);
                this.colorTop2.Color = System.Windows.Media.Color.FromArgb(204, 227, 236, 255);
            }
            else
            {
                this.colorTop1.Color = System.Windows.Media.Color.FromArgb(0, 255, 255, 255);
                this.colorTop2.Color = System.Windows.Media.Color.FromArgb(0, 227, 236, 255);
            }
        }
    }
}
