using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Circular gauge that draws an arc from the bottom of the circle, clockwise, in proportion to
    /// Value within Minimum–Maximum. It can show the rounded percentage as text. The template must
    /// contain a Path named "Path"; "ValueLabel" is optional.
    /// </summary>
    public class RadialProgressGauge : RangeControl
    {
        /// <summary>
        /// Register the ShowValue property.
        /// </summary>
        public static readonly DependencyProperty ShowValueProperty = DependencyProperty.Register("ShowValue", typeof(Boolean), typeof(RadialProgressGauge), new PropertyMetadata(true, (d, e) => ((RadialProgressGauge)d).OnShowValueChanged((Boolean)e.OldValue, (Boolean)e.NewValue)));

        /// <summary>
        /// Register the path size property.
        /// </summary>
        public static readonly DependencyProperty ArcStrokeThicknessProperty = DependencyProperty.Register("ArcStrokeThickness", typeof(Double), typeof(RadialProgressGauge), new PropertyMetadata(3.0, (d, e) => ((RadialProgressGauge)d).SetVisuals()));

        /// <summary>
        /// The path
        /// </summary>
        private System.Windows.Shapes.Path path;

        /// <summary>
        /// The value label
        /// </summary>
        private System.Windows.Controls.TextBlock valueLabel;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadialProgressGauge"/> class.
        /// </summary>
        public RadialProgressGauge()
        {
            this.DefaultStyleKey = typeof(RadialProgressGauge);
            this.SizeChanged += (s, e) => this.SetVisuals();
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show value].
        /// </summary>
        /// <value><c>true</c> if [show value]; otherwise, <c>false</c>.</value>
        public Boolean ShowValue
        {
            get { return (Boolean)this.GetValue(ShowValueProperty); }
            set { this.SetValue(ShowValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets the width of the arc stroke.
        /// </summary>
        /// <value>The width of the arc stroke.</value>
        public Double ArcStrokeThickness
        {
            get { return (Double)this.GetValue(ArcStrokeThicknessProperty); }
            // Only assignments made through this property setter clamp negative thickness to zero.
            set { this.SetValue(ArcStrokeThicknessProperty, Math.Max(0, value)); }
        }

        /// <summary>
        /// Called when the ApplyTemplate is called and can be used to end initialization logic
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Store parts
            this.path = this.GetTemplateChild<System.Windows.Shapes.Path>("Path", true);
            this.valueLabel = this.GetTemplateChild<System.Windows.Controls.TextBlock>("ValueLabel", false);

            this.OnShowValueChanged(this.ShowValue, this.ShowValue);
            // Replays the current values so the newly found parts reflect them straight away.
            this.OnValueChanged(this.Value, this.Value);
        }

        /// <summary>
        /// Called when [show value changed].
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected virtual void OnShowValueChanged(Boolean oldValue, Boolean newValue)
        {
            if (this.valueLabel != null)
            {
                this.valueLabel.Visibility = ControlUtility.BoolToVisibility(newValue);
            }
        }

        /// <summary>
        /// Called when [value changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected override void OnValueChanged(Double oldValue, Double newValue)
        {
            base.OnValueChanged(oldValue, newValue);

            this.SetVisuals();
        }

        /// <summary>
        /// Sets the visuals.
        /// </summary>
        protected virtual void SetVisuals()
        {
            if (this.path != null)
            {
                var range = this.Maximum - this.Minimum;
                // A range of zero or less gives 0 percent rather than dividing by zero. Values
                // outside the range are not clamped, so the label can read below 0% or above 100%.
                var percentage = range > 0 ? ((this.Value - this.Minimum) / range) : 0;

                if (this.valueLabel != null)
                {
                    // For example, with Minimum 0, Maximum 200 and Value 50, the label shows
                    // "25%".
                    this.valueLabel.Text = String.Format("{0}%", Math.Round(percentage * 100, 0));
                }

                // Get bounding rectangle
                var boundingRect = this.GetBoundingRect();

                // A full circle cannot be drawn as a single arc whose start and end are the same
                // point, so 100% and above use an ellipse instead.
                if (percentage < 1)
                {
                    // Determine angle (add 90 to make 0% start from "top dead")
                    var geometry = new PathGeometry();
                    var pathFigure = new PathFigure();
                    geometry.Figures.Add(pathFigure);

                    var center = GeometryFunctions.CenterOfRect(boundingRect);
                    // The 90-degree offset makes 0% start at the bottom point, matching
                    // StartPoint. For example, 25% gives an angle of 180.
                    var angle = (90.0 + 360.0 * percentage) % 360;

                    var endPoint = GeometryFunctions.PointAtAngle(center, boundingRect.Width / 2, angle);
                    // The large-arc flag is needed once the sweep passes half the circle, meaning
                    // above 50%.
                    var isLargeArc = GeometryFunctions.NormalizeAngle(angle - 90) > 180;

                    pathFigure.StartPoint = new Point(center.X, center.Y + boundingRect.Height / 2);
                    pathFigure.Segments.Add(new ArcSegment(endPoint, new Size(boundingRect.Width / 2, boundingRect.Width / 2), angle, isLargeArc, SweepDirection.Clockwise, true));

                    this.path.Data = geometry;
                }
                else
                {
                    var geometry = new EllipseGeometry(boundingRect);
                    this.path.Data = geometry;
                }
            }
        }

        /// <summary>
        /// Gets the bounding rect.
        /// </summary>
        /// <returns>Rect.</returns>
        private Rect GetBoundingRect()
        {
            // Before layout, ActualWidth is 0, so the explicit Width is used instead. If Width was
            // never set, it is NaN.
            var width = this.ActualWidth > 0 ? this.ActualWidth : this.Width;
            var height = this.ActualHeight > 0 ? this.ActualHeight : this.Height;

            var centerX = width / 2;
            var centerY = height / 2;

            // The circle is square, based on the smaller side with the stroke thickness removed
            // from each edge. For a 100 × 80 control with a thickness of 3, the dimension is 74.
            var dimension = Math.Max(0, Math.Min(width - this.ArcStrokeThickness * 2, height - this.ArcStrokeThickness * 2));

            return new Rect(centerX - dimension / 2, centerY - dimension / 2, dimension, dimension);
        }
    }
}
