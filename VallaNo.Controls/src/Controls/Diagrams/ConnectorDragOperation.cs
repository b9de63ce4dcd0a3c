/*
 * Works out where a connector end goes during a drag. The mouse position in the container may be
 * snapped to the grid and clamped to the container, and is then passed to the connector so it can
 * snap onto nearby visuals. DragState decides which end moves and which stays put, so set it
 * before the drag starts.
 */
using System.Windows;
using System.Windows.Input;

namespace VallaNo.Windows.Controls.Diagrams
{
    #region ConnectorDragOperation

    public class ConnectorDragOperation<T> : DragOperation<T> where T : FrameworkElement, IConnector
    {
        #region Creation

        public ConnectorDragOperation(FrameworkElement container)
          : base(container)
        {
        }

        #endregion
        #region Object model

        public ConnectorDragStates DragState
        {
            get;
            set;
        }

        #endregion
        #region Overrides

        protected override Point GetDragPosition(MouseEventArgs e)
        {
            Point ptInContainer = e.GetPosition(_Container);

            double offsetX = ptInContainer.X;
            double offsetY = ptInContainer.Y;

            if (SnapToGrid)
            {
                // A grid size below 1 is raised to 1, so there is never a division by zero.
                // Example: GridSize 10 and X 27 gives Round(2.7) * 10 = 30.
                double gridSize = System.Math.Max(1, GridSize);

                offsetX = System.Math.Round(offsetX / gridSize) * gridSize;
                offsetY = System.Math.Round(offsetY / gridSize) * gridSize;
            }

            if (ConstrainShapesToBounds)
            {
                // Keeps the subject inside the container. If the subject is wider or taller than
                // the container, Min gives a negative value and Max brings it back to 0.
                offsetX = System.Math.Max(0, System.Math.Min(_Container.ActualWidth - _DragSubject.ActualWidth, offsetX));
                offsetY = System.Math.Max(0, System.Math.Min(_Container.ActualHeight - _DragSubject.ActualHeight, offsetY));
            }

            // The end not being dragged is the fixed one. Dragging the source keeps EndPoint
            // fixed; any other state keeps StartPoint fixed.
            Point ptFixed = (this.DragState == ConnectorDragStates.Source) ? DragSubject.EndPoint : DragSubject.StartPoint;
            ConnectionPoint point = null;

            // point starts as null and SnapToVisuals may fill it through the ref argument.
            // Whatever it ends up holding is then passed to SnapTo, together with whether the
            // source end is the one moving.
            Point ptDragged = DragSubject.SnapToVisuals(e, new Point(offsetX, offsetY), ptFixed, ref point);

            DragSubject.SnapTo(point, this.DragState == ConnectorDragStates.Source);

            return ptDragged;
        }

        public override void MoveElement(T element, Point position)
        {
            if (element != null)
            {
                // Null elements are ignored. DragState is passed on so the connector knows which
                // of its ends to move.
                element.TrackDrag(position, this.DragState);
            }
        }

        #endregion
    }

    #endregion

}
