/*
 * A button that switches between play, pause and stop looks. Setting Verb copies the matching
 * background, border brush and content into the button's own Background, BorderBrush and Content,
 * and sets a tooltip from FrameworkResources. The per-verb values are read only at that moment, so
 * changing PlayBackground while Verb is Play has no visible effect until Verb changes or the
 * template is applied again. Measuring rounds the corners to half of the smaller side.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Windows.Controls
{
    public class MediaButton : Button
    {
        #region Dependency Properties ---------------------------------------------------------------------------------------

        /// <summary>
        /// Defaults to Play, and a default value never raises a change, which is why
        /// OnApplyTemplate applies the verb itself.
        /// </summary>
        public static readonly DependencyProperty VerbProperty = Button.RegisterProperty<MediaButtonVerbs>
            (nameof(Verb), MediaButtonVerbs.Play);

        /// <summary>
        /// Per-verb brushes default to null, so selecting a verb whose brush is unset clears
        /// Background or BorderBrush.
        /// </summary>
        public static readonly DependencyProperty PlayBorderBrushProperty = Button.RegisterProperty<Brush>
            (nameof(PlayBorderBrush), null);

        public static readonly DependencyProperty PlayBackgroundProperty = Button.RegisterProperty<Brush>
            (nameof(PlayBackground), null);

        public static readonly DependencyProperty PauseBorderBrushProperty = Button.RegisterProperty<Brush>
            (nameof(PauseBorderBrush), null);

        public static readonly DependencyProperty PauseBackgroundProperty = Button.RegisterProperty<Brush>
            (nameof(PauseBackground), null);

        public static readonly DependencyProperty StopBorderBrushProperty = Button.RegisterProperty<Brush>
            (nameof(StopBorderBrush), null);

        public static readonly DependencyProperty StopBackgroundProperty = Button.RegisterProperty<Brush>
            (nameof(StopBackground), null);

        /// <summary>
        /// Content shown for each verb; OnVerbChanged copies these values into Content.
        /// </summary>
        public static readonly DependencyProperty PlayContentProperty = Button.RegisterProperty<object>(nameof(PlayContent), "4");

        public static readonly DependencyProperty PauseContentProperty = Button.RegisterProperty<object>(nameof(PauseContent), ";");

        public static readonly DependencyProperty StopContentProperty = Button.RegisterProperty<object>(nameof(StopContent), "<");

        #endregion

        public MediaButton()
        {
            // Makes the control look up its default style by the MediaButton type rather than by
            // the Button style.
            this.DefaultStyleKey = typeof(MediaButton);
        }

        #region Properties --------------------------------------------------------------------------------------------------

        public MediaButtonVerbs Verb
        {
            get => (MediaButtonVerbs)this.GetValue(VerbProperty);
            set => this.SetValue(VerbProperty, value);
        }

        public Brush PlayBorderBrush
        {
            get => (Brush)this.GetValue(PlayBorderBrushProperty);
            set => this.SetValue(PlayBorderBrushProperty, value);
        }

        public Brush PlayBackground
        {
            get => (Brush)this.GetValue(PlayBackgroundProperty);
            set => this.SetValue(PlayBackgroundProperty, value);
        }

        public Brush PauseBorderBrush
        {
            get => (Brush)this.GetValue(PauseBorderBrushProperty);
            set => this.SetValue(PauseBorderBrushProperty, value);
        }

        public Brush PauseBackground
        {
            get => (Brush)this.GetValue(PauseBackgroundProperty);
            set => this.SetValue(PauseBackgroundProperty, value);
        }

        public Brush StopBorderBrush
        {
            get => (Brush)this.GetValue(StopBorderBrushProperty);
            set => this.SetValue(StopBorderBrushProperty, value);
        }

        public Brush StopBackground
        {
            get => (Brush)this.GetValue(StopBackgroundProperty);
            set => this.SetValue(StopBackgroundProperty, value);
        }

        public object PlayContent
        {
            get { return this.GetValue(PlayContentProperty); }
            set { this.SetValue(PlayContentProperty, value); }
        }

        public object PauseContent
        {
            get { return this.GetValue(PauseContentProperty); }
            set { this.SetValue(PauseContentProperty, value); }
        }

        public object StopContent
        {
            get { return this.GetValue(StopContentProperty); }
            set { this.SetValue(StopContentProperty, value); }
        }
        #endregion

        #region Methods -----------------------------------------------------------------------------------------------------

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            // Only Verb changes are handled here; the per-verb brush and content properties have
            // no change handling.
            if (e.Property == VerbProperty)
            {
                OnVerbChanged((MediaButtonVerbs)e.OldValue, (MediaButtonVerbs)e.NewValue);
            }
        }

        /// <summary>
        /// oldValue plays no part; only newValue decides which brushes, content and tooltip are
        /// applied.
        /// </summary>
        protected void OnVerbChanged(MediaButtonVerbs oldValue, MediaButtonVerbs newValue)
        {
            // There is no default case, so a value outside Play, Pause and Stop leaves the current
            // look untouched.
            switch (newValue)
            {
                case MediaButtonVerbs.Play:
                    {
                        this.Background = PlayBackground;
                        this.BorderBrush = PlayBorderBrush;
                        this.Content = PlayContent;
                        ToolTipService.SetToolTip(this, FrameworkResources.Play);
                        break;
                    }
                case MediaButtonVerbs.Pause:
                    {
                        this.Background = PauseBackground;
                        this.BorderBrush = PauseBorderBrush;
                        this.Content = PauseContent;
                        ToolTipService.SetToolTip(this, FrameworkResources.Pause);
                        break;
                    }
                case MediaButtonVerbs.Stop:
                    {
                        this.Background = StopBackground;
                        this.BorderBrush = StopBorderBrush;
                        this.Content = StopContent;
                        ToolTipService.SetToolTip(this, FrameworkResources.Stop);
                        break;
                    }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Passing the same value as old and new reapplies the current verb, so a button left
            // at the default Play still gets its Play look.
            OnVerbChanged(Verb, Verb);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size baseSize = base.MeasureOverride(constraint);

            // Skips measures that return zero or NaN sizes, leaving CornerRadius as it was.
            if (!double.IsNaN(baseSize.Width) && baseSize.Width > 0 &&
                !double.IsNaN(baseSize.Height) && baseSize.Height > 0)
            {
                // Half of the smaller side gives fully rounded ends: a 40 by 24 button gets radius
                // 12, and a 30 by 30 one becomes a circle with radius 15.
                double corner = System.Math.Min(baseSize.Width / 2, baseSize.Height / 2);
                this.CornerRadius = new CornerRadius(corner);
            }

            return baseSize;
        }

        #endregion
    }
}
