/*
 * Edits a RetentionInterval through two template parts: a numeric up-down for the count and a
 * combo box for the unit. It raises IntervalChanged when either part changes. Assigning Interval
 * or MinimumIntervalUnit pushes the current value into the parts. Edits in the parts are written
 * back by mutating the existing RetentionInterval object and then firing the event. The combo
 * lists units from MinimumIntervalUnit up to Years, and the up-down's range is reset for the
 * selected unit. The parts exist only after OnApplyTemplate, so each push checks them for null
 * first.
 */
namespace VallaNo.Windows.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using VallaNo.Data;
    using VallaNo.Windows.Data;
    using Telerik.Windows.Controls;

    public class RetentionIntervalCombo : Control {
        /// <summary>
        /// This default instance sits in the property metadata and is shared. The constructor
        /// assigns a fresh interval, so the in-place edits below change the control's own object
        /// rather than the default.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty =
            RegisterProperty<RetentionInterval, RetentionIntervalCombo>(
                "Interval",
                new RetentionInterval(RetentionUnits.Days, 0)
            );

        public static readonly DependencyProperty MinimumIntervalUnitProperty =
            RegisterProperty<RetentionUnits, RetentionIntervalCombo>(
                "MinimumIntervalUnit",
                RetentionUnits.Days
            );

        private RadNumericUpDown unitValue;
        private RadComboBox unitCombo;

        public event EventHandler<EventArgs<RetentionInterval>> IntervalChanged;

        public RetentionIntervalCombo() {
            DefaultStyleKey = typeof(RetentionIntervalCombo);
            Interval = new RetentionInterval(RetentionUnits.Days, 0);
        }

        protected override void OnDependencyPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnDependencyPropertyChanged(e);

            if (e.Property == IntervalProperty) {
                OnIntervalChanged((RetentionInterval)e.OldValue, (RetentionInterval)e.NewValue);
            } else if (e.Property == MinimumIntervalUnitProperty) {
                OnMinimumIntervalUnitChanged((RetentionUnits)e.OldValue, (RetentionUnits)e.NewValue);
            }
        }

        public RetentionInterval Interval {
            get { return (RetentionInterval)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public RetentionUnits MinimumIntervalUnit {
            get { return (RetentionUnits)GetValue(MinimumIntervalUnitProperty); }
            set { SetValue(MinimumIntervalUnitProperty, value); }
        }

        /// <summary>
        /// Rebuilds the unit list first, so that re-pushing the unchanged Interval can select its
        /// unit among the new items or fall back to the first one.
        /// </summary>
        protected virtual void OnMinimumIntervalUnitChanged(RetentionUnits oldValue, RetentionUnits newValue) {
            PopulateUnits();
            OnIntervalChanged(Interval, Interval);
        }

        /// <summary>
        /// Setting the up-down value or the selected index raises those parts' change events.
        /// Pushing a value can therefore run OnUnitValueChanged and OnIntervalUnitChanged and fire
        /// IntervalChanged.
        /// </summary>
        protected void OnIntervalChanged(RetentionInterval oldValue, RetentionInterval newValue) {
            if (newValue != null) {
                if (unitValue != null) {
                    unitValue.Value = newValue.Value;
                }

                if (unitCombo != null) {
                    for (int i = 0; i < unitCombo.Items.Count; i++) {
                        EnumItem<RetentionUnits> eitem = unitCombo.Items[i] as EnumItem<RetentionUnits>;

                        if (eitem != null && eitem.Value == newValue.Unit) {
                            unitCombo.SelectedIndex = i;
                            break;
                        }
                    }

                    // Reached when the interval's unit is not listed, for example Days while
                    // MinimumIntervalUnit is Weeks. Selecting the first item then writes that
                    // item's unit back into Interval through OnIntervalUnitChanged.
                    if (unitCombo.SelectedIndex < 0 && unitCombo.Items.Count > 0) {
                        unitCombo.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers are attached before the first push, so the initial synchronisation can already
        /// raise IntervalChanged.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            unitValue = GetTemplateChild<RadNumericUpDown>("UnitValue", true);
            unitValue.NumberDecimalDigits = 0;
            unitValue.ValueChanged += OnUnitValueChanged;

            unitCombo = GetTemplateChild<RadComboBox>("UnitCombo", true);
            unitCombo.SelectionChanged += OnIntervalUnitChanged;

            PopulateUnits();
            OnIntervalChanged(Interval, Interval);

            // Range is set here and again whenever the unit changes.
            SetRangeByUnit();
        }

        protected virtual void FireOnIntervalChanged() {
            if (IntervalChanged != null) {
                IntervalChanged(this, new EventArgs<RetentionInterval>(Interval));
            }
        }

        private void OnIntervalUnitChanged(object sender, SelectionChangedEventArgs e) {
            if (Interval != null && unitCombo != null) {
                EnumItem<RetentionUnits> eitem = unitCombo.SelectedItem as EnumItem<RetentionUnits>;

                if (eitem != null) {
                    // Mutates the current interval in place, which leaves the dependency property
                    // holding the same object. OnIntervalChanged is therefore not called, and
                    // IntervalChanged is the only notification.
                    Interval.Unit = eitem.Value;
                    SetRangeByUnit();
                    FireOnIntervalChanged();
                }
            }
        }

        /// <summary>
        /// Units outside the four cases leave the up-down's previous range untouched; switching to
        /// Weeks, for example, allows 0 to 52.
        /// </summary>
        private void SetRangeByUnit() {
            if (unitCombo != null && unitValue != null) {
                EnumItem<RetentionUnits> eitem = unitCombo.SelectedItem as EnumItem<RetentionUnits>;

                if (eitem != null) {
                    switch (eitem.Value) {
                        case RetentionUnits.Days:
                            unitValue.Minimum = 0;
                            unitValue.Maximum = 90;
                            break;

                        case RetentionUnits.Weeks:
                            unitValue.Minimum = 0;
                            unitValue.Maximum = 52;
                            break;

                        case RetentionUnits.Months:
                            unitValue.Minimum = 0;
                            unitValue.Maximum = 12;
                            break;

                        case RetentionUnits.Years:
                            unitValue.Minimum = 0;
                            unitValue.Maximum = 10;
                            break;
                    }
                }
            }
        }

        private void OnUnitValueChanged(object sender, RadRangeBaseValueChangedEventArgs e) {
            if (Interval != null) {
                // An empty up-down yields 0, and the cast drops any fraction, so 3.7 becomes 3.
                Interval.Value = e.NewValue.HasValue ? (int)e.NewValue.Value : 0;
                FireOnIntervalChanged();
            }
        }

        protected virtual void PopulateUnits() {
            if (unitCombo != null) {
                unitCombo.Items.Clear();

                // Adds one item per integer enum value from MinimumIntervalUnit through Years.
                // With Weeks as the minimum and the values running Days, Weeks, Months, Years in
                // order, the list is Weeks, Months, Years; a minimum above Years adds nothing.
                for (RetentionUnits unit = MinimumIntervalUnit; (int)unit < (int)RetentionUnits.Years + 1; unit++) {
                    unitCombo.Items.Add(new EnumItem<RetentionUnits>(unit, GetUnitName(unit)));
                }
            }
        }

        /// <summary>
        /// Units other than the four named ones show FrameworkResources.Unknown.
        /// </summary>
        private string GetUnitName(RetentionUnits unit) {
            string result = FrameworkResources.Unknown;

            switch (unit) {
                case RetentionUnits.Days:
                    result = FrameworkResources.Days;
                    break;

                case RetentionUnits.Weeks:
                    result = FrameworkResources.Weeks;
                    break;

                case RetentionUnits.Months:
                    result = FrameworkResources.Months;
                    break;

                case RetentionUnits.Years:
                    result = FrameworkResources.Years;
                    break;
            }

            return result;
        }
    }
}
