using System;
using System.Windows;
using System.Windows.Media;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Quadratic Bezier curve with one control point. GetBezierCurve samples it from the end
    /// point back to the start point, which closes a stroke from its last point to its first.
    /// </summary>
    public class BezierCurve
    {
        private Point start;
        private Point control;
        private Point end;

        public BezierCurve(Point start, Point control, Point end)
        {
            this.start = start;
            this.control = control;
            this.end = end;
        }

        public PointCollection GetBezierCurve()
        {
            // About one point every 4 units along the control polygon.
            int steps = Math.Max(2, (int)(((control - start).Length + (end - control).Length) / 4));
            PointCollection points = new PointCollection(steps + 1);
            for (int i = 0; i <= steps; i++)
            {
                double t = 1 - (double)i / steps;
                double a = (1 - t) * (1 - t), b = 2 * t * (1 - t), c = t * t;
                points.Add(new Point(a * start.X + b * control.X + c * end.X, a * start.Y + b * control.Y + c * end.Y));
            }
            return points;
        }
    }
}
