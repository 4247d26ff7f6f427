/*
 * Runs a topmost full-screen overlay that shows a snapshot of the primary screen and lets the user
 * pick a region to save to App.image_path. The region can be a dragged rectangle, a hovered
 * window, a freehand loop drawn with the mouse, or a touch stroke, or the whole screen at once.
 * Window_Loaded calls WindowResize to build the per-mode state, and then the mouse and touch
 * handlers add points to fingerTrack, draw them on line, and keep ctlSnipper and the dimming mask
 * on the selection. On release, the handlers classify the stroke, save through Capture or
 * Util.CalcAndSavePicture, and end in MainWindowExit, which closes the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Rectangle = System.Windows.Shapes.Rectangle;
using Screen = System.Windows.Forms.Screen;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

using ScreenSnipper.Common;
using ScreenSnipper.Motion;
using ScreenSnipper.View;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Collections.Concurrent;

namespace ScreenSnipper
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Assigned at the end of WindowResize. ShowWindowSnipper reads its handle as the window to
        /// skip when hit-testing, so WindowResize must have run first.
        /// </summary>
        public static MainWindow Global_MainWindow = null;
        /// <summary>
        /// Guards the increments and decrements of totalFingers in the touch handlers.
        /// </summary>
        public static object lockObj = new Object();
        private static object obj = new object();
        /// <summary>
        /// The system DPI divided by 96, used to turn WPF device-independent units into physical
        /// pixels for Win32 calls; at 144 DPI it is 1.5.
        /// </summary>
        private float dpi_x_scale = 1;
        private float dpi_y_scale = 1;
        /// <summary>
        /// Factor from window units to the pixel space of the captured bitmap. Every coordinate
        /// handed to a save routine is multiplied by it.
        /// </summary>
        private float zoom_scale = 1f;

        /// <summary>
        /// Filled by BitmapCreator.GetResolution, both in the constructor and after a display
        /// change. IfFlash and ShowWindowSnipper divide these by zoom_scale to get window units.
        /// </summary>
        private int screen_width = 0;
        private int screen_height = 0;
        /// <summary>
        /// Id of the finger that owns the current TOUCH stroke, or -1 while none does.
        /// Window_TouchUp sets it back to -1 once no finger is left down.
        /// </summary>
        private int touchId = -1;
        /// <summary>
        /// Number of fingers down. The release logic in Window_TouchUp only re-arms drawing when
        /// this reaches zero.
        /// </summary>
        private int totalFingers = 0;
        private const double diracRadius = 20.10;

        /// <summary>
        /// Points of the current stroke in window units. It is the input for the bounding rectangle
        /// and for loop detection. It is created only in TOUCH and ARBITARY modes, so anything that
        /// reads it, ResetState included, must stay inside those modes.
        /// </summary>
        private PointCollection fingerTrack;
        /// <summary>
        /// The visible polyline of the stroke, added to gridBK. In the move handlers its point
        /// count, not fingerTrack's, is compared with loopCheckCount.
        /// </summary>
        private Polyline line;
        /// <summary>
        /// For each new TOUCH point, the angle of the line from the first stroke point to it.
        /// Together with relativeAngles it is passed to IsRectangle.
        /// </summary>
        private List<double> angle;
        /// <summary>
        /// For each new TOUCH point, the angle of the step from the previous point, kept
        /// non-negative as Window_TouchMove describes.
        /// </summary>
        private List<double> relativeAngles;
        /// <summary>
        /// The effect that follows the pointer. WindowResize picks a finger-following type for
        /// TOUCH and a mouse-following one for ARBITARY.
        /// </summary>
        private Colorful flash;

        /// <summary>
        /// True at start. ARBITARY mode sets it false until a left press, so moves with no button
        /// down draw nothing. In TOUCH mode it goes back to true when the last finger lifts.
        /// </summary>
        private bool isDrawing = true;
        /// <summary>
        /// Set once a picture has been saved. MainWindowExit only hands focus back to App.foreWnd
        /// while it is still false.
        /// </summary>
        private bool shotOk = false;
        /// <summary>
        /// Set by a touch landing in ARBITARY mode. While it is set, the mouse-move path stops
        /// toggling addFlash, so the effect follows every point instead of every other one.
        /// </summary>
        private bool fingerWhenArbitary = false;
        /// <summary>
        /// Flipped on each drawn point, so by default the effect moves on every second point.
        /// Release handlers set it back to true.
        /// </summary>
        private bool addFlash = true;
        private bool isDraggingRect = false;
        /// <summary>
        /// Added to the loop span (end_index - start_index) to give the point count passed to
        /// CalcAndSavePicture. That count equals the loop's own points plus the one closing slot.
        /// </summary>
        private int excessPoint = 2;
        /// <summary>
        /// Grows by 500 each time a long stroke passes the loop check without a loop. ResetState
        /// does not lower it again.
        /// </summary>
        private int loopCheckCount = 2000;
        /// <summary>
        /// Window_TouchUp waits in 10 ms sleeps while this is true before it classifies the stroke.
        /// </summary>
        private bool picIsUsing = false;

        /// <summary>
        /// Where the current press or touch began. It is the fixed corner of a rectangle drag, and
        /// InitCtlSnipper puts the zero-size selection there.
        /// </summary>
        private System.Windows.Point snipper_start;

        /// <summary>
        /// Wires the capture event and the display-change handler, reads the system DPI, gets the
        /// screen resolution and derives zoom_scale. The per-mode layout is left to Window_Loaded.
        /// </summary>
        public MainWindow()
        {
            LogerHelper.Debug("MainWindow create");
            InitializeComponent();
            LogerHelper.Debug("MainWindow InitializeComponent ok");

            ctlSnipper.CaptureEvent += new ImageSnipper.CaptureEventHandler(ctlSnipper_CaptureEvent);
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            // A Graphics for the null window handle reports the desktop's DPI, which gives both
            // axis scales.
            using (var gfx = Graphics.FromHwnd(IntPtr.Zero))
            {
                dpi_x_scale = gfx.DpiX / 96;
                dpi_y_scale = gfx.DpiY / 96;
            }
            BitmapCreator.GetResolution(ref screen_width, ref screen_height);
            LogerHelper.Debug("GetResolution ok");
            // Example: GetResolution gives 2880 and the primary screen's bounds width is 1920 at
            // dpi_x_scale 1.0, so zoom_scale = 2880 / 1920 = 1.5.
            zoom_scale = screen_width / (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / dpi_x_scale);
            this.ShowInTaskbar = false;
            this.Topmost = true;
            LogerHelper.Debug("MainWindow exit");
        }

        /// <summary>
        /// Rebuilds the overlay after a display change: it re-reads the resolution, hides, re-lays
        /// out, resets the mask and takes a new background. In TOUCH or ARBITARY mode the
        /// WindowResize call also creates a fresh line, effect and point lists and adds them to
        /// gridBK.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            BitmapCreator.GetResolution(ref screen_width, ref screen_height);
            this.Width = screen_width;
            this.Height = screen_height;
            this.Hide();
            // WindowResize sets Width and Height again from the primary screen bounds in window
            // units, replacing the two values just assigned.
            WindowResize();
            this.InitMask();
            // Blocks the UI thread for 500 ms with the window hidden, before the new full-screen
            // image is taken for the background.
            Thread.Sleep(500);
            this.rectBKImage.Fill = new ImageBrush(BitmapCreator.GetFullScreenImage(true));
            this.Show();
        }

        /// <summary>
        /// Places the window at the origin and sizes it to the primary screen in window units. In
        /// modes other than FULLSCREEN it shows the close button and applies right-to-left if
        /// needed, then sets the background snapshot and creates the stroke objects that the mode
        /// needs. Example: a 2880-pixel-wide screen at dpi_x_scale 1.5 gives a Width of 1920.
        /// </summary>
        private void WindowResize()
        {
            LogerHelper.Debug("WindowResize");
            this.Top = 0;
            this.Left = 0;
            this.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / dpi_x_scale;
            this.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height / dpi_y_scale;
            // FULLSCREEN captures at once in Window_Loaded, so it needs no close button or layout
            // direction.
            if (App.CAPTURE_TYPE.FULLSCREEN != App.capture_type)
            {
                if (App.reverseDirection)
                {
                    SetRTL();
                }
                SetCloseShow();
            }

            if (App.CAPTURE_TYPE.TOUCH == App.capture_type)
            {
                // In TOUCH mode isDrawing stays true, so the first finger down starts a stroke
                // with no press step.
                this.rectBKImage.Fill = new ImageBrush(BitmapCreator.GetFullScreenImage(false));
                fingerTrack = new PointCollection();
                line = new Polyline();
                line.Stroke = new SolidColorBrush(Color.FromRgb(54, 201, 217));
                line.StrokeThickness = 3;
                line.Points = new PointCollection();
                angle = new List<double>();
                relativeAngles = new List<double>();
                gridBK.Children.Add(line);
                flash = new ColorfulFollowFinger();
                gridBK.Children.Add(flash);
            }
            else if (App.CAPTURE_TYPE.ARBITARY == App.capture_type)
            {
                relativeAngles = new List<double>();
                angle = new List<double>();

                // ARBITARY waits for a left press, which is what sets isDrawing, before moves are
                // recorded.
                this.isDrawing = false;
                fingerTrack = new PointCollection();
                line = new Polyline();
                line.Stroke = new SolidColorBrush(Color.FromRgb(54, 201, 217));
                line.StrokeThickness = 3;
                line.Points = new PointCollection();
                gridBK.Children.Add(line);
                flash = new ColorFollowMouse();
                gridBK.Children.Add(flash);
                this.rectBKImage.Fill = new ImageBrush(BitmapCreator.GetFullScreenImage(false));
            }
            else
            {
                this.rectBKImage.Fill = new ImageBrush(BitmapCreator.GetFullScreenImage(false));
            }

            Global_MainWindow = this;
        }

        /// <summary>
        /// Discards the current stroke and selection: it clears the effect, hides ctlSnipper,
        /// empties the point lists and the polyline, dims the whole screen again and restores the
        /// mask border. It leaves isDrawing, touchId and loopCheckCount alone; callers set those
        /// themselves.
        /// </summary>
        private void ResetState()
        {
            if (flash != null)
            {
                flash.Children.Clear();
            }
            this.ctlSnipper.Visibility = Visibility.Hidden;

            fingerTrack.Clear();
            line.Points.Clear();
            angle.Clear();
            relativeAngles.Clear();

            // A zero-size hole means the whole screen is dimmed with nothing selected.
            SetMask(0, 0, 0, 0);

            this.rectMask.StrokeThickness = 1;
        }

        /// <summary>
        /// Sizes the mask to the window and starts it with no hole.
        /// </summary>
        private void InitMask()
        {
            this.rectMask.Width = this.Width;
            this.rectMask.Height = this.Height;
            SetMask(0, 0, 0, 0);
        }

        /// <summary>
        /// Builds the dimming mask as one path with two closed figures, the selection rectangle and
        /// then the full window. The path markup has no fill-rule prefix, so Geometry.Parse fills
        /// with EvenOdd, and the area inside both figures stays clear as the selection hole.
        /// </summary>
        private void SetMask(double x_1, double y_1, double x_2, double y_2)
        {
            // Coordinates are rounded to whole units, then left and top are clamped at 0 and right
            // and bottom at the window size. Example: SetMask(-5.4, 10.6, 2000, 500) on a
            // 1920x1080 window gives the hole 0,11 to 1920,500.
            int left = (int)Math.Round(x_1);
            int top = (int)Math.Round(y_1);
            int right = (int)Math.Round(x_2);
            int bottom = (int)Math.Round(y_2);

            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }
            if (right > (int)Math.Round(Width))
            {
                right = (int)Math.Round(Width);
            }
            if (bottom > (int)Math.Round(Height))
            {
                bottom = (int)Math.Round(Height);
            }

            int winWidth = (int)Math.Round(this.Width);
            int winHeight = (int)Math.Round(this.Height);

            // The first figure traces the hole's corners, and the second traces the window from
            // 0,0 to winWidth,winHeight.
            string data = String.Format("M{0},{1} L{2},{3} {4},{5} {6},{7} z M{8},{9} L{10},{11} {12},{13} {14},{15} z", left, top, left, bottom, right, bottom, right, top,
                0, 0, winWidth, 0, winWidth, winHeight, 0, winHeight);
            this.rectMask.Data = Geometry.Parse(data);
        }

        /// <summary>
        /// Saves a window-unit rectangle in bitmap pixels and then exits. When App.image_path is
        /// empty nothing is saved and the window exits at once. The early returns below leave the
        /// window open so the user can try again.
        /// </summary>
        private void Capture(double ctl_x, double ctl_y, double ctl_width, double ctl_height)
        {
            if (App.image_path != "")
            {
                // Example: (100.2, 50, 20, 300) at zoom 1.5 becomes x 150, y 75, width 30, height
                // 450.
                int x = (int)Math.Round(ctl_x * zoom_scale);
                int y = (int)Math.Round(ctl_y * zoom_scale);
                int width = (int)Math.Round(ctl_width * zoom_scale);
                int height = (int)Math.Round(ctl_height * zoom_scale);

                // Checked before clipping, so a rectangle with no pixel width or height is ignored
                // outright.
                if (width < 1 || height < 1) return;

                // A rectangle that starts off-screen is shortened by the overhang. Example: x -10
                // with width 100 becomes x 0, width 90.
                if (x < 0)
                {
                    width = width + x;
                    x = 0;
                }
                if (y < 0)
                {
                    height = height + y;
                    y = 0;
                }
                // The right and bottom edges are clipped to the window size converted to pixels.
                if (x + width > (int)Math.Round(this.Width * zoom_scale))
                {
                    width = (int)Math.Round(this.Width * zoom_scale) - x;
                }
                if (y + height > (int)Math.Round(this.Height * zoom_scale))
                {
                    height = (int)Math.Round(this.Height * zoom_scale) - y;
                }
                // Only a rectangle small in both directions is refused, so a 10x200 strip is still
                // saved.
                if (width < 30 && height < 30)
                {
                    return;
                }

                // The overlay is hidden before BitmapCreator writes the file.
                Hide();

                string imagePath = App.image_path;
                BitmapCreator.SaveBitmapImageIntoFile(imagePath, x, y, width, height);
                LogerHelper.Debug("Capture:filename=" + imagePath);
                shotOk = true;
            }
            MainWindowExit();
        }

        /// <summary>
        /// Ends every session, whether saved or cancelled. It re-shows App.foreWnd and, when no
        /// picture was saved, gives it focus and raises every window found by GetWndHwnd. It then
        /// sends the close message, removes the temporary files and closes this window.
        /// </summary>
        private void MainWindowExit()
        {
            LogerHelper.Debug("MainWindowExit");

            int ret = global::ScreenSnipper.Common.Win32.ShowWindow(App.foreWnd, global::ScreenSnipper.Common.Const.SW_SHOW);
            LogerHelper.Debug("ShowWindow SW_SHOW ret=" + ret);
            // After a successful save the focus is left alone. Otherwise the overlay is hidden
            // first so the windows below can come forward.
            if (!shotOk && App.foreWnd != IntPtr.Zero)
            {
                global::ScreenSnipper.Common.Win32.SetForegroundWindow(App.foreWnd);

                this.Hide();
                ScreenSnipper.Common.GetWndHwnd handler = new ScreenSnipper.Common.GetWndHwnd("Image viewer");
                List<IntPtr> viewerWnds = handler.GetHwnd();
                foreach (IntPtr p in viewerWnds)
                {
                    global::ScreenSnipper.Common.Win32.SetForegroundWindow(p);
                }
            }
            // Sent on each exit, before the temporary files are deleted and the window is closed.
            global::ScreenSnipper.Common.IPCHelper.SendUICloseMsg();
            // A failed delete is only logged, so Close below still runs.
            try
            {
                DeleteTempFile();
            }
            catch (Exception)
            {
                LogerHelper.Error("delete file fail,error");
            }
            this.Close();
        }
        /// <summary>
        /// Removes two fixed temporary bitmap paths when they exist. Errors from File.Delete
        /// propagate to MainWindowExit, which logs them.
        /// </summary>
        private void DeleteTempFile()
        {
            if (File.Exists("C:\\ProgramData\\Comms\\PCManager\\capture_{0}.bmp"))
                File.Delete("C:\\ProgramData\\Comms\\PCManager\\capture_{0}.bmp");
            if (File.Exists("C:\\ProgramData\\Comms\\PCManager\\fingertemp.bmp"))
                File.Delete("C:\\ProgramData\\Comms\\PCManager\\fingertemp.bmp");
        }
        #region Event
        /// <summary>
        /// Escape ends the session unless a first-use hint is showing. Return saves the current
        /// selection, but only in RECTANGLE mode while the selection is visible.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            LogerHelper.Debug("Window_KeyDown");

            if (e.Key == Key.Escape)
            {
                if (IsHintExist()) return;
                LogerHelper.Debug("esc down");
                MainWindowExit();
            }
            else if (e.Key == Key.Return)
            {
                if (App.capture_type == App.CAPTURE_TYPE.RECTANGLE && ctlSnipper.Visibility == Visibility.Visible)
                {
                    Capture(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Width, this.ctlSnipper.Height);
                }
            }
        }
        /// <summary>
        /// Runs WindowResize first, because every input handler relies on the objects it creates.
        /// FULLSCREEN is saved right away, and every other mode starts with a fully dimmed mask.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LogerHelper.Debug("Window_Loaded");

            this.WindowResize();
            // Capture with the full window size saves the whole screen and calls MainWindowExit.
            if (App.capture_type == App.CAPTURE_TYPE.FULLSCREEN)
            {
                this.Capture(0, 0, this.Width, this.Height);
            }
            else if (App.capture_type == App.CAPTURE_TYPE.TOUCH && Util.IsFirstTriFinger())
            {
                this.InitMask();
            }
            else
            {
                this.InitMask();
                if (App.capture_type == App.CAPTURE_TYPE.WINDOW)
                {
                    this.ctlSnipper.Cursor = Cursors.Hand;
                }
            }

            if (App.capture_type == App.CAPTURE_TYPE.TOUCH)
            {
                // Moves the system cursor, in pixels, to the right edge near the top of the
                // screen, with its y scaled by dpi_y_scale.
                global::ScreenSnipper.Common.Win32.SetCursorPos((int)(this.Width * zoom_scale), (int)(55 * dpi_y_scale + 10));
            }

            // Queued on the dispatcher so the right first-use hint appears after loading has
            // finished. The 200 ms sleeps run on the UI thread. Each hint disables the close
            // button, and while any hint is visible IsHintExist makes the input handlers ignore
            // input.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (App.capture_type == App.CAPTURE_TYPE.TOUCH)
                {
                    if (Util.IsFirstTriFinger())
                    {
                        Thread.Sleep(200);
                        this.touchHint.Visibility = Visibility.Visible;
                        closeWindow.IsEnabled = false;
                        if (App.reverseDirection)
                        {
                            this.touchHint.FlowDirection = FlowDirection.RightToLeft;
                        }
                    }
                }
                else if (Util.SupportTouchDevice() && !Util.IsWindows11System())
                {
                    if (Util.IsFirstTriFinger() && Util.IsFirstMouseSnipperTouch())
                    {
                        Thread.Sleep(200);
                        this.trifingerTip.Visibility = Visibility.Visible;
                        closeWindow.IsEnabled = false;
                        if (App.reverseDirection)
                        {
                            this.trifingerTip.FlowDirection = FlowDirection.RightToLeft;
                            // The inner triFingerMove element is set back to left-to-right inside
                            // the mirrored tip.
                            this.trifingerTip.triFingerMove.FlowDirection = FlowDirection.LeftToRight;
                        }
                    }
                }
                else
                {
                    if (Util.IsFirstMouseSnipperUnTouch())
                    {
                        Thread.Sleep(200);
                        this.unTouchTip.Visibility = Visibility.Visible;
                        closeWindow.IsEnabled = false;
                        if (App.reverseDirection)
                        {
                            this.unTouchTip.FlowDirection = FlowDirection.RightToLeft;
                        }
                    }
                }
            }));
            // Forces the overlay to the foreground and top, then takes keyboard focus so Escape
            // and Return reach Window_KeyDown.
            global::ScreenSnipper.Common.Win32.SetForegroundWindow(new WindowInteropHelper(this).Handle);
            global::ScreenSnipper.Common.Win32.SetWindowUp(new WindowInteropHelper(this).Handle);
            this.Focus();
        }

        /// <summary>
        /// A press while a hint is visible only flashes the hint, and only when the press is
        /// outside it. In RECTANGLE mode a press starts a drag. In ARBITARY mode it starts a
        /// freehand stroke and shows its bounding box as the mask hole.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Point tempPoint = e.GetPosition(this);

            if (IfFlash(tempPoint))
            {
                return;
            }

            if (App.capture_type == App.CAPTURE_TYPE.RECTANGLE)
            {
                this.rectMask.StrokeThickness = 0;

                // Captures the mouse so moves and the release keep reaching this window until
                // ReleaseMouseCapture.
                this.CaptureMouse();
                this.isDraggingRect = true;
                this.snipper_start = e.GetPosition(this);

                this.InitCtlSnipper();

                this.SetMask(0, 0, 0, 0);
            }
            else if (App.capture_type == App.CAPTURE_TYPE.ARBITARY)
            {
                this.rectMask.StrokeThickness = 0;
                this.CaptureMouse();
                this.rectBKImage.StrokeThickness = 0;

                this.snipper_start = e.GetPosition(this);
                this.InitCtlSnipper();
                this.isDrawing = true;
                line.Points.Add(tempPoint);
                // The press point is added to fingerTrack only when it differs from the last
                // recorded point.
                if (fingerTrack.Count == 0)
                {
                    fingerTrack.Add(e.GetPosition(this));
                }
                else if (tempPoint.X != fingerTrack.Last().X || tempPoint.Y != fingerTrack.Last().Y)
                {
                    fingerTrack.Add(e.GetPosition(this));
                }
                // The rectangle found from the track's points gives the mask hole. Its left, top,
                // right and bottom are in window units.
                MyRect _rect = global::ScreenSnipper.Common.PointCalculator.FindMinRect(fingerTrack);
                this.SetMask(_rect.left, _rect.top, _rect.right, _rect.bottom);
            }
        }

        /// <summary>
        /// In ARBITARY mode a release ends the stroke and decides what it was. A crossing loop is
        /// saved as a polygon. A nearly closed stroke is closed with a Bezier curve and saved.
        /// Anything else is discarded. In RECTANGLE mode the release ends the drag and saves the
        /// dragged area.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (IsHintExist()) return;
            LogerHelper.Debug("Window_MouseLeftButtonUp");

            if (App.capture_type == App.CAPTURE_TYPE.ARBITARY)
            {
                this.ReleaseMouseCapture();
                addFlash = true;
                try
                {
                    // With no points there is nothing to classify. The return inside try still
                    // skips the rest of the handler.
                    if (fingerTrack.Count <= 0)
                    {
                        return;
                    }
                    // Cleared here, so later moves record nothing until the next left press.
                    isDrawing = false;
                    int start_index = 0;
                    int end_index = fingerTrack.Count - 1;

                    string imagePath = App.image_path;
                    LogerHelper.Debug("Capture: Window_MouseLeftButtonUp ,filename=" + imagePath);

                    System.Windows.Point _endPoint = e.GetPosition(this);
                    line.Points.Add(_endPoint);
                    fingerTrack.Add(_endPoint);
                    //自动闭合环路
                    if (global::ScreenSnipper.Common.PointCalculator.IsCrossCircle(fingerTrack, ref start_index, ref end_index))
                    {
                        // Example: start 3 and end 40 give 38 loop points plus 1 closing slot, 39
                        // in all, which is also 40 - 3 + excessPoint.
                        int[] x_coordinate = new int[end_index - start_index + 2];
                        int[] y_coordinate = new int[end_index - start_index + 2];
                        for (int i = start_index; i <= end_index; i++)
                        {
                            x_coordinate[i - start_index] = (int)(fingerTrack[i].X * zoom_scale);
                            y_coordinate[i - start_index] = (int)(fingerTrack[i].Y * zoom_scale);
                        }

                        // When the loop has a point before it and after it, the closing point is
                        // where segment (start-1, start) meets segment (end, end+1), as computed
                        // by GetCrossPoint. Otherwise the last loop point is repeated.
                        if (start_index >= 1 && end_index < fingerTrack.Count - 1)
                        {
                            bool isCross = false;
                            System.Windows.Point thirdPoint = global::ScreenSnipper.Common.PointCalculator.GetCrossPoint(fingerTrack[start_index - 1], fingerTrack[start_index], fingerTrack[end_index], fingerTrack[end_index + 1], out isCross);
                            x_coordinate[end_index - start_index + 1] = (int)(thirdPoint.X * zoom_scale);
                            y_coordinate[end_index - start_index + 1] = (int)(thirdPoint.Y * zoom_scale);
                        }
                        else
                        {
                            x_coordinate[end_index - start_index + 1] = x_coordinate[end_index - start_index];
                            y_coordinate[end_index - start_index + 1] = y_coordinate[end_index - start_index];
                        }

                        // Takes pixel coordinates and a point count and returns whether the
                        // picture was saved. On failure the stroke is discarded and the window
                        // stays open.
                        if (Util.CalcAndSavePicture(x_coordinate, y_coordinate, end_index - start_index + excessPoint, imagePath))
                        {
                            this.Hide();
                            shotOk = true;
                            MainWindowExit();
                        }
                        else
                        {
                            ResetState();
                        }
                    }
                    //ignore vibration 
                    else if (global::ScreenSnipper.Common.PointCalculator.IsNearCircle(fingerTrack))
                    {
                        start_index = 0;
                        end_index = fingerTrack.Count - 1;
                        int vib_start = 1;
                        int vib_end = end_index - 1;
                        int index = 0;
                        // vib_start is the first index in the first half of the track that is more
                        // than 30 units from the start in x or y. Example: from (100,100), the
                        // point (110,105) is skipped and (140,100) is chosen. If no such point
                        // exists, it stays 1.
                        for (; index < fingerTrack.Count / 2; ++index)
                        {
                            if ((Math.Abs(fingerTrack[index].X - fingerTrack[0].X) <= 30) &&
                                (Math.Abs(fingerTrack[index].Y - fingerTrack[0].Y) <= 30))
                                continue;
                            vib_start = index;
                            break;
                        }

                        index = fingerTrack.Count - 1;
                        // vib_end is found by scanning back from the end through the second half
                        // for the first point more than 15 units from the last point. If none is
                        // found, it stays end_index - 1.
                        for (; index > fingerTrack.Count / 2; --index)
                        {
                            if ((Math.Abs(fingerTrack[index].X - fingerTrack.Last().X) <= 15) &&
                                (Math.Abs(fingerTrack[index].Y - fingerTrack.Last().Y) <= 15))
                                continue;
                            vib_end = index;
                            break;
                        }
                        bool isCross = false;
                        // The meeting point of line (vib_start, first) and line (vib_end, last)
                        // becomes the middle control point of the curve. The isCross result is not
                        // read.
                        System.Windows.Point third = global::ScreenSnipper.Common.PointCalculator.GetCrossPoint(fingerTrack[vib_start], fingerTrack[0], fingerTrack[vib_end], fingerTrack[end_index], out isCross);
                        BezierCurve curve = new BezierCurve(fingerTrack.First(), third, fingerTrack.Last());
                        PointCollection controlPoints = curve.GetBezierCurve();

                        // The arrays hold all end_index + 1 track points plus controlPoints.Count
                        // slots. The fill loop copies only the first controlPoints.Count - 1 curve
                        // points, and the count passed on matches the slots filled.
                        int[] x_coordinate = new int[end_index - start_index + controlPoints.Count + 1];
                        int[] y_coordinate = new int[end_index - start_index + controlPoints.Count + 1];
                        for (int i = start_index; i <= end_index; i++)
                        {
                            x_coordinate[i - start_index] = (int)(fingerTrack[i].X * zoom_scale);
                            y_coordinate[i - start_index] = (int)(fingerTrack[i].Y * zoom_scale);
                        }
                        index = 0;
                        for (int i = end_index + 1; i < (end_index - start_index + controlPoints.Count); ++index, ++i)
                        {
                            // A curve point outside the window is replaced by the previous
                            // coordinate, which keeps the polygon on the screen.
                            if (controlPoints[index].X < 0 || controlPoints[index].X > this.Width || controlPoints[index].Y < 0 || controlPoints[index].Y > this.Height)
                            {
                                x_coordinate[i] = x_coordinate[i - 1];
                                y_coordinate[i] = y_coordinate[i - 1];
                            }
                            else
                            {
                                x_coordinate[i] = (int)(controlPoints[index].X * zoom_scale);
                                y_coordinate[i] = (int)(controlPoints[index].Y * zoom_scale);
                            }
                        }
                        if (Util.CalcAndSavePicture(x_coordinate, y_coordinate, end_index - start_index + controlPoints.Count, imagePath))
                        {
                            this.Hide();
                            // An exception while exiting is logged and the overlay goes back to
                            // idle instead of crashing.
                            try
                            {
                                shotOk = true;
                                MainWindowExit();
                            }
                            catch (Exception ex)
                            {
                                LogerHelper.Error("arbitary screen fail1,saveName=" + imagePath + ",error:" + ex.Message);
                                ResetState();
                            }
                        }
                        else
                        {
                            ResetState();
                        }
                    }
                    else
                    {
                        // Neither a loop nor a near-loop: the effect is moved to the release point
                        // and the stroke is thrown away.
                        flash.MoveWithFinger(e.GetPosition(this).X, e.GetPosition(this).Y);
                        ResetState();
                    }
                }
                catch (Exception ex)
                {
                    LogerHelper.Error("crash at somewhere" + ex.Message);
                    ResetState();
                }
            }
            else if (App.capture_type == App.CAPTURE_TYPE.RECTANGLE)
            {
                this.ReleaseMouseCapture();
            }

            // Set only in RECTANGLE mode by a left press; the dragged rectangle is saved on release.
            if (isDraggingRect)
            {
                this.Capture(ctlSnipper.Margin.Left, ctlSnipper.Margin.Top, ctlSnipper.Width, ctlSnipper.Height);
                shotOk = true;
                isDraggingRect = false;
                // These resets return the overlay to its idle look, so a selection that Capture
                // refused can be drawn again.
                this.SetMask(0, 0, 0, 0);
                this.InitCtlSnipper();
                this.rectMask.StrokeThickness = 1;
            }
        }

        /// <summary>
        /// Moves are ignored while a hint is showing. In RECTANGLE mode the selection follows the
        /// drag. In WINDOW mode it follows the window under the pointer. In ARBITARY mode it
        /// follows the stroke being drawn.
        /// </summary>
        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (IsHintExist()) return;
            if (App.capture_type == App.CAPTURE_TYPE.RECTANGLE)
            {
                if (isDraggingRect)
                {
                    System.Windows.Point pt = e.GetPosition(this);

                    // The drag corners are normalised. Example: anchor (300,200) and pointer
                    // (100,250) give left 100, top 200, width 200, height 50.
                    SetCtlSnipper(Math.Min(pt.X, snipper_start.X), Math.Min(pt.Y, snipper_start.Y), Math.Abs(pt.X - snipper_start.X), Math.Abs(pt.Y - snipper_start.Y));

                    this.SetMask(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Margin.Left + this.ctlSnipper.Width, this.ctlSnipper.Margin.Top + this.ctlSnipper.Height);
                }
            }
            else if (App.capture_type == App.CAPTURE_TYPE.WINDOW)
            {
                this.rectMask.StrokeThickness = 0;
                System.Windows.Point point = e.GetPosition(this);
                this.ctlSnipper.Visibility = Visibility.Visible;
                IntPtr parent = new WindowInteropHelper(this).Handle;
                // The pointer is converted to physical pixels for the hit test, and this window's
                // own handle is passed so the overlay is not picked.
                IntPtr hWnd = global::ScreenSnipper.Common.Win32.GetWindowFromPoint((int)Math.Round(point.X * dpi_x_scale), (int)Math.Round(point.Y * dpi_y_scale), parent, true, false);
                DrawWindowEdge(hWnd);
                this.SetMask(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Margin.Left + this.ctlSnipper.Width, this.ctlSnipper.Margin.Top + this.ctlSnipper.Height);
            }
            else if (App.capture_type == App.CAPTURE_TYPE.ARBITARY)
            {
                if (isDrawing)
                {
                    System.Windows.Point tempPoint = e.GetPosition(this);
                    // Each move point is added to fingerTrack, including repeats, while the press
                    // point was checked against the last point.
                    fingerTrack.Add(tempPoint);
                    int lineCount = line.Points.Count();
                    // Past loopCheckCount points the stroke is checked for a loop. If one is found
                    // the stroke is thrown away and this move ends there, otherwise the limit grows
                    // by 500, so a very long stroke keeps being rechecked.
                    if (lineCount > loopCheckCount)
                    {
                        int start_index = 0;
                        int end_index = 0;
                        if (global::ScreenSnipper.Common.PointCalculator.IsCrossCircle(fingerTrack, ref start_index, ref end_index))
                        {
                            ResetState();
                            return;
                        }              
                        else
                        {
                            loopCheckCount += 500;
                        }
                    }
                    line.Points.Add(tempPoint);
                    if (addFlash)
                    {
                        flash.MoveWithFinger(tempPoint.X, tempPoint.Y);
                    }
                    if (!fingerWhenArbitary)
                    {
                        addFlash = !addFlash;
                    }
                    // The selection and the mask hole are both set from the bounding rectangle of
                    // the whole stroke so far.
                    MyRect _rect = global::ScreenSnipper.Common.PointCalculator.FindMinRect(fingerTrack);
                    this.SetCtlSnipper(_rect.left, _rect.top, _rect.right - _rect.left, _rect.bottom - _rect.top);
                    this.SetMask(_rect.left, _rect.top, _rect.right, _rect.bottom);
                }
            }
        }

        /// <summary>
        /// Raised by the ImageSnipper control. In WINDOW mode it saves the outlined window. Other
        /// modes ignore it.
        /// </summary>
        void ctlSnipper_CaptureEvent(object sender)
        {
            if (App.capture_type == App.CAPTURE_TYPE.WINDOW)
            {
                this.Capture(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Width, this.ctlSnipper.Height);
            }
        }

        /// <summary>
        /// In TOUCH mode the first finger down owns the stroke through touchId; other fingers only
        /// add to the count. In ARBITARY mode touches add to the count and switch the effect to
        /// every point.
        /// </summary>
        private void Window_TouchDown(object sender, TouchEventArgs e)
        {
            if (IsHintExist())
            {
                // The touch is left unhandled, so WPF can promote it to mouse input, and the
                // mouse-down path then flashes the hint.
                e.Handled = false;
                return;
            }
            if (App.capture_type == App.CAPTURE_TYPE.TOUCH)
            {
                lock (lockObj)
                {
                    ++totalFingers;
                }
                this.Cursor = Cursors.None;
                this.rectMask.StrokeThickness = 0;
                // Touch capture sends this finger's later move and up events to the window.
                this.CaptureTouch(e.TouchDevice);
                // Every finger down moves snipper_start and collapses the selection there, but
                // only the first finger adds a point to the track.
                this.snipper_start = e.GetTouchPoint(this).Position;
                this.InitCtlSnipper();

                if (touchId < 0)
                {
                    touchId = e.TouchDevice.Id;
                    fingerTrack.Add(e.GetTouchPoint(this).Position);
                }
            }
            else if (App.capture_type == App.CAPTURE_TYPE.ARBITARY)
            {
                lock (lockObj)
                {
                    ++totalFingers;
                }
                this.rectMask.StrokeThickness = 0;
                fingerWhenArbitary = true;
                // This mode only counts fingers here. The stroke itself is built by the mouse
                // handlers.
                return;
            }
            else
            {
                this.rectMask.StrokeThickness = 0;
            }
        }

        /// <summary>
        /// Extends the TOUCH stroke with the batched intermediate points, but only for the finger
        /// that owns it. For each point it draws, moves the effect, runs the long-stroke loop
        /// check, records the point with its two angles, and refits the selection and mask.
        /// </summary>
        private void Window_TouchMove(object sender, TouchEventArgs e)
        {
            if (IsHintExist()) return;
            if (App.capture_type == App.CAPTURE_TYPE.TOUCH)
            {
                if (isDrawing)
                {
                    if (e.TouchDevice.Id != touchId)
                        return;

                    TouchPointCollection pc = e.GetIntermediateTouchPoints(this);
                    foreach (TouchPoint tp in pc)
                    {
                        System.Windows.Point tempPoint = tp.Position;
                        line.Points.Add(tempPoint);
                        // Without an effect object the rest of the batch is dropped.
                        if (flash == null)
                        {
                            return;
                        }
                        // Invoke runs synchronously on the UI thread, so the effect moves and
                        // addFlash flips before the next point.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (addFlash)
                            {
                                flash.MoveWithFinger(tempPoint.X, tempPoint.Y);
                            }
                            addFlash = !addFlash;
                        }));

                        int lineCount = line.Points.Count();
                        if (lineCount > loopCheckCount)
                        {
                            int start_index = 0;
                            int end_index = 0;
                            // Unlike the mouse path, finding a loop here discards the stroke but
                            // the loop goes on. The points that follow refill the cleared lists.
                            if (global::ScreenSnipper.Common.PointCalculator.IsCrossCircle(fingerTrack, ref start_index, ref end_index))
                            {
                                ResetState();
                            }
                            else
                            {
                                loopCheckCount += 500;
                            }
                        }

                        // After a reset the list is empty, so the finger's current position is
                        // added in place of the batch point, and no angles are recorded for it.
                        if (fingerTrack.Count == 0)
                        {
                            fingerTrack.Add(e.GetTouchPoint(this).Position);
                        }
                        else if (tempPoint.X != fingerTrack.Last().X || tempPoint.Y != fingerTrack.Last().Y)
                        {
                            fingerTrack.Add(tempPoint);

                            // The angle is the arctangent of the slope from the first point. When
                            // x is unchanged the slope is undefined, so 1.57 is recorded instead.
                            if (tempPoint.X != fingerTrack.First().X)
                            {
                                double tempAngle = Math.Atan((tempPoint.Y - fingerTrack.First().Y) / (tempPoint.X - fingerTrack.First().X));
                                angle.Add(tempAngle);
                            }
                            else
                            {
                                angle.Add(1.57);
                            }

                            if (tempPoint.X != fingerTrack[fingerTrack.Count - 2].X)
                            {
                                // A negative step angle is shifted up by 3.14. A zero angle that
                                // follows a value above 1.57 is shifted as well, so it stays on
                                // the same side. Example: a step from (10,10) to (20,0) gives
                                // atan(-1) = -0.785, stored as 2.355.
                                double tempAngle = Math.Atan((tempPoint.Y - fingerTrack[fingerTrack.Count - 2].Y) / (tempPoint.X - fingerTrack[fingerTrack.Count - 2].X));
                                if (tempAngle < 0)
                                {
                                    tempAngle += 3.14;
                                }
                                else if (tempAngle == 0 && relativeAngles.Count > 0 && relativeAngles[relativeAngles.Count - 1] > 1.57)
                                {
                                    tempAngle += 3.14;
                                }

                                relativeAngles.Add(tempAngle);
                            }
                            else
                            {
                                relativeAngles.Add(1.57);
                            }
                        }

                        // The selection and the mask follow the bounding rectangle after every
                        // point.
                        MyRect _rect = global::ScreenSnipper.Common.PointCalculator.FindMinRect(fingerTrack);
                        this.SetCtlSnipper(_rect.left, _rect.top, _rect.right - _rect.left, _rect.bottom - _rect.top);
                        this.SetMask(_rect.left, _rect.top, _rect.right, _rect.bottom);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the finger off in every mode. In TOUCH mode, when the owning finger lifts during
        /// a stroke, the stroke is classified in this order: tap, crossing loop, near loop,
        /// rectangle-like stroke. Anything unclassified or failed ends in ResetState. Drawing is
        /// re-armed once no finger remains.
        /// </summary>
        private void Window_TouchUp(object sender, TouchEventArgs e)
        {
            if (IsHintExist()) return;
            lock(lockObj)
            {
                --totalFingers;
            }
            if (App.capture_type == App.CAPTURE_TYPE.ARBITARY)
            {
                // When the last finger lifts in ARBITARY mode, the effect goes back to every other
                // point.
                if (totalFingers == 0)
                {
                    addFlash = true;
                    fingerWhenArbitary = false;
                }
            }
            else if (App.capture_type == App.CAPTURE_TYPE.TOUCH)
            {
                if (totalFingers == 0)
                {
                    this.Cursor = Cursors.Arrow;
                }
                this.ReleaseTouchCapture(e.TouchDevice);
                int start_index = 0;
                // Taken before the release point is added. The loop check replaces both indices
                // through ref anyway.
                int end_index = fingerTrack.Count - 1;

                string imagePath = App.image_path;
                LogerHelper.Debug("Capture: Window_TouchUp, filename=" + imagePath);

                if (isDrawing && e.TouchDevice.Id == touchId)
                {
                    System.Windows.Point _endPoint = e.GetTouchPoint(this).Position;
                    line.Points.Add(_endPoint);
                    fingerTrack.Add(_endPoint);

                    MyRect _rect = global::ScreenSnipper.Common.PointCalculator.FindMinRect(fingerTrack);
                    double lineWidth = _rect.right - _rect.left;
                    double lineHeight = _rect.bottom - _rect.top;
                    // Waits on the UI thread in 10 ms steps while picIsUsing is set.
                    while (picIsUsing)
                    {
                        Thread.Sleep(10);
                    }
                    // A tap is fewer than 150 points inside a box under 20 by 20 units. The test
                    // area is a square in one top corner, in pixels, on the left when the layout
                    // is reversed. Example: width 2880 at scale 1.5 gives x from 2797.5 to 2880
                    // and y from 0 to 82.5.
                    if (fingerTrack.Count < 150 && lineWidth < 20 && lineHeight < 20)
                    {
                        int width = 0; int height = 0;
                        global::ScreenSnipper.Common.BitmapCreator.GetResolution(ref width, ref height);
                        Rect rect;
                        if (App.reverseDirection)
                        {
                            rect = new Rect(0, 0, 55 * dpi_x_scale, 55 * dpi_y_scale);
                        }
                        else
                        {
                            rect = new Rect(width - 55 * dpi_x_scale, 0, 55 * dpi_x_scale, 55 * dpi_y_scale);
                        }
                        Point tapPoint = new Point(_endPoint.X * zoom_scale, _endPoint.Y * zoom_scale);
                        // A tap at (1900,20) at zoom 1.5 maps to (2850,30), which falls inside
                        // that square, so the session ends. A tap anywhere else saves the whole
                        // screen.
                        if (!rect.Contains(tapPoint))
                        {
                            try
                            {
                                Capture(0, 0, this.Width, this.Height);
                            }
                            catch (Exception ex)
                            {
                                LogerHelper.Error("Capture failed, error:" + ex.Message);
                                ResetState();
                            }
                        }
                        else
                        {
                            MainWindowExit();
                            return;
                        }
                        
                    }
                    else if (global::ScreenSnipper.Common.PointCalculator.IsCrossCircle(fingerTrack, ref start_index, ref end_index))
                    {
                        int[] x_coordinate = new int[end_index - start_index + 2];
                        int[] y_coordinate = new int[end_index - start_index + 2];
                        for (int i = start_index; i <= end_index; i++)
                        {
                            x_coordinate[i - start_index] = (int)(fingerTrack[i].X * zoom_scale);
                            y_coordinate[i - start_index] = (int)(fingerTrack[i].Y * zoom_scale);
                        }

                        if (start_index >= 1 && end_index < fingerTrack.Count - 1)
                        {
                            bool isCross = false;
                            System.Windows.Point thirdPoint = global::ScreenSnipper.Common.PointCalculator.GetCrossPoint(fingerTrack[start_index - 1], fingerTrack[start_index], fingerTrack[end_index], fingerTrack[end_index + 1], out isCross);
                            x_coordinate[end_index - start_index + 1] = (int)(thirdPoint.X * zoom_scale);
                            y_coordinate[end_index - start_index + 1] = (int)(thirdPoint.Y * zoom_scale);
                        }
                        else
                        {
                            x_coordinate[end_index - start_index + 1] = x_coordinate[end_index - start_index];
                            y_coordinate[end_index - start_index + 1] = y_coordinate[end_index - start_index];
                        }

                        Util.CalcAndSavePicture(x_coordinate, y_coordinate, end_index - start_index + excessPoint, imagePath);
                        if (!File.Exists(imagePath))
                        {
                            ResetState();
                            // This early return skips the shared cleanup at the end, so drawing is
                            // re-armed here when no finger is left.
                            if (totalFingers == 0)
                            {
                                isDrawing = true;
                            }
                            LogerHelper.Error("cut circle bu with no pic");
                            return;
                        }
                        else
                        {
                            try
                            {
                                shotOk = true;
                                MainWindowExit();
                            }
                            catch (Exception ex)
                            {
                                LogerHelper.Error("circle screen fail" + ex.ToString());
                                ResetState();
                                if (totalFingers == 0)
                                {
                                    isDrawing = true;
                                }
                                LogerHelper.Error("cut circle bu with no pic");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Same Bezier closing as the mouse path. It uses the same 30 and 15 unit
                        // thresholds to find where the stroke leaves its start and approaches its
                        // end.
                        if (global::ScreenSnipper.Common.PointCalculator.IsNearCircle(fingerTrack))
                        {
                            start_index = 0;
                            end_index = fingerTrack.Count - 1;
                            int vib_start = 1;
                            int vib_end = end_index - 1;
                            int index = 0;
                            for (; index < fingerTrack.Count / 2; ++index)
                            {
                                if ((Math.Abs(fingerTrack[index].X - fingerTrack[0].X) <= 30) &&
                                    (Math.Abs(fingerTrack[index].Y - fingerTrack[0].Y) <= 30))
                                    continue;
                                vib_start = index;
                                break;
                            }

                            index = fingerTrack.Count - 1;
                            for (; index > fingerTrack.Count / 2; --index)
                            {
                                if ((Math.Abs(fingerTrack[index].X - fingerTrack.Last().X) <= 15) &&
                                    (Math.Abs(fingerTrack[index].Y - fingerTrack.Last().Y) <= 15))
                                    continue;
                                vib_end = index;
                                break;
                            }
                            bool isCross = false;
                            System.Windows.Point third = global::ScreenSnipper.Common.PointCalculator.GetCrossPoint(fingerTrack[vib_start], fingerTrack[0], fingerTrack[vib_end], fingerTrack[end_index], out isCross);
                            BezierCurve curve = new BezierCurve(fingerTrack.First(), third, fingerTrack.Last());
                            PointCollection controlPoints = curve.GetBezierCurve();

                            int[] x_coordinate = new int[end_index - start_index + controlPoints.Count + 1];
                            int[] y_coordinate = new int[end_index - start_index + controlPoints.Count + 1];
                            for (int i = start_index; i <= end_index; i++)
                            {
                                x_coordinate[i - start_index] = (int)(fingerTrack[i].X * zoom_scale);
                                y_coordinate[i - start_index] = (int)(fingerTrack[i].Y * zoom_scale);
                            }
                            index = 0;
                            for (int i = end_index + 1; i < (end_index - start_index + controlPoints.Count); ++index, ++i)
                            {
                                if (controlPoints[index].X < 0 || controlPoints[index].X > this.Width || controlPoints[index].Y < 0 || controlPoints[index].Y > this.Height)
                                {
                                    x_coordinate[i] = x_coordinate[i - 1];
                                    y_coordinate[i] = y_coordinate[i - 1];
                                }
                                else
                                {
                                    x_coordinate[i] = (int)(controlPoints[index].X * zoom_scale);
                                    y_coordinate[i] = (int)(controlPoints[index].Y * zoom_scale);
                                }
                            }
                            if (Util.CalcAndSavePicture(x_coordinate, y_coordinate, end_index - start_index + controlPoints.Count, imagePath))
                            {
                                try
                                {
                                    this.Hide();
                                    shotOk = true;
                                    MainWindowExit();
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    LogerHelper.Error("circle screen fail" + ex.ToString());
                                    ResetState();
                                }
                            }
                            else
                            {
                                // A failed save returns after its own reset, without the
                                // finger-count cleanup below.
                                ResetState();
                                LogerHelper.Error("cut piture fail");
                                return;
                            }
                        }
                        else if (global::ScreenSnipper.Common.PointCalculator.IsRectangle(angle, relativeAngles, fingerTrack))
                        {
                            // An accepted stroke is treated by its first and last points, which
                            // are used either to find a window or as opposite corners of a
                            // rectangle.
                            LogerHelper.Debug("IsRectangle");

                            IntPtr hwnd = new WindowInteropHelper(this).Handle;
                            IntPtr lineWnd = IntPtr.Zero;
                            try
                            {
                                // The endpoints are passed in physical pixels along with this
                                // window's handle. If the lookup throws, the whole session ends.
                                lineWnd = global::ScreenSnipper.Common.Win32.GetNearWindowFromLine((int)(fingerTrack.First().X * dpi_x_scale), (int)(fingerTrack.First().Y * dpi_y_scale),
                                    (int)(fingerTrack.Last().X * dpi_x_scale), (int)(fingerTrack.Last().Y * dpi_y_scale), hwnd);
                            }
                            catch (Exception ex)
                            {
                                LogerHelper.Error("GetNearWindowFromLine failed, error:" + ex.Message);
                                MainWindowExit();
                                return;
                            }
                            bool is_success = false;
                            if (lineWnd != IntPtr.Zero)
                            {
                                // A window was found: it is outlined and saved through Capture,
                                // which closes the overlay itself. is_success stays false, so the
                                // branch below is skipped.
                                DrawWindowEdge(lineWnd);
                                this.Capture(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Width, this.ctlSnipper.Height);
                                shotOk = true;
                            }
                            else
                            {
                                int[] x_coordinate = new int[4];
                                int[] y_coordinate = new int[4];
                                // The corners are built in the order start, start-x with end-y,
                                // end, end-x with start-y. Example: (100,50) to (400,300) at zoom
                                // 1.5 gives (150,75), (150,450), (600,450), (600,75).
                                x_coordinate[0] = (int)(fingerTrack[0].X * zoom_scale);
                                y_coordinate[0] = (int)(fingerTrack[0].Y * zoom_scale);
                                x_coordinate[1] = (int)(fingerTrack[0].X * zoom_scale);
                                y_coordinate[1] = (int)(fingerTrack.Last().Y * zoom_scale);
                                x_coordinate[2] = (int)(fingerTrack.Last().X * zoom_scale);
                                y_coordinate[2] = (int)(fingerTrack.Last().Y * zoom_scale);
                                x_coordinate[3] = (int)(fingerTrack.Last().X * zoom_scale);
                                y_coordinate[3] = (int)(fingerTrack[0].Y * zoom_scale);

                                is_success = Util.CalcAndSavePicture(x_coordinate, y_coordinate, 4, imagePath);
                            }
                            if (is_success)
                            {
                                try
                                {
                                    this.Hide();
                                    shotOk = true;
                                    MainWindowExit();
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    LogerHelper.Error("rectangle screen fail" + ex.ToString());
                                    ResetState();
                                }
                            }
                        }
                    }
                    // Every path that neither returned nor closed the window ends here and
                    // discards the stroke.
                    ResetState();
                }

                // Ownership and drawing are re-armed only once no finger is left down, so extra
                // fingers lifting cannot start a new stroke halfway.
                if (totalFingers == 0)
                {
                    rectMask.StrokeThickness = 1;
                    touchId = -1;
                    isDrawing = true;
                }
            }
        }

        /// <summary>
        /// Sets the selection to a window's outline, converting pixels to window units. Left, right
        /// and bottom come from the client rect, and top comes from the window rect plus 2. A zero
        /// handle selects the whole overlay. Example at scale 1.5: client 300 to 1500 and bottom
        /// 900, with window top 100, give margin (200, 68), width 800 and height 532.
        /// </summary>
        private void DrawWindowEdge(IntPtr hwnd)
        {
            if (hwnd != IntPtr.Zero)
            {
                ScreenSnipper.Common.WindowInfo stWindowInfo = global::ScreenSnipper.Common.Win32.GetWindowInfo(hwnd);
                int left = stWindowInfo.WndInfo.rcClient.Left;
                int top = stWindowInfo.WndInfo.rcWindow.Top + 2;
                int right = stWindowInfo.WndInfo.rcClient.Right;
                int bottom = stWindowInfo.WndInfo.rcClient.Bottom;

                this.ctlSnipper.Margin = new Thickness((left / dpi_x_scale), (top / dpi_y_scale), 0, 0);
                this.ctlSnipper.Width = (right - left) / dpi_x_scale;
                this.ctlSnipper.Height = (bottom - top) / dpi_y_scale;
            }
            else
            {
                this.ctlSnipper.Margin = new Thickness(0);
                this.ctlSnipper.Width = this.Width;
                this.ctlSnipper.Height = this.Height;
            }
        }

        /// <summary>
        /// Ignored while a hint is showing, so the hint must be dismissed first.
        /// </summary>
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsHintExist()) return;
            MainWindowExit();
        }
        #endregion
        #region private method
        /// <summary>
        /// Makes the selection visible with zero size at snipper_start, ready for SetCtlSnipper to
        /// grow it.
        /// </summary>
        private void InitCtlSnipper()
        {
            ctlSnipper.Visibility = Visibility.Visible;
            ctlSnipper.Margin = new Thickness(snipper_start.X, snipper_start.Y, 0, 0);
            ctlSnipper.Width = 0;
            ctlSnipper.Height = 0;
        }

        /// <summary>
        /// Logs the new shape and places the selection by its top-left margin and size.
        /// </summary>
        private void SetCtlSnipper(double left, double top, double width, double height)
        {
            LogerHelper.Debug("snipper shape is" + left.ToString() + "," + top.ToString() + "," + width.ToString() + "," + height.ToString());
            this.ctlSnipper.Margin = new Thickness(left, top, 0, 0);
            this.ctlSnipper.Width = width;
            this.ctlSnipper.Height = height;
        }

        public void SetRTL()
        {
            btnGrid.FlowDirection = FlowDirection.RightToLeft;
            UnTouchTipGrid.FlowDirection = FlowDirection.RightToLeft;
        }

        public void SetCloseShow()
        {
            closeWindow.Visibility = Visibility.Visible;
        }

        #endregion

        /// <summary>
        /// A right-button release only clears the selection and the mask. A drag or stroke in
        /// progress keeps going.
        /// </summary>
        private void ScreenSnipper_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            SetMask(0, 0, 0, 0);
            this.InitCtlSnipper();
            this.rectMask.StrokeThickness = 1;
        }

        /// <summary>
        /// Flashes the hint only when the point lies outside it.
        /// </summary>
        void FlashHint(Point point, Rect rect, BaseHint hint)
        {
            if (!rect.Contains(point))
            {
                hint.Flash();
            }
        }

        /// <summary>
        /// Returns true while any hint is visible, whether or not it flashed, so the press is
        /// ignored. Only the first visible hint, in the order below, is tested. The first two are
        /// assumed to be centred on the screen, and the last sits 20 units in from the bottom-right
        /// corner. Example: 2880 pixels at zoom 1.5 is 1920 units, so a hint 600 wide starts at
        /// left 660.
        /// </summary>
        private bool IfFlash(Point point)
        {
            bool hintVisible = false;
            Rect hintRect;
            if (this.touchHint.Visibility == Visibility.Visible)
            {
                hintVisible = true;
                double left = (screen_width / zoom_scale - this.touchHint.Width) / 2;
                double top = (screen_height / zoom_scale - this.touchHint.Height) / 2;
                hintRect = new Rect(left, top, touchHint.wholeHint.ActualWidth, touchHint.wholeHint.ActualHeight);
                FlashHint(point, hintRect, touchHint);
            }
            else if (this.trifingerTip.Visibility == Visibility.Visible)
            {
                hintVisible = true;
                double left = (screen_width / zoom_scale - this.trifingerTip.Width) / 2;
                double top = (screen_height / zoom_scale - this.trifingerTip.Height) / 2;
                hintRect = new Rect(left, top, trifingerTip.wholeHint.ActualWidth, trifingerTip.wholeHint.ActualHeight);
                FlashHint(point, hintRect, trifingerTip);
            }
            else if (this.unTouchTip.Visibility == Visibility.Visible)
            {
                hintVisible = true;
                double left = (screen_width / zoom_scale - this.unTouchTip.Width - 20);
                double top = (screen_height / zoom_scale - this.unTouchTip.Height - 20);
                hintRect = new Rect(left, top, unTouchTip.wholeHint.ActualWidth, unTouchTip.wholeHint.ActualHeight);
                FlashHint(point, hintRect, unTouchTip);
            }

            return hintVisible;
        }

        /// <summary>
        /// True while any of the three first-use hints is visible. The input handlers check it
        /// before acting.
        /// </summary>
        private bool IsHintExist()
        {
            if (this.touchHint.Visibility == Visibility.Visible || this.trifingerTip.Visibility == Visibility.Visible ||
                this.unTouchTip.Visibility == Visibility.Visible)
                return true;
            return false;
        }

        /// <summary>
        /// Outlines the window at the centre of the screen, as a WINDOW-mode mouse move would, and
        /// fits the mask hole to it.
        /// </summary>
        public void ShowWindowSnipper()
        {
            this.rectMask.StrokeThickness = 0;
            System.Windows.Point point = new System.Windows.Point(screen_width / zoom_scale / 2, screen_height / zoom_scale / 2);
            this.ctlSnipper.Visibility = Visibility.Visible;
            // Uses Global_MainWindow's handle as the window to skip, so WindowResize must have run
            // first.
            IntPtr parent = new WindowInteropHelper(Global_MainWindow).Handle;
            IntPtr hWnd = global::ScreenSnipper.Common.Win32.GetWindowFromPoint((int)Math.Round(point.X * dpi_x_scale), (int)Math.Round(point.Y * dpi_y_scale), parent, true, false);
            DrawWindowEdge(hWnd);
            this.SetMask(this.ctlSnipper.Margin.Left, this.ctlSnipper.Margin.Top, this.ctlSnipper.Margin.Left + this.ctlSnipper.Width, this.ctlSnipper.Margin.Top + this.ctlSnipper.Height);
        }
    }
}
