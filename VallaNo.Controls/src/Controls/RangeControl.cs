/*
 * Keeps a numeric Value inside Minimum and Maximum. All three are dependency properties whose
 * change notifications arrive through OnDependencyPropertyChanged and end in Normalize. Normalize
 * swaps an inverted range and then clamps Value, so Minimum <= Value <= Maximum holds again after
 * any of the three changes, including writes that skip the Value setter.
 */
namespace VallaNo.Windows.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class RangeControl : Control {
        public static readonly DependencyProperty ValueProperty = RegisterProperty<double, RangeControl>("Value", 0.0);
        public static readonly DependencyProperty MinimumProperty = RegisterProperty<double, RangeControl>("Minimum", 0.0);
        public static readonly DependencyProperty MaximumProperty = RegisterProperty<double, RangeControl>("Maximum", 1.0);

        public RangeControl() {

        }

        public double Value {
            get { return (double)GetValue(ValueProperty); }
            // Clamps before storing: with Minimum 0 and Maximum 1, assigning 1.5 stores 1 and
            // assigning -2 stores 0.
            set { SetValue(ValueProperty, Math.Max(Minimum, Math.Min(Maximum, value))); }
        }

        public double Minimum {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == ValueProperty) {
                OnValueChanged((double)e.OldValue, (double)e.NewValue);
            } else if (e.Property == MinimumProperty) {
                OnMinimumChanged((double)e.OldValue, (double)e.NewValue);
            } else if (e.Property == MaximumProperty) {
                OnMaximumChanged((double)e.OldValue, (double)e.NewValue);
            }
        }

        protected virtual void OnValueChanged(double oldValue, double newValue) {
            Normalize();
        }

        protected virtual void OnMinimumChanged(double oldValue, double newValue) {
            Normalize();
        }

        protected virtual void OnMaximumChanged(double oldValue, double newValue) {
            Normalize();
        }

        /// <summary>
        /// Setting Minimum or Maximum here re-enters Normalize through the change hooks. When
        /// swapping 10 and 5, Minimum becomes 5 first, so the nested pass sees a range of 5 to 5
        /// and clamps Value to 5 before Maximum becomes 10.
        /// </summary>
        protected virtual void Normalize() {
            if (Minimum > Maximum) {
                double max = Minimum;
                Minimum = Maximum;
                Maximum = max;
            }

            if (Value < Minimum || Value > Maximum) {
                Value = Math.Max(Minimum, Math.Min(Maximum, Value));
            }
        }
    }
}
