/*
 * Turns a TextBox into a capacity field: Value is shown as text formatted by MemorySize, and typed
 * text is parsed back into Value when the box loses focus. Value and NumericBase changes reach
 * OnValueChanged and OnNumericBaseChanged through one static callback; for IsValid and
 * PropertyBinding it finds no matching branch. lockUpdates stops OnValueChanged from rewriting the
 * text while TryCoerceValue assigns a parsed value, and PropertyBinding is told of every Value
 * change either way.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VallaNo.Data;
using VallaNo.IO;
using VallaNo.Threading;
using VallaNo.Windows.Data;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Implements an input textbox which accepts capacity values.
    /// </summary>
    public class CapacityInput : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double), typeof(CapacityInput), new PropertyMetadata(0.0, OnDependencyPropertyChanged));

        public static readonly DependencyProperty IsValidProperty = DependencyProperty.Register("IsValid",
            typeof(bool), typeof(CapacityInput), new PropertyMetadata(true, OnDependencyPropertyChanged));

        public static readonly DependencyProperty PropertyBindingProperty = DependencyProperty.Register("PropertyBinding",
            typeof(IPropertyBinding), typeof(CapacityInput), new PropertyMetadata(null, OnDependencyPropertyChanged));

        public static readonly DependencyProperty NumericBaseProperty = DependencyProperty.Register("NumericBase",
            typeof(NumBase), typeof(CapacityInput), new PropertyMetadata(NumBase.Decimal, OnDependencyPropertyChanged));

        /// <summary>
        /// Held by TryCoerceValue so that its own Value assignment does not replace the text the
        /// user typed.
        /// </summary>
        private ActionLock lockUpdates = new ActionLock();

        /// <summary>
        /// Initializes a new <see cref="CapacityInput"/>.
        /// </summary>
        public CapacityInput()
        {
            MinWidth = 100;
        }

        private static void OnDependencyPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (obj is CapacityInput)
            {
                CapacityInput control = (CapacityInput)obj;

                if (args.Property == ValueProperty)
                {
                    control.OnValueChanged((double)args.OldValue, (double)args.NewValue);
                }
                else if (args.Property == NumericBaseProperty)
                {
                    control.OnNumericBaseChanged((NumBase)args.OldValue, (NumBase)args.NewValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets the value if this memory input control.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not the text currently entered is a valid memory size.
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }

        /// <summary>
        /// Gets or sets an optional <see cref="IPropertyBinding"/> instance which can be
        /// attached to this control to receive updates synchronously from this control.
        /// </summary>
        public IPropertyBinding PropertyBinding
        {
            get { return (IPropertyBinding)GetValue(PropertyBindingProperty); }
            set { SetValue(PropertyBindingProperty, value); }
        }

        /// <summary>
        /// Gets or sets which base to use for memory measurment calculation.
        /// </summary>
        public NumBase NumericBase
        {
            get { return (NumBase)GetValue(NumericBaseProperty); }
            set { SetValue(NumericBaseProperty, value); }
        }

        protected virtual void OnValueChanged(double oldValue, double newValue)
        {
            // Skipped while TryCoerceValue holds the lock, so a parsed value keeps the user's
            // text.
            if (!lockUpdates.IsLocked)
            {
                // MemorySize.ToString gets "10" for decimal units and an empty format for binary.
                string numericBase = NumericBase == NumBase.Decimal ? "10" : string.Empty;
                MemorySize size = new MemorySize(newValue);
                Text = size.ToString(numericBase);
            }

            // Runs outside the lock check, so parsed values are reported as well as values set
            // from code.
            PropertyBinding?.OnPropertyBindingChanged(this, nameof(Value), oldValue, newValue);
        }

        protected virtual void OnNumericBaseChanged(NumBase oldValue, NumBase newValue)
        {
            // Negative values are formatted as zero here, unlike in OnValueChanged, which formats
            // the value as given.
            double value = Math.Max(Value, 0);
            string numericBase = NumericBase == NumBase.Decimal ? "10" : string.Empty;
            MemorySize size = new MemorySize(value);
            Text = size.ToString(numericBase);
        }

        public override void OnApplyTemplate()
        {
            // Formats the current value, so a Value set before the template was applied shows up
            // in the text.
            base.OnApplyTemplate();
            double value = Math.Max(Value, 0);
            string numericBase = NumericBase == NumBase.Decimal ? "10" : string.Empty;
            MemorySize size = new MemorySize(value);
            Text = size.ToString(numericBase);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // Marking the event handled drops the typed text; only ASCII letters and digits pass,
            // so unit letters can be typed but spaces and separators cannot.
            e.Handled = !IsAcceptableInput(e.Text);
        }
        
        private bool IsAcceptableInput(string text)
        {
            Regex regex = new Regex(@"^[0-9A-Za-z]*$");
            return regex.IsMatch(text);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            // Parsing waits for focus loss, so partial text is not judged while it is being typed.
            TryCoerceValue();
        }

        protected void TryCoerceValue()
        {
            lockUpdates.LockOn(() =>
            {
                MemorySize size = MemorySize.Empty;
                // On success the parsed value and IsValid are set, and the text keeps the user's
                // wording with its unit casing corrected.
                if (MemorySize.TryParse(Text, System.Globalization.CultureInfo.CurrentCulture, out size))
                {
                    Value = size.Value;
                    IsValid = true;
                    Text = MemorySize.CorrectUnitCasing(Text);
                }
                else
                {
                    // On failure Value becomes zero and IsValid false, while the text is left as
                    // typed.
                    Value = 0;
                    IsValid = false;
                }
            });
        }
    }
}
