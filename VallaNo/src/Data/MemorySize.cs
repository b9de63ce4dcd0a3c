using System;
using System.Diagnostics;
using System.Globalization;

namespace VallaNo.Data {
    /// <summary>
    /// Represents a physical memory size, stored as a number of bytes, with conversion, parsing and display formatting in base-2 (IEC) and base-10 (SI) units.
    /// </summary>
    [Serializable]
    public struct MemorySize : IComparable<MemorySize>, IEquatable<MemorySize> {

        /// <summary>
        /// Zero bytes. It is equal in value to default(MemorySize), because every instance starts
        /// at 0 bytes and the static constructor sets this to 0 bytes.
        /// </summary>
        public static readonly MemorySize Empty;

        /// <summary>
        /// A format string that starts with this letter, in any case, adds the exact byte count
        /// after the scaled value. For example, "B" on 1,536 bytes gives "1.5 KiB (1,536 bytes)".
        /// </summary>
        public const string FORMAT_INCLUDE_BYTES = "B";
        /// <summary>
        /// An empty format means base-2 (IEC) unit names, the unit chosen from the size, and native
        /// precision. A format ending in "10" selects SI names and the 1000 multiplier instead.
        /// </summary>
        public const string FORMAT_NATIVE_UNITS = "";

        /// <summary>
        /// The exponent is the unit's position in the unit arrays. A unit at position n scales by
        /// 1024^n here or by 1000^n below.
        /// </summary>
        private const double BASE2_MULTIPLIER = 1024;
        private const double BASE10_MULTIPLIER = 1000;

        /// <summary>
        /// Both arrays are indexed by (ushort)MemoryUnits and must stay in unit order and the same
        /// length. Index 0 is "bytes" in both, which Parse relies on when it strips the suffix
        /// using either array.
        /// </summary>
        private static string[] BASE10_UNITS;
        private static string[] BASE2_UNITS;
        /// <summary>
        /// This is always a byte count of zero or more. Every constructor chains to the clamping
        /// one, and the Value setter clamps too.
        /// </summary>
        private double _Value;

        static MemorySize() {
            BASE10_UNITS = new string[] { "bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            BASE2_UNITS = new string[] { "bytes", "KiB", "MiB", "GiB", "TiB", "PiB", "EiB", "ZiB", "YiB" };

            Empty = new MemorySize(0, MemoryUnits.Bytes);
        }

        /// <summary>
        /// Converts the specified <see cref="System.UInt64"/> value to new <see cref="MemorySize"/> using the specified unit size.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        /// <param name="unit">The unit of measurement.</param>
        public MemorySize(UInt64 value, MemoryUnits unit = MemoryUnits.Bytes) : this((double)value, unit) { }

        /// <summary>
        /// Converts the specified <see cref="System.UInt32"/> value to new <see cref="MemorySize"/> using the specified unit size.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        /// <param name="unit">The unit of measurement.</param>
        public MemorySize(UInt32 value, MemoryUnits unit = MemoryUnits.Bytes) : this((double)value, unit) { }

        /// <summary>
        /// Converts the specified <see cref="System.Single"/> value to new <see cref="MemorySize"/> using the specified unit size.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        /// <param name="unit">The unit of measurement.</param>
        public MemorySize(float value, MemoryUnits unit = MemoryUnits.Bytes) : this((double)value, unit) { }

        /// <summary>
        /// Converts the specified <see cref="System.Double"/> value, in bytes, to new <see cref="MemorySize"/>.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        public MemorySize(double value) : this(value, MemoryUnits.Bytes, base10: false) { }

        /// <summary>
        /// Converts the specified <see cref="System.Double"/> value to new <see cref="MemorySize"/> using the specified unit size.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        /// <param name="unit">The unit of measurement.</param>
        public MemorySize(double value, MemoryUnits unit = MemoryUnits.Bytes) : this(value, unit, base10: false) { }

        /// <summary>
        /// Converts the specified <see cref="System.Double"/> value to new <see cref="MemorySize"/> using the specified unit size.
        /// </summary>
        /// <param name="value">The size to convert.</param>
        /// <param name="unit">The unit of measurement.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base-10 source (ex. SI) and requires conversion to base-2.</param>
        public MemorySize(double value, MemoryUnits unit = MemoryUnits.Bytes, bool base10 = false) {
            // Negative input clamps to zero, so new MemorySize(-5) is Empty. Example: 1.5 in
            // MB/MiB (position 2) stores 1.5 × 1024² = 1,572,864 bytes, or 1.5 × 1000² = 1,500,000
            // when base10 is true.
            this._Value = Math.Max(0, ToBytes(value, unit, base10));
        }

        /// <summary>
        /// Indicates whether this instance has a <see cref="Value"/> of <c>zero</c>.
        /// </summary>
        /// <value><c>true</c> if the <see cref="Value"/> is zero; otherwise, <c>false</c>.</value>
        public bool IsEmpty => 0 == this._Value;

        /// <summary>
        /// Gets or sets the internal, stored unit of this instance; an unsigned integral number of <c>0</c> or more <see cref="Bytes"/>.
        /// </summary>
        public double Value {
            get { return this._Value; }
            set {
                // This clamps the same way as the constructor, so ++, -- and AddBytes never take
                // the stored count below zero.
                this._Value = Math.Max(0, value);
            }
        }

        #region GB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Gigabytes"/>.
        /// </summary>
        public double GB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Gigabytes, true), 2); }
            // The setter reads the number as SI: 2 becomes 2 × 1000³ = 2,000,000,000 bytes.
            set { this.Value = FromGigabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Gigabytes"/>.
        /// </summary>
        public double GiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Gigabytes, false), 2); }
            // The setter reads the number as IEC: 2 becomes 2 × 1024³ = 2,147,483,648 bytes.
            set { this.Value = FromGigabytes(value, base10: false).Value; }
        }
        #endregion GB: Base10 and IEC (Base2) Prefixed

        #region TB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Terabytes"/>.
        /// </summary>
        public double TB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Terabytes, true), 2); }
            // The setter reads the number as SI: 1 becomes 1000⁴ = 1,000,000,000,000 bytes.
            set { this.Value = FromTerabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Terabytes"/>.
        /// </summary>
        public double TiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Terabytes, false), 2); }
            set { this.Value = FromTerabytes(value, base10: false).Value; }
        }
        #endregion TB: Base10 and IEC (Base2) Prefixed

        #region PB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Petabytes"/>.
        /// </summary>
        public double PB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Petabytes, true), 2); }
            set { this.Value = FromPetabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Petabytes"/>.
        /// </summary>
        public double PiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Petabytes, false), 2); }
            set { this.Value = FromPetabytes(value, base10: false).Value; }
        }
        #endregion PB: Base10 and IEC (Base2) Prefixed

        #region EB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Exabytes"/>.
        /// </summary>
        public double EB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Exabytes, true), 2); }
            set { this.Value = FromExabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Exabytes"/>.
        /// </summary>
        public double EiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Exabytes, false), 2); }
            set { this.Value = FromExabytes(value, base10: false).Value; }
        }
        #endregion EB: Base10 and IEC (Base2) Prefixed

        #region ZB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Zettabytes"/>.
        /// </summary>
        public double ZB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Zettabytes, true), 2); }
            set { this.Value = FromZettabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Zettabytes"/>.
        /// </summary>
        public double ZiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Zettabytes, false), 2); }
            set { this.Value = FromZettabytes(value, base10: false).Value; }
        }
        #endregion ZB: Base10 and IEC (Base2) Prefixed

        #region YB: Base10 and IEC (Base2) Prefixed
        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Yottabytes"/>.
        /// </summary>
        public double YB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Yottabytes, true), 2); }
            set { this.Value = FromYottabytes(value, base10: true).Value; }
        }

        /// <summary>
        /// Gets or sets the memory size representation that takes the current <see cref="Value"/>, assumes it is specified in <see cref="MemoryUnits.Bytes"/> and converts it into a value in <see cref="MemoryUnits.Yottabytes"/>.
        /// </summary>
        public double YiB {
            get { return Math.Round(BytesTo(this._Value, MemoryUnits.Yottabytes, false), 2); }
            set { this.Value = FromYottabytes(value, base10: false).Value; }
        }
        #endregion YB: Base10 and IEC (Base2) Prefixed

        #region Operators 
        /// <summary>
        /// Adds <paramref name="val2"/> to <see cref="Value"/> in <paramref name="val1"/>, returning a new <see cref="MemorySize"/> instance with the combined magnitude.
        /// </summary>
        public static MemorySize operator +(MemorySize val1, double val2) {
            // The double operand is a byte count. The result goes through the clamping
            // constructor, so 1,000 bytes + (-1,500) gives Empty, not -500.
            return new MemorySize(val1.Value + val2);
        }

        /// <summary>
        /// Subtracts <paramref name="val2"/> from <see cref="Value"/> in <paramref name="val1"/>, returning a new <see cref="MemorySize"/> instance with the combined magnitude.
        /// </summary>
        public static MemorySize operator -(MemorySize val1, double val2) {
            // A result below zero becomes Empty: 1,000 bytes - 1,500 gives 0.
            return new MemorySize(val1.Value - val2); 
        }

        /// <summary>
        /// The scalar here is a plain factor, not bytes: 1 KiB × 3 = 3,072 bytes.
        /// </summary>
        public static MemorySize operator *(MemorySize val1, double val2) {
            return new MemorySize(val1.Value * val2);
        }

        public static MemorySize operator /(MemorySize val1, double val2) {
            return new MemorySize(val1.Value / val2);
        }

        public static MemorySize operator + (MemorySize val1, MemorySize val2) {
            return new MemorySize(val1.Value + val2.Value);
        }

        public static MemorySize operator -(MemorySize val1, MemorySize val2) {
            // Subtracting a larger size gives Empty: 1 KiB - 2 KiB is 0 bytes.
            return new MemorySize(val1.Value - val2.Value);
        }

        public static MemorySize operator *(MemorySize val1, MemorySize val2) {
            return new MemorySize(val1.Value * val2.Value);
        }

        /// <summary>
        /// The result is still a MemorySize holding the quotient of the byte counts: 4,096 bytes /
        /// 1,024 bytes is a size of 4 bytes.
        /// </summary>
        public static MemorySize operator /(MemorySize val1, MemorySize val2) {
            return new MemorySize(val1.Value / val2.Value);
        }

        /// <summary>
        /// This is an exact double comparison of byte counts. Sizes reached through different
        /// conversions can differ in the last bit and then compare unequal.
        /// </summary>
        public static bool operator ==(MemorySize val1, MemorySize val2) { return val1.Value == val2.Value; }
        public static bool operator !=(MemorySize val1, MemorySize val2) { return !(val1 == val2); }

        public static bool operator >(MemorySize val1, MemorySize val2) { return val1.Value > val2.Value; }
        public static bool operator >=(MemorySize val1, MemorySize val2) { return val1.Value >= val2.Value; }

        public static bool operator <(MemorySize val1, MemorySize val2) { return val1.Value < val2.Value; }
        public static bool operator <=(MemorySize val1, MemorySize val2) { return val1.Value <= val2.Value; }

        /// <summary>
        /// The parameter is a copy of the struct. x++ still works because the compiler assigns the
        /// returned copy back to x. It moves by one byte and stops at zero.
        /// </summary>
        public static MemorySize operator ++(MemorySize size) {
            size.Value++;
            return size;
        }

        public static MemorySize operator --(MemorySize size) {
            size.Value--;
            return size;
        }
        #endregion Operator

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Kilobytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromKilobytes(double value, bool base10 = false) {
            // This defaults to base-2: FromKilobytes(1) is 1,024 bytes, and FromKilobytes(1, true)
            // is 1,000 bytes.
            return new MemorySize(value, MemoryUnits.Kilobytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Megabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromMegabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Megabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Gigabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromGigabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Gigabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Terabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromTerabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Terabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Petabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromPetabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Petabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Exabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromExabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Exabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Zettabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromZettabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Zettabytes, base10);
        }

        /// <summary>
        /// Returns the equivalent physical memory size, in bytes, of the specified value as a fixed measurement in <see cref="MemoryUnits.Yottabytes"/>.
        /// </summary>
        /// <param name="value">The memory size value of the source to convert.</param>
        /// <param name="base10">When <c>true</c> indicates that the <paramref name="value"/> was derived from a base10 source (ex. SI).</param>
        public static MemorySize FromYottabytes(double value, bool base10 = false) {
            return new MemorySize(value, MemoryUnits.Yottabytes, base10);
        }

        #region AddUnit: Helpers
        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Bytes"/>, to this instance and returns the altered instance.
        /// </summary>
        public MemorySize AddBytes(double value) {
            // Unlike the other Add* helpers, this one changes the instance it is called on as well
            // as returning it. A call made on a copy leaves the original unchanged.
            this.Value += value;
            return this;
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Kilobytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddKilobytes(double value) {
            // This returns a new value and leaves this instance unchanged. It is always base-2, so
            // AddKilobytes(1) adds 1,024 bytes.
            return this + MemorySize.FromKilobytes(value, base10: false);
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Megabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddMegabytes(double value) {
            return this + MemorySize.FromMegabytes(value, base10: false);
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Gigabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddGigabytes(double value) {
            // AddGigabytes(1) adds 1024³ = 1,073,741,824 bytes, never the SI 1,000,000,000.
            return this + MemorySize.FromGigabytes(value, base10: false);
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Terabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddTerabytes(double value) {
            return this + MemorySize.FromTerabytes(value, base10: false);
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Petabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddPetabytes(double value) {
            return this + MemorySize.FromPetabytes(value, base10: false);
        }

        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Exabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddExabytes(double value) {
            return this + MemorySize.FromExabytes(value, base10: false);
        }


        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Zettabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddZettabytes(double value) {
            return this + MemorySize.FromZettabytes(value, base10: false);
        }


        /// <summary>
        /// Adds a quantity of physical memory size, in <see cref="MemoryUnits.Yottabytes"/>, to convert into bytes to add to the <see cref="Value"/> of this instance.
        /// </summary>
        public MemorySize AddYottabytes(double value) {
            return this + MemorySize.FromYottabytes(value, base10: false);
        }
        #endregion AddUnit: Helpers


        #region Get Values
        /// <summary>
        /// Converts a bit-wise representation value in bytes to a base-2 value represented in the specified unit.
        /// </summary>
        /// <param name="unit">The unit to convert into.</param>
        /// <returns>A magnitude representation of the stored value.</returns>
        double GetValue(MemoryUnits unit) {
            // The divisor here is always base-2.
            return GetValue(unit, BASE2_MULTIPLIER);
        }

        double GetValue(MemoryUnits unit, double baseMultiple) {
            // The divisor is base^n for the unit's position n. MiB divides by 1024² = 1,048,576,
            // and Bytes divides by 1, which returns the raw count.
            double divisor = Math.Pow(baseMultiple, (ushort)unit);
            return this._Value / divisor;
        }

        /// <summary>
        /// Gets the natively scaled bit-wise representation of <see cref="Value"/>, which is always specified in <see cref="MemoryUnits.Bytes"/>, in it's natural, scaled unit value.
        /// </summary>
        /// <param name="decimals">Indicates the desired number of decimal places to include in the returned value.</param>
        /// <param name="valueUnits">A value to indicate the largest unit in which the value should be returned in (if desiring auto-scaling).</param>
        /// <param name="asBase10">True when the value should be defined in terms of SI dimensional analysis, otherwise false when deriving the SI dimensions (in IEC Format).</param>
        public double GetScaledValue(int decimals = -1, MemoryUnits? valueUnits = null, bool asBase10 = false) {
            //Determine the largest unit in which the value can be represented in. (ex. 1024 Bytes => 1 KB | stores 1024 [bytes]).
            double multiplier = asBase10 ? BASE10_MULTIPLIER : BASE2_MULTIPLIER; //1000 or 1024
            // The cap check runs only after a step up, so the default of Bytes never matches and
            // sets no cap.
            MemoryUnits maxUnit = valueUnits.HasValue ? valueUnits.Value : MemoryUnits.Bytes;

            double byteCount = this._Value;
            MemoryUnits unit = MemoryUnits.Bytes;

            // This divides while at least one whole next unit remains and stops at Yottabytes, the
            // last array entry. Example with base-2 and a cap at Gigabytes: 5,368,709,120 bytes
            // goes to 5,242,880 KiB, then 5,120 MiB, then 5 GiB, and returns 5.
            while (byteCount >= multiplier && unit != MemoryUnits.Yottabytes) {
                byteCount /= multiplier;
                unit++;
                if (unit == maxUnit)
                    break;
            }

            // Negative decimals skip rounding. Math.Round(double, int) rounds midpoints to even,
            // so 2.125 to two places gives 2.12.
            return decimals >= 0 ? Math.Round(byteCount, decimals) : byteCount;
        }

        public static double ToBytes(double value, MemoryUnits sourceUnits, bool base10) {
            // Example: ToBytes(3, Kilobytes, true) is 3 × 1000 = 3,000, and with base10 false it
            // is 3 × 1024 = 3,072.
            double multiplier = Math.Pow(base10 ? BASE10_MULTIPLIER : BASE2_MULTIPLIER, (ushort)sourceUnits);
            if (multiplier < 1)
                multiplier = 1;

            return value * multiplier;
        }

        public static double BytesTo(double bytes, MemoryUnits unit, bool base10) {
            // This is the inverse of ToBytes: 1,500,000 bytes to MB gives 1.5 with base10, and
            // about 1.43 in base-2 (1,500,000 / 1,048,576).
            double divisor = Math.Pow(base10 ? BASE10_MULTIPLIER : BASE2_MULTIPLIER, (ushort)unit);
            if (divisor < 1)
                divisor = 1;

            return bytes / divisor;
        }

        #endregion Get Values

        public override bool Equals(object obj) {
            if (obj is MemorySize) {
                var val2 = (MemorySize)obj;
                // This compares raw byte counts, dividing by 1 for Bytes.
                return val2.GetValue(MemoryUnits.Bytes) == this.GetValue(MemoryUnits.Bytes);
            }
            else if (obj is double || obj is float || obj is long || obj is ulong || obj is short || obj is ushort || obj is int || obj is uint || obj is byte || obj is sbyte) {
                //If one of these types, we can convert them from their native value and are essentially bitwise compatible.
                var val2 = double.Parse(obj.ToString());
                // A plain number is read as a byte count, so new MemorySize(1024).Equals(1024) is
                // true.
                return this.GetValue(MemoryUnits.Bytes) == val2; 
            }

            // Any other type, null included, falls to ValueType.Equals, which is false when the
            // types differ.
            return base.Equals(obj);    
        }

        public override int GetHashCode() { 
            return base.GetHashCode();
        }

        public override string ToString() {
            // This gives base-2 with an automatic unit and native precision: 1,536 bytes gives
            // "1.5 KiB".
            return ToString(FORMAT_NATIVE_UNITS);
        }

        /// <summary>
        /// Converts the memory size to a string representation for displaying in a user interface from a physical memory representation to the suitable <see cref="MemoryUnits"/> (With Prefix).
        /// </summary>
        /// <param name="format">The first of two characters (<c>Base2=""</c>, <c>Base10="10"</c>) to include in the format when generating the exponent part of the quantity in the physical memory size. When <paramref name="decimals"/> is greater-or-equal to zero (<c>0-n</c>), the character <c>2</c> will leverage IEC (base-2) formatting (<c>KiB</c>), while the character <c>10</c> will leverage SI (base-10) formatting(<c>KB</c>).</param>
        /// <returns>A string containing the size of this instance by the specified unit and SI formatting given the provided <paramref name="format"/>.</returns>
        public string ToString(string format) {
            return ToString(format,
                            decimals: -1, //Indicates to use the native precision of the value.
                            formatUnit: null); //Indicates to calculate the appropriate unit formatting to display.
        }

        /// <summary>
        /// The default here is base-10, unlike ToString(). ToString(2) on 1,536 bytes gives "1.54
        /// KB".
        /// </summary>
        public string ToString(int decimals, MemoryUnits? formatUnit = null, bool useDecimal = true) {
            return ToString(format: useDecimal ? "10" : string.Empty
                           , decimals: decimals, formatUnit: formatUnit);
        }

        /// <summary>
        /// Converts the memory size to a string representation for displaying in a user interface from a physical memory representation to the suitable <see cref="MemoryUnits"/> (With Prefix).
        /// </summary>
        /// <param name="format">The first of two characters (<c>Base2=""</c>, <c>Base10="10"</c>) to include in the format when generating the exponent part of the quantity in the physical memory size. When <paramref name="decimals"/> is greater-or-equal to zero (<c>0-n</c>), the character <c>2</c> will leverage IEC (base-2) formatting (<c>KiB</c>), while the character <c>10</c> will leverage SI (base-10) formatting(<c>KB</c>).</param>
        /// <param name="decimals">Indicates if the value should be formatted with the specified number of decimal positions. When less-than zero uses the default conversion precision.</param>
        /// <param name="formatUnit">If provided, indicates the unit in which the value is displayed; otherwise the most suitable unit is calculated.</param>
        /// <returns>A string containing the size of this instance by the specified unit and SI formatting given the provided <paramref name="format"/>.</returns>
        public string ToString(string format, int decimals, MemoryUnits? formatUnit = null) {
            //Ensure non-null format string, if provided
            if (format == null)
                format = string.Empty;

            //If the <paramref name="format"/> ends with '10', SI formatting is being used.
            bool base10 = format.EndsWith("10");

            //Resolve the unit from the IEC size and formatting algorithm.
            MemoryUnits unit = formatUnit.HasValue ? formatUnit.Value : MemorySize.CalculateDisplayUnit(this._Value, base10);

            //The number of decimals to include in the formatted output.
            //This value is configurable whereby the decimals can be explicitly capped at a number of fractional places,
            //or the natural precision of the conversion (an input value may have 2 digits of precision, allow a response
            //value of 2 digits of precision in the resulting unit), so while having 0.99 GB, you'd simply output 0.99GB and not the
            //expected .9900000000000.
            string formatDecimals = decimals >= 0 ? ":#." + new string('#', decimals) : string.Empty;

            //Special Case (Bytes)
            if (unit == MemoryUnits.Bytes)
                formatDecimals = ":#";

            //Zero Value Exception
            //Special-cased because in case of zero value, the conversion may overly complicated
            //based on the origin of the value when a presentational, human readable adapation is
            //required when no bytes (Bits) are present in the memory representation.
            if (this._Value == 0) {
                //Special-Case (Zero Bits, returns "0")
                if (unit == MemoryUnits.Bytes)
                    return "0";

                // The "#" patterns print nothing for zero, so "0" is used to get "0 KiB". This is
                // reached only when formatUnit names a larger unit, because a zero size otherwise
                // resolves to Bytes and returns "0" above.
                formatDecimals = ":0";
            }

            //Include actual value in bytes with in string when the format starts with 'B' (ex. "B10", or "B").
            string natRep = (format.StartsWith(FORMAT_INCLUDE_BYTES, true, CultureInfo.CurrentCulture) && unit != MemoryUnits.Bytes) ? $" ({Math.Round(this.GetValue(MemoryUnits.Bytes), 0):0,000} bytes)" : string.Empty;

            //Convert bitwise value into natural byte count for the byte-count in the physical memory representation.
            double value = this.GetValue(unit);

            //However, if the <paramref name="base10"/> was provided, leverage the value normalized as base-10.
            if (base10)
                value = MemorySize.BytesTo(this.GetValue(MemoryUnits.Bytes), unit, base10);

            //Determine the unit name to display
            string name = MemorySize.FormatUnitName(unit, base10 ? MemorySize.BASE10_UNITS[(ushort)unit] : MemorySize.BASE2_UNITS[(ushort)unit], value);

            //Format the sized-output, which uses incoming formatting.
            return string.Format("{0" + formatDecimals + "} {1}"  //Size
                               + "{2}"  //Additional Native Representation (if available).
                               , value, name, natRep);
        }


        /// <summary>
        /// Given the specified byte count, return the most appropriate size unit based on the provided byte-count.
        /// </summary>
        /// <param name="byteCount">The byte count to calculate the unit for.</param>
        /// <param name="asBase10">When <c>true</c> forces formatting in downlevel base10, used for typical disk-storage; when <c>false</c>, foregoes base10 formatting (which also implies base2) in place of clear base-2 formatting in which the format is preprocessed for more direct interpretation.</param>
        public static MemoryUnits CalculateDisplayUnit(double byteCount, bool asBase10) {
            double increment = asBase10 ? BASE10_MULTIPLIER : BASE2_MULTIPLIER;

            MemoryUnits unit = MemoryUnits.Bytes;
            // This picks the largest unit with a value of at least 1. For 1,536 bytes that is KiB
            // (1.5) in base-2 and KB (1.536) in base-10. 1,023 bytes stays in bytes in base-2 but
            // becomes 1.023 KB in base-10.
            while (byteCount >= increment && unit != MemoryUnits.Yottabytes) {
                byteCount /= increment;
                unit++;
            }

            return unit;
        }

        /// <summary>
        /// Parses the string and returns an equivalent <see cref="MemorySize"/>.
        /// </summary>
        ///  <param name="value">An object that contains a number to parse.</param>
        public static MemorySize Parse(string value) {
            // This uses the current culture.
            return MemorySize.Parse(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Parses the string and returns an equivalent <see cref="MemorySize"/>.
        /// </summary>
        ///  <param name="value">An object that contains a number to parse.</param>
        ///  <param name="culture">An object that supplies culture-specific formatting information.</param>
        public static MemorySize Parse(string value, CultureInfo culture) {
            bool parsed;
            return Parse(value, culture, out parsed);
        }

        /// <summary>
        /// Parses the string and returns an  equivalent <see cref="MemorySize"/>.
        /// </summary>
        /// <param name="value">A string that contains an integer number in base 10.</param>
        /// <param name="culture">An object that supplies culture-specific formatting information.</param>
        /// <param name="parsed">Indicates whether or not the parsing operation was successful.</param>
        public static MemorySize Parse(string value, CultureInfo culture, out bool parsed) {
            // Null input returns Empty and leaves parsed false.
            parsed = false;
            if (value == null)
                return Empty;

            value = value.Trim();

            // Everything from the first "(" is dropped, so ToString("B") output reads back: "1.5
            // KiB (1,536 bytes)" parses as "1.5 KiB".
            int openParenthesesIndex = value.IndexOf("(");
            if (openParenthesesIndex >= 0) {
                value = value.Substring(0, openParenthesesIndex).Trim();
            }

            bool isScaled = false;
            MemoryUnits unit = MemoryUnits.Bytes;
            double multiplier = BASE2_MULTIPLIER;

            // "bytes" is checked before the unit loops, which start at index 1. A bare number with
            // no suffix is also read as bytes.
            if (value.EndsWith(BASE10_UNITS[(ushort)MemoryUnits.Bytes], StringComparison.InvariantCultureIgnoreCase)) {
                value = value.Substring(0, value.Length - BASE2_UNITS[(ushort)MemoryUnits.Bytes].Length).Trim();
                isScaled = true;
            }

            if (!isScaled) {
                //Find largest unit in a base10 format (like a disk-size [original physical device], descriptive [String.Format (...)] or representative [Display String]).
                for (ushort i = 1; i < BASE10_UNITS.Length; i++) {
                    // SI suffixes are tried first and select 1000: "1.5 MB" gives 1,500,000 bytes.
                    // No string can match both sets, because every IEC name ends in "iB".
                    if (value.EndsWith(BASE10_UNITS[i], StringComparison.InvariantCultureIgnoreCase)) {
                        unit = (MemoryUnits)i;
                        value = value.Substring(0, value.Length - BASE10_UNITS[i].Length).Trim();
                        isScaled = true;
                        multiplier = BASE10_MULTIPLIER;
                        break;
                    }
                }
            }

            if (!isScaled) {
                //Find largest unit in a base2 format (like a unit-representation I {item}, B {byte} pairing: KiB, MiB, GiB, TiB, or a unit-representation I {item}, b {bit} pairing: Kib, Mib, Gib, Tib; see IEC)
                for (ushort i = 1; i < BASE2_UNITS.Length; i++) {
                    // IEC suffixes select 1024: "1.5 MiB" gives 1,572,864 bytes.
                    if (value.EndsWith(BASE2_UNITS[i], StringComparison.InvariantCultureIgnoreCase)) {
                        unit = (MemoryUnits)i;
                        value = value.Substring(0, value.Length - BASE2_UNITS[i].Length).Trim();
                        multiplier = BASE2_MULTIPLIER;
                        isScaled = true;
                        break;
                    }
                }
            }

            // parsed is decided from the suffix and the remaining text before the number itself is
            // converted below.
            parsed = isScaled || NumberUtility.IsIntegral(value);

            double sizeInBytes = 0;
            // Text that is not a number yields Empty. A negative number clamps to zero in the
            // constructor.
            if (double.TryParse(value.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, culture, out sizeInBytes)) {
                // The multiplier is raised to the unit's position: "2 KiB" gives 2 × 1024 = 2,048
                // bytes.
                return new MemorySize(sizeInBytes * Math.Pow(multiplier, (ushort)unit));
            }

            return Empty;
        }


        /// <summary>
        /// Parses the string and returns an equivalent <see cref="MemorySize"/>, provided the entire string, after whitespace trimming, can be converted into a valid <see cref="MemorySize"/>.
        /// </summary>
        /// <param name="value">A string that contains an integer number in base 10.</param>
        /// <param name="culture">An object that supplies culture-specific formatting information.</param>
        /// <param name="result">A <see cref="MemorySize"/> memory size representation.</param>
        public static bool TryParse(string value, CultureInfo culture, out MemorySize result) {
            // This returns the parsed flag from Parse, not whether the size is non-zero. Any
            // exception is written to trace output and reported as false with Empty.
            try {
                bool parsed;
                result = Parse(value, culture, out parsed);
                return parsed;
            }
            catch (Exception ex) {
                result = MemorySize.Empty;
                Trace.WriteLine(ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Gets the externalized and plural-aware value of the unit.
        /// </summary>
        /// <param name="unit">The unit of measure to know the displayable representation of (which follows the value).</param>
        /// <param name="asBase10">When <c>true</c> indicates that the human-readable representation of the multiplier of each quantity should be in base-10 (ex. <c>1 KB</c>, an alias of <c>KiloByte</c>); when <c>false</c> indicates that the human-readable represenation of the multiplier of each quantity should be in base-2 (ex. <c>B</c>, <c>KiB</c>, <c>MiB</c>, <c>GiB</c>, etc.)</param>
        /// <param name="value">The value in the unit that is going to be displayed.</param>
        public static string GetDisplayUnit(MemoryUnits unit, bool asBase10, double value) {
            // asBase10 selects names like "KB". Otherwise names like "KiB" are used.
            string unitName = asBase10 ? BASE10_UNITS[(ushort)unit] : BASE2_UNITS[(ushort)unit];
            return MemorySize.FormatUnitName(unit, unitName, value);
        }

        private static string FormatUnitName(MemoryUnits unit, string fullName, double value) {
            // Only Bytes with a value of exactly 1 drops the trailing "s": 1 gives "byte", and 2
            // gives "bytes".
            return unit == MemoryUnits.Bytes && value == 1 ? fullName.Substring(0, fullName.Length - 1) : fullName;
        }

        /// <summary>
        /// Corrects the casing and spacing of the unit at the end of the specified string to the standard base-10 or base-2 unit notation.
        /// </summary>
        public static string CorrectUnitCasing(string value) {
            // value must not be null. Only the unit suffix is rewritten, with one space before it:
            // "1.5mib" becomes "1.5 MiB", and "2 kb" becomes "2 KB". A trailing "bytes" is left as
            // it is, because both loops start at index 1.
            bool isScaled = false;

            for (ushort i = 1; i < BASE10_UNITS.Length; i++) {
                if (value.EndsWith(BASE10_UNITS[i], StringComparison.InvariantCultureIgnoreCase)) {
                    value = value.Substring(0, value.Length - BASE10_UNITS[i].Length).Trim() + " " + BASE10_UNITS[i];
                    isScaled = true;
                    break;
                }
            }

            if (!isScaled) {
                //Find largest unit in a base2 format (like a unit-representation I {item}, B {byte} pairing: KiB, MiB, GiB, TiB, or a unit-representation I {item}, b {bit} pairing: Kib, Mib, Gib, Tib; see IEC)
                for (ushort i = 1; i < BASE2_UNITS.Length; i++) {
                    if (value.EndsWith(BASE2_UNITS[i], StringComparison.InvariantCultureIgnoreCase)) {
                        value = value.Substring(0, value.Length - BASE2_UNITS[i].Length).Trim() + " " + BASE2_UNITS[i];
                        break;
                    }
                }
            }

            return value;
        }

        public int CompareTo(MemorySize other) {
            // This orders by byte count, matching the comparison operators.
            return this.Value.CompareTo(other.Value);
        }

        public bool Equals(MemorySize other) {
            return this.Value == other.Value;
        }
    }
}
