/*
 * Contract for a visual placed by X and Y with a width and height, which can be moved by a point
 * or a pair of coordinates and sized through either bounds overload.
 */
using System.Windows;
using VallaNo.Windows.Input;

namespace VallaNo.Windows.Controls
{
    public interface ICartesianVisual
    {
        double X { get; set; }
        double Y { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        void MoveTo(Point location);

        void MoveTo(double x, double y);

        void SetBounds(double x, double y, double width, double height);

        void SetBounds(Rect rect);
    }
}
