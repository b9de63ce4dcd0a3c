/*
 * A Telerik range control that shows either an indeterminate busy indicator or a value-based
 * progress area, and registers itself with ProgressService once loaded. OnProgressChanged is the
 * entry point for updates: it activates the panel, picks the style from whether a percentage was
 * given, sets the text and maps the percentage onto a 0..1 range. Property changes pass through
 * OnDependencyPropertyChanged to handlers that toggle the template parts' visibility, switch
 * visual states and forward context changes to ProgressService.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    public class ProgressPanel : RangeControl, IProgressVisual
    {
        public ProgressPanel() : base()
        {
            DefaultStyleKey = typeof(ProgressPanel);
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Registration runs on every Loaded, which can fire more than once if the panel is
            // removed and re-added to the visual tree.
            ProgressService.ConnectVisual(this);
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ProgressStyleProperty)
            {
                OnProgressStyleChanged((ProgressStyles)e.OldValue, (ProgressStyles)e.NewValue);
            }
            else if (e.Property == IsActiveProperty)
            {
                OnIsActiveChanged((bool)e.OldValue, (bool)e.NewValue);
            }
            else if (e.Property == ProgressContextProperty)
            {
                OnProgressContextChanged((string)e.OldValue, (string)e.NewValue);
            }
        }

        #region Properties

        public static readonly DependencyProperty ProgressStyleProperty = Control.RegisterProperty<ProgressStyles, ProgressPanel>(nameof(ProgressStyle), ProgressStyles.Activity);
        public ProgressStyles ProgressStyle
        {
            get => (ProgressStyles)GetValue(ProgressStyleProperty);
            set => SetValue(ProgressStyleProperty, value);
        }

        public static readonly DependencyProperty TextProperty = Control.RegisterProperty<string, ProgressPanel>(nameof(Text), FrameworkResources.Working);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty ProgressContextProperty = Control.RegisterProperty<string, ProgressPanel>(nameof(ProgressContext), "*");
        public string ProgressContext
        {
            get => (string)GetValue(ProgressContextProperty);
            set => SetValue(ProgressContextProperty, value);
        }

        #endregion

        #region Event Handlers - Visual Parts

        protected virtual void OnProgressStyleChanged(ProgressStyles oldValue, ProgressStyles newValue)
        {
            // The parts are null before the template is applied; OnApplyTemplate calls this again
            // once they exist.
            if (BusyIndicator is not null)
            {
                // Each part is shown only for its own style, so Activity shows just the busy
                // indicator and Progressive just the progress core.
                BusyIndicator.Visibility = ControlUtility.BoolToVisibility(newValue == ProgressStyles.Activity);
            }

            if (ProgressiveCore is not null)
            {
                ProgressiveCore.Visibility = ControlUtility.BoolToVisibility(newValue == ProgressStyles.Progressive);
            }
        }

        protected virtual void OnProgressContextChanged(string oldValue, string newValue)
        {
            ProgressService.OnVisualProgressContextChanged(this, oldValue, newValue);
        }

        protected virtual void OnIsActiveChanged(bool oldValue, bool newValue)
        {
            // InvalidateArrange followed by UpdateLayout forces layout to run right after the
            // state change rather than on the next layout pass.
            GoToState(newValue ? "Active" : "Inactive");
            InvalidateArrange();
            UpdateLayout();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ProgressiveCore = this.GetTemplateChild<Grid>("ProgressiveCore", false);
            BusyIndicator = this.GetTemplateChild<RadBusyIndicator>("BusyIndicator", false);

            // Replays the current values, with the same value as old and new, so the freshly found
            // parts match properties set before the template existed.
            OnProgressStyleChanged(ProgressStyle, ProgressStyle);
            OnIsActiveChanged(IsActive, IsActive);
        }

        #region Visual Parts

        private RadBusyIndicator BusyIndicator;
        private Grid ProgressiveCore;

        #endregion
        #endregion

        #region View Model Properties

        public static readonly DependencyProperty IsActiveProperty = Control.RegisterProperty<bool, ProgressPanel>(nameof(IsActive), false);

        public static readonly DependencyProperty PercentCompleteProperty = Control.RegisterProperty<double, ProgressPanel>(nameof(PercentComplete), 0.0);

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public double PercentComplete
        {
            get => (double)GetValue(PercentCompleteProperty);
            set => SetValue(PercentCompleteProperty, value);
        }

        public void OnProgressChanged(string message, double? percentComplete = null)
        {
            // A null or empty message falls back to the Working text.
            if (string.IsNullOrEmpty(message))
            {
                message = FrameworkResources.Working;
            }

            IsActive = true;
            // Any percentage, even 0, switches to Progressive; null switches to Activity.
            ProgressStyle = percentComplete.HasValue ? ProgressStyles.Progressive : ProgressStyles.Activity;
            Text = message;

            if (percentComplete.HasValue)
            {
                Minimum = 0;
                Maximum = 1;
                // Values above 1 are read as percents and others as fractions: 45 becomes 0.45,
                // 0.45 stays 0.45, and 1 stays 1, meaning complete.
                Value = (percentComplete.Value > 1) ? percentComplete.Value / 100 : percentComplete.Value;
            }
        }

        #endregion
    }
}
