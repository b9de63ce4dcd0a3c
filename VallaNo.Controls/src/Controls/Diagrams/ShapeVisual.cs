/*
 * Diagram shape that owns a collection of connection points and hosts them in the template's
 * ReceptorPanel canvas. ConnectionPointFlags rebuilds the standard centre, corner and cardinal
 * points. InjectConnectionPoints then keeps a single omni point, re-parents every point into the
 * panel and lays the points out in unit offsets scaled to the shape's size. Arrange passes,
 * loading and size changes reposition the points and refresh their connectors. Mouse handlers
 * drive visual states and selection, and hit testing snaps connectors to a point or, failing that,
 * to the shape's omni point.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace VallaNo.Windows.Controls.Diagrams
{
    /// <summary>
    /// ContentProperty lets child content in XAML set Content directly.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class ShapeVisual : DiagramVisual
    {
        public static readonly DependencyProperty ContentProperty = Control.RegisterProperty<object, ShapeVisual>(nameof(Content), null);
        public static readonly DependencyProperty ContentTemplateProperty = Control.RegisterProperty<DataTemplate, ShapeVisual>(nameof(ContentTemplate), null);

        /// <summary>
        /// The corner radius defaults to 4 on every corner.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = Control.RegisterProperty<CornerRadius, ShapeVisual>(nameof(CornerRadius), new CornerRadius(4));
        /// <summary>
        /// Changing these flags rebuilds the standard connection points, and OnApplyTemplate
        /// replays them for each new template.
        /// </summary>
        public static readonly DependencyProperty ConnectionPointFlagsProperty = Control.RegisterProperty<StandardConnectionPointFlags, ShapeVisual>(nameof(ConnectionPointFlags), StandardConnectionPointFlags.Default);
        /// <summary>
        /// Drives the ActiveDrop and NoDrop visual states.
        /// </summary>
        public static readonly DependencyProperty IsActiveDropTargetProperty = Control.RegisterProperty<bool, ShapeVisual>(nameof(IsActiveDropTarget), false);
        /// <summary>
        /// Canvas template part that parents the connection point elements; it is null when the
        /// template lacks it.
        /// </summary>
        private System.Windows.Controls.Canvas ReceptorPanel;
        /// <summary>
        /// The first omni point kept by EnsureSingleOmni, used as the fallback target when a hit
        /// lands on the shape but on no specific point.
        /// </summary>
        private ConnectionPoint _Omni;

        #region Data Members

        /// <summary>
        /// Backing store for ConnectionPoints; the getter recreates it if it was set to null.
        /// </summary>
        private ObservableCollection<ConnectionPoint> _Points = new ObservableCollection<ConnectionPoint>();


        #endregion

        #region Constructors

        public ShapeVisual()
        {
            DefaultStyleKey = typeof(ShapeVisual);
        }

        #endregion

        #region Properties

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public DataTemplate ContentTemplate
        {
            get => (DataTemplate)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public StandardConnectionPointFlags ConnectionPointFlags
        {
            get => (StandardConnectionPointFlags)GetValue(ConnectionPointFlagsProperty);
            set => SetValue(ConnectionPointFlagsProperty, value);
        }

        public bool IsActiveDropTarget
        {
            get => (bool)GetValue(IsActiveDropTargetProperty);
            set => SetValue(IsActiveDropTargetProperty, value);
        }

        public ObservableCollection<ConnectionPoint> ConnectionPoints
        {
            get
            {
                if (_Points == null)
                    _Points = new ObservableCollection<ConnectionPoint>();

                return _Points;
            }

            set
            {
                _Points = value;
            }
        }

        #endregion

        #region Overrides

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ConnectionPointFlagsProperty)
            {
                OnConnectionPointFlagsChanged((StandardConnectionPointFlags)e.OldValue, (StandardConnectionPointFlags)e.NewValue);
                return;
            }

            if (e.Property == IsActiveDropTargetProperty)
            {
                OnIsActiveDropTargetChanged((bool)e.OldValue, (bool)e.NewValue);
                return;
            }
                
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The old panel is emptied first, because a WPF element can have only one parent and
            // the points must move into the new template's panel.
            if (ReceptorPanel != null)
            {
                ReceptorPanel.Children.Clear();
            }

            ReceptorPanel = this.GetTemplateChild<System.Windows.Controls.Canvas>("ReceptorPanel", false);

            OnInitialize();
            // Replaying the current flags rebuilds the standard points and injects them into the
            // new panel, since an unchanged value raises no property callback.
            OnConnectionPointFlagsChanged(ConnectionPointFlags, ConnectionPointFlags);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            if (IsEnabled)
            {
                GoToState("MouseOver");
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            if (IsEnabled)
            {
                GoToState("Normal");
            }
        }

        ///<inheritdoc/>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (IsEnabled)
            {
                // Selection happens on the preview, so it occurs even when a descendant handles
                // the bubbling press.
                ParentView?.SelectVisual(this);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (IsEnabled)
            {
                GoToState("Pressed");
                // Marking the press handled keeps ancestors' ordinary handlers from processing it,
                // then the parent view receives the shape and the event.
                e.Handled = true;
                ParentView?.OnMouseDownVisual(this, e);
            }
        }

        ///<inheritdoc/>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsEnabled)
            {
                // Returns to MouseOver only if the pointer is still over the shape when the button
                // is released.
                GoToState(ControlUtility.HitTestVisual(this, e) ? "MouseOver" : "Normal");
            }
        }

        protected virtual void OnIsActiveDropTargetChanged(bool oldValue, bool newValue)
        {
            GoToState(newValue ? "ActiveDrop" : "NoDrop");
        }

        protected virtual void OnConnectionPointFlagsChanged(StandardConnectionPointFlags oldValue, StandardConnectionPointFlags newValue)
        {
            // None leaves the existing collection untouched, so manually supplied points survive
            // and are still injected. Any other value discards every current point, custom ones
            // included, before adding the standard set.
            if (newValue != StandardConnectionPointFlags.None)
            {
                ConnectionPoints.Clear();

                // Each group is added only when all of its bits are set. Positions are unit
                // offsets from -1 to 1 on each axis, scaled by half the shape size in
                // LayoutConnectionPoints.
                if ((newValue & StandardConnectionPointFlags.CenterOmni) == StandardConnectionPointFlags.CenterOmni)
                {
                    // Centre omni point with Id "O" at offset (0, 0).
                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(0, 0),
                        Kind = ConnectionPointKinds.Omni,
                        Id = "O",
                    });
                }

                // Corner receptors NW, NE, SE and SW sit at the four (±1, ±1) offsets.
                if ((newValue & StandardConnectionPointFlags.Corners) == StandardConnectionPointFlags.Corners)
                {
                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(-1, -1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "NW",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(1, -1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "NE",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(1, 1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "SE",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(-1, 1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "SW",
                    });
                }

                // Cardinal receptors N, E, S and W sit at the edge midpoints.
                if ((newValue & StandardConnectionPointFlags.Carindals) == StandardConnectionPointFlags.Carindals)
                {
                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(0, -1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "N",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(1, 0),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "E",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(0, 1),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "S",
                    });

                    ConnectionPoints.Add(new ConnectionPoint()
                    {
                        Position = new Point(-1, 0),
                        Kind = ConnectionPointKinds.Receptor,
                        Id = "W",
                    });
                }

            }

            // This also runs for None, so custom points get attached to the panel.
            InjectConnectionPoints();
        }

        /// <summary>
        /// EnsureSingleOmni runs first so removed duplicates are never added to the panel. Each
        /// remaining point gets this shape as ParentVisual, is detached from any previous Panel
        /// because an element can have only one parent, and is added to ReceptorPanel when present.
        /// Without a panel, points are detached and left unparented.
        /// </summary>
        protected virtual void InjectConnectionPoints()
        {
            EnsureSingleOmni();

            foreach (var point in ConnectionPoints)
            {
                point.ParentVisual = this;
                if( point.Parent != null)
                {
                    if( point.Parent is System.Windows.Controls.Panel panel)
                    {
                        panel.Children.Remove(point);
                    }
                }

                if( ReceptorPanel != null)
                {
                    ReceptorPanel.Children.Add(point);
                }
            }

            LayoutConnectionPoints(ActualSize);
        }

        /// <summary>
        /// Keeps the first omni point as _Omni and removes the rest afterwards, since removing
        /// inside the foreach would invalidate the enumerator. Example: [O1, N, O2, O3] keeps O1
        /// and removes O2 and O3; with no omni point, _Omni becomes null.
        /// </summary>
        protected void EnsureSingleOmni()
        {
            int oCount = 0;
            _Omni = null;
            List<ConnectionPoint> extraOmnis = new List<ConnectionPoint>();

            foreach (var point in ConnectionPoints)
            {
                if (point.Kind == ConnectionPointKinds.Omni)
                {
                    oCount++;
                    if (oCount > 1)
                    {
                        extraOmnis.Add(point);
                    }
                    else
                    {
                        _Omni = point;
                    }
                }
            }

            foreach (var deleteMe in extraOmnis)
            {
                ConnectionPoints.Remove(deleteMe);
            }
        }

        /// <summary>
        /// Relative points are centred on origin plus half the size times Position, where origin
        /// comes from the point's alignments within the shape rectangle. Other layouts use Position
        /// as absolute panel coordinates.
        /// </summary>
        protected virtual void LayoutConnectionPoints(Size size)
        {
            if (ReceptorPanel != null && ConnectionPoints != null)
            {
                foreach (var point in ConnectionPoints)
                {
                    if (point.Layout == ConnectionPointLayouts.Relative)
                    {
                        var half = new Size(size.Width / 2, size.Height / 2);
                        var origin = ControlUtility.GetRelativeLocation(new Rect(0, 0, size.Width, size.Height), point.HorizontalOriginAlignment, point.VerticalOriginAlignment);
                        var center = new Point(origin.X + (half.Width * point.Position.X), origin.Y + (half.Height * point.Position.Y));

                        // Subtracting half of the point's own size centres it on the computed
                        // spot. Example: size 200×100 with origin (100, 50) and Position (1, -1)
                        // gives centre (200, 0), so a 10×10 point lands at X 195, Y -5.
                        point.X = (center.X - point.ActualWidth / 2);
                        point.Y = (center.Y - point.ActualHeight / 2);
                    }
                    else
                    {
                        point.X = point.Position.X;
                        point.Y = point.Position.Y;
                    }
                }
            }
        }

        /// <summary>
        /// Points are positioned before UpdateConnectors is called, so connectors follow their new
        /// locations.
        /// </summary>
        protected override void LayoutDependentVisuals(Size size)
        {
            base.LayoutDependentVisuals(size);
                      
            LayoutConnectionPoints(size);

            foreach (var point in ConnectionPoints)
            {
                point.UpdateConnectors();
            }
        }

        /// <summary>
        /// Points are matched by Id, and the first match wins; registered connection point visuals
        /// are searched only when no own point matches.
        /// </summary>
        public override ConnectionPoint FindConnectionPoint(string which)
        {
            // check us
            var retVal = ConnectionPoints.Where(item => (item.Id == which)).FirstOrDefault();

            // check our parent
            if (retVal == null)
            {
                retVal = base.FindConnectionPoint(which);
            }

            return retVal;
        }

        #endregion
        #region Layout

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var retVal = base.ArrangeOverride(arrangeBounds);

            // Dependent visuals are laid out again on every arrange, using the arranged bounds.
            LayoutDependentVisuals(arrangeBounds);

            return retVal;
        }

        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);
            // Positions the points once loaded, when their ActualWidth and ActualHeight are
            // available for centring.
            LayoutConnectionPoints(ActualSize);
        }

        protected override void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            base.OnSizeChanged(sender, e);
            LayoutDependentVisuals(e.NewSize);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Non-omni points are tested first with DiagramView.ShapeSnapSensitivity, and the first
        /// hit wins, snapping to that point's centre in surface coordinates. If none hits and an
        /// omni point exists, a hit anywhere on the shape returns the omni point, snapped to the
        /// shape's centre. Otherwise the result stays HitTestResult.No.
        /// </summary>
        public HitTestResult HitTestConnectionPoint(MouseEventArgs e)
        {
            var retVal = HitTestResult.No;

            foreach (var point in ConnectionPoints)
            {
                if (point.Kind != ConnectionPointKinds.Omni)
                {
                    if (ControlUtility.HitTestVisual(point, e, DiagramView.ShapeSnapSensitivity))
                    {
                        retVal.Element = point;
                        retVal.SnapPoint = ParentView.TransformToSurface(point, new Point(point.ActualWidth / 2, point.ActualHeight / 2));
                        retVal.Succeeded = true;
                        break;
                    }
                }
            }

            // Oh well, let's try the shape
            if (!retVal.Succeeded && _Omni != null)
            {
                if (ControlUtility.HitTestVisual(this, e))
                {
                    retVal.Element = _Omni;
                    retVal.SnapPoint = ParentView.TransformToSurface(this, new Point(ActualWidth / 2, ActualHeight / 2));
                    retVal.Succeeded = true;
                }
            }


            return retVal;
        }

        #endregion

        #region Connection Registration


        /// <summary>
        /// Combines the registered visuals' connectors, which are gathered only when sourced is
        /// true, with each point's connectors filtered by the same argument.
        /// </summary>
        public override System.Collections.Generic.List<Connector> QueryConnectors(bool? sourced = default)
        {
            var connectors = new System.Collections.Generic.List<Connector>();

            connectors.AddRange(base.QueryConnectors(sourced));

            foreach (var point in ConnectionPoints)
            {
                connectors.AddRange(point.QueryConnectors(sourced));
            }

            return connectors;
        }

        #endregion
    }
}
