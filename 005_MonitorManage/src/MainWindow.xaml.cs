/*
 * Lets the user adjust the display colour through a colour driver library, keeping every setting
 * in the static App values, which the window only reads and writes. The constructor reads the
 * display type once, shows the matching panel and copies the App values into the controls under
 * the updating guard. The handlers then change the App values, send them to the driver through
 * Apply, write the changed keys to the INI file and send a data report, in that order. The colour
 * wheel turns a pointer position into an angle and radius, and SetCircle turns those into R, G, B
 * gains.
 */
using MonitorManage.Control;
using MonitorManage.Model;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Util.Tools;

namespace MonitorManage
{
    /// <summary>
    /// Eye protection, and either the colour temperature or the Intel presets and colour wheel,
    /// as the display type decides. Each change is applied, written to SetColor.ini and reported.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SetColor_Adjust and SetTemperature are both called with the same pair on non-Intel
        /// displays; SetTemperatureForIntel is called only on Intel ones.
        /// </summary>
        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetColor_Adjust(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperature(uint uColorTemp, uint uColorBlue);

        [DllImport("SetColorDll.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int SetTemperatureForIntel(float r, float g, float b, uint uColorBlue, double dProtect);

        /// <summary>
        /// The wheel's centre is taken as (80, 80) of the wheel, both when placing the marker and
        /// when reading a click.
        /// </summary>
        private static readonly int circle_radius = 80;

        /// <summary>
        /// Hue anchors every 60 degrees of the wheel from angle 0: blue, magenta, red, yellow,
        /// green, cyan. 1 marks the channels the hue holds; the others take the hue's gain.
        /// </summary>
        private static readonly int[,] hues = { { 0, 0, 1 }, { 1, 0, 1 }, { 1, 0, 0 }, { 1, 1, 0 }, { 0, 1, 0 }, { 0, 1, 1 } };

        /// <summary>
        /// Read once in the constructor; it picks the visible panel, the driver call in Apply and
        /// the alpha set in SetCircle, where any type that is not AMD uses the Intel set.
        /// </summary>
        private readonly DISPLAY_TYPE displayType;

        /// <summary>
        /// True while the controls are set from the App values, so that their events do nothing.
        /// </summary>
        private bool updating = false;

        public MainWindow()
        {
            InitializeComponent();
            LanguageChange.SetLayoutFromLanguage(this);
            // The single-instance check in App looks for a window with this title.
            Title = ((App)Application.Current).GetCurrentWindowTitle();

            displayType = DisplayQuery.GetDisplayType();
            bool isIntel = displayType == DISPLAY_TYPE.Intel;
            // Only one panel is shown: Intel gets the presets and wheel, every other type the
            // temperature slider.
            panelIntel.Visibility = isIntel ? Visibility.Visible : Visibility.Collapsed;
            panelTemperature.Visibility = isIntel ? Visibility.Collapsed : Visibility.Visible;
            // Runs after InitializeComponent so the controls exist; the change events raised as it
            // sets them do nothing under the updating guard.
            ShowValues();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataReportHelper.DataReportOnStart();
        }

        /// <summary>
        /// The subtraction is cast to uint before the integer division, so slider 0 gives 93330 /
        /// 366 = 255, 366 gives 0, and 183 gives 46665 / 366 = 127.
        /// </summary>
        private static uint ChangePositionToColorTemp(int value)
        {
            return (uint)(93330 - 255 * value) / 366;
        }

        private static void Write(string section, string key, object value)
        {
            App.Write(section, key, value.ToString(), App.INIFilePath);
        }

        private void ShowValues()
        {
            updating = true;
            // Flags in App are ints, and any non-zero value counts as on.
            switchEyeProtect.IsChecked = App.IsEnableEyeProtect != 0;
            sliderTemperature.Value = App.CurrentTemperatureSlider;
            optIntelDefault.IsCheck = App.IsIntelDefault != 0;
            optIntelWarm.IsCheck = App.IsIntelWarm != 0;
            optIntelCold.IsCheck = App.IsIntelCold != 0;
            // The marker is not bound to the App values, so it is placed by hand after them.
            MoveMarker();
            updating = false;
        }

        private void MoveMarker()
        {
            // Polar to canvas: the centre is (circle_radius, circle_radius), Y is negated because
            // canvas Y grows downward, and half the marker size is taken off so its centre lands
            // on the point. Angle 0 with scale 1 puts the marker's centre at (160, 80); angle pi/2
            // puts it at (80, 0).
            Canvas.SetLeft(circleMarker, circle_radius * (1 + App.CircleRadiusScale * Math.Cos(App.CircleAngle)) - circleMarker.Width / 2);
            Canvas.SetTop(circleMarker, circle_radius * (1 - App.CircleRadiusScale * Math.Sin(App.CircleAngle)) - circleMarker.Height / 2);
        }

        /// <summary>
        /// Sends the current settings to the colour driver: the temperature the way
        /// MonitorManageStart re-applies it, or the wheel's gains on an Intel display.
        /// </summary>
        private void Apply()
        {
            // Eye protection reaches the driver as a blue value of 255 when on and 0 when off.
            uint blue = App.IsEnableEyeProtect == 0 ? 0u : 255u;
            if (displayType == DISPLAY_TYPE.Intel)
            {
                // On Intel the gains from SetCircle and EyeProtectValue are sent, and the slider
                // temperature is not used.
                SetTemperatureForIntel(App.CircleR, App.CircleG, App.CircleB, blue, App.EyeProtectValue);
            }
            else
            {
                // The driver takes the converted value, not the slider position, so the conversion
                // is repeated on each call.
                uint temp = ChangePositionToColorTemp(App.CurrentTemperatureSlider);
                SetTemperature(temp, blue);
                SetColor_Adjust(temp, blue);
            }
        }

        /// <summary>
        /// Sets the wheel position and the R, G, B gains it gives: between the two nearest hue
        /// anchors, scaled from 1 at the centre to the anchors' gains at the rim.
        /// </summary>
        private void SetCircle(float angle, float radius)
        {
            bool amd = displayType == DISPLAY_TYPE.AMD;
            // Both sets follow the order of the hues rows, so alpha[k] is the gain that anchor k
            // gives its non-held channels.
            float[] alpha = amd
                ? new[] { App.AlphaB_AMD, App.AlphaM_AMD, App.AlphaR_AMD, App.AlphaY_AMD, App.AlphaG_AMD, App.AlphaC_AMD }
                : new[] { App.AlphaB_Intel, App.AlphaM_Intel, App.AlphaR_Intel, App.AlphaY_Intel, App.AlphaG_Intel, App.AlphaC_Intel };
            // pos runs from 0 to 6 over one turn; k is the anchor at or below the angle, n the
            // next one, and t the fraction of the way from k to n. Example: angle pi/2 gives pos
            // 1.5, k = 1 (magenta), n = 2 (red) and t = 0.5.
            double pos = angle / (Math.PI / 3);
            // The % 6 folds an angle of exactly 2 pi (pos 6) back to anchor 0.
            int k = (int)pos % 6;
            int n = (k + 1) % 6;
            float t = (float)(pos - Math.Floor(pos));
            float[] rgb = new float[3];
            for (int c = 0; c < 3; c++)
            {
                // Each channel is blended linearly between the two anchors, using 1 for a held
                // channel and the anchor's alpha otherwise, and is then pulled toward 1 as the
                // radius shrinks. In the example, red is held by both anchors and stays 1, while
                // green lies halfway between AlphaM and AlphaR. At radius 0 every channel is 1.
                float a = hues[k, c] == 1 ? 1 : alpha[k];
                float b = hues[n, c] == 1 ? 1 : alpha[n];
                rgb[c] = 1 - radius * (1 - (a + (b - a) * t));
            }
            // The results go only to App; each caller applies them itself afterwards.
            App.CircleAngle = angle;
            App.CircleRadiusScale = radius;
            App.CircleR = rgb[0];
            App.CircleG = rgb[1];
            App.CircleB = rgb[2];
            MoveMarker();
        }

        private void WriteCircle()
        {
            // IsDefault and the three preset flags are written with the circle because every wheel
            // change or preset choice also changes them.
            Write("DEFAULT", "IsDefault", App.IsDefault);
            Write("CIRCLE", "Angle", App.CircleAngle);
            Write("CIRCLE", "RadiusScale", App.CircleRadiusScale);
            Write("CIRCLE", "R", App.CircleR);
            Write("CIRCLE", "G", App.CircleG);
            Write("CIRCLE", "B", App.CircleB);
            Write("CIRCLE", "IsIntelDefault", App.IsIntelDefault);
            Write("CIRCLE", "IsIntelWarm", App.IsIntelWarm);
            Write("CIRCLE", "IsIntelCold", App.IsIntelCold);
        }

        private void switchEyeProtect_Open(object sender, RoutedEventArgs e)
        {
            SetEyeProtect(1);
        }

        private void switchEyeProtect_Close(object sender, RoutedEventArgs e)
        {
            SetEyeProtect(0);
        }

        private void SetEyeProtect(int value)
        {
            if (updating)
            {
                return;
            }
            // Any user change leaves the defaults, so IsDefault is cleared; the driver is then
            // set, then the INI file written, then the report sent.
            App.IsDefault = 0;
            App.IsEnableEyeProtect = value;
            Apply();
            Write("DEFAULT", "IsDefault", App.IsDefault);
            Write("EYEPROTECT", "IsEnableEyeProtect", App.IsEnableEyeProtect);
            DataReportHelper.DataReportEyeProtect();
        }

        private void sliderTemperature_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (updating)
            {
                return;
            }
            App.IsDefault = 0;
            // The slider's double value is truncated, so 120.7 is stored as 120;
            // CurrentTemperature keeps the converted value alongside it.
            App.CurrentTemperatureSlider = (int)e.NewValue;
            App.CurrentTemperature = (int)ChangePositionToColorTemp(App.CurrentTemperatureSlider);
            Apply();
            Write("DEFAULT", "IsDefault", App.IsDefault);
            Write("TEMPERATURE", "CurrentTemperature", App.CurrentTemperature);
            Write("TEMPERATURE", "CurrentTemperatureSlider", App.CurrentTemperatureSlider);
            DataReportHelper.DataReportAMDValue();
        }

        /// <summary>
        /// One option is chosen at a time. Reset() of the others raises this with false, which
        /// is ignored.
        /// </summary>
        private void optIntel_ItemChooseChange(object sender, bool ischeck)
        {
            // Also skipped while ShowValues sets IsCheck on the options.
            if (updating || !ischeck)
            {
                return;
            }
            foreach (UserOption option in new[] { optIntelDefault, optIntelWarm, optIntelCold })
            {
                if (option != sender)
                {
                    option.Reset();
                }
            }
            App.IsDefault = 0;
            // Exactly one of the three flags ends up as 1, the one belonging to sender.
            App.IsIntelDefault = sender == optIntelDefault ? 1 : 0;
            App.IsIntelWarm = sender == optIntelWarm ? 1 : 0;
            App.IsIntelCold = sender == optIntelCold ? 1 : 0;
            // Warm and cold move the wheel to the angle and radius stored in App for that preset;
            // default puts it at the centre, where every gain is 1.
            if (App.IsIntelWarm == 1)
            {
                SetCircle(App.WAngle, App.WRadiusScale);
            }
            else if (App.IsIntelCold == 1)
            {
                SetCircle(App.CAngle, App.CRadiusScale);
            }
            else
            {
                SetCircle(0, 0);
            }
            Apply();
            WriteCircle();
            if (App.IsIntelWarm == 1)
            {
                DataReportHelper.DataReportIntelWarm();
            }
            else if (App.IsIntelCold == 1)
            {
                DataReportHelper.DataReportIntelCold();
            }
            else
            {
                DataReportHelper.DataReportIntelDefault();
            }
        }

        private void circleWheel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps move and release events coming to the wheel after the
            // pointer leaves it, so a drag past the rim is still followed.
            circleWheel.CaptureMouse();
            PickCircle(e);
        }

        private void circleWheel_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a press on the wheel are ignored.
            if (circleWheel.IsMouseCaptured)
            {
                PickCircle(e);
            }
        }

        /// <summary>
        /// A press and drag is one change: it is applied as it moves and written and reported
        /// on release.
        /// </summary>
        private void circleWheel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!circleWheel.IsMouseCaptured)
            {
                return;
            }
            circleWheel.ReleaseMouseCapture();
            WriteCircle();
            DataReportHelper.DataReportIntelValue();
        }

        private void PickCircle(MouseEventArgs e)
        {
            Point p = e.GetPosition(circleWheel);
            double x = p.X - circle_radius;
            // Y is flipped so that up gives a positive angle, matching MoveMarker; a click at (80,
            // 0) gives x 0, y 80, angle pi/2 and radius 1.
            double y = circle_radius - p.Y;
            double angle = Math.Atan2(y, x);
            // Atan2 returns -pi to pi; adding 2 pi moves the angle into 0 to 2 pi, the range
            // SetCircle's sectors expect.
            if (angle < 0)
            {
                angle += 2 * Math.PI;
            }
            // A picked point is none of the presets, so all three options are cleared along with
            // their flags.
            optIntelDefault.Reset();
            optIntelWarm.Reset();
            optIntelCold.Reset();
            App.IsDefault = 0;
            App.IsIntelDefault = 0;
            App.IsIntelWarm = 0;
            App.IsIntelCold = 0;
            // The radius is capped at 1, so a drag outside the wheel keeps the marker on the rim
            // with the rim's gains.
            SetCircle((float)angle, (float)Math.Min(1, Math.Sqrt(x * x + y * y) / circle_radius));
            // Applied on every move; the INI write and the report wait for the release.
            Apply();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Every App value is set first, then the wheel and controls, then the driver, then the
            // file. ShowValues runs under its guard, so the controls' events do not write or
            // report on their own.
            App.IsDefault = 1;
            App.CurrentTemperature = App.CurrentTemperatureDefault;
            App.CurrentTemperatureSlider = App.CurrentTemperatureSliderDefault;
            App.IsEnableEyeProtect = App.IsEnableEyeProtectDefault;
            App.EyeProtectValue = App.EyeProtectDefaultValue;
            App.IsIntelDefault = 1;
            App.IsIntelWarm = 0;
            App.IsIntelCold = 0;
            // Radius 0 makes every gain 1 whatever the angle, and moves the marker to the centre.
            SetCircle(0, 0);
            ShowValues();
            Apply();
            Write("TEMPERATURE", "CurrentTemperature", App.CurrentTemperature);
            Write("TEMPERATURE", "CurrentTemperatureSlider", App.CurrentTemperatureSlider);
            Write("EYEPROTECT", "IsEnableEyeProtect", App.IsEnableEyeProtect);
            Write("EYEPROTECT", "EyeProtectValue", App.EyeProtectValue);
            WriteCircle();
            DataReportHelper.DataReportReset();
        }
    }
}
