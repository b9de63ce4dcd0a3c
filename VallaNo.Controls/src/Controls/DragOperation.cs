/*
 * Moves an element of type T inside a container by mouse, with a subclass's MoveElement doing the
 * placement. OnMouseDown stores the subject and grab point. TryBegin, called on moves, starts the
 * drag only after the pointer travels DragSensitivity on either axis. Track then repositions the
 * subject on each move, and Release ends the drag. The container, not the subject, holds mouse
 * capture, and it receives drag feedback when it implements IFeedbackContainer.
 */
using VallaNo.Windows.Behaviors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
    public abstract class DragOperation<T> where T : FrameworkElement
    {
        protected FrameworkElement _Container;
        protected T _DragSubject;
        protected bool _MouseCapture;
        /// <summary>
        /// Grab point that GetDragPosition subtracts from the pointer. It is relative to the
        /// subject after OnMouseDown, replaced by Capture, and reset to (0,0) by Release.
        /// </summary>
        protected Point _Offset;
        protected int _DragZIndex;

        public DragOperation(FrameworkElement container)
        {
            _Container = container;
        }

        public double GridSize { get; set; } = 16;

        public bool SnapToGrid { get; set; } = true;

        public double DragSensitivity { get; set; } = 12;

        public bool ConstrainShapesToBounds { get; set; } = true;

        public int DragZIndex { get; set; } = 1;
        public int NormalZIndex { get; set; }

        public Point Offset => _Offset;

        protected IFeedbackContainer Feedback => _Container as IFeedbackContainer;

        public bool IsCaptured => _MouseCapture;

        public T DragSubject => _DragSubject;

        public void OnMouseDown(T element, MouseEventArgs e)
        {
            _Offset = e.GetPosition(element);
            _DragSubject = element;
        }

        public abstract void MoveElement(T element, Point position);

        public virtual bool TryBegin(MouseEventArgs e)
        {
            bool began = false;

            if (_DragSubject is not null && !_MouseCapture)
            {
                Point offset = e.GetPosition(_DragSubject);

                // client is relative to overall canvas... we need offset to within shape...
                Point trueOffset = _DragSubject.TransformToVisual(_Container).Transform(offset);
                Point shapeOffset = _DragSubject.TransformToVisual(_Container).Transform(new Point(0, 0));
                // Both the grab point and the subject's origin are converted to container space,
                // so their difference is the grab offset in the units GetDragPosition works in.
                Point offsetWithinShape = new Point(trueOffset.X - shapeOffset.X, trueOffset.Y - shapeOffset.Y);

                // Both points are relative to the still-unmoved subject, so the difference is
                // pointer travel. With sensitivity 12 and a press at (5,5), a move to (17,6)
                // starts the drag but a move to (16,9) does not.
                if (System.Math.Abs(offset.X - _Offset.X) >= DragSensitivity ||
                    System.Math.Abs(offset.Y - _Offset.Y) >= DragSensitivity)
                {
                    Capture(_DragSubject, e, offsetWithinShape);
                    began = true;
                    Feedback?.BeginAction(this, FrameworkResources.DraggingElement);
                }
            }

            return began;
        }

        public bool Capture(T element, MouseEventArgs e, Point offset)
        {
            if (element is not null)
            {
                _MouseCapture = _Container.CaptureMouse();
                _DragSubject = element;
                _Offset = offset;

                if (_DragSubject is IDraggable dragger)
                {
                    dragger.BeginDrag(e);
                }

                // Tracking at once puts the element at its snapped position as soon as the drag is
                // captured, without waiting for the next move.
                Track(e);
            }

            return _MouseCapture;
        }

        /// <summary>
        /// Unlike the other overload, this one raises the subject to DragZIndex and does not call
        /// IDraggable.BeginDrag.
        /// </summary>
        public bool Capture(T element, MouseEventArgs e)
        {
            if (element is not null)
            {
                _MouseCapture = _Container.CaptureMouse();
                _DragSubject = element;
                _Offset = e.GetPosition(element);
                Panel.SetZIndex(_DragSubject, DragZIndex);

                Track(e);
            }

            return _MouseCapture;
        }

        public void Track(MouseEventArgs e)
        {
            if (_MouseCapture && _DragSubject is not null)
            {
                Point position = GetDragPosition(e);
                MoveElement(_DragSubject, position);

                Feedback?.OnDragFeedback(this, _DragSubject, position.X, position.Y, DragDropEffects.Move);

                if (_DragSubject is IDraggable dragger)
                {
                    dragger.TrackDrag(e);
                }
            }
        }

        protected virtual Point GetDragPosition(MouseEventArgs e)
        {
            Point position = e.GetPosition(_Container);

            double x = position.X - _Offset.X;
            double y = position.Y - _Offset.Y;

            if (SnapToGrid)
            {
                // GridSize below 1 is treated as 1. Example: pointer (105,70) with offset (10,5)
                // gives (95,65), and with unit 16 that rounds to (96,64). Math.Round rounds exact
                // halves to even.
                double unit = System.Math.Max(1, GridSize);
                x = System.Math.Round(x / unit) * unit;
                y = System.Math.Round(y / unit) * unit;
            }

            if (ConstrainShapesToBounds)
            {
                // Keeps the subject fully inside the container: in a 200-wide container a 50-wide
                // subject stays within 0..150, and a subject wider than the container ends at 0.
                x = System.Math.Max(0, System.Math.Min(_Container.ActualWidth - _DragSubject.ActualWidth, x));
                y = System.Math.Max(0, System.Math.Min(_Container.ActualHeight - _DragSubject.ActualHeight, y));
            }

            return new Point(x, y);
        }

        public void Release(MouseEventArgs e)
        {
            if (_MouseCapture && _DragSubject is not null)
            {
                if (_DragSubject is IDraggable dragger)
                {
                    dragger.EndDrag(e);
                }

                Panel.SetZIndex(_DragSubject, NormalZIndex);

                _Container.ReleaseMouseCapture();
                _MouseCapture = false;
                _Offset = new Point(0, 0);

                Feedback?.CompletAction(this, FrameworkResources.DragComplete);
            }

            // Cleared even when no drag was captured, so a press that never passed the threshold
            // is dropped too.
            _DragSubject = default;
        }
    }
}
