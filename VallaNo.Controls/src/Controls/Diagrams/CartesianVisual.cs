/*
 * Provides a templated control with a position held in X and Y, which it copies onto the
 * Canvas.Left and Canvas.Top attached properties. Property changes come in through
 * OnDependencyPropertyChanged. Location changes then flow into LayoutDependentVisuals, and MoveTo
 * also reports the new location to the owning DiagramView. Subclasses hook in through empty
 * virtuals for drag, load, size and Id changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using VallaNo.Windows.Input;
using VallaNo.Windows.Media;

namespace VallaNo.Windows.Controls.Diagrams
{
    public class CartesianVisual : Control, ICartesianVisual, IDraggable
    {
        /// <summary>
        /// The default Id is computed once, when the type is initialized, so every instance starts
        /// with the same Id until one is assigned. RuntimeId below is generated per instance
        /// instead.
        /// </summary>
        public static readonly DependencyProperty IdProperty = Control.RegisterProperty<string, CartesianVisual>("Id", Guid.NewGuid().ToString());
        public static readonly DependencyProperty XProperty = Control.RegisterProperty<double, CartesianVisual>("X", 0.0D);
        public static readonly DependencyProperty YProperty = Control.RegisterProperty<double, CartesianVisual>("Y", 0.0D);

        public string RuntimeId { get; protected set; } = Guid.NewGuid().ToString();

        public CartesianVisual()
        {
            Loaded += this.OnLoaded;
            SizeChanged += this.OnSizeChanged;
        }

        /// <summary>
        /// Set by the owning view. While it is null, MoveTo updates the element but skips the
        /// location sync.
        /// </summary>
        internal DiagramView ParentView
        {
            get;
            set;
        }

        public string Id
        {
            get
            {
                return (string)this.GetValue(CartesianVisual.IdProperty);
            }
            set
            {
                this.SetValue(CartesianVisual.IdProperty, value);
            }
        }

        public double X
        {
            get
            {
                return (double)this.GetValue(CartesianVisual.XProperty);
            }
            set
            {
                this.SetValue(CartesianVisual.XProperty, value);
            }
        }

        public double Y
        {
            get
            {
                return (double)this.GetValue(CartesianVisual.YProperty);
            }
            set
            {
                this.SetValue(CartesianVisual.YProperty, value);
            }
        }

        public Size ActualSize
        {
            get
            {
                return new Size(this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// These bounds are local: they always start at 0,0 and ignore X and Y.
        /// </summary>
        public Rect ActualBounds
        {
            get
            {
                return new Rect(0.0, 0.0, this.ActualWidth, this.ActualHeight);
            }
        }

        /// <summary>
        /// Routes an X or Y change to OnLocationChanged and an Id change to OnIdChanged with the
        /// typed old and new values. Any other property only reaches the base handler.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            if (e.Property == CartesianVisual.XProperty || e.Property == CartesianVisual.YProperty)
                this.OnLocationChanged();
            else if (e.Property == CartesianVisual.IdProperty)
                this.OnIdChanged((string)e.OldValue, (string)e.NewValue);
        }

        protected virtual void OnIdChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Passes the current ActualWidth and ActualHeight, so before the first layout pass the
        /// size given to dependents is 0 by 0.
        /// </summary>
        protected void OnLocationChanged()
        {
            Canvas.SetLeft(this, this.X);
            Canvas.SetTop(this, this.Y);
            this.LayoutDependentVisuals(new Size(this.ActualWidth, this.ActualHeight));
        }

        protected virtual void LayoutDependentVisuals(Size size)
        {
        }

        public void MoveTo(Point location)
        {
            this.MoveTo(location.X, location.Y);
        }

        /// <summary>
        /// After the position is set, the method lays out dependents, invalidates arrange and runs
        /// a synchronous UpdateLayout. This order makes positions and actual sizes current before
        /// ParentView.SyncBoundLocation reads them.
        /// </summary>
        public void MoveTo(double x, double y)
        {
            this.X = x;
            this.Y = y;
            this.LayoutDependentVisuals(new Size(this.ActualWidth, this.ActualHeight));
            this.InvalidateArrange();
            this.UpdateLayout();
            if (this.ParentView == null)
                return;
            this.ParentView.SyncBoundLocation(this);
        }

        /// <summary>
        /// Negative sizes are clamped, so SetBounds(10, 20, -5, 30) leaves Width at 0 and Height at
        /// 30. Unlike MoveTo, it does not notify ParentView.
        /// </summary>
        public void SetBounds(double x, double y, double width, double height)
        {
            this.X = x;
            this.Y = y;
            this.Width = Math.Max(0.0, width);
            this.Height = Math.Max(0.0, height);
        }

        public void SetBounds(Rect rect)
        {
            this.SetBounds(rect.Left, rect.Top, rect.Width, rect.Height);
        }

        public virtual void BeginDrag(MouseEventArgs e)
        {
        }

        public virtual void TrackDrag(MouseEventArgs e)
        {
        }

        public virtual void EndDrag(MouseEventArgs e)
        {
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        protected virtual void OnInitialize()
        {
        }

        public override string ToString()
        {
            return string.Format("{0}, RuntimeId: {1}, Id: {2}", this.GetType().Name, RuntimeId, this.Id);
        }
    }
}
