using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ScreenSnipper.Motion
{
    /// <summary>
    /// Trail that follows the pointer: each move leaves a dot that grows and fades out, taking
    /// its colours in turn from the palette.
    /// </summary>
    public class Colorful : Canvas
    {
        private readonly Color[] palette;
        private readonly double radius;
        private int next = 0;

        /// <summary>
        /// palette must be non-empty, or the modulo in MoveWithFinger divides by zero. radius is in
        /// device-independent units.
        /// </summary>
        protected Colorful(double radius, params Color[] palette)
        {
            this.radius = radius;
            this.palette = palette;
            // The dots must not take pointer input meant for whatever is underneath.
            IsHitTestVisible = false;
        }

        public void MoveWithFinger(double x, double y)
        {
            Ellipse dot = new Ellipse
            {
                Width = radius * 2,
                Height = radius * 2,
                Fill = new SolidColorBrush(palette[next++ % palette.Length]),
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform()
            };
            // Offset by the radius, so the dot is centred on the pointer.
            SetLeft(dot, x - radius);
            SetTop(dot, y - radius);
            Children.Add(dot);

            Duration life = new Duration(TimeSpan.FromMilliseconds(500));
            DoubleAnimation fade = new DoubleAnimation(0.8, 0, life);
            // Each dot removes itself when its fade ends, so Children only holds dots from the
            // last 500 ms.
            fade.Completed += (s, e) => Children.Remove(dot);
            // This scales about the centre (origin 0.5, 0.5). A radius-8 dot grows from 16 to 32
            // units wide.
            DoubleAnimation grow = new DoubleAnimation(1, 2, life);
            dot.BeginAnimation(OpacityProperty, fade);
            // One animation drives both axes, so the dot stays round.
            dot.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            dot.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
        }
    }

    //手指轨迹：多彩
    public class ColorfulFollowFinger : Colorful
    {
        /// <summary>
        /// Eight-unit dots that cycle through four colours, one per move.
        /// </summary>
        public ColorfulFollowFinger()
            : base(8, Color.FromRgb(54, 201, 217), Color.FromRgb(120, 90, 230), Color.FromRgb(240, 90, 160), Color.FromRgb(250, 190, 60))
        {
        }
    }

    //鼠标轨迹：与选择线同色
    public class ColorFollowMouse : Colorful
    {
        /// <summary>
        /// A single colour, so every dot looks the same.
        /// </summary>
        public ColorFollowMouse()
            : base(5, Color.FromRgb(54, 201, 217))
        {
        }
    }
}
