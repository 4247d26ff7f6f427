/*
 * Draws a line chart of recent power or percentage readings into an image and places a label with
 * the latest value next to the end of the line. AddMessage keeps a bounded list of samples and
 * copies the newest range into chart_info, and OnDrawChart renders them through
 * CommonTools.GetPowerChartImage. Sizes in chart_info are kept in unscaled units and multiplied by
 * the screen scale only when an image is requested, and the returned bitmap handle is released
 * right after conversion. The label position comes back from the same call and is scaled down
 * again.
 */
using MessageCenterUI.Common;
using MessageCenterUI.Model;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// PowerChart.xaml 的交互逻辑
    /// </summary>
    public partial class PowerChart : UserControl
    {
        /// <summary>
        /// Samples in arrival order; the last one is shown as the current value.
        /// </summary>
        private List<ChartMessage> chart_items = new List<ChartMessage>();
        private float scale = 1;
        /// <summary>
        /// Shared by all instances and created on first use, so later changes to App.currentLang
        /// are not picked up.
        /// </summary>
        private static CultureInfo cultureInfo;
        ConstDefine.ChartInfo chart_info = new ConstDefine.ChartInfo(324, 110, 12, 22, 0, 100, true);
        public PowerChart()
        {
            this.InitializeComponent();
            // Read once here; every drawing call multiplies sizes by this factor.
            scale = PrimaryScreen.ScaleX;
        }

        /// <summary>
        /// Requests the chart with no values and a count of 0.
        /// </summary>
        public void DrawLine()
        {
            ConstDefine.ChartInfo info = chart_info;
            // Scaling rounds to whole pixels, so a height of 110 at scale 1.5 is requested as 165.
            info.Width = (int)Math.Round(info.Width * scale);
            info.Height = (int)Math.Round(info.Height * scale);
            info.IntervalX = (int)Math.Round(info.IntervalX * scale);
            info.IntervalY = (int)Math.Round(info.IntervalY * scale);

            int lastlinetext_x_start = 0;
            int lastlinetext_y_start = 0;


            IntPtr image_source = CommonTools.GetPowerChartImage(null, 0, info, ref lastlinetext_x_start, ref lastlinetext_y_start);
            if (image_source != IntPtr.Zero)
            {
                BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(image_source, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                CommonTools.DeleteObject(image_source);  //一定要释放内存，否则会溢出
                imagePowerChart.Source = bitmapSource;
            }
        }


        //添加的消息将会被实时的描绘在电量情况上，注意在记录的数据最大值达到最大容量之后，将不再增长
        public void AddMessage(ChartMessage message)
        {
            // With a width of 300 and an interval of 10 the limit is 30: at 31 items the oldest is
            // removed before adding, so the list stays at 31.
            if (chart_items.Count > chart_info.Width / chart_info.IntervalX)
            {
                chart_items.RemoveAt(0);
            }
            chart_items.Add(message);
            // The range of the newest message applies to the whole chart.
            chart_info.Max = message.ValueMax;
            chart_info.Min = message.ValueMin;
            OnDrawChart();
        }

        public void SetChartDesStatus(bool status)
        {
            // Stored for the next drawing call; the line and label visibility change immediately.
            chart_info.DrawLine = status;
            if (status)
            {
                this.pathChartLineBK.Visibility = Visibility.Visible;
                this.txtCurValue.Visibility = Visibility.Visible;
            }
            else
            {
                this.pathChartLineBK.Visibility = Visibility.Collapsed;
                this.txtCurValue.Visibility = Visibility.Collapsed;
            }
        }



        public void SetChartHeight(int height)
        {
            // Takes unscaled units; OnDrawChart scales it, and the control's own Height matches
            // it.
            chart_info.Height = height;
            this.Height = height;
            OnDrawChart();
        }


        private void OnDrawChart()
        {
            // A line needs at least two points, and a height of 0 or 1 leaves no room to draw.
            if (chart_items.Count < 2 || chart_info.Height <= 1)
            {
                return;
            }
            float[] vals = new float[chart_items.Count];
            for (int index = 0; index < chart_items.Count; index++)
            {
                vals[index] = chart_items[index].ValueCur;
            }
            ConstDefine.ChartInfo info = chart_info;
            info.Width = (int)Math.Round(info.Width * scale);
            info.Height = (int)Math.Round(info.Height * scale);
            info.IntervalX = (int)Math.Round(info.IntervalX * scale);
            info.IntervalY = (int)Math.Round(info.IntervalY * scale);
            int lastlinetext_x_start = 0;
            int lastlinetext_y_start = 0;
            IntPtr image_source = CommonTools.GetPowerChartImage(vals, chart_items.Count, info, ref lastlinetext_x_start, ref lastlinetext_y_start);
            if (image_source != IntPtr.Zero)
            {
                // The handle is deleted only after the BitmapSource has been made from it.
                BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(image_source, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                CommonTools.DeleteObject(image_source);  //一定要释放内存，否则会溢出
                imagePowerChart.Source = bitmapSource;
            }

            string str_cur_value;

            try

            {
                if (cultureInfo == null)
                {
                    cultureInfo = new CultureInfo(App.currentLang, false);
                }

                NumberFormatInfo numberFormat = cultureInfo.NumberFormat;

                str_cur_value = chart_items[chart_items.Count - 1].ValueCur.ToString("F1", numberFormat);
                // The suffix is "w" when App.is_support_power is set and "%" otherwise.
                str_cur_value += App.is_support_power ? "w" : "%";
            }
            catch (Exception)
            {
                // Used if the culture cannot be built, so the value falls back to the thread's
                // current culture format.
                str_cur_value = chart_items[chart_items.Count - 1].ValueCur.ToString("F1") + (App.is_support_power ? "w" : "%");
            }
            txtCurValue.Text = str_cur_value;
            FormattedText size = UICommonTools.GetNormalStringSize(str_cur_value, txtCurValue, this.Width);
            // The native call returns scaled pixels, so they are divided back. With x = 300 at
            // scale 1.5 the label starts at 200 + 5 = 205, and its top sits 5 above the text
            // height over the point.
            double lastx = (int)Math.Round(lastlinetext_x_start / scale) + 5;
            double lasty = (int)Math.Round(lastlinetext_y_start / scale) - size.Height - 5;
            // Keeps 14 units clear on the right: if the control is 240 wide and the text 40, a
            // start of 205 is moved to 186.
            if ((lastx + size.Width) > this.Width - 14)
            {
                lastx = this.Width - size.Width - 14;
            }
            if (lasty < 5)
            {
                lasty = 5;
            }
            // Applied after the top limit, so on a chart shorter than the text the bottom limit
            // wins.
            if (lasty + size.Height > chart_info.Height - 5)
            {
                lasty = chart_info.Height - 5 - size.Height;
            }

            txtCurValue.Margin = new Thickness((int)lastx, (int)lasty, 0, 0);
        }
    }
}
