/*
 * Models a small anchor visual on a diagram shape that connectors attach to, and tracks which
 * connectors use it as their source or target. The link is kept on both sides: the point adds a
 * connector to its private list, then sets the connector's Source or Target. That setter calls
 * back into Connect, where the RuntimeId membership check stops the loop. Layout and Id changes
 * are pushed to the attached connectors, and mouse events switch visual states. ConnectionPointKey
 * splits, compares and rebuilds the dotted "shape.point" ids that connectors store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class ConnectionPoint : CartesianVisual
    {
        public ConnectionPoint()
        {
            DefaultStyleKey = typeof(ConnectionPoint);
        }

        public static readonly DependencyProperty KindProperty =
            RegisterProperty<ConnectionPointKinds, ConnectionPoint>("Kind", ConnectionPointKinds.Receptor);
        public static readonly DependencyProperty LayoutProperty =
            RegisterProperty<ConnectionPointLayouts, ConnectionPoint>("Layout", ConnectionPointLayouts.Relative);
        public static readonly DependencyProperty PositionProperty =
            RegisterProperty<Point, ConnectionPoint>("Position", new Point(0d, 0d));

        /// <summary>
        /// Only code in this assembly can set this. It is the visual that Center transforms
        /// against, and connectors read its Id to build the composite "shape.point" id.
        /// </summary>
        public DiagramVisual ParentVisual { get; internal set; }

        /// <summary>
        /// Only Kind changes are routed here; Layout and Position changes go to the base handler
        /// alone.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == KindProperty)
            {
                OnKindChanged((ConnectionPointKinds)e.OldValue, (ConnectionPointKinds)e.NewValue);
            }
        }

        public ConnectionPointKinds Kind
        {
            get { return (ConnectionPointKinds)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
        public ConnectionPointLayouts Layout
        {
            get { return (ConnectionPointLayouts)GetValue(LayoutProperty); }
            set { SetValue(LayoutProperty, value); }
        }
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public static readonly DependencyProperty HorizontalOriginAlignmentProperty =
            RegisterProperty<HorizontalAlignment, ConnectionPoint>("HorizontalOriginAlignment", HorizontalAlignment.Center);
        public static readonly DependencyProperty VerticalOriginAlignmentProperty =
            RegisterProperty<VerticalAlignment, ConnectionPoint>("VerticalOriginAlignment", VerticalAlignment.Center);
        public HorizontalAlignment HorizontalOriginAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalOriginAlignmentProperty); }
            set { SetValue(HorizontalOriginAlignmentProperty, value); }
        }
        public VerticalAlignment VerticalOriginAlignment
        {
            get { return (VerticalAlignment)GetValue(VerticalOriginAlignmentProperty); }
            set { SetValue(VerticalOriginAlignmentProperty, value); }
        }

        /// <summary>
        /// Takes the midpoint of the rendered size, so a 10 by 6 point gives (5,3). It then
        /// converts that to surface coordinates through ParentView relative to ParentVisual.
        /// Without a ParentView the local midpoint is returned unchanged.
        /// </summary>
        public Point Center
        {
            get
            {
                Point pt = new Point(ActualWidth / 2, ActualHeight / 2);
                if (ParentView != null)
                {
                    return ParentView.TransformToSurface(ParentVisual, pt);
                }
                return pt;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Replays the current Kind so that the Omni or NonOmni state also takes effect for a
            // Kind set before the template was applied.
            OnKindChanged(Kind, Kind);
        }

        protected virtual void OnKindChanged(ConnectionPointKinds oldValue, ConnectionPointKinds newValue)
        {
            // Only Omni has its own state; every other kind shares NonOmni.
            GoToState(newValue == ConnectionPointKinds.Omni ? "Omni" : "NonOmni");
        }

        protected override void OnIdChanged(string oldValue, string newValue)
        {
            base.OnIdChanged(oldValue, newValue);

            // Pushes the new Id into each attached connector's SourceId or TargetId, depending on
            // which end this point is. A connector whose Source is this point is not checked as a
            // target too. Setting those ids makes the connector ask its ParentView to verify its
            // points.
            foreach (Connector c in _Connectors)
            {
                if (c.Source == this)
                {
                    c.SourceId = newValue;
                }
                else if (c.Target == this)
                {
                    c.TargetId = newValue;
                }
            }
        }

        /// <summary>
        /// Connectors attached at either end. ContainsConnector decides duplicates by RuntimeId.
        /// </summary>
        List<Connector> _Connectors = new List<Connector>();

        /// <summary>
        /// Returns a new list in every case, so callers can change it without touching the internal
        /// one. Null gives all connectors, true gives those whose Source is this point, and false
        /// gives those whose Target is this point.
        /// </summary>
        public List<Connector> QueryConnectors(bool? sourced = null)
        {
            if (!sourced.HasValue)
            {
                return new List<Connector>(_Connectors);
            }
            List<Connector> list = new List<Connector>();
            if (sourced == true)
            {
                var q = from item in _Connectors where item.Source == this select item;
                list.AddRange(q);
            }
            else
            {
                var q = from item in _Connectors where item.Target == this select item;
                list.AddRange(q);
            }
            return list;
        }

        private bool ContainsConnector(Connector connector)
        {
            // Matches by RuntimeId rather than by reference, so a different Connector object with
            // the same RuntimeId counts as already attached.
            Connector item = (from c in _Connectors where c.RuntimeId == connector.RuntimeId select c).FirstOrDefault();
            return item != null;
        }

        /// <summary>
        /// Connector.OnSourceChanged calls this with true and OnTargetChanged calls it with false.
        /// </summary>
        public void Connect(Connector connector, bool asSource = true)
        {
            if (asSource)
            {
                ConnectSource(connector);
            }
            else
            {
                ConnectTarget(connector);
            }
        }

        public void ConnectSource(Connector connector)
        {
            if (!ContainsConnector(connector))
            {
                _Connectors.Add(connector);
                Console.WriteLine(string.Format("{0}: Connected Outbound Connector: {1} _Connectors.Count={2}", Id, connector.ToString(), _Connectors.Count));
                // Assigned after the Add because the Source setter calls back into Connect.
                // ContainsConnector is then true, so that call returns instead of recursing.
                connector.Source = this;
            }
        }

        public void ConnectTarget(Connector connector)
        {
            if (!ContainsConnector(connector))
            {
                _Connectors.Add(connector);
                Console.WriteLine(string.Format("{0}: Connected Inbound Connector: {1} _Connectors.Count={2}", Id, connector.ToString(), _Connectors.Count));
                // Same order as ConnectSource: the Add comes first, so the Target setter's call
                // back into Connect stops at ContainsConnector.
                connector.Target = this;
            }
        }

        /// <summary>
        /// Does nothing unless the connector is attached here and still reports this point as its
        /// Source. Removing it before clearing Source means the setter's call back finds it gone
        /// and returns.
        /// </summary>
        public void DisconnectSource(Connector connector)
        {
            if (ContainsConnector(connector) && connector.Source == this)
            {
                _Connectors.Remove(connector);
                connector.Source = null;
            }
        }

        public void DisconnectTarget(Connector connector)
        {
            if (ContainsConnector(connector) && connector.Target == this)
            {
                _Connectors.Remove(connector);
                connector.Target = null;
            }
        }

        /// <summary>
        /// Clears whichever ends point here, so a connector with both ends on this point has both
        /// cleared. Removal comes before each reset, so the setters' calls back into
        /// DisconnectSource or DisconnectTarget find nothing to do.
        /// </summary>
        public void Disconnect(Connector connector)
        {
            if (ContainsConnector(connector))
            {
                if (connector.Source == this)
                {
                    _Connectors.Remove(connector);
                    connector.Source = null;
                }
                if (connector.Target == this)
                {
                    _Connectors.Remove(connector);
                    connector.Target = null;
                }
                Console.WriteLine(string.Format("{0} Disconnecting Connector: {1} _Connectors.Count={2}", Id, connector.RuntimeId, _Connectors.Count));
            }
        }

        /// <summary>
        /// Asks ParentView to remove every attached connector visual; without a ParentView nothing
        /// happens.
        /// </summary>
        public void DisconnectAll()
        {
            if (ParentView != null)
            {
                foreach (Connector c in _Connectors)
                {
                    ParentView.RemoveVisual(c);
                }
            }
        }

        public void UpdateConnectors()
        {
            // Rect.Empty makes each connector skip clamping, because SnapToContainer returns
            // points unchanged for empty bounds.
            UpdateConnectors(Rect.Empty);
        }
        /// <summary>
        /// Recomputes every attached connector's ends and route; containerBounds limits where a
        /// source end may land.
        /// </summary>
        public void UpdateConnectors(Rect containerBounds)
        {
            foreach (Connector c in _Connectors)
            {
                c.Update(containerBounds);
            }
        }

        /// <summary>
        /// Hover, press and release drive the MouseOver, Normal and Pressed states. Release goes
        /// back to MouseOver because the pointer is still over the point.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            GoToState("MouseOver");
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            GoToState("Normal");
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            GoToState("Pressed");
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            GoToState("MouseOver");
        }

        /// <summary>
        /// Runs after the base layout, so attached connectors follow this point each time it is
        /// laid out again.
        /// </summary>
        protected override void LayoutDependentVisuals(Size size)
        {
            base.LayoutDependentVisuals(size);

            UpdateConnectors();
        }
    }

    /// <summary>
    /// Splits and rebuilds the "shape.point" form that Connector.FullSourceId and FullTargetId
    /// produce.
    /// </summary>
    public class ConnectionPointKey
    {
        public ConnectionPointKey()
        {
        }
        public ConnectionPointKey(string compositeKey)
        {
            // Only the first two dot-separated parts are kept. "box.left" gives ShapeId "box" and
            // ConnectionPointId "left", and "a.b.c" drops "c". A string with no dot leaves both
            // parts null, so IsValid is false.
            if (!string.IsNullOrEmpty(compositeKey))
            {
                string[] parts = compositeKey.Split(new char[] { '.' });
                if (parts.Length > 1)
                {
                    ShapeId = parts[0];
                    ConnectionPointId = parts[1];
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(ShapeId) && !string.IsNullOrEmpty(ConnectionPointId);
            }
        }

        public string ShapeId { get; set; }
        public string ConnectionPointId { get; set; }

        public override string ToString()
        {
            return string.Format("{0}.{1}", ShapeId, ConnectionPointId);
        }

        /// <summary>
        /// Two keys are equal when both parts match as strings; anything that is not a key falls
        /// back to reference equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ConnectionPointKey)
            {
                ConnectionPointKey key = (ConnectionPointKey)obj;
                return (key.ShapeId == ShapeId && key.ConnectionPointId == ConnectionPointId);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Hashing the dotted text keeps equal keys on equal hashes, because equal parts always
        /// format to the same string.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
