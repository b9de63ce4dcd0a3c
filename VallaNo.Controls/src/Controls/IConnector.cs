/*
 * Extends IConnectorVisual with drag tracking, snapping to nearby connection points through a
 * by-ref target, attaching to a point, and hit testing.
 */
using VallaNo.Windows.Controls.Diagrams;
using System.Windows;
using System.Windows.Input;

namespace VallaNo.Windows.Controls
{
    public interface IConnector : IConnectorVisual
    {
        void TrackDrag(Point position, ConnectorDragStates which);

        Point SnapToVisuals(MouseEventArgs e, Point point, Point origin, ref ConnectionPoint target);

        void SnapTo(ConnectionPoint subject, bool asSource = true);

        bool HitTest(MouseEventArgs e);
    }
}
