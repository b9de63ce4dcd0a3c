using System;

using VallaNo.Reflection;

namespace VallaNo.Data
{
    /// <summary>
    /// Property item
    /// </summary>
    public class PropertyItem : Bindable
    {
        private string _Name;
        private object _Value;

        #region Constructors        

        /// <summary>
        /// Constructs an instance of the <see cref="PropertyItem"/> class
        /// </summary>
        public PropertyItem() { }

        /// <summary>
        /// Constructs an instance of the <see cref="PropertyItem"/> class with the given <paramref name="name"/> and <paramref name="value"/>
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="value">Value</param>
        public PropertyItem(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        #endregion

        #region Public Properties                

        /// <summary>
        /// Gets or sets the name
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref this._Name, value); }
        }

        /// <summary>
        /// Gets or sets the value
        /// </summary>
        public object Value
        {
            get { return _Value; }
            // Any object is accepted. The typed getters below read it back through its string
            // form, not the stored object itself.
            set { SetProperty(ref this._Value, value); }
        }

        #endregion

        #region Public Helpers

        /// <summary>
        /// Gets a <see cref="byte"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public byte GetByte()
        {
            // A fallback of 0 cannot be told apart from a stored 0. To detect a failed conversion,
            // pass a value that cannot occur to the overload that takes a default.
            return ReflectionUtility.CoerceByte(InternalValue, (byte)0);
        }

        /// <summary>
        /// Gets a <see cref="byte"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public byte GetByte(byte defaultValue)
        {
            return ReflectionUtility.CoerceByte(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="sbyte"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public sbyte GetSByte()
        {
            return ReflectionUtility.CoerceSByte(InternalValue, (sbyte)0);
        }

        /// <summary>
        /// Gets a <see cref="sbyte"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public sbyte GetSByte(sbyte defaultValue)
        {
            return ReflectionUtility.CoerceSByte(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="short"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public short GetInt16()
        {
            return ReflectionUtility.CoerceInt16(InternalValue, (short)0);
        }

        /// <summary>
        /// Gets a <see cref="short"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public short GetInt16(short defaultValue)
        {
            return ReflectionUtility.CoerceInt16(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="ushort"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public ushort GetUInt16()
        {
            return ReflectionUtility.CoerceUInt16(InternalValue, (ushort)0);
        }

        /// <summary>
        /// Gets a <see cref="ushort"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public ushort GetUInt16(ushort defaultValue)
        {
            return ReflectionUtility.CoerceUInt16(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="int"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public int GetInt32()
        {
            // As with GetByte, 0 doubles as both the fallback and a valid result.
            return ReflectionUtility.CoerceInt32(InternalValue, 0);
        }

        /// <summary>
        /// Gets a <see cref="int"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public int GetInt32(int defaultValue)
        {
            return ReflectionUtility.CoerceInt32(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="uint"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public uint GetUInt32()
        {
            // The int literal 0 converts implicitly to uint here, and the same holds for the ulong
            // overload below.
            return ReflectionUtility.CoerceUInt32(InternalValue, 0);
        }

        /// <summary>
        /// Gets a <see cref="uint"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public uint GetUInt32(uint defaultValue)
        {
            return ReflectionUtility.CoerceUInt32(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="long"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public long GetInt64()
        {
            return ReflectionUtility.CoerceInt64(InternalValue, 0L);
        }

        /// <summary>
        /// Gets a <see cref="long"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public long GetInt64(long defaultValue)
        {
            return ReflectionUtility.CoerceInt64(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="ulong"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public ulong GetUInt64()
        {
            return ReflectionUtility.CoerceUInt64(InternalValue, 0);
        }

        /// <summary>
        /// Gets a <see cref="ulong"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public ulong GetUInt64(ulong defaultValue)
        {
            return ReflectionUtility.CoerceUInt64(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="Guid"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public Guid GetGuid()
        {
            // Guid.Empty is the fallback.
            return ReflectionUtility.CoerceGuid(InternalValue, Guid.Empty);
        }

        /// <summary>
        /// Gets a <see cref="Guid"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public Guid GetGuid(Guid defaultValue)
        {
            return ReflectionUtility.CoerceGuid(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="bool"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public bool GetBoolean()
        {
            // This calls the single-argument CoerceBool, so the result on failure is whatever that
            // overload returns rather than a default chosen here.
            return ReflectionUtility.CoerceBool(InternalValue);
        }

        /// <summary>
        /// Gets a <see cref="bool"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public bool GetBoolean(bool defaultValue)
        {
            return ReflectionUtility.CoerceBool(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="DateTime"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public DateTime GetDateTime()
        {
            // new DateTime() is DateTime.MinValue, which is the fallback.
            return ReflectionUtility.CoerceDateTime(InternalValue, new DateTime());
        }

        /// <summary>
        /// Gets a <see cref="DateTime"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public DateTime GetDateTime(DateTime defaultValue)
        {
            return ReflectionUtility.CoerceDateTime(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public TimeSpan GetTimeSpan()
        {
            // The fallback is TimeSpan.Zero.
            return ReflectionUtility.CoerceTimeSpan(InternalValue, new TimeSpan());
        }

        /// <summary>
        /// Gets a <see cref="TimeSpan"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public TimeSpan GetTimeSpan(TimeSpan defaultValue)
        {
            return ReflectionUtility.CoerceTimeSpan(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="float"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public float GetSingle()
        {
            return ReflectionUtility.CoerceSingle(InternalValue, 0f);
        }

        /// <summary>
        /// Gets a <see cref="float"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public float GetSingle(float defaultValue)
        {
            return ReflectionUtility.CoerceSingle(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="double"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public double GetDouble()
        {
            // A stored double goes through ToString and back. On .NET Framework, double.ToString()
            // keeps 15 significant digits, so some values do not come back bit for bit.
            return ReflectionUtility.CoerceDouble(InternalValue, 0d);
        }

        /// <summary>
        /// Gets a <see cref="double"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public double GetDouble(double defaultValue)
        {
            return ReflectionUtility.CoerceDouble(InternalValue, defaultValue);
        }

        /// <summary>
        /// Gets a <see cref="decimal"/> representation of the <see cref="Value"/> of the current instance
        /// </summary>
        public decimal GetDecimal()
        {
            return ReflectionUtility.CoerceDecimal(InternalValue, 0m);
        }

        /// <summary>
        /// Gets a <see cref="decimal"/> representation of the <see cref="Value"/> of the current instance, or <paramref name="defaultValue"/> if the operation fails
        /// </summary>
        public decimal GetDecimal(decimal defaultValue)
        {
            return ReflectionUtility.CoerceDecimal(InternalValue, defaultValue);
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the internal string representation of the <see cref="Value"/>
        /// </summary>
        protected string InternalValue
        {
            get
            {
                // Every typed getter parses this string, and null becomes "". Other values are
                // formatted with ToString under the current culture, so a stored double 1.5
                // reaches the coercion as "1,5" where the comma is the decimal separator. A
                // DateTime's default string drops fractional seconds, so GetDateTime cannot return
                // them.
                return (this.Value == null) ? string.Empty : this.Value.ToString();
            }
        }

        #endregion
    }
}
