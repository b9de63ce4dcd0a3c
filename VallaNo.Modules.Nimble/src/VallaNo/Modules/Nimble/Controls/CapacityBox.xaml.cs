using VallaNo.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VallaNo.Modules.Nimble.Controls
{
    /// <summary>
    /// Shows a capacity in binary (KiB…) or decimal (KB…) units. Label, FormatedValue and Unit are
    /// recomputed whenever Value or NumericBase changes.
    /// </summary>
    public class CapacityBox : Control
    {
        #region Default Field

        const string DefaultUnitColor  = @"#FF333333";

        const string DefaultTitleColor = @"#FFCCCCCC";

        /// <summary>
        /// The order of this list is the scale ladder; each step is one power of 1024.
        /// </summary>
        private List<string> SizeSuffixesBase2 = new List<string> { "KiB", "MiB", "GiB", "TiB", "PiB", "EiB", "ZiB", "YiB" };

        /// <summary>
        /// Kept index-aligned with SizeSuffixesBase2, because SizeSuffixDecimal looks up the offset
        /// in the binary list and applies it to this one.
        /// </summary>
        private List<string> SizeSuffixesBase10 = new List<string> { "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

        #endregion

        #region Default Property

        /// <summary>Identifies the <see cref="Text"/> property.</summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty));

        /// <summary>Identifies the <see cref="Label"/> property.</summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(CapacityBox), new PropertyMetadata(string.Empty));

        /// <summary>Identifies the <see cref="In"/> property.</summary>
        public static readonly DependencyProperty InProperty = DependencyProperty.Register(nameof(In), typeof(string), typeof(CapacityBox), new PropertyMetadata("TB"));

        /// <summary>Identifies the <see cref="Precision"/> property.</summary>
        public static readonly DependencyProperty PrecisionProperty = DependencyProperty.Register(nameof(Precision), typeof(int), typeof(CapacityBox), new PropertyMetadata(1));

        /// <summary>Identifies the <see cref="Value"/> dependency property</summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double), typeof(CapacityBox), new PropertyMetadata(0.0, OnValueChanged));

        /// <summary>Identifies the <see cref="NumericBase"/> dependency property</summary>
        public static readonly DependencyProperty NumericBaseProperty = DependencyProperty.Register(nameof(NumericBase), typeof(NumBase), typeof(CapacityBox), new PropertyMetadata(NumBase.Base2, OnNumericBaseChanged));

        /// <summary>Identifies the <see cref="FormatedValue"/> dependency property</summary>
        public static readonly DependencyProperty FormatedValueProperty = DependencyProperty.Register(nameof(FormatedValue), typeof(double), typeof(CapacityBox), new PropertyMetadata(0.0));
       
        /// <summary>Identifies the <see cref="Unit"/> propertyStyle.</summary>
        public static readonly DependencyProperty UnitProperty = DependencyProperty.Register(nameof(Unit), typeof(string), typeof(CapacityBox), new PropertyMetadata("TiB"));

        /// <summary>Identifies the <see cref="UnitColor"/> property.</summary>
        public static readonly DependencyProperty UnitColorProperty = DependencyProperty.Register(nameof(UnitColor), typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString(DefaultUnitColor))));

        /// <summary>Identifies the <see cref="TitleColor"/> property.</summary>
        public static readonly DependencyProperty TitleColorProperty = DependencyProperty.Register(nameof(TitleColor), typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(new SolidColorBrush((Color)ColorConverter.ConvertFromString(DefaultTitleColor))));

        /// <summary>Identifies the <see cref="SeparatorColor"/> property.</summary>
        public static readonly DependencyProperty SeparatorColorProperty = DependencyProperty.Register(nameof(SeparatorColor), typeof(SolidColorBrush), typeof(CapacityBox), new PropertyMetadata(Brushes.Transparent));

        #endregion
        public CapacityBox()
        {

        }

        /// <summary>
        /// Gets or sets number of decimal places for the switch size.
        /// </summary>
        public int Precision
        {
            get { return (int)GetValue(PrecisionProperty); }
            set { SetValue(PrecisionProperty, value); }
        }

        /// <summary>
        /// Gets or sets the switch main caption.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Gets or sets the switch sub caption.
        /// </summary>
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the unit source value is converted from.
        /// </summary>
        public string In
        {
            get { return (string)GetValue(InProperty); }
            set { SetValue(InProperty, value); }
        }


        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Any new Value overwrites Label, FormatedValue and Unit, so values bound to those are
        /// replaced.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CapacityBox control = d as CapacityBox;
            if (control != null)
            {
                control.Refresh();
            }
        }
        /// <summary>
        /// Changing the base also triggers Refresh. The In unit is not changed, so the same source
        /// value is shown in the other unit family.
        /// </summary>
        public NumBase NumericBase
        {
            get { return (NumBase)GetValue(NumericBaseProperty); }
            set { SetValue(NumericBaseProperty, value); }
        }

        private static void OnNumericBaseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CapacityBox control = d as CapacityBox;
            if (control != null)
            {
                control.Refresh();
            }
        }

        public double FormatedValue
        {
            get { return (double)GetValue(FormatedValueProperty); }
            set { SetValue(FormatedValueProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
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

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }

        public SolidColorBrush SeparatorColor
        {
            get { return (SolidColorBrush)GetValue(SeparatorColorProperty); }
            set { SetValue(SeparatorColorProperty, value); }
        }

        /// <summary>
        /// This method parses the number of bytes into it string equivalent size.
        /// </summary>
        private void Refresh()
        {
            // Only Base2 and Base10 are handled. Any other NumBase value throws from inside the
            // property-changed callback.
            if (NumericBase == NumBase.Base2)
            {
                Label = SizeSuffix(this.In, this.Value);
            }
            else if (NumericBase == NumBase.Base10)
            {
                Label = SizeSuffixDecimal(this.In, this.Value);
            }
            else
            {
                throw new Exception("Invalid Input");
            }
        }

        /// <summary>
        /// Re-write of reference snippet https://stackoverflow.com/a/281679
        /// </summary>
        private string SizeSuffix(string SizeUnit, double value)
        {
            // order starts as the full ladder and is then shifted so that index 0 is the In unit.
            // The tail slots keep their old entries.
            string[] order = SizeSuffixesBase2.ToArray();
            if (!string.IsNullOrEmpty(SizeUnit))
            {
                // In is looked up in the binary list, then in the index-aligned decimal list, so
                // default "TB" gives the TiB rank. An unknown unit clamps to 0, which makes the source KiB.
                int offset = SizeSuffixesBase2.IndexOf(SizeUnit);
                if (offset < 0) offset = SizeSuffixesBase10.IndexOf(SizeUnit);
                offset = Math.Max(offset, 0);
                Array.Copy(SizeSuffixesBase2.ToArray(), offset, order, 0, SizeSuffixesBase2.Count - offset);
            }

            // Example: In "GiB", Value 2048. The offset is 2 and order starts at GiB. One division
            // by 1024 gives 2, so i is 1 and the result is "2 TiB".
            int i = 0;
            double result = value;
            while (result / 1024 >= 1)
            {
                result = result / 1024;
                i++;
            }

            this.FormatedValue = result;
            this.Unit = order[i];

            // The display string shows at most two decimals, regardless of Precision.
            return string.Format("{0:0.##} {1}", result, order[i]);
        }


        /// <summary>
        /// Reads Value as a binary-unit amount and rescales it to decimal units of the same rank,
        /// then steps by 1000.
        /// </summary>
        private string SizeSuffixDecimal(string SizeUnit, double value)
        {
            //base 2^10
            int powerOffset = 1;
            string[] order = SizeSuffixesBase10.ToArray();

            if (!string.IsNullOrEmpty(SizeUnit))
            {
                // The offset comes from the binary list, then from the index-aligned decimal list,
                // so default "TB" gives the TB rank. An unknown unit clamps to 0, treated as KiB.
                int offset = SizeSuffixesBase2.IndexOf(SizeUnit);
                if (offset < 0) offset = SizeSuffixesBase10.IndexOf(SizeUnit);
                offset = Math.Max(offset, 0);
                Array.Copy(SizeSuffixesBase10.ToArray(), offset, order, 0, SizeSuffixesBase10.Count - offset);
                // Rank of the source unit: KiB is 1, MiB is 2, GiB is 3.
                powerOffset = offset + 1;
            }

            int i = 0;
            double binaryFactor = Math.Pow(1024, powerOffset);
            double decimalFactor = Math.Pow(1000, powerOffset);

            // Example: In "GiB", Value 1000. The factor is 1024^3/1000^3 ≈ 1.0737, giving 1073.74.
            // One step of 1000 gives "1.07 TB".
            double result = value * binaryFactor / decimalFactor;
            // A zero or negative result never enters the loop and stays at the source unit.
            while (result / 1000 >= 1)
            {
                result = result / 1000;
                i++;
            }

            this.FormatedValue = result;
            this.Unit = order[i];
            return string.Format("{0:0.##} {1}", result, order[i]);
        }
    }
}
