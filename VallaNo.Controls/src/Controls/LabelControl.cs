using System;
using VallaNo.Windows.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// A custom control that implements an element that has a top label.
    /// </summary>
    [TemplatePart(Name = "HeaderPresenter", Type = typeof(ContentPresenter))]
	public class LabelControl : HeaderedContentControl
	{
        #region Fields

        /// <summary>
        /// Registers through the helper on ContentControl, so changes reach
        /// OnDependencyPropertyChanged on this control.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty       = ContentControl.RegisterProperty<Orientation, LabelControl>("Orientation", Orientation.Vertical);
        /// <summary>
        /// Null is the default, and OnMaxLabelWidthChanged turns null into an unlimited MaxWidth.
        /// </summary>
        public static readonly DependencyProperty MaxLabelWidthProperty     = ContentControl.RegisterProperty<double?, LabelControl>("MaxLabelWidth", null);

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs the control.
        /// </summary>
        public LabelControl()
        {
            // 1. Assign the styled key to default.
            DefaultStyleKey = typeof(LabelControl);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the orientation of the labels.
        /// </summary>
        public Orientation Orientation
        {
            // Orientation changes only reach the virtual hook; the base version does nothing with
            // them.
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// The maximum width of labels assigned to this component.
        /// </summary>
        public double? MaxLabelWidth
        {
            // A value set before the template is applied is applied by OnApplyTemplate once the
            // header is cached.
            get { return (double?)GetValue(MaxLabelWidthProperty); }
            // Negative widths are later clamped to zero by OnMaxLabelWidthChanged.
            set { SetValue(MaxLabelWidthProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when a dependency property is changed on the control.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Base handling runs before the two properties this control reacts to.
            base.OnDependencyPropertyChanged(e);

            // 1. If the max label width has changed...
            if (e.Property == MaxLabelWidthProperty)
            {
                // The casts assume only these value types are stored, which the registrations
                // ensure.
                OnMaxLabelWidthChanged((double?)e.OldValue, (double?)e.NewValue);
            }

            // 2. If the orientation has changed...
            else if (e.Property == OrientationProperty)
            {
                // The else keeps one change from being dispatched to both handlers.
                OnOrientationChanged((Orientation)e.OldValue, (Orientation)e.NewValue);
            }
        }

        /// <summary>
        /// Called when the max label width property has changed.
        /// </summary>
        /// <param name="oldValue">The previous width of the label.</param>
        /// <param name="newValue">The new width of the label.</param>
        protected virtual void OnMaxLabelWidthChanged(double? oldValue, double? newValue)
        {
            // Until the template is applied the header is null; OnApplyTemplate applies it then.
            if (header != null)
            {
                // Null lifts the limit on the label width.
                if (!newValue.HasValue)
                {
                    // Infinity here means no width limit at all.
                    header.MaxWidth = double.PositiveInfinity;
                }
                else
                {
                    // Clamped so a negative value becomes 0; for example -20 gives 0 and 150 gives
                    // 150.
                    header.MaxWidth = Math.Max(0, newValue.Value);
                }
            }
        }

        /// <summary>
        /// Called when the orientation of the label changes.
        /// </summary>
        /// <param name="oldValue">The old orientation.</param>
        /// <param name="newValue">The new orientaiton.</param>
        protected virtual void OnOrientationChanged(Orientation oldValue, Orientation newValue)
        {
        }

        #endregion

        #region Template Methods

        /// <summary>
        /// Called when the template is applied to the control.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // 1. Call to base.
            base.OnApplyTemplate();

            // 2. Cache template elements.
            header      = GetTemplateChild<ContentPresenter>("HeaderPresenter", true);
            // Both parts are required, so templates must name them "HeaderPresenter" and
            // "Presenter".
            content     = GetTemplateChild<ContentPresenter>("Presenter", true);

            // 3. Apply a label width set before the template was applied.
            if (MaxLabelWidth.HasValue)
            {
                OnMaxLabelWidthChanged(null, MaxLabelWidth);
            }
        }
        #endregion

        #region Fields & Properties

        /// <summary>
        /// Cached here for OnMaxLabelWidthChanged; replaced each time the template is reapplied.
        /// </summary>
        private ContentPresenter header;
        /// <summary>
        /// Held for the template's content part; nothing in this class reads it.
        /// </summary>
        private ContentPresenter content;

        #endregion
	}
}
