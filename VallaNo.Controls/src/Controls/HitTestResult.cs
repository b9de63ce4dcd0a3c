/*
 * Carries a hit-test outcome: success flag, snap point and element. No returns a new failed result
 * on each access.
 */
using System.Windows;

namespace VallaNo.Windows.Controls
{
    public class HitTestResult
    {
        public HitTestResult()
        { }

        public bool Succeeded { get; set; }

        public Point SnapPoint { get; set; }

        public FrameworkElement Element { get; set; }

        static public HitTestResult No => new HitTestResult { Succeeded = false, SnapPoint = new Point(0, 0) };
    }
}
