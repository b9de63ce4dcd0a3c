/*
 * Shows its content zoomed and panned inside a template canvas, with scroll bars, drag scrolling,
 * wheel scrolling and zoom, and status text. Zoom drives a ScaleTransform and OffsetX/OffsetY
 * drive a TranslateTransform, both held in one TransformGroup on the presenter.
 * UpdateScrollExtents turns the scaled content size minus the visible area into ExtentX/ExtentY
 * and the scroll bar maxima. OnOffsetChanged maps offsets onto the translation, with half the
 * extent meaning no shift of the centred content. Scroll bars, dragging, the wheel and zooming all
 * write the offset properties, whose change handler moves the content, so nothing shows before the
 * template is applied.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
    public class Viewport
           : ContentControl
    {
        /// <summary>
        /// Every Zoom assignment through the property setter is clamped to this range; for example
        /// 20 becomes 16 and 0.05 becomes 0.1.
        /// </summary>
        public const double MIN_ZOOM = 0.1, MAX_ZOOM = 16;
        private ContentPresenter presenter;
        private TransformGroup transform;
        private TranslateTransform translate;
        private ScaleTransform scale;
        private System.Windows.Controls.Primitives.ScrollBar VScroll, HScroll;
        private System.Windows.Controls.Canvas Port;
        /// <summary>
        /// Set on the first arrange that performs an automatic fit, so layout fits only once; later
        /// fits come from switching ZoomToFit on or calling FitToContent.
        /// </summary>
        private bool initialFit;
        /// <summary>
        /// Pointer position relative to this control when a drag began; non-null means a drag is in
        /// progress and OnMouseMove forwards moves to TrackScrollDrag.
        /// </summary>
        private Point? mouseDown;
        /// <summary>
        /// Offsets captured at drag start, so each move is measured from the start rather than
        /// accumulated.
        /// </summary>
        private Point? dragPos;
        private Diagrams.IDiagramContainer _Container;
        private System.Windows.Controls.TextBlock MouseStatus, ZoomStatus;

        public Viewport() : base()
        {
            DefaultStyleKey = typeof(Viewport);
            // Extents depend on ActualWidth and ActualHeight, so loading and every resize
            // recompute them and reapply the translation for the current offsets.
            SizeChanged += OnSizeChanged;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {            
            UpdateScrollExtents();
            OnOffsetChanged(OffsetFlags.Both);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollExtents();
            OnOffsetChanged(OffsetFlags.Both);
        }

        public double Zoom
        {
            get { return (double)GetValue(ZoomProperty); }
            // The clamp lives only in the CLR setter; bindings, styles and direct SetValue calls
            // bypass it.
            set { SetValue(ZoomProperty, Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, value))); }
        }

        public bool ZoomToFit
        {
            get { return (bool)GetValue(ZoomToFitProperty); }
            set { SetValue(ZoomToFitProperty, value); }
        }
        public bool EnableDragScrolling
        {
            get { return (bool)GetValue(EnableDragScrollingProperty); }
            set { SetValue(EnableDragScrollingProperty, value); }
        }
        public double OffsetX
        {
            get { return (double)GetValue(OffsetXProperty); }
            // This setter keeps offsets from going negative but does not cap them at the extent;
            // only the wheel handler also applies that cap.
            set { SetValue(OffsetXProperty, Math.Max(0, value)); }
        }
        public double OffsetY
        {
            get { return (double)GetValue(OffsetYProperty); }
            set { SetValue(OffsetYProperty, Math.Max(0, value)); }
        }
        public double ExtentX
        {
            get { return (double)GetValue(ExtentXProperty); }
            set { SetValue(ExtentXProperty, Math.Max(0, value)); }
        }
        public double ExtentY
        {
            get { return (double)GetValue(ExtentYProperty); }
            set { SetValue(ExtentYProperty, Math.Max(0, value)); }
        }
        public double WheelScrollDelta
        {
            get { return (double)GetValue(WheelScrollDeltaProperty); }
            set { SetValue(WheelScrollDeltaProperty, Math.Max(8, value)); }
        }
        public Visibility HorizontalScrollVisibility
        {
            get { return (Visibility)GetValue(HorizontalScrollVisibilityProperty); }
            set { SetValue(HorizontalScrollVisibilityProperty, value); }
        }
        public Visibility VerticalScrollVisibility
        {
            get { return (Visibility)GetValue(VerticalScrollVisibilityProperty); }
            set { SetValue(VerticalScrollVisibilityProperty, value); }
        }
        /// <summary>
        /// Space reserved for a scroll bar, subtracted from the visible area when computing
        /// extents, viewport sizes and fit ratios.
        /// </summary>
        public double ScrollbarExtent
        {
            get { return (double)GetValue(ScrollbarExtentProperty); }
            set { SetValue(ScrollbarExtentProperty, value); }
        }
        public Thickness ContentMargin
        {
            get { return (Thickness)GetValue(ContentMarginProperty); }
            set { SetValue(ContentMarginProperty, value); }
        }
        public Diagrams.IDiagramContainer Container
        {
            get { return _Container; }
            set { _Container = value; }
        }
        public Style StatusTextStyle
        {
            get { return (Style)GetValue(StatusTextStyleProperty); }
            set { SetValue(StatusTextStyleProperty, value); }
        }
        public ViewportFlags Features
        {
            get { return (ViewportFlags)GetValue(FeaturesProperty); }
            set { SetValue(FeaturesProperty, value); }
        }

        // Override the changed handler for framework property
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            if (e.Property == OffsetXProperty)
                OnOffsetChanged(OffsetFlags.X);
            else if (e.Property == OffsetYProperty)
                OnOffsetChanged(OffsetFlags.Y);
            else if (e.Property == ZoomProperty)
                OnZoomChanged((double)e.OldValue, (double)e.NewValue);
            else if (e.Property == ZoomToFitProperty)
                OnZoomToFitChanged((bool)e.OldValue, (bool)e.NewValue);
            else if (e.Property == FeaturesProperty)
                OnFeaturesChanged((ViewportFlags)e.OldValue, (ViewportFlags)e.NewValue);
        }

        // Get a reference to embedded template parts
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Port = GetTemplateChild<System.Windows.Controls.Canvas>("Port");
            presenter = GetTemplateChild<ContentPresenter>("Presenter");
            if (presenter != null)
            {                
                presenter.RenderTransformOrigin = new Point(0.5, 0.5);
                transform = new TransformGroup();
                translate = new TranslateTransform(OffsetX, OffsetY);
                scale = new ScaleTransform(Zoom, Zoom);
                // Scale comes before translate in the group, so the translation is applied after
                // scaling and offsets move the content in screen units. The 0.5 origin makes zoom
                // grow about the presenter's centre.
                transform.Children.Add(scale);
                transform.Children.Add(translate);
                presenter.RenderTransform = transform;
                presenter.RenderTransformOrigin = new Point(0.5, 0.5);
                presenter.SizeChanged += OnContentSizeChanged;
            }
            VScroll = GetTemplateChild<System.Windows.Controls.Primitives.ScrollBar>("VScroll");
            if (VScroll != null)
            {                
                VScroll.ValueChanged += OnVerticalScrollChanged;                
            }
            HScroll = GetTemplateChild<System.Windows.Controls.Primitives.ScrollBar>("HScroll");
            if (HScroll != null)
            {                
                HScroll.ValueChanged += OnHorizontalScrollChanged;                
            }
            MouseStatus = GetTemplateChild<TextBlock>("MouseStatus");
            ZoomStatus = GetTemplateChild<TextBlock>("ZoomStatus");
            // Passing the current Features as both values applies the hide rules to the newly
            // fetched status blocks.
            OnFeaturesChanged(Features, Features);
            // Extents come first because OnOffsetChanged centres the translation on ExtentX and
            // ExtentY.
            UpdateScrollExtents();
            OnOffsetChanged(OffsetFlags.Both);
        }

        private void OnZoomToFitChanged(bool oldValue, bool newValue)
        {
            if (newValue)
                FitToContent();
        }

        private void OnContentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateScrollExtents();
        }

        private void OnHorizontalScrollChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTranslation();
        }

        private void OnVerticalScrollChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            UpdateTranslation();
        }

        /// <summary>
        /// Each bar's position becomes an offset as its fraction of Maximum times the extent.
        /// Because UpdateScrollExtents keeps Maximum equal to the extent, a value of 50 of 200 with
        /// ExtentX 200 gives 50. A missing bar or one with Maximum 0 keeps the current offset. The
        /// equality checks skip writes when the bar only echoes the offset that OnOffsetChanged
        /// just gave it.
        /// </summary>
        private void UpdateTranslation()
        {
            double offX = HScroll != null && HScroll.Maximum > 0 ? (HScroll.Value / HScroll.Maximum) * ExtentX : OffsetX,
                offY = VScroll != null && VScroll.Maximum > 0 ? (VScroll.Value / VScroll.Maximum) * ExtentY : OffsetY;
            if (OffsetX != offX)
                OffsetX = offX;
            if (OffsetY != offY)
                OffsetY = offY;
        }
        /// <summary>
        /// Per axis, the extent is the content size plus ContentMargin, times zoom, minus the
        /// control size and ScrollbarExtent, floored at 0. Content 1000 wide at zoom 1 in a
        /// 400-wide control gives 582 and a ViewportSize of 382. Each bar keeps its relative
        /// position: at 291 of 582, zooming to 2 gives extent 1582 and value 791.
        /// </summary>
        private void UpdateScrollExtents()
        {
            if (presenter != null)
            {
                var margin = new Size(ContentMargin.Left + ContentMargin.Right, ContentMargin.Top + ContentMargin.Bottom);
                var psize = new Size(presenter.ActualWidth + margin.Width, presenter.ActualHeight + margin.Height);
                var zoom = Zoom;
                if (HScroll != null)
                {
                    var hScrollProgress = HScroll.Maximum > 0 ? HScroll.Value / HScroll.Maximum : 0;
                    HScroll.Maximum = ExtentX = Math.Max(0, (psize.Width * zoom) - ActualWidth - ScrollbarExtent);
                    HScroll.ViewportSize = Math.Max(0, ActualWidth - ScrollbarExtent);
                    HScroll.Visibility = ControlUtility.BoolToVisibility(ExtentX > 0);
                    HScroll.Value = HScroll.Maximum * hScrollProgress;
                }
                if (VScroll != null)
                {
                    var vScrollProgress = VScroll.Maximum > 0 ? VScroll.Value / VScroll.Maximum : 0;
                    VScroll.Maximum = ExtentY = Math.Max(0, (psize.Height * zoom) - ActualHeight - ScrollbarExtent);
                    VScroll.ViewportSize = Math.Max(0, ActualHeight - ScrollbarExtent);
                    VScroll.Visibility = ControlUtility.BoolToVisibility(ExtentY > 0);
                    VScroll.Value = VScroll.Maximum * vScrollProgress;
                }
                if (HScroll != null && VScroll != null)
                {
                    System.Console.WriteLine(string.Format("EX:{0}, EY:{1}", HScroll.Maximum, VScroll.Maximum));
                }
            }
        }

        [Flags]
        protected enum OffsetFlags : ushort
        {
            X = 1,
            Y = 2,
            Both = X | Y,
        }

        /// <summary>
        /// With OffsetX equal to ExtentX / 2, translate.X is 0 and the content stays where
        /// ArrangeOverride centred it. With ExtentX 582, OffsetX 0 gives 291 and OffsetX 582 gives
        /// -291. Nothing happens before the template supplies the transform.
        /// </summary>
        protected virtual void OnOffsetChanged(OffsetFlags which)
        {
            if (translate != null)
            {
                if ((which & OffsetFlags.X) == OffsetFlags.X)
                {
                    translate.X = -(OffsetX - (ExtentX / 2.0));
                    // Only a visible bar is synchronised; its Value is the offset itself because
                    // Maximum equals the extent.
                    if (HScroll != null && HScroll.Visibility == Visibility.Visible)
                        HScroll.Value = ExtentX > 0 ? OffsetX : 0;
                }
                if ((which & OffsetFlags.Y) == OffsetFlags.Y)
                {
                    translate.Y = -(OffsetY - (ExtentY / 2.0));
                    if (VScroll != null && VScroll.Visibility == Visibility.Visible)
                        VScroll.Value = ExtentY > 0 ? OffsetY : 0;
                }
            }
        }

        public void FitToContent()
        {
            InternalFitToContent(new Size(ActualWidth, ActualHeight));
        }
        /// <summary>
        /// Zoom becomes the smaller of the two ratios of available size (minus ScrollbarExtent) to
        /// content size with margin, so the whole content fits. A 418x318 area and 800x600 content
        /// give 0.5 on both axes, and an axis with zero content size counts as 1. Zoom is set first
        /// so its handler recomputes the extents before the offsets take half of them, which
        /// centres the view.
        /// </summary>
        private void InternalFitToContent(Size containerSize)
        {
            if (presenter != null)
            {
                var margin = new Size(ContentMargin.Left + ContentMargin.Right, ContentMargin.Top + ContentMargin.Bottom);
                var psize = new Size(presenter.ActualWidth + margin.Width, presenter.ActualHeight + margin.Height);
                double factorX = psize.Width > 0 ? (containerSize.Width - ScrollbarExtent) / psize.Width : 1,
                    factorY = psize.Height > 0 ? (containerSize.Height - ScrollbarExtent) / psize.Height : 1;
                Zoom = Math.Max(MIN_ZOOM, Math.Min(factorX, factorY));
                OffsetX = ExtentX / 2.0;
                OffsetY = ExtentY / 2.0;
            }
        }

        /// <summary>
        /// After rescaling and recomputing extents, a pointer over the presenter anchors the view:
        /// each offset becomes the pointer's fraction of the content times the extent. A pointer at
        /// (250, 100) on 1000x400 content with extents 1582 and 500 gives offsets 395.5 and 125.
        /// Otherwise the old offsets are reapplied against the new extents.
        /// </summary>
        protected virtual void OnZoomChanged(double oldValue, double newValue)
        {
            if (scale != null)
            {
                scale.ScaleX = scale.ScaleY = newValue;
                UpdateScrollExtents();
                bool didUpdateOffset = false;
                if (presenter != null)
                {
                    // Positions relative to the presenter account for its render transform, so
                    // they are in unscaled content units and compare directly with ActualWidth and
                    // ActualHeight.
                    var mousePos = Mouse.GetPosition(presenter);
                    if (mousePos.X >= 0 && mousePos.X <= presenter.ActualWidth && mousePos.Y >= 0 && mousePos.Y <= presenter.ActualHeight && presenter.ActualWidth > 0 && presenter.ActualHeight > 0)
                    {
                        didUpdateOffset = true;
                        var x = (mousePos.X / presenter.ActualWidth) * ExtentX;
                        var y = (mousePos.Y / presenter.ActualHeight) * ExtentY;                        
                        OffsetX = x;
                        OffsetY = y;
                    }
                }
                if (!didUpdateOffset)
                    OnOffsetChanged(OffsetFlags.Both);
            }
        }

        /// <summary>
        /// Moves each offset by the smallest amount that brings the rect's edge into the Port-sized
        /// area starting at the current offsets. When the rect overflows both sides, the right or
        /// bottom edge wins. For a view (100, 0, 400, 300) and a rect whose right edge is 550,
        /// OffsetX rises by 50 to 150.
        /// </summary>
        public void ScrollIntoView(Rect rect)
        {
            if (Port != null)
            {
                var viewArea = new Rect(OffsetX, OffsetY, Port.ActualWidth, Port.ActualHeight);
                if (!viewArea.Contains(rect))
                {
                    double x = 0, y = 0;
                    if (rect.Right > viewArea.Right)
                        x = rect.Right - viewArea.Right;
                    else if (rect.Left < viewArea.Left)
                        x = -(viewArea.Left - rect.Left);
                    if (rect.Bottom > viewArea.Bottom)
                        y = rect.Bottom - viewArea.Bottom;
                    else if (rect.Top < viewArea.Top)
                        y = -(viewArea.Top - rect.Top);
                    OffsetX = OffsetX + x;
                    OffsetY = OffsetY + y;
                }
            }
        }

        /// <summary>
        /// A drag is refused only when a Container is set and its HitTestVisuals reports true for
        /// the press; with no Container any qualifying press may start one.
        /// </summary>
        protected virtual bool CanBeginScrollDrag(MouseButtonEventArgs e)
        {
            if (Container!=null&&Container.HitTestVisuals(e) == true)
                return false;
            return true;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base. OnMouseEnter(e);
            ShowStatus();            
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ShowStatus(false);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base .OnMouseLeftButtonDown(e);
            if (EnableDragScrolling && ControlUtility.HitTestVisual(this, e) && CanBeginScrollDrag(e)) 
                BeginScrollDrag(e);            
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            UpdateStatus();
            if (mouseDown != null)
                TrackScrollDrag(e);
        }      

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {            
            base.OnMouseLeftButtonUp(e);
            EndScrollDrag(e);
        }

        /// <summary>
        /// Capturing the mouse keeps move and button-up events arriving after the pointer leaves
        /// the control, and a failed capture starts no drag. The start point and offsets are stored
        /// before the first track so that TrackScrollDrag has its reference values.
        /// </summary>
        protected virtual void BeginScrollDrag(MouseEventArgs e)
        {
            if (EnableDragScrolling&&this.CaptureMouse())
            {
                mouseDown = e.GetPosition(this);
                 dragPos = new Point(OffsetX, OffsetY);                  
                TrackScrollDrag(e);
            }
        }

        protected virtual void EndScrollDrag(MouseEventArgs e)
        {
            if (mouseDown != null)
            {
                TrackScrollDrag(e);                
                this.ReleaseMouseCapture();
                mouseDown = null;
                dragPos = null;
            }
        }

        /// <summary>
        /// Offsets move opposite to the pointer so the content follows it: from OffsetX 100,
        /// dragging 30 to the right gives 70. The setters stop the result at 0 but not at the
        /// extent.
        /// </summary>
        protected virtual void TrackScrollDrag(MouseEventArgs e)
        {
            if (mouseDown != null && dragPos != null)
            {
                var newPos = e.GetPosition(this);
                var oldPos = mouseDown.Value;
                var offPos = dragPos.Value;
                OffsetX = offPos.X - (newPos.X - oldPos.X);
                OffsetY = offPos.Y - (newPos.Y - oldPos.Y);                
            }
        }

        /// <summary>
        /// Each event moves by a fixed step whatever the size of Delta: with Ctrl, Zoom changes by
        /// MIN_ZOOM; with Shift, OffsetX changes by WheelScrollDelta; otherwise OffsetY does. A
        /// positive Delta decreases the offset, and the result stays between 0 and the extent;
        /// OffsetY 20, Delta -120 and step 32 give 52. The event is not marked handled.
        /// </summary>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (e.Delta != 0)
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    Zoom = Zoom + (MIN_ZOOM * (e.Delta > 0 ? 1 : -1));
                    System.Console.WriteLine("Zoom:" + Zoom.ToString() + ", e.Delta:" + e.Delta.ToString());
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    OffsetX = Math.Min(Math.Max(0, OffsetX - (e.Delta > 0 ? WheelScrollDelta : -WheelScrollDelta)), ExtentX);
                    System.Console.WriteLine("OffsetX:" + OffsetX.ToString() + ", e.Delta:" + e.Delta.ToString());
                }
                else
                {
                    OffsetY = Math.Min(Math.Max(0, OffsetY - (e.Delta > 0 ? WheelScrollDelta : -WheelScrollDelta)), ExtentY);
                    System.Console.WriteLine("OffsetY:" + OffsetY.ToString() + ", e.Delta:" + e.Delta.ToString());
                }
            }
        }

        /// <summary>
        /// Places the presenter so its centre sits on the centre of the arranged size, widened by
        /// 18 for each scroll bar whose visibility property is Visible. For 400x300 with both bars
        /// and 1000x600 content, left and top are -291 and -141, written both to Canvas.Left/Top
        /// and to Arrange.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var presult = base.ArrangeOverride(arrangeBounds);
            if (presenter != null)
            {                
                var containerWidth = Math.Max(0, presult.Width + (VerticalScrollVisibility == Visibility.Visible ? 18 : 0));
                var containerHeight = Math.Max(0, presult.Height + (HorizontalScrollVisibility == Visibility.Visible ? 18 : 0));
                var contentSize = ControlUtility.GetElementSize(presenter);
                var contentX = (containerWidth - contentSize.Width) / 2.0;
                var contentY = (containerHeight - contentSize.Height) / 2.0;
                var contentRect = new Rect(contentX, contentY, contentSize.Width, contentSize.Height);
                presenter.SetValue(Canvas.LeftProperty, contentX);
                presenter.SetValue(Canvas.TopProperty, contentY);
                presenter.Arrange(contentRect);

                if (ZoomToFit && !initialFit)
                {
                    // Auto fit the first time we are able to, only if enabled
                    initialFit = true;
                    InternalFitToContent(arrangeBounds);
                }
            }
            return ControlUtility.SafeSize(presult);
        }

        /// <summary>
        /// This only hides status blocks whose flag is cleared; ShowStatus makes them visible again
        /// on mouse enter.
        /// </summary>
        protected void OnFeaturesChanged(ViewportFlags oldValue, ViewportFlags newValue)
        {
            if (!newValue.HasFlag(ViewportFlags.MouseStatus) && MouseStatus != null)
                MouseStatus.Visibility = Visibility.Hidden;
            if (!newValue.HasFlag(ViewportFlags.ZoomStatus) && ZoomStatus != null)
                ZoomStatus.Visibility = Visibility.Hidden;
        }

        protected void ShowStatus(bool show = true)
        {
            if (show)
            {
                if (MouseStatus != null)
                    MouseStatus.Visibility = ControlUtility.BoolToVisibility(Features.HasFlag(ViewportFlags.MouseStatus));
                if (ZoomStatus != null)
                    ZoomStatus.Visibility = ControlUtility.BoolToVisibility(Features.HasFlag(ViewportFlags.ZoomStatus));
                UpdateStatus();
            }
            else
            {
                if (MouseStatus != null)
                    MouseStatus.Visibility = Visibility.Hidden;
                if (ZoomStatus != null)
                    ZoomStatus.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// The mouse readout uses presenter coordinates rounded to whole units, so it is in
        /// unscaled content space; zoom is shown as a percentage, so 1.25 reads 125%.
        /// </summary>
        protected void UpdateStatus()
        {
            if (MouseStatus != null && Features.HasFlag(ViewportFlags.MouseStatus) && presenter != null)
            {
                var mousePos = Mouse.GetPosition(presenter);
                MouseStatus.Text = string.Format("X:{0} Y:{1}", Math.Round(mousePos.X, 0), Math.Round(mousePos.Y, 0));
            }
            if (ZoomStatus != null && Features.HasFlag(ViewportFlags.ZoomStatus))
            {
                ZoomStatus.Text = string.Format("{0}%",Math.Round( Zoom * 100.0,0));
            }
        }

        // Define properties
        public static readonly DependencyProperty ZoomProperty = RegisterProperty<double, Viewport>(nameof(Zoom), 1.0);
        public static readonly DependencyProperty OffsetXProperty = RegisterProperty<double, Viewport>(nameof(OffsetX), 0.0);
        public static readonly DependencyProperty OffsetYProperty = RegisterProperty<double, Viewport>(nameof(OffsetY), 0.0);
        public static readonly DependencyProperty ExtentXProperty = RegisterProperty<double, Viewport>(nameof(ExtentX), 0.0);
        public static readonly DependencyProperty ExtentYProperty = RegisterProperty<double, Viewport>(nameof(ExtentY), 0.0);
        public static readonly DependencyProperty WheelScrollDeltaProperty = RegisterProperty<double, Viewport>(nameof(WheelScrollDelta), 32.0);
        public static readonly DependencyProperty VerticalScrollVisibilityProperty = RegisterProperty<Visibility, Viewport>(nameof(VerticalScrollVisibility), Visibility.Visible);
        public static readonly DependencyProperty HorizontalScrollVisibilityProperty = RegisterProperty<Visibility, Viewport>(nameof(HorizontalScrollVisibility), Visibility.Visible);
        public static readonly DependencyProperty ScrollbarExtentProperty = RegisterProperty<double, Viewport>(nameof(ScrollbarExtent), 18.0);
        public static readonly DependencyProperty ContentMarginProperty = RegisterProperty<Thickness, Viewport>(nameof(ContentMargin), new Thickness());
        public static readonly DependencyProperty ZoomToFitProperty = RegisterProperty<bool, Viewport>(nameof(ZoomToFit));
        public static readonly DependencyProperty EnableDragScrollingProperty = RegisterProperty<bool, Viewport>(nameof(EnableDragScrolling), true);
        public static readonly DependencyProperty StatusTextStyleProperty = RegisterProperty<Style, Viewport>(nameof(StatusTextStyle));
        public static readonly DependencyProperty FeaturesProperty = RegisterProperty<ViewportFlags, Viewport>(nameof(Features), ViewportFlags.ZoomStatus | ViewportFlags.MouseStatus);
    }
}
