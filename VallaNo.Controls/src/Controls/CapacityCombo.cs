/*
 * Edits a capacity held in Value as a number typed into a text box plus a unit picked from a combo
 * box, both taken from the control template. User edits go through InjectValue, which parses the
 * text, combines it with the selected unit through MemorySize and writes Value. A Value change
 * goes back through CoerceValue, which picks a display unit no smaller than MB and rewrites the
 * text and the selection. The shared lockUpdates keeps the two paths from feeding each other:
 * InjectValue does nothing while it is locked, and programmatic text or selection changes run
 * inside LockOn.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using VallaNo.Data;
using VallaNo.IO;
using VallaNo.Threading;
using VallaNo.Windows.Data;

namespace VallaNo.Windows.Controls
{
    public class CapacityCombo : Control
    {
        public static readonly DependencyProperty ValueProperty = RegisterProperty<double, CapacityCombo>("Value", 0);
        public static readonly DependencyProperty IsValidProperty = RegisterProperty<bool, CapacityCombo>("IsValid", true);
        public static readonly DependencyProperty PropertyBindingProperty = RegisterProperty<IPropertyBinding, CapacityCombo>("PropertyBinding", null);
        public static readonly DependencyProperty NumericBaseProperty = RegisterProperty<NumBase, CapacityCombo>("NumericBase", NumBase.Decimal);
        /// <summary>
        /// Decimals is used both as the precision passed to MemorySize.GetScaledValue and as the
        /// rounding of the number shown in the box.
        /// </summary>
        public static readonly DependencyProperty DecimalsProperty = RegisterProperty<uint, CapacityCombo>("Decimals", 0);
        /// <summary>
        /// DefaultUnit only decides the selected unit while Value is zero; see SetDefaultUnit.
        /// </summary>
        public static readonly DependencyProperty DefaultUnitProperty = RegisterProperty<MemoryUnits, CapacityCombo>("DefaultUnit", MemoryUnits.TB);

        /// <summary>
        /// Both parts stay null until OnApplyTemplate runs, so the other methods check for null or,
        /// as OnNumericBaseChanged does, rely on an earlier check.
        /// </summary>
        private TextBox valueBox;
        private RadComboBox unitCombo;

        /// <summary>
        /// Held while the control itself writes the text or the selection, so the TextChanged and
        /// SelectionChanged events raised by those writes do not parse the text back into Value.
        /// </summary>
        private ActionLock lockUpdates = new ActionLock();

        public CapacityCombo()
        {
            DefaultStyleKey = typeof(CapacityCombo);
        }

        /// <summary>
        /// Only Value, NumericBase and DefaultUnit have handlers here; changes to IsValid,
        /// PropertyBinding and Decimals do not refresh the display.
        /// </summary>
        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ValueProperty)
            {
                OnValueChanged((double)e.OldValue, (double)e.NewValue);
            }
            else if (e.Property == NumericBaseProperty)
            {
                OnNumericBaseChanged((NumBase)e.OldValue, (NumBase)e.NewValue);
            }
            else if (e.Property == DefaultUnitProperty)
            {
                OnDefaultUnitChanged((MemoryUnits)e.OldValue, (MemoryUnits)e.NewValue);
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        public IPropertyBinding PropertyBinding
        {
            get { return (IPropertyBinding)GetValue(PropertyBindingProperty); }
            set { SetValue(PropertyBindingProperty, value); }
        }

        public NumBase NumericBase
        {
            get { return (NumBase)GetValue(NumericBaseProperty); }
            set { SetValue(NumericBaseProperty, value); }
        }

        public uint Decimals
        {
            get { return (uint)GetValue(DecimalsProperty); }
            set { SetValue(DecimalsProperty, value); }
        }

        public MemoryUnits DefaultUnit
        {
            get { return (MemoryUnits)GetValue(DefaultUnitProperty); }
            set { SetValue(DefaultUnitProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            valueBox = GetTemplateChild<TextBox>("ValueBox", true);
            valueBox.PreviewTextInput += OnPreviewTextInput;
            valueBox.TextChanged += OnValueTextChanged;
            valueBox.GotFocus += OnValueBoxFocused;
            valueBox.LostFocus += OnValueBoxLostFocus;
            valueBox.TextMode = TextModes.Decimal;
            unitCombo = GetTemplateChild<RadComboBox>("UnitCombo", true);
            unitCombo.SelectionChanged += OnUnitSelected;

            // Puts the number in the first column and the unit in the second column of the
            // enclosing grid.
            Grid.SetColumn(valueBox, 0);
            Grid.SetColumnSpan(valueBox, 1);
            Grid.SetColumn(unitCombo, 1);

            // The unit list must exist before the value and the default unit select an index in
            // it.
            PopulateUnits();
            // Passing the current value as both old and new pushes a Value set before the template
            // was applied into the text and the unit, and also notifies PropertyBinding with equal
            // old and new values.
            OnValueChanged(Value, Value);
            OnDefaultUnitChanged(DefaultUnit, DefaultUnit);
        }

        private void OnValueBoxFocused(object sender, RoutedEventArgs e)
        {
            if (valueBox != null)
            {
                valueBox.SelectAll();
            }
        }

        private void OnValueTextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit is parsed at once, so Value follows the text while the user types.
            InjectValue();
        }

        private void OnValueBoxLostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled drops the typed text; only ASCII letters and digits get
            // through, so spaces and separators are rejected.
            e.Handled = !IsAcceptableInput(e.Text);
        }

        private bool IsAcceptableInput(string text)
        {
            Regex regex = new Regex(@"^[0-9A-Za-z]*$");
            return regex.IsMatch(text);
        }

        private void OnUnitSelected(object sender, SelectionChangedEventArgs e)
        {
            InjectValue();
        }

        private void OnValueChanged(double oldValue, double newValue)
        {
            // Reformats the text and unit under the lock, so these writes do not come back through
            // InjectValue.
            CoerceValue(Value, NumericBase);

            PropertyBinding?.OnPropertyBindingChanged(this, nameof(Value), oldValue, newValue);
            // With a zero value this replaces the MB picked by CoerceValue with DefaultUnit.
            SetDefaultUnit(DefaultUnit);
        }

        private void OnNumericBaseChanged(NumBase oldValue, NumBase newValue)
        {
            // Taken before PopulateUnits clears the items; it is -1 without a template, which also
            // keeps the check below from touching a null unitCombo.
            int storedIndex = unitCombo != null ? unitCombo.SelectedIndex : -1;
            PopulateUnits();
            CoerceValue(Value, newValue);

            // A zero value would otherwise fall back to MB or DefaultUnit, so the unit shown
            // before the switch is kept.
            if (Value == 0 && storedIndex >= 0 && storedIndex < unitCombo.Items.Count)
            {
                unitCombo.SelectedIndex = storedIndex;
            }
        }

        private void OnDefaultUnitChanged(MemoryUnits oldValue, MemoryUnits newValue)
        {
            SetDefaultUnit(newValue);
        }

        private void SetDefaultUnit(MemoryUnits unit)
        {
            if (Value == 0 && unitCombo != null)
            {
                // The unit is raised to at least MB, then turned into an index by subtracting 2
                // and clamped to the list; a unit value of 3 selects index 1, and a value past the
                // end selects the last item.
                var coercedUnit = (MemoryUnits)Math.Max((ushort)unit, (ushort)MemoryUnits.MB);
                unitCombo.SelectedIndex = Math.Max(0, Math.Min((ushort)coercedUnit - 2, unitCombo.Items.Count - 1));
            }
        }

        private void CoerceValue(double value, NumBase numericBase = NumBase.Decimal)
        {
            lockUpdates.LockOn(() =>
            {
                bool isDecimal = numericBase == NumBase.Decimal;
                var size = new MemorySize(value, MemoryUnits.Bytes, isDecimal);
                var displayUnit = MemorySize.CalculateDisplayUnit(value, isDecimal);
                // The combo list starts at MB, so smaller display units are raised to MB and the
                // number is scaled to match.
                if ((ushort)displayUnit < (ushort)MemoryUnits.MB)
                {
                    displayUnit = MemoryUnits.MB;
                }

                var displayValue = size.GetScaledValue((int)Decimals, displayUnit, isDecimal);

                if (valueBox != null)
                {
                    valueBox.Text = string.Format($"{Math.Round(displayValue, (int)Decimals)}");
                }

                if (unitCombo != null)
                {
                    // Index and unit are tied by unit value minus 2, the inverse of the mapping in
                    // InjectValue.
                    unitCombo.SelectedIndex = (ushort)displayUnit - 2;
                }
            });
        }

        private void InjectValue()
        {
            if (!lockUpdates.IsLocked && unitCombo != null && valueBox != null)
            {
                double val = 0;
                var unit = (MemoryUnits)(ushort)(unitCombo.SelectedIndex + 2);
                // Text that does not parse under the current culture leaves Value unchanged.
                if (double.TryParse(valueBox.Text, out val))
                {
                    MemorySize size = new MemorySize(val, unit, NumericBase == NumBase.Decimal);
                    // Setting Value re-enters OnValueChanged, which rewrites the box and the unit
                    // under the lock.
                    Value = size.Value;
                }
            }
        }

        private void PopulateUnits()
        {
            if (unitCombo != null)
            {
                // Saved before the list is cleared, so the same position can be selected in the
                // new list.
                int index = unitCombo.SelectedIndex;

                // Clearing changes the selection and raises SelectionChanged, so it runs under the
                // lock to keep InjectValue from firing.
                lockUpdates.LockOn(() => unitCombo.Items.Clear());
                if (NumericBase == NumBase.Decimal)
                {
                    unitCombo.Items.Add("MB");
                    unitCombo.Items.Add("GB");
                    unitCombo.Items.Add("TB");
                    unitCombo.Items.Add("PB");
                    unitCombo.Items.Add("EB");
                    unitCombo.Items.Add("ZB");
                    unitCombo.Items.Add("YB");
                }
                else
                {
                    unitCombo.Items.Add("MiB");
                    unitCombo.Items.Add("GiB");
                    unitCombo.Items.Add("TiB");
                    unitCombo.Items.Add("PiB");
                    unitCombo.Items.Add("EiB");
                    unitCombo.Items.Add("ZiB");
                    unitCombo.Items.Add("YiB");
                }

                OnDefaultUnitChanged(DefaultUnit, DefaultUnit);

                // Both lists keep the same order, so a saved index moves to the matching unit, for
                // example GB at index 1 becomes GiB.
                if (index >= 0 && index < unitCombo.Items.Count)
                {
                    lockUpdates.LockOn(() => unitCombo.SelectedIndex = index);
                }
            }
        }
    }
}
