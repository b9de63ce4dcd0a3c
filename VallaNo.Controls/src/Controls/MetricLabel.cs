/*
 * Shows a numeric metric as two template text blocks, one for the number and one for its unit, and
 * keeps them in step with a set of styling and formatting dependency properties. Each relevant
 * property change goes through OnDependencyPropertyChanged to a per-property handler, and most of
 * these handlers end in UpdateValue, which rebuilds both texts. The number base used for
 * memory-unit conversion comes first from a NumericBaseSource, whose change event is subscribed,
 * and then from NumericBase. UpdateValue does nothing until OnApplyTemplate has found both
 * template parts, so OnApplyTemplate ends with a forced refresh of the texts and of the alert
 * visual state.
 */
using System;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace VallaNo.Windows.Controls
{
    public class MetricLabel : ContentControl
    {
        static MetricLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetricLabel),
                new FrameworkPropertyMetadata(typeof(MetricLabel)));
        }

        public MetricLabel()
        {
            this.DefaultStyleKey = typeof(MetricLabel);
        }

        public static readonly DependencyProperty HeaderStyleProperty = RegisterProperty<Style, MetricLabel>("HeaderStyle", null);
        public Style HeaderStyle
        {
            get { return (Style)GetValue(HeaderStyleProperty); }
            set { SetValue(HeaderStyleProperty, value); }
        }

        public static readonly DependencyProperty UnitStyleProperty = RegisterProperty<Style, MetricLabel>("UnitStyle", null);
        public Style UnitStyle
        {
            get { return (Style)GetValue(UnitStyleProperty); }
            set { SetValue(UnitStyleProperty, value); }
        }

        public static readonly DependencyProperty SubHeaderStyleProperty = RegisterProperty<Style, MetricLabel>("SubHeaderStyle", null);
        public Style SubHeaderStyle
        {
            get { return (Style)GetValue(SubHeaderStyleProperty); }
            set { SetValue(SubHeaderStyleProperty, value); }
        }

        public static readonly DependencyProperty SeparatorBackgroundProperty = RegisterProperty<Brush, MetricLabel>(nameof(SeparatorBackground), new SolidColorBrush(Color.FromArgb(255, 168, 168, 168)));
        public Brush SeparatorBackground
        {
            get { return (Brush)GetValue(SeparatorBackgroundProperty); }
            set { SetValue(SeparatorBackgroundProperty, value); }
        }

        public static readonly DependencyProperty AlertBrushProperty = RegisterProperty<Brush, MetricLabel>(nameof(AlertBrush), new SolidColorBrush(Colors.Red));
        public Brush AlertBrush
        {
            get { return (Brush)GetValue(AlertBrushProperty); }
            set { SetValue(AlertBrushProperty, value); }
        }

        public static readonly DependencyProperty UnitForegroundProperty = RegisterProperty<Brush, MetricLabel>(nameof(UnitForeground), null);
        public Brush UnitForeground
        {
            get { return (Brush)GetValue(UnitForegroundProperty); }
            set { SetValue(UnitForegroundProperty, value); }
        }

        public static readonly DependencyProperty UnitOpacityProperty = RegisterProperty<double, MetricLabel>(nameof(UnitOpacity), 0.8);
        public double UnitOpacity
        {
            get { return (double)GetValue(UnitOpacityProperty); }
            set { SetValue(UnitOpacityProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = RegisterProperty<double, MetricLabel>(nameof(Value), 0d);
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty FormattedValueProperty = RegisterProperty<string, MetricLabel>(nameof(FormattedValue), string.Empty);
        public string FormattedValue
        {
            get { return (string)GetValue(FormattedValueProperty); }
            set { SetValue(FormattedValueProperty, value); }
        }


        public static readonly DependencyProperty SourceUnitProperty = RegisterProperty<VallaNo.Data.MemoryUnits, MetricLabel>(nameof(SourceUnit), VallaNo.Data.MemoryUnits.Byte);
        public VallaNo.Data.MemoryUnits SourceUnit
        {
            get { return (VallaNo.Data.MemoryUnits)GetValue(SourceUnitProperty); }
            set { SetValue(SourceUnitProperty, value); }
        }
        
        public static readonly DependencyProperty UnitProperty = RegisterProperty<VallaNo.Data.MemoryUnits?, MetricLabel>(nameof(Unit), null);
        public VallaNo.Data.MemoryUnits? Unit
        {
            get { return (VallaNo.Data.MemoryUnits?)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public static readonly DependencyProperty DecimalPlacesProperty = RegisterProperty<uint?, MetricLabel>(nameof(DecimalPlaces), (uint?)0);
        public uint? DecimalPlaces
        {
            get { return (uint?)GetValue(DecimalPlacesProperty); }
            set { SetValue(DecimalPlacesProperty, value); }
        }

        public static readonly DependencyProperty NumericBaseProperty = RegisterProperty<IO.NumBase?, MetricLabel>(nameof(NumericBase), null);
        public IO.NumBase? NumericBase
        {
            get { return (IO.NumBase?)GetValue(NumericBaseProperty); }
            set { SetValue(NumericBaseProperty, value); }
        }

        public static readonly DependencyProperty CustomUnitProperty = RegisterProperty<string, MetricLabel>(nameof(CustomUnit), string.Empty);
        public string CustomUnit
        {
            get { return (string)GetValue(CustomUnitProperty); }
            set { SetValue(CustomUnitProperty, value); }
        }

        public static readonly DependencyProperty CustomUnitVisibilityProperty = RegisterProperty<Visibility, MetricLabel>(nameof(CustomUnitVisibility), Visibility.Visible);
        public Visibility CustomUnitVisibility
        {
            get { return (Visibility)GetValue(CustomUnitVisibilityProperty); }
            set { SetValue(CustomUnitVisibilityProperty, value); }
        }

        public static readonly DependencyProperty NumericBaseSourceProperty = RegisterProperty<IO.INumericBaseAware, MetricLabel>(nameof(NumericBaseSource), null);
        public IO.INumericBaseAware NumericBaseSource
        {
            get { return (IO.INumericBaseAware)GetValue(NumericBaseSourceProperty); }
            set { SetValue(NumericBaseSourceProperty, value); }
        }

        public static readonly DependencyProperty SeparatorVisibilityProperty = RegisterProperty<Visibility, MetricLabel>(nameof(SeparatorVisibility), Visibility.Visible);
        public Visibility SeparatorVisibility
        {
            get { return (Visibility)GetValue(SeparatorVisibilityProperty); }
            set { SetValue(SeparatorVisibilityProperty, value); }
        }

        public static readonly DependencyProperty IsAlertedProperty = RegisterProperty<bool, MetricLabel>(nameof(IsAlerted), false);
        public bool IsAlerted
        {
            get { return (bool)GetValue(IsAlertedProperty); }
            set { SetValue(IsAlertedProperty, value); }
        }

        /// <summary>
        /// Both fields are assigned only in OnApplyTemplate and stay null until the template is
        /// applied, which is why UpdateValue checks them before writing.
        /// </summary>
        private TextBlock ValueLabel;
        private TextBlock UnitLabel;

        /// <summary>
        /// The two handler calls pass the current value as both old and new, because property
        /// changes made before the template existed found no labels and were dropped, so the texts
        /// and the Active or Inactive state are set here.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ValueLabel = GetTemplateChild<TextBlock>("ValueLabel", true);
            UnitLabel = GetTemplateChild<TextBlock>("UnitLabel", true);
            OnValueChanged(Value, Value);
            OnIsAlertedChanged(IsAlerted, IsAlerted);
        }

        /// <summary>
        /// The handler is moved from the old source to the new one, so events from a source that
        /// was replaced no longer refresh this label. A null on either side is simply skipped.
        /// </summary>
        protected virtual void OnNumericBaseSourceChanged(IO.INumericBaseAware oldSource, IO.INumericBaseAware newSource)
        {
            if (oldSource != null)
            {
                oldSource.NumericBaseChanged -= OnUpdateNumericBase;
            }

            if (newSource != null)
            {
                newSource.NumericBaseChanged += OnUpdateNumericBase;
            }
        }

        /// <summary>
        /// Runs whenever the subscribed source reports a new base, and rebuilds the texts so the
        /// unit conversion follows the source's current base.
        /// </summary>
        protected virtual void OnUpdateNumericBase(object sender, EventArgs<IO.NumBase> e)
        {
            UpdateValue();
        }

        protected virtual void OnCustomUnitChanged(string oldValue, string newValue)
        {
            UpdateValue();
        }

        protected virtual void OnNumericBaseChanged(IO.NumBase? oldValue, IO.NumBase? newValue)
        {
            UpdateValue();
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            UpdateValue();
        }

        protected virtual void OnUnitChanged(VallaNo.Data.MemoryUnits? oldValue, VallaNo.Data.MemoryUnits? newValue)
        {
            UpdateValue();
        }

        protected virtual void OnDecimalPlacesChanged(uint? oldValue, uint? newValue)
        {
            UpdateValue();
        }

        protected virtual void OnFormattedValueChanged(string oldValue, string newValue)
        {
            UpdateValue();
        }

        /// <summary>
        /// The alert flag only switches between the "Active" and "Inactive" visual states.
        /// AlertBrush is not read in this class.
        /// </summary>
        protected virtual void OnIsAlertedChanged(bool oldValue, bool newValue)
        {
            GoToState(true, newValue ? "Active" : "Inactive");
        }

        /// <summary>
        /// Each branch returns after handling its own property, so a change reaches at most one
        /// handler. Properties that are not listed, such as SourceUnit, the style and brush
        /// properties and UnitOpacity, do not trigger UpdateValue here.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);
            
            if (e.Property == ValueProperty)
            {
                OnValueChanged((double)e.OldValue, (double)e.NewValue);
                return;
            }

            if (e.Property == UnitProperty)
            {
                OnUnitChanged((VallaNo.Data.MemoryUnits?)e.OldValue, (VallaNo.Data.MemoryUnits?)e.NewValue);
                return;
            }

            if (e.Property == DecimalPlacesProperty)
            {
                OnDecimalPlacesChanged((uint?)e.OldValue, (uint?)e.NewValue);
                return;
            }

            if (e.Property == NumericBaseProperty)
            {
                OnNumericBaseChanged((IO.NumBase?)e.OldValue, (IO.NumBase?)e.NewValue);
                return;
            }

            if (e.Property == CustomUnitProperty)
            {
                OnCustomUnitChanged((string)e.OldValue, (string)e.NewValue);
                return;
            }

            if (e.Property == NumericBaseSourceProperty)
            {
                OnNumericBaseSourceChanged((IO.INumericBaseAware)e.OldValue, (IO.INumericBaseAware)e.NewValue);
                return;
            }

            if (e.Property == FormattedValueProperty)
            {
                OnFormattedValueChanged((string)e.OldValue, (string)e.NewValue);
                return;
            }

            // There is no separate handler for this property. The visibility is copied onto
            // UnitLabel at the end of UpdateValue, so a full refresh is enough.
            if (e.Property == CustomUnitVisibilityProperty)
            {
                UpdateValue();
                return;
            }

            if(e.Property == IsAlertedProperty)
            {
                OnIsAlertedChanged((bool)e.OldValue, (bool)e.NewValue);
                return;
            }
        }

        /// <summary>
        /// A new DataContext becomes the base source only if it implements INumericBaseAware. Any
        /// other value, null included, leaves the previous NumericBaseSource in place.
        /// </summary>
        protected override void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnDataContextChanged(sender, e);

            if(e.NewValue != null && e.NewValue is IO.INumericBaseAware)
            {
                NumericBaseSource = (IO.INumericBaseAware)e.NewValue;
            }
        }

        /// <summary>
        /// The order of precedence is an attached source first, then the NumericBase property, then
        /// Binary when both are unset.
        /// </summary>
        protected virtual IO.NumBase GetEffectiveNumericBase()
        {
            if(NumericBaseSource != null) { return NumericBaseSource.NumericBase; }
            return NumericBase.HasValue ? NumericBase.Value : IO.NumBase.Binary;
        }

        /// <summary>
        /// Without a FormattedValue, the method converts the value into a memory unit, unless a
        /// CustomUnit is set, in which case it shows the rounded raw value with that unit. A
        /// non-empty FormattedValue is shown as given.
        /// </summary>
        private void UpdateValue()
        {
            if(ValueLabel == null || UnitLabel == null)
            {
                return;
            }
            
            // A non-empty FormattedValue takes precedence over Value, Unit, DecimalPlaces and the
            // numeric base.
            if(string.IsNullOrEmpty(FormattedValue))
            {
                IO.NumBase baseType = GetEffectiveNumericBase();
                // A null DecimalPlaces counts as 0 digits. The value is passed to Math.Round as an
                // int, and Math.Round throws ArgumentOutOfRangeException for more than 15 digits.
                uint decimalPlaces = Math.Max(0, DecimalPlaces.HasValue ? DecimalPlaces.Value : 0);

                // The memory-unit path is taken only when no CustomUnit text is set.
                if (string.IsNullOrEmpty(CustomUnit))
                {

                    // The value is wrapped in MemorySize together with SourceUnit, and the
                    // resulting Value is what both CalculateDisplayUnit and BytesTo receive.
                    double value = new VallaNo.Data.MemorySize(Value, SourceUnit).Value;
                    // An explicit Unit fixes the display unit. When Unit is null, a unit is picked
                    // from the value's size, with the binary flag true only for NumBase.Binary.
                    VallaNo.Data.MemoryUnits displayUnit = Unit != null ? Unit.Value :
                        VallaNo.Data.MemorySize.CalculateDisplayUnit(value, baseType == IO.NumBase.Binary);
                    double conversion = VallaNo.Data.MemorySize.BytesTo(value, displayUnit, baseType == IO.NumBase.Binary);

                    // Rounding happens after conversion, so DecimalPlaces applies to the number in
                    // the display unit. For example, a converted 1.534 with 1 decimal place is
                    // shown as "1.5".
                    ValueLabel.Text = Math.Round(conversion, (int)decimalPlaces).ToString();
                    // The converted number is passed along with the unit, so the unit text can
                    // depend on the amount being displayed.
                    UnitLabel.Text = VallaNo.Data.MemorySize.GetDisplayUnit(displayUnit, baseType == IO.NumBase.Binary, conversion);
                }
                else
                {
                    // With a custom unit there is no conversion, and Value is only rounded. For
                    // example, 12.345 with 2 places gives 12.35 ("12.35" under an invariant-style
                    // culture) next to the CustomUnit text.
                    double roundedValue = Math.Round(Value, (int)decimalPlaces);
                    ValueLabel.Text = roundedValue.ToString();
                    UnitLabel.Text = CustomUnit;
                }
            }
            else
            {
               ValueLabel.Text = string.IsNullOrEmpty(FormattedValue) ? string.Empty : FormattedValue;
               // A preformatted value still shows CustomUnit as its unit text, which is empty by
               // default.
               UnitLabel.Text = CustomUnit;
            }

            // This runs on every path past the template guard, so CustomUnitVisibility controls
            // the unit label in all three display modes.
            UnitLabel.Visibility = CustomUnitVisibility;
        }
    }
}
