// Stand-in for the Telerik input and list controls, written for this project: each is the plain WPF
// control it resembles, with the members this program uses.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.GridView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.TransitionControl")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.Primitives")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.ChartView")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls.TimeSpanPicker")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Persistence.Services")]
[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Persistence.Storage")]

namespace Telerik.Windows.Controls
{
    /// <summary>A combo box whose drop-down opens at DropDownPlacement.</summary>
    public class RadComboBox : ComboBox
    {
        public PlacementMode? DropDownPlacement { get; set; }
        public TimeSpan InputHintDelay { get; set; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (DropDownPlacement.HasValue && GetTemplateChild("PART_Popup") is Popup popup) popup.Placement = DropDownPlacement.Value;
        }
    }

    public class RadListBox : Primitives.ItemsControlSelector
    {
        public RadListBox() => SelectionHelper = new SelectionHelper(this);
        public SelectionHelper SelectionHelper { get; }
    }

    public class SelectionHelper
    {
        private readonly ListBox owner;
        public SelectionHelper(ListBox owner) => this.owner = owner;
        public void ClearSelection() => owner.UnselectAll();
    }

    /// <summary>Shows BusyContent over its disabled content once IsBusy has lasted DisplayAfter.</summary>
    public class RadBusyIndicator : ContentControl
    {
        static RadBusyIndicator() => DefaultStyleKeyProperty.OverrideMetadata(typeof(RadBusyIndicator), new FrameworkPropertyMetadata(typeof(RadBusyIndicator)));
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(false, (d, e) => ((RadBusyIndicator)d).OnIsBusyChanged()));
        public static readonly DependencyProperty IsBusyIndicationVisibleProperty = DependencyProperty.Register(nameof(IsBusyIndicationVisible), typeof(bool), typeof(RadBusyIndicator));
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(nameof(BusyContent), typeof(object), typeof(RadBusyIndicator), new PropertyMetadata("Loading..."));
        private DispatcherTimer timer;

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public bool IsBusyIndicationVisible { get => (bool)GetValue(IsBusyIndicationVisibleProperty); private set => SetValue(IsBusyIndicationVisibleProperty, value); }
        public object BusyContent { get => GetValue(BusyContentProperty); set => SetValue(BusyContentProperty, value); }
        public TimeSpan DisplayAfter { get; set; } = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// IsIndeterminate is only stored in this stub and changes nothing shown, while in
        /// Telerik's indicator it switches between an endless animation and a bar showing a
        /// progress value.
        /// </summary>
        public bool IsIndeterminate { get; set; } = true;
        public bool IsDisplayingProgress { get; set; }

        private void OnIsBusyChanged()
        {
            timer?.Stop();
            if (!IsBusy) { IsBusyIndicationVisible = false; return; }
            timer = new DispatcherTimer { Interval = DisplayAfter };
            timer.Tick += (s, e) => { timer.Stop(); IsBusyIndicationVisible = IsBusy; };
            timer.Start();
        }
    }

    public class RadRangeBaseValueChangedEventArgs : EventArgs
    {
        public RadRangeBaseValueChangedEventArgs(double? oldValue, double? newValue) { OldValue = oldValue; NewValue = newValue; }
        public double? OldValue { get; }
        public double? NewValue { get; }
    }

    /// <summary>A number box: Value is kept within Minimum..Maximum, shown with NumberDecimalDigits, typed in
    /// (taken on Enter or leaving), or stepped by SmallChange with the Up/Down keys.</summary>
    public class RadNumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((RadNumericUpDown)d).OnValueChanged((double?)e.OldValue, (double?)e.NewValue), (d, v) => ((RadNumericUpDown)d).Coerce((double?)v)));
        private double minimum = double.MinValue, maximum = double.MaxValue;
        private int digits = 2;

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => minimum; set { minimum = value; CoerceValue(ValueProperty); } }
        public double Maximum { get => maximum; set { maximum = value; CoerceValue(ValueProperty); } }
        public double SmallChange { get; set; } = 1;
        public int NumberDecimalDigits { get => digits; set { digits = value; ShowValue(); } }

        private object Coerce(double? v) => v.HasValue ? Math.Max(minimum, Math.Min(maximum, v.Value)) : v;
        private void ShowValue() => Text = Value?.ToString("F" + digits, CultureInfo.CurrentCulture) ?? "";

        private void OnValueChanged(double? oldValue, double? newValue)
        {
            ShowValue();
            ValueChanged?.Invoke(this, new RadRangeBaseValueChangedEventArgs(oldValue, newValue));
        }

        private void Commit()
        {
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double v)) Value = v;
            ShowValue();
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) { Commit(); base.OnLostKeyboardFocus(e); }

        /// <summary>
        /// Stepping comes only from the Up and Down keys here, as this stub is a plain TextBox;
        /// Telerik's control also shows increase and decrease buttons.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter) Commit();
            else if (e.Key == Key.Up || e.Key == Key.Down) { Value = (Value ?? 0) + (e.Key == Key.Up ? SmallChange : -SmallChange); e.Handled = true; }
            base.OnPreviewKeyDown(e);
        }
    }

    /// <summary>A drop-down of the hours of the day; a SelectedTime not in the list is added to it.</summary>
    public class RadTimePicker : ComboBox
    {
        /// <summary>
        /// This stub offers just the 24 whole hours as ComboBox items, and a ComboBox is not
        /// editable by default, so no time can be typed, unlike Telerik's picker.
        /// </summary>
        public RadTimePicker()
        {
            for (int h = 0; h < 24; h++) Items.Add(TimeSpan.FromHours(h));
            ItemStringFormat = @"hh\:mm";
        }

        public TimeSpan? SelectedTime
        {
            get => SelectedItem as TimeSpan?;
            set { if (value.HasValue && !Items.Contains(value.Value)) Items.Add(value.Value); SelectedItem = value; }
        }
    }

    /// <summary>A time span box: Value is shown as text and taken back from typed text on Enter or leaving.</summary>
    public class RadTimeSpanPicker : TextBox
    {
        /// <summary>
        /// This stub is a free text box read with TimeSpan.TryParse, not Telerik's drop-down of
        /// separate time parts; text that fails to parse is dropped and the last Value shown again.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(TimeSpan?), typeof(RadTimeSpanPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadTimeSpanPicker)d).OnValueChanged((TimeSpan?)e.OldValue, (TimeSpan?)e.NewValue)));

        public event EventHandler<TimeSpanPicker.ValueChangedEventArgs> ValueChanged;

        public TimeSpan? Value { get => (TimeSpan?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        private void OnValueChanged(TimeSpan? oldValue, TimeSpan? newValue)
        {
            Text = newValue?.ToString() ?? "";
            ValueChanged?.Invoke(this, new TimeSpanPicker.ValueChangedEventArgs(oldValue, newValue));
        }

        private void Commit()
        {
            if (string.IsNullOrWhiteSpace(Text)) Value = null;
            else if (TimeSpan.TryParse(Text, CultureInfo.CurrentCulture, out TimeSpan v)) Value = v;
            Text = Value?.ToString() ?? "";
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) { Commit(); base.OnLostKeyboardFocus(e); }
        protected override void OnPreviewKeyDown(KeyEventArgs e) { if (e.Key == Key.Enter) Commit(); base.OnPreviewKeyDown(e); }
    }
}

namespace Telerik.Windows.Controls.TimeSpanPicker
{
    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(TimeSpan? oldValue, TimeSpan? newValue) { OldValue = oldValue; NewValue = newValue; }
        public TimeSpan? OldValue { get; }
        public TimeSpan? NewValue { get; }
    }
}

namespace Telerik.Windows.Controls.TransitionControl
{
    /// <summary>Makes the transition shown when a content host swaps OldVisualElement for CurrentVisualElement.</summary>
    public abstract class TransitionProvider
    {
        public abstract Transition CreateTransition(TransitionContext context);
    }

    public abstract class Transition { }

    public class TransitionContext
    {
        public TransitionContext(UIElement oldVisualElement, UIElement currentVisualElement) { OldVisualElement = oldVisualElement; CurrentVisualElement = currentVisualElement; }
        public UIElement OldVisualElement { get; }
        public UIElement CurrentVisualElement { get; }
    }
}
