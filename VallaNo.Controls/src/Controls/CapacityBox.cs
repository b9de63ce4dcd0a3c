using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VallaNo.IO;

namespace VallaNo.Windows.Controls
{
    /// <summary>
    /// Follow steps 1a or 1b and then 2 to use this custom control in a XAML file.
    ///
    /// Step 1a) Using this custom control in a XAML file that exists in the current project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:VallaNo.Windows.Controls"
    ///
    ///
    /// Step 1b) Using this custom control in a XAML file that exists in a different project.
    /// Add this XmlNamespace attribute to the root element of the markup file where it is 
    /// to be used:
    ///
    ///     xmlns:MyNamespace="clr-namespace:VallaNo.Windows.Controls;assembly=VallaNo.Controls"
    ///
    /// You will also need to add a project reference from the project where the XAML file lives
    /// to this project and Rebuild to avoid compilation errors:
    ///
    ///     Right click on the target project in the Solution Explorer and
    ///     "Add Reference"->"Projects"->[Browse to and select this project]
    ///
    ///
    /// Step 2)
    /// Go ahead and use your control in the XAML file.
    ///
    ///     <MyNamespace:CapacityBox In="value" Value="0" FormatString="0.0" Divider="0" Title="Capacity" />
    /// </summary>
    public class CapacityBox : Control
    {
        /// <summary>
        /// Switches the visual state on every change, so a template must define both the "Active"
        /// and "Inactive" states for the alert to show.
        /// </summary>
        public static readonly DependencyProperty IsAlertedProperty = DependencyProperty.Register("IsAlerted", typeof(bool), typeof(CapacityBox), new PropertyMetadata(false, OnIsAlertedChanged));
        public static readonly DependencyProperty AlertBrushProperty = DependencyProperty.Register("AlertBrush", typeof(Brush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush(Colors.Red)));
        public static readonly DependencyProperty ValueLabelProperty = DependencyProperty.Register("ValueLabel", typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty UnitLabelProperty = DependencyProperty.Register("UnitLabel", typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(CapacityBox), new PropertyMetadata("0.##"));
        /// <summary>
        /// Changing the unit name, the raw value, the base or the divider rebuilds both labels
        /// through Refresh.
        /// </summary>
        public static readonly DependencyProperty InProperty = DependencyProperty.Register("In", typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty, OnRefreshNeeded));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(CapacityBox), new PropertyMetadata((double)0, OnRefreshNeeded));
        public static readonly DependencyProperty NumericBaseProperty = DependencyProperty.Register("NumericBase", typeof(NumBase), typeof(CapacityBox), new PropertyMetadata(NumBase.Binary, OnRefreshNeeded));
        public static readonly DependencyProperty DividerProperty = DependencyProperty.Register("Divider", typeof(int), typeof(CapacityBox), new PropertyMetadata(1, OnRefreshNeeded));
        /// <summary>
        /// Value text shares the title's default color, not the darker unit color.
        /// </summary>
        public static readonly DependencyProperty ValueColorProperty = DependencyProperty.Register("ValueColor", typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString(DefaultTitleColor))));
        public static readonly DependencyProperty TitleColorProperty = DependencyProperty.Register("TitleColor", typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString(DefaultTitleColor))));
        public static readonly DependencyProperty UnitColorProperty = DependencyProperty.Register("UnitColor", typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString(DefaultUnitColor))));

        /// <summary>
        /// Must stay declared as constants: the static brush initializers above read these strings
        /// while the type is being initialized.
        /// </summary>
        private const string DefaultUnitColor = "#FF333333";
        private const string DefaultTitleColor = "#FFCCCCCC";

        public CapacityBox()
        {
        }

        private static void OnIsAlertedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CapacityBox;
            if (control != null)
            {
                control.GoToState(true, (bool)e.NewValue ? "Active" : "Inactive");
            }
        }

        private static void OnRefreshNeeded(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CapacityBox;
            if (control != null)
            {
                control.Refresh();
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether or not this capacity box is in an alerted state.
        /// </summary>
        public bool IsAlerted
        {
            get { return (bool)GetValue(IsAlertedProperty); }
            set { SetValue(IsAlertedProperty, value); }
        }

        /// <summary>
        /// Gets or sets the brush to use for color alterations when this box is alerted.
        /// </summary>
        public Brush AlertBrush
        {
            get { return (Brush)GetValue(AlertBrushProperty); }
            set { SetValue(AlertBrushProperty, value); }
        }

        /// <summary>
        /// Gets or sets the title displayed to the user.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string ValueLabel
        {
            get { return (string)GetValue(ValueLabelProperty); }
            set { SetValue(ValueLabelProperty, value); }
        }

        public string UnitLabel
        {
            get { return (string)GetValue(UnitLabelProperty); }
            set { SetValue(UnitLabelProperty, value); }
        }

        public string In
        {
            get { return (string)GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Divider
        {
            get { return (int)GetValue(DividerProperty); }
            set { SetValue(DividerProperty, value); }
        }

        public NumBase NumericBase
        {
            get { return (NumBase)GetValue(NumericBaseProperty); }
            set { SetValue(NumericBaseProperty, value); }
        }

        public SolidColorBrush ValueColor
        {
            get { return (SolidColorBrush)GetValue(ValueColorProperty); }
            set { SetValue(ValueColorProperty, value); }
        }

        public SolidColorBrush UnitColor
        {
            get { return (SolidColorBrush)GetValue(UnitColorProperty); }
            set { SetValue(UnitColorProperty, value); }
        }

        public SolidColorBrush TitleColor
        {
            get { return (SolidColorBrush)GetValue(TitleColorProperty); }
            set { SetValue(TitleColorProperty, value); }
        }

        /// <summary>
        /// The order runs from smallest to largest and doubles as the magnitude index, so entries
        /// must not be reordered or skipped.
        /// </summary>
        private List<string> SizeSuffixesBase2 = new List<string>() { "KiB", "MiB", "GiB", "TiB", "PiB", "EiB", "ZiB", "YiB" };
        private List<string> SizeSuffixesBase10 = new List<string>() { "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Only a recognized unit name gets scaled; any other In, including empty, is shown as its
        /// own unit label beside the value split by Divider.
        /// </summary>
        private void Refresh()
        {
            if (!string.IsNullOrEmpty(In))
            {
                // A match in either list is accepted, whatever NumericBase is, so "GB" can feed
                // the binary path and "GiB" the decimal one.
                if (SizeSuffixesBase2.Contains(In) || SizeSuffixesBase10.Contains(In))
                {
                    if (NumericBase == NumBase.Binary)
                        SizeSuffix(In, Value);
                    else if (NumericBase == NumBase.Decimal)
                        SizeSuffixDecimal(In, Value);
                    // Returns here even when NumericBase matches neither branch, in which case the
                    // labels keep their previous text.
                    return;
                }
            }

            // Divider values of 1, 0 or negative leave the value unscaled, so 0 never causes a
            // division.
            double val = Divider > 1 ? Value / Divider : Value;

            UnitLabel = In;
            ValueLabel = val.ToString(FormatString);
        }

        /// <summary>
        /// Scales a value already counted in SizeUnit into the largest binary unit that keeps it at
        /// 1 or more, setting both labels. Example: 2048 with "MiB" gives "2" and "GiB".
        /// </summary>
        string SizeSuffix(string SizeUnit, double value)
        {
            if (double.IsInfinity(value))
            {
                // Infinity would loop forever below, so it returns a dash and leaves the labels as
                // they were.
                return "-";
            }

            if (value < 0)
            {
                // A negative value is scaled by its size; the labels show the positive figure and
                // only the returned string has the minus sign.
                return "-" + SizeSuffix(SizeUnit, -value);
            }

            string[] suffixSubset = SizeSuffixesBase2.ToArray();
            if (!string.IsNullOrEmpty(SizeUnit))
            {
                // Unknown units fall back to index 0, so the value is treated as KiB.
                int i = Math.Max(SizeSuffixesBase2.IndexOf(SizeUnit), 0);
                int d = SizeSuffixesBase10.IndexOf(SizeUnit);
                if (d >= 0)
                {
                    // A decimal unit is converted into the binary unit at the same position.
                    i = d;
                    value = value * Math.Pow(1000, d + 1) / Math.Pow(1024, d + 1);
                }
                // Shifts the suffix list so index 0 is the input unit. Slots past the shifted tail
                // still hold the original names.
                Array.Copy(SizeSuffixesBase2.ToArray(), i, suffixSubset, 0, SizeSuffixesBase2.Count - i);
            }

            int mag = 0;
            double adjustedSize = value;

            // Only values of 1024 or more move up a unit; a value below 1 stays in the input unit.
            while (adjustedSize / 1024.0 >= 1.0)
            {
                adjustedSize /= 1024.0;
                mag++;
            }

            ValueLabel = adjustedSize.ToString(FormatString);
            // Throws when the value needs more steps than suffixes remain, for example a value
            // near 1e30 in KiB.
            UnitLabel = suffixSubset[mag];
            return ValueLabel + " " + UnitLabel;
        }

        /// <summary>
        /// Takes a value counted in a binary unit and shows it in decimal units. Example: 1 GiB
        /// gives 1024³/1000³ = 1.073741824, shown as "1.07" and "GB" with the default format.
        /// </summary>
        private string SizeSuffixDecimal(string SizeUnit, double value)
        {
            if (value < 0)
            {
                return "-" + SizeSuffixDecimal(SizeUnit, -value);
            }

            string[] suffixSubset = SizeSuffixesBase10.ToArray();
            int i = 1;
            if (!string.IsNullOrEmpty(SizeUnit))
            {
                // The position is looked up in the decimal list first, then in the binary list;
                // an unknown name falls back to index 0.
                i = SizeSuffixesBase10.Contains(SizeUnit) ? SizeSuffixesBase10.IndexOf(SizeUnit) : Math.Max(SizeSuffixesBase2.IndexOf(SizeUnit), 0);
                Array.Copy(SizeSuffixesBase10.ToArray(), i, suffixSubset, 0, SizeSuffixesBase10.Count - i);
                // Index 0 is KiB, which is 1024 to the power 1, so the exponent is the position
                // plus one.
                ++i;
            }

            int mag = 0;
            double dBinaryMultiplicator = Math.Pow(SizeSuffixesBase10.Contains(SizeUnit) ? 1000 : 1024, i);
            double dDecimalMultiplicator = Math.Pow(1000, i);

            // Converts the count of binary units into the same count of decimal units before
            // scaling by 1000 per step.
            double adjustedSize = value * dBinaryMultiplicator / dDecimalMultiplicator;

            while (adjustedSize / 1000.0 >= 1.0)
            {
                adjustedSize /= 1000.0;
                mag++;
            }

            ValueLabel = adjustedSize.ToString(FormatString);
            UnitLabel = suffixSubset[mag];
            return ValueLabel + " " + UnitLabel;
        }
    }
}
