using System;
using System.Windows;

namespace VallaNo.Windows
{
    /// <summary>
    /// Plane geometry in screen coordinates (y grows downwards), angles in degrees measured
    /// clockwise from the positive x axis.
    /// </summary>
    public static class GeometryFunctions
    {
        public static Point CenterOfRect(Rect rect)
        {
            return new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
        }

        public static Point PointAtAngle(Point center, double radius, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
        }

        /// <summary>Brings an angle into [0, 360).</summary>
        public static double NormalizeAngle(double angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        public static double AngleOfLine(Point from, Point to)
        {
            return Math.Atan2(to.Y - from.Y, to.X - from.X) * 180 / Math.PI;
        }

        /// <summary>The clockwise rotation, in [0, 360), that turns the x axis onto the angle.</summary>
        public static double ClockwiseAngle(double angle)
        {
            return NormalizeAngle(angle);
        }

        /// <summary>
        /// Where the line from origin to the centre of bounds crosses the edge of bounds; null when
        /// origin lies inside bounds.
        /// </summary>
        public static Point? CalcEdgeInteresect(Point origin, Rect bounds)
        {
            if (bounds.IsEmpty || bounds.Contains(origin)) { return null; }
            Point center = CenterOfRect(bounds);
            double dx = origin.X - center.X, dy = origin.Y - center.Y;
            double t = Math.Min(dx == 0 ? double.MaxValue : bounds.Width / 2 / Math.Abs(dx),
                dy == 0 ? double.MaxValue : bounds.Height / 2 / Math.Abs(dy));
            return new Point(center.X + dx * t, center.Y + dy * t);
        }
    }
}
