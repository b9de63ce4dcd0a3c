/*
 * Draws a straight line between two connection points on a diagram surface and keeps both ends
 * attached to them. Update reads surface positions into StartPoint and EndPoint, either from the
 * Source and Target points or from their parent shapes' connection origins. Each change runs
 * CalculateRoute, which moves and sizes the connector to the bounding box of the two ends and
 * rebuilds the path and end markers in that local space. Setting Source or Target registers the
 * connector with the point through ConnectionPoint.Connect and writes the composite id. Suspend
 * mutes routing during batched changes, and the mouse members let ParentView drag either end and
 * snap it to a point.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class Connector : DiagramVisual, IConnector, IConnectorVisual
    {
        public Connector()
        {
            DefaultStyleKey = typeof(Connector);
        }

        public static readonly DependencyProperty IsTrackingProperty =
            RegisterProperty<bool, Connector>("IsTracking", false);
        /// <summary>
        /// By default tracking uses a semi-transparent green and selection a solid blue.
        /// </summary>
        public static readonly DependencyProperty TrackingBrushProperty =
            RegisterProperty<Brush, Connector>("TrackingBrush", new SolidColorBrush(Color.FromArgb(128, 0, 128, 0)));
        public static readonly DependencyProperty SelectedBrushProperty =
            RegisterProperty<Brush, Connector>("SelectedBrush", new SolidColorBrush(Colors.DodgerBlue));
        /// <summary>
        /// These hold the composite "shape.point" ids written by OnSourceChanged and
        /// OnTargetChanged. Changing either one asks ParentView to verify this connector's points.
        /// </summary>
        public static readonly DependencyProperty SourceIdProperty =
            RegisterProperty<string, Connector>("SourceId", string.Empty);
        public static readonly DependencyProperty TargetIdProperty =
            RegisterProperty<string, Connector>("TargetId", string.Empty);

        /// <summary>
        /// Each tracked property has its own handler; SourceId and TargetId share one, told apart
        /// by the asSource flag.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IsTrackingProperty)
            {
                OnIsTrackingChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == TrackingBrushProperty)
            {
                OnTrackingBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
            }
            else if (e.Property == SelectedBrushProperty)
            {
                OnSelectedBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
            }
            else if (e.Property == SourceIdProperty)
            {
                OnConnectionIdChanged((string)e.OldValue, (string)e.NewValue, true);
            }
            else if (e.Property == TargetIdProperty)
            {
                OnConnectionIdChanged((string)e.OldValue, (string)e.NewValue, false);
            }
        }

        /// <summary>
        /// Both ends are in surface coordinates. After CalculateRoute, _Points holds them again
        /// relative to the connector's own top-left corner.
        /// </summary>
        Point _StartPoint;
        Point _EndPoint;
        List<Point> _Points;

        /// <summary>
        /// The route is recomputed only on an actual change, so assigning the same point does
        /// nothing.
        /// </summary>
        public Point StartPoint
        {
            get { return _StartPoint; }
            set
            {
                if (value != _StartPoint)
                {
                    _StartPoint = value;
                    CalculateRoute();
                }
            }
        }
        public Point EndPoint
        {
            get { return _EndPoint; }
            set
            {
                if (value != _EndPoint)
                {
                    _EndPoint = value;
                    CalculateRoute();
                }
            }
        }
        public List<Point> Points
        {
            get
            {
                // Created on first read, so callers never get null.
                if (_Points == null)
                {
                    _Points = new List<Point>();
                }
                return _Points;
            }
			protected set
			{
				// A null value becomes an empty list, and every assignment reroutes.
				_Points = (value == null) ? new List<Point>() : value;
				OnPointsChanged();
			}
        }

        ConnectionPoint _Source;
        ConnectionPoint _Target;
        ConnectionPoint _DragTarget;

        public ConnectionPoint Source
        {
            get { return _Source; }
            set
            {
                // The new value is stored before OnSourceChanged runs. When
                // ConnectionPoint.Connect calls back into this setter, it sees no change and
                // stops.
                if (_Source != value)
                {
                    ConnectionPoint prevSource = _Source;
                    _Source = value;
					OnSourceChanged(prevSource, value);
                }
            }
        }
        public ConnectionPoint Target
        {
            get { return _Target; }
            set
            {
                if (_Target != value)
                {
                    ConnectionPoint prevTarget = _Target;
                    _Target = value;
					OnTargetChanged(prevTarget, value);
                }
            }
        }
        /// <summary>
        /// Stored with no side effects; BeginDrag clears it.
        /// </summary>
        public ConnectionPoint DragTarget
        {
            get { return _DragTarget; }
            set
            {
                if (_DragTarget != value)
                {
                    _DragTarget = value;
                }
            }
        }

        /// <summary>
        /// By default only the target end draws an arrow, the start end shows an ellipse, and both
        /// ends can be dragged.
        /// </summary>
        ConnectorEnds _Ends = ConnectorEnds.Target;
        ConnectorEnds _MovableEnds = ConnectorEnds.Both;

        /// <summary>
        /// Changing the flags redraws the end markers at once.
        /// </summary>
        public ConnectorEnds VisibleEnds
        {
            get { return _Ends; }
            set
            {
                if (_Ends != value)
                {
                    _Ends = value;
                    UpdateArrows();
                }
            }
        }
        public ConnectorEnds MovableEnds
        {
            get { return _MovableEnds; }
            set
            {
                if (_MovableEnds != value)
                {
                    _MovableEnds = value;
                }
            }
        }

        public Brush TrackingBrush
        {
            get { return (Brush)GetValue(TrackingBrushProperty); }
            set { SetValue(TrackingBrushProperty, value); }
        }

        public bool IsTracking
        {
            get { return (bool)GetValue(IsTrackingProperty); }
            set { SetValue(IsTrackingProperty, value); }
        }

        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public string SourceId
        {
            get { return (string)GetValue(SourceIdProperty); }
            set { SetValue(SourceIdProperty, value); }
        }

        public string TargetId
        {
            get { return (string)GetValue(TargetIdProperty); }
            set { SetValue(TargetIdProperty, value); }
        }

        /// <summary>
        /// Builds "shapeId.pointId" when the point has a ParentVisual, or just the point's Id when
        /// it has none. Returns an empty string when Source is null. For example, shape "box" and
        /// point "left" give "box.left".
        /// </summary>
        public string FullSourceId
        {
            get
            {
                string id = string.Empty;
                if (Source != null)
                {
                    if (Source.ParentVisual != null)
                    {
                        id = Source.ParentVisual.Id + ".";
                    }
                    id += Source.Id;
                }
                return id;
            }
        }
        public string FullTargetId
        {
            get
            {
                string id = string.Empty;
                if (Target != null)
                {
                    if (Target.ParentVisual != null)
                    {
                        id = Target.ParentVisual.Id + ".";
                    }
                    id += Target.Id;
                }
                return id;
            }
        }

        /// <summary>
        /// Read from DiagramView for this connector rather than stored on it.
        /// </summary>
        public object DataItem
        {
            get { return DiagramView.GetDataItem(this); }
        }

        protected virtual void OnIsTrackingChanged(bool oldValue, bool newValue)
        {
            UpdateTrackingVisuals();
        }

        protected override void OnIsSelectedChanged(bool oldValue, bool newValue)
        {
            base.OnIsSelectedChanged(oldValue, newValue);
            UpdateTrackingVisuals();
        }

        protected virtual void OnTrackingBrushChanged(Brush oldValue, Brush newValue)
        {
            UpdateTrackingVisuals();
        }
        protected virtual void OnSelectedBrushChanged(Brush oldValue, Brush newValue)
        {
            UpdateTrackingVisuals();
        }

        /// <summary>
        /// Selection wins only while not tracking. During a drag the tracking brush is shown;
        /// otherwise the line and both markers fall back to BorderBrush. Template parts may be
        /// missing, so each one is checked.
        /// </summary>
        protected virtual void UpdateTrackingVisuals()
        {
            if (IsSelected && !IsTracking)
            {
                if (LinePath != null)
                {
                    LinePath.Stroke = SelectedBrush;
                }
                if (ArrowEnd != null)
                {
                    ArrowEnd.Background = SelectedBrush;
                }
                if (ArrowStart != null)
                {
                    ArrowStart.Background = SelectedBrush;
                }
            }
            else
            {
                if (LinePath != null)
                {
                    LinePath.Stroke = IsTracking ? TrackingBrush : BorderBrush;
                }
                if (ArrowEnd != null)
                {
                    ArrowEnd.Background = IsTracking ? TrackingBrush : BorderBrush;
                }
                if (ArrowStart != null)
                {
                    ArrowStart.Background = IsTracking ? TrackingBrush : BorderBrush;
                }
            }
        }

        /// <summary>
        /// Routing is muted while both ends detach, so the route is computed once, in
        /// Suspend(false). The point's Disconnect normally clears Source itself, and the assignment
        /// after it makes sure the end is cleared either way.
        /// </summary>
        public void Disconnect()
        {
            Suspend(true);
            if (Source != null)
            {
                Source.Disconnect(this);
                Source = null;
            }
            if (Target != null)
            {
                Target.Disconnect(this);
                Target = null;
            }
            Suspend(false);
        }
        /// <summary>
        /// Setting the flag also calls CalculateRoute. That call returns at once while suspended
        /// and runs the deferred routing on release.
        /// </summary>
        protected void Suspend(bool suspend)
        {
            _RoutingSuspended = suspend;
            CalculateRoute();
        }
        bool _RoutingSuspended;

        /// <summary>
        /// Copies placement, ends and flags into other while its routing is muted. ParentView is
        /// copied first so routing can run once it is released. Assigning Source and Target
        /// attaches other to the same connection points. Points goes into a new list so the two
        /// connectors do not share one, and the closing Update recomputes the ends.
        /// </summary>
        public void ReplicateTo(Connector other)
        {
            other.Suspend(true);
            other.ParentView = this.ParentView;
            other.X = X;
            other.Y = Y;
            other.Source = Source;
            other.Target = Target;
            other.StartPoint = StartPoint;
            other.EndPoint = EndPoint;
            other.Points = new List<Point>(Points);
            other.MovableEnds = MovableEnds;
            other.Suspend(false);
            other.Update();
        }

        protected virtual void OnPointsChanged()
        {
            CalculateRoute();
        }
        /// <summary>
        /// Registers with the new point through Connect, which adds this connector to that point's
        /// list, then stores the composite id. A null source leaves SourceId as it was.
        /// </summary>
        protected virtual void OnSourceChanged(ConnectionPoint oldSource, ConnectionPoint source)
        {
            if (oldSource != null)
            {
                oldSource.DisconnectSource(this);
            }
            if (source != null)
            {
                source.Connect(this, true);
                SourceId = FullSourceId;
            }
            CalculateRoute();
        }
        protected virtual void OnTargetChanged(ConnectionPoint oldTarget, ConnectionPoint target)
        {
            if (oldTarget != null)
            {
                oldTarget.DisconnectTarget(this);
            }
            if (target != null)
            {
                target.Connect(this, false);
                TargetId = FullTargetId;
            }
            CalculateRoute();
        }
        protected virtual void OnConnectionIdChanged(string oldValue, string newValue, bool asSource)
        {
            // Does nothing while the connector is not on a view.
            if (ParentView != null)
            {
               ParentView.VerifyConnectorPoints(this, asSource);
            }
        }

        public void Update()
        {
            Update(Rect.Empty);
        }

        /// <summary>
        /// The last bounds passed to Update; SnapToContainer clamps against them.
        /// </summary>
        Rect _ContainerBounds = Rect.Empty;

        /// <summary>
        /// The source end comes from the parent shape's connection origin when that shape is an
        /// IMorphicVisual. Otherwise it is the centre of the Source point, clamped by
        /// SnapToContainer. An end that yields no point keeps its previous value.
        /// </summary>
        public void Update(Rect containerBounds)
        {
            _ContainerBounds = containerBounds;
            if (Source != null)
            {
                Point? newStart = null;
                if (Source.ParentVisual != null && Source.ParentVisual is IMorphicVisual)
                {
                    newStart = ((IMorphicVisual)Source.ParentVisual).GetConnectionOrigin(Source);
                }
                if (!newStart.HasValue && Source.Parent != null)
                {
                    newStart = SnapToContainer(ParentView.TransformToSurface(Source,
                        new Point(Source.ActualWidth / 2, Source.ActualHeight / 2)));
                }
                if (newStart.HasValue)
                {
                    StartPoint = newStart.Value;
                }
            }
            // The target is worked out after StartPoint because an Omni target needs it: its end
            // is where the line from StartPoint meets the edge of the target's parent shape. Omni
            // targets skip the morphic origin, and other targets use their unclamped centre.
            if (Target != null)
            {
                Point? newEnd = null;
                if (Target.ParentVisual != null && Target.ParentVisual is IMorphicVisual && Target.Kind != ConnectionPointKinds.Omni)
                {
                    newEnd = ((IMorphicVisual)Target.ParentVisual).GetConnectionOrigin(Target);
                }
                if (!newEnd.HasValue && Target.Parent != null)
                {
                    if (Target.Kind == ConnectionPointKinds.Omni)
                    {
                        Rect bounds = ParentView.TransformToSurface(Target.ParentVisual,
                            new Rect(0, 0, Target.ParentVisual.ActualWidth, Target.ParentVisual.ActualHeight));
                        Point? pt = GeometryFunctions.CalcEdgeInteresect(StartPoint, bounds);
                        // If no edge crossing is found, EndPoint keeps its previous value.
                        if (pt.HasValue)
                        {
                            newEnd = pt;
                        }
                    }
                    else
                    {
                        newEnd = ParentView.TransformToSurface(Target,
                            new Point(Target.ActualWidth / 2, Target.ActualHeight / 2));
                    }
                }
                if (newEnd.HasValue)
                {
                    EndPoint = newEnd.Value;
                }
            }
            CalculateRoute();
        }

        /// <summary>
        /// Clamps each axis into the stored bounds and leaves an axis with zero or negative size as
        /// it is. For example, bounds at (10,10) sized 100 by 50 turn (150,5) into (110,10).
        /// </summary>
        protected Point SnapToContainer(Point point)
        {
            if (_ContainerBounds.IsEmpty) { return point; }

            double x = Math.Max(_ContainerBounds.X, Math.Min(_ContainerBounds.Right, point.X));
            if (_ContainerBounds.Width <= 0) { x = point.X; }
            double y = Math.Max(_ContainerBounds.Y, Math.Min(_ContainerBounds.Bottom, point.Y));
            if (_ContainerBounds.Height <= 0) { y = point.Y; }
            return new Point(x, y);
        }

        #region Geometry

        /// <summary>
        /// Template parts, which stay null until OnApplyTemplate finds them; the drawing code
        /// checks each one for null.
        /// </summary>
        Path LinePath;
        PathGeometry LineGeometry;
        PathFigure LineFigure;

        ConnectorEnd ArrowStart;
        ConnectorEnd ArrowEnd;

        protected virtual void CalculateRoute()
        {
            // Returns early while suspended or off a view, leaving the position and points
            // untouched.
            if (_RoutingSuspended || ParentView == null) { return; }

            Point pt0 = StartPoint;
            Point pt1 = EndPoint;

            // Bounding box of the two ends: StartPoint (50,80) and EndPoint (20,30) give left 20,
            // top 30, width 30 and height 50.
            double left = Math.Min(pt0.X, pt1.X);
            double top = Math.Min(pt0.Y, pt1.Y);
            double width = Math.Max(pt0.X, pt1.X) - left;
            double height = Math.Max(pt0.Y, pt1.Y) - top;

            // Both the canvas position and X/Y are set, so the connector sits at the box corner
            // and HitTest can map back to surface coordinates.
            Canvas.SetLeft(this, left);
            Canvas.SetTop(this, top);
            X = left;
            Y = top;
            Width = width;
            Height = height;

            // Diagnostic only: logs when the canvas top differs from the computed top or the
            // source centre, and changes nothing.
            if (Source != null && Source.Parent != null)
            {
                Point sourceCenter = ParentView.TransformToSurface(Source,
                    new Point(Source.ActualWidth / 2, Source.ActualHeight / 2));
                double canvasTop = Canvas.GetTop(this);
                if (top != canvasTop || canvasTop != sourceCenter.Y)
                {
                    Console.WriteLine(string.Format("y:{0},top:{1}, pt.Y={2}", top, canvasTop, sourceCenter.Y));
                }
            }

            // Moves both ends into local space; in the example above they become (30,50) and
            // (0,0). The list is rebuilt with exactly these two points, so the route is always one
            // straight segment.
            pt0.Offset(-left, -top);
            pt1.Offset(-left, -top);
            Points.Clear();
            Points.Add(pt0);
            Points.Add(pt1);

            // The figure is rebuilt from scratch, with the first point as its start and one
            // LineSegment for each later point.
            if (LineFigure != null)
            {
                LineFigure.Segments.Clear();
                if (Points.Count > 0)
                {
                    LineFigure.StartPoint = Points[0];
                }
                for (int i = 1; i < Points.Count; i++)
                {
                    LineFigure.Segments.Add(new LineSegment(Points[i], true));
                }
            }
            UpdateArrows();
        }

        /// <summary>
        /// With fewer than two points, the missing ends fall back to (0,0) and the angles to 0. A
        /// marker is an arrow when its end's flag is set in VisibleEnds and an ellipse otherwise.
        /// </summary>
        protected virtual void UpdateArrows()
        {
            Point from = Points.Count > 0 ? Points[0] : new Point(0, 0);
            Point to = Points.Count > 1 ? Points[1] : new Point(0, 0);

            bool visible = ((VisibleEnds & ConnectorEnds.Target) == ConnectorEnds.Target);
            if (ArrowEnd != null)
            {
                double angle = GeometryFunctions.ClockwiseAngle(GeometryFunctions.AngleOfLine(from, to));
                ArrowEnd.Kind = visible ? ConnectorEndKinds.Arrow : ConnectorEndKinds.Ellipse;
                ArrowEnd.Angle = Points.Count >= 2 ? angle : 0;
                ControlUtility.CenterVisualAt(ArrowEnd, to);
            }
            visible = ((VisibleEnds & ConnectorEnds.Source) == ConnectorEnds.Source);
            if (ArrowStart != null)
            {
                // The two 180-degree offsets cancel modulo 360, so an angle of 90 gives (90 + 180
                // + 180) % 360 = 90. The start marker therefore takes the raw line angle, while
                // the end marker uses its ClockwiseAngle.
                double angle2 = GeometryFunctions.AngleOfLine(from, to) + 180;
                ArrowStart.Kind = visible ? ConnectorEndKinds.Arrow : ConnectorEndKinds.Ellipse;
                ArrowStart.Angle = ((Points.Count >= 2 ? angle2 : 0) + 180) % 360;
                ControlUtility.CenterVisualAt(ArrowStart, from);
            }
        }

        /// <summary>
        /// Wraps LinePath in a new PathGeometry with one figure for CalculateRoute to fill and
        /// hooks both end markers for dragging. It then applies the brushes and draws the current
        /// route, which covers changes made before the parts existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            LinePath = this.GetTemplateChild<Path>("LinePath", false);
            if (LinePath != null)
            {
                LineGeometry = new PathGeometry();
                LinePath.Data = LineGeometry;

                LineFigure = new PathFigure();
                LineGeometry.Figures.Add(LineFigure);
            }
            ArrowStart = this.GetTemplateChild<ConnectorEnd>("ArrowStart", false);
            ArrowEnd = this.GetTemplateChild<ConnectorEnd>("ArrowEnd", false);
            if (ArrowStart != null)
            {
                ArrowStart.MouseLeftButtonDown += OnStartArrowLeftButtonDown;
            }
            if (ArrowEnd != null)
            {
                ArrowEnd.MouseLeftButtonDown += OnEndArrowLeftButtonDown;
            }
            OnTrackingBrushChanged(null, TrackingBrush);
			CalculateRoute();
        }
 
        void OnEndArrowLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The drag of this end goes to ParentView only when MovableEnds allows it.
            if (AllowsConnectorEndDrag(ConnectorEnds.Target))
            {
                ParentView.OnConnectorLeftButtonDown(this, e, ConnectorDragStates.Target);
            }
        }
        void OnStartArrowLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (AllowsConnectorEndDrag(ConnectorEnds.Source))
            {
                ParentView.OnConnectorLeftButtonDown(this, e, ConnectorDragStates.Source);
            }
        }
        #endregion

        object IConnectorVisual.DataContext
        {
            get { return this.DataContext; }
            set { this.DataContext = value; }
        }
        object IConnectorVisual.Tag
        {
            get { return this.Tag; }
            set { this.Tag = value; }
        }
    
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            // A left-button press selects the connector on its view while it is enabled; with no
            // view nothing is selected.
            if (IsEnabled)
            {
                ParentView?.SelectVisual(this);
            }
        }

        #region Mouse Handling

        /// <summary>
        /// True only when every flag in which is also set in MovableEnds.
        /// </summary>
        public bool AllowsConnectorEndDrag(ConnectorEnds which)
        {
            return ((MovableEnds & which) == which);
        }
        /// <summary>
        /// A drag starts with no candidate point and with the tracking brush shown; EndDrag leaves
        /// DragTarget as it was.
        /// </summary>
        public override void BeginDrag(MouseEventArgs e)
        {
            base.BeginDrag(e);
            IsTracking = true;
            DragTarget = null;
        }

        public override void EndDrag(MouseEventArgs e)
        {
            base.EndDrag(e);
            IsTracking = false;
        }

        /// <summary>
        /// Only the requested end moves, and only if it is movable. The explicit CalculateRoute
        /// runs even when the position is unchanged, a case the setter alone would skip.
        /// </summary>
        public void TrackDrag(Point position, ConnectorDragStates which)
        {
            if (which == ConnectorDragStates.Source && AllowsConnectorEndDrag(ConnectorEnds.Source))
            {    
                StartPoint = position;
                CalculateRoute();
            }
            else if (which == ConnectorDragStates.Target && AllowsConnectorEndDrag(ConnectorEnds.Target))
            {
                Trace.WriteLine(string.Format("End: {0}, Position: {1}", EndPoint, position));
                EndPoint = position;
                CalculateRoute();
            }
        }

        /// <summary>
        /// ParentView hit-tests connection points near point, relative to origin, and may set
        /// target. The snapped position is returned only when it reports a hit; otherwise the raw
        /// point comes back.
        /// </summary>
        public Point SnapToVisuals(MouseEventArgs e, Point point, Point origin, ref ConnectionPoint target)
        {
            if (ParentView != null)
            {
                Point result = point;
                if (ParentView.HitTestConnectionPoint(e, origin, ref result, ref target))
                {
                    return result;
                }
            }
            return point;
        }
        /// <summary>
        /// Refuses to put both ends on the same connection point, compared by RuntimeId; a null
        /// point detaches that end.
        /// </summary>
        public void SnapTo(ConnectionPoint point, bool asSource = true)
        {
            if (asSource)
            {
                if (point != null && Target != null && point.RuntimeId == Target.RuntimeId)
                {
                    return;
                }
                Source = point;
            }
            else
            {
                if (point != null && Source != null && point.RuntimeId == Source.RuntimeId)
                {
                    return;
                }
                Target = point;
            }
        }
        public bool HitTest(MouseEventArgs e)
        {
            // Marker hits are checked first. Otherwise the pointer is converted to surface
            // coordinates by adding X and Y and tested against the box of the two ends, so any
            // point inside that box counts, not just points on the line.
            if (ControlUtility.HitTestVisual(ArrowStart, e))
            {
                return true;
            }
            if (ControlUtility.HitTestVisual(ArrowEnd, e))
            {
                return true;
            }

            Point pt = e.GetPosition(this);
            Point ptTopLeft = new Point(Math.Min(StartPoint.X, EndPoint.X), Math.Min(StartPoint.Y, EndPoint.Y));
            Point ptBottomRight = new Point(Math.Max(StartPoint.X, EndPoint.X), Math.Max(StartPoint.Y, EndPoint.Y));
            pt.Offset(X, Y);

            if (pt.X >= ptTopLeft.X && pt.X <= ptBottomRight.X && pt.Y >= ptTopLeft.Y && pt.Y <= ptBottomRight.Y)
            {
                return true;
            }
            return false;
        }

        #endregion

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // The markers are recentred after every arrange pass.
            Size result = base.ArrangeOverride(arrangeBounds);
            UpdateArrows();
            return result;
        }

        public override string ToString()
        {
			// This text also appears in ConnectionPoint's connection log lines.
			return string.Format("{0} -> {1} Tag:{2} RID: {3}, ID: {4}", 
                FullSourceId, FullTargetId, Tag, RuntimeId, Id);
        }        
    }
}
