using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ScreenSnipper.Common
{
    /// <summary>
    /// Geometry of a drawn stroke, in window units.
    /// </summary>
    public static class PointCalculator
    {
        //最小外接矩形
        public static MyRect FindMinRect(IList<Point> points)
        {
            return new MyRect
            {
                left = points.Min(p => p.X),
                top = points.Min(p => p.Y),
                right = points.Max(p => p.X),
                bottom = points.Max(p => p.Y)
            };
        }

        /// <summary>
        /// Finds where the stroke first crosses itself. Then segments (start - 1, start) and
        /// (end, end + 1) cross, and points start..end (at least three) form the loop.
        /// </summary>
        public static bool IsCrossCircle(IList<Point> points, ref int start, ref int end)
        {
            for (int j = 3; j < points.Count - 1; j++)
            {
                for (int i = 0; i <= j - 3; i++)
                {
                    if (SegmentsCross(points[i], points[i + 1], points[j], points[j + 1]))
                    {
                        start = i + 1;
                        end = j;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Where line a1-a2 meets line b1-b2. Parallel lines give isCross false and the point
        /// halfway between a2 and b2.
        /// </summary>
        public static Point GetCrossPoint(Point a1, Point a2, Point b1, Point b2, out bool isCross)
        {
            Vector a = a2 - a1, b = b2 - b1;
            double denom = Vector.CrossProduct(a, b);
            isCross = Math.Abs(denom) > 1e-9;
            if (!isCross)
            {
                return new Point((a2.X + b2.X) / 2, (a2.Y + b2.Y) / 2);
            }
            return a1 + a * (Vector.CrossProduct(b1 - a1, b) / denom);
        }

        /// <summary>
        /// The stroke is nearly closed: its ends are within a quarter of its larger side, and it
        /// spans at least 30 units each way.
        /// </summary>
        public static bool IsNearCircle(IList<Point> points)
        {
            if (points.Count < 10)
                return false;
            MyRect rect = FindMinRect(points);
            double width = rect.right - rect.left, height = rect.bottom - rect.top;
            return width >= 30 && height >= 30 && (points.Last() - points.First()).Length <= Math.Max(width, height) / 4;
        }

        /// <summary>
        /// The stroke is a straight diagonal spanning a rectangle of at least 30 units each way:
        /// the angles from the first point (past the first fifth) stay within 0.2 of the
        /// first-to-last angle, which is at least 0.2 away from level and upright, and most steps
        /// run along it.
        /// </summary>
        public static bool IsRectangle(List<double> angles, List<double> stepAngles, IList<Point> points)
        {
            if (points.Count < 10 || angles.Count < 5 || stepAngles.Count == 0)
                return false;
            Vector line = points.Last() - points.First();
            if (Math.Abs(line.X) < 30 || Math.Abs(line.Y) < 30)
                return false;
            double direction = Math.Atan(line.Y / line.X);
            if (Math.Abs(direction) < 0.2 || Math.Abs(direction) > Math.PI / 2 - 0.2)
                return false;
            if (angles.Skip(angles.Count / 5).Any(a => Math.Abs(a - direction) > 0.2))
                return false;
            // Step angles lie in 0..pi, so the direction is compared modulo pi.
            double stepDirection = direction < 0 ? direction + Math.PI : direction;
            int along = stepAngles.Count(a => Math.Min(Math.Abs(a - stepDirection), Math.PI - Math.Abs(a - stepDirection)) <= 0.5);
            return along >= stepAngles.Count * 0.6;
        }

        private static bool SegmentsCross(Point a, Point b, Point c, Point d)
        {
            double d1 = Vector.CrossProduct(b - a, c - a), d2 = Vector.CrossProduct(b - a, d - a);
            double d3 = Vector.CrossProduct(d - c, a - c), d4 = Vector.CrossProduct(d - c, b - c);
            // A segment lying along the other's line (or of no length) does not count.
            return d1 * d2 <= 0 && d3 * d4 <= 0 && !(d1 == 0 && d2 == 0) && !(d3 == 0 && d4 == 0);
        }
    }
}
