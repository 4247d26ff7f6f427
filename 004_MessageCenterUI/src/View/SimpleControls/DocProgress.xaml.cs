/*
 * Draws a circular progress indicator from the Percentage dependency property. Zero shows a start
 * shape, and any other value shows a progress path whose arc end point moves around a circle of
 * radius 25. A value of 100 or more hides the control entirely.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// DocProgress.xaml 的交互逻辑
    /// 用于显示同步documents的进度工具
    /// </summary>
    public partial class DocProgress : UserControl
    {
        private const int PATH_RADIUS = 25;
        private const int LARGE_ARC_LIMIT = 50;

        public DocProgress()
        {
            InitializeComponent();            
        }

        public int Percentage
        {
            get { return (int)GetValue(PercentageProperty); }
            set { SetValue(PercentageProperty, value); }
        }

        public static readonly DependencyProperty PercentageProperty =
        DependencyProperty.Register("Percentage", typeof(int), typeof(DocProgress),
            new PropertyMetadata(0, PercentageChangedCallback));

        private static void PercentageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DocProgress).PercentageChanged((int)e.NewValue);
        }

        private void PercentageChanged(int percentage)
        {
            if (percentage == 0)
            {
                this.pathStart.Visibility = Visibility.Visible;
                this.pathProgress.Visibility = Visibility.Hidden;
            }
            else
            {
                this.pathStart.Visibility = Visibility.Hidden;
                this.pathProgress.Visibility = Visibility.Visible;
                this.SetPathData(percentage);
            }
            // This runs after the path update, so 100 still positions the arc before the whole
            // control is hidden; values below 100 make it visible again.
            if (percentage >= 100)
            {
                this.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Visibility = Visibility.Visible;
            }
        }

        private void SetPathData(int percentage)
        {
            PathGeometry pathGeometry = this.pathProgress.Data as PathGeometry;
            // Only a path whose first figure has exactly three segments, with an ArcSegment
            // second, is updated; any other shape is left untouched.
            if (pathGeometry.Figures.Count > 0 && pathGeometry.Figures[0].Segments.Count == 3)
            {
                if (pathGeometry.Figures[0].Segments[1] is ArcSegment arc)
                {
                    // Percentage maps to radians over a full turn, and the point starts at the top
                    // (25,0) and moves toward the left: at 25 the angle is π/2 and the point is
                    // (0,25), and at 50 it is (25,50).
                    double angle = percentage / 100.0 * 360 / 180 * Math.PI;
                    double pointX = PATH_RADIUS - PATH_RADIUS * Math.Sin(angle);
                    double pointY = PATH_RADIUS - PATH_RADIUS * Math.Cos(angle);
                    arc.Point = new Point(pointX, pointY);
                    // The large-arc flag is set only below 50, e.g. true at 30 and false at 70.
                    arc.IsLargeArc = percentage < LARGE_ARC_LIMIT;
                }
            }
        }
    }
}
