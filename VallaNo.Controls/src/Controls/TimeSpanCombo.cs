using System;
using System.Windows;
using VallaNo.Windows.Data;
using VallaNo.Windows.Text;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// VallaNo TimeSpanCombo implementation.
    /// </summary>
    public class TimeSpanCombo : Control
    {
        #region Public Fields

        /// <summary>
        /// Dependency property for the start time dependency property.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            RegisterProperty<TimeSpan, TimeSpanCombo>(
            "StartTime", 
                TimeSpan.Zero);
            
        /// <summary>
        /// Dependency property for the length of time.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            RegisterProperty<TimeSpan, TimeSpanCombo>(
            "Duration", 
                TimeSpan.FromHours(1));
            
        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of our time span combo.
        /// </summary>
        public TimeSpanCombo()
	    {
            // Points the default style lookup at this type, so a theme style keyed on
            // TimeSpanCombo supplies the template with the named parts read in OnApplyTemplate.
            DefaultStyleKey = typeof(TimeSpanCombo);	 
	    }

        #endregion

        #region Members

        private Telerik.Windows.Controls.RadTimePicker StartPicker = null;
        private Telerik.Windows.Controls.RadTimeSpanPicker DurationPicker = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the start time.
        /// </summary>
        public TimeSpan StartTime 
        {
            get { return (TimeSpan)GetValue(StartTimeProperty); }
            set { SetValue(StartTimeProperty, value); }
        }

        /// <summary>
        /// Gets or sets the length of time.
        /// </summary>
        public TimeSpan Duration  
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Called when a dependency property has been modified.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            // Each value change is pushed into its picker, and the picker's change handler writes
            // back into the same property. The loop stops because setting a dependency property to
            // an equal value raises no change callback.
            if (e.Property == StartTimeProperty)
            {
                // The pickers are null until a template supplying them is applied. Values set
                // before that are copied across in OnApplyTemplate.
                if (StartPicker != null) 
                {
                    StartPicker.SelectedTime = (TimeSpan)e.NewValue;
                }
            }
            else if (e.Property == DurationProperty)
            {
                if (DurationPicker != null) 
                {
                    DurationPicker.Value = (TimeSpan)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Called when this control's template has applied. 
        /// We'll use this as a hook to re-aquire our visual controls
        /// and then have them automatically wire themselves in.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // All template parts are optional. A template may omit any of them, and the matching
            // label or picker is then simply skipped.
            var StartLabel = GetTemplateChild<System.Windows.Controls.TextBlock>(
                "StartLabel", false);

            if (StartLabel != null)
            {
                StartLabel.Text = FrameworkResources.StartTime;
            }

            var DurationLabel = GetTemplateChild<System.Windows.Controls.TextBlock>(
                "DurationLabel", false);

            if (DurationLabel != null)
            {
                DurationLabel.Text = FrameworkResources.Duration;
            }

            // The pickers are fetched again on each template application, so the fields always
            // refer to the parts of the current template.
            StartPicker = GetTemplateChild<Telerik.Windows.Controls.RadTimePicker>(
                "StartPicker", false);

            if (StartPicker != null)
            {
                StartPicker.SelectionChanged += OnStartTimeChanged;
                // The handler is attached before the initial value is copied in. The resulting
                // SelectionChanged writes the same value back, which changes nothing.
                StartPicker.SelectedTime = StartTime;
            }
            
            DurationPicker = GetTemplateChild<Telerik.Windows.Controls.RadTimeSpanPicker>(
                "DurationPicker", false);

            if (DurationPicker != null)
            {
                DurationPicker.ValueChanged += OnDurationChanged;
                DurationPicker.Value = Duration;
            }
        }

        private void OnDurationChanged(object sender, Telerik.Windows.Controls.TimeSpanPicker.ValueChangedEventArgs e)
        {
            // A cleared picker value maps to TimeSpan.Zero rather than leaving the previous
            // duration, whose default is one hour.
            this.Duration = e.NewValue.HasValue ? e.NewValue.Value : TimeSpan.Zero;
        }

        private void OnStartTimeChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (StartPicker != null)
            {
                // A cleared start time also maps to TimeSpan.Zero, which is the same as midnight.
                this.StartTime = StartPicker.SelectedTime.HasValue ? StartPicker.SelectedTime.Value : TimeSpan.Zero;
            }
        }

        #endregion
    }
}
