using System;

namespace VallaNo.Data
{
    /// <summary>
    /// Represents a range over comparable value types
    /// </summary>
    public class Range<T> : Bindable
        where T : IComparable, IEquatable<T>
    {
        #region Private Members

        /// <summary>
        /// There is one shared instance per closed type T, with both bounds at default(T). Range is
        /// mutable, so changing the bounds of Empty changes them for every caller.
        /// </summary>
        private static readonly Range<T> _Empty = new Range<T>();

        private T _Minimum;
        private T _Maximum;
              
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs an instance of the <see cref="Range&lt;T&gt;"/> class
        /// </summary>
        public Range()
        {
            T defaultValue = default(T);
            this.Maximum = defaultValue;
            this.Minimum = defaultValue;
        }

        /// <summary>
        /// Constructs an instance of the <see cref="Range&lt;T&gt;"/> class
        /// </summary>
        /// <param name="min">The lowest value in the range</param>
        /// <param name="max">The highest value in the range</param>
        public Range(T min, T max)
        {
            // The bounds are stored as given, with no ordering check. Call Normalize to put them
            // in order.
            this.Minimum = min;
            this.Maximum = max;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the lowest value in the range
        /// </summary>
        public T Minimum
        {
            get { return _Minimum; }
            set { SetProperty(ref this._Minimum, value, OnMinimumChanged); }
        }

        /// <summary>
        /// Gets or sets the highest value in the range
        /// </summary>
        public T Maximum
        {
            get { return _Maximum; }
            set { SetProperty(ref this._Maximum, value, OnMaximumChanged); }
        }

        #endregion

        #region Event Helpers

        /// <summary>
        /// Occurs when the <see cref="Minimum"/> value changes
        /// </summary>
        /// <param name="value">Old Value</param>
        protected virtual void OnMinimumChanged(T value) { }

        /// <summary>
        /// Occurs when the <see cref="Maximum"/> value changes
        /// </summary>
        /// <param name="value">Old Value</param>
        protected virtual void OnMaximumChanged(T value) { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Normalizes the ranges of the current instance (ensuring that the Minimum is less than or equal to the Maximum)
        /// </summary>
        public void Normalize()
        {
            // Minimum must not be null when T is a reference type. Example: Min 10, Max 2 becomes
            // Min 2, Max 10, and equal bounds are left alone. Between the two assignments below,
            // both bounds briefly hold the old Maximum.
            if (this.Minimum.CompareTo(this.Maximum) > 0)
            {
                T temp = this.Minimum;
                this.Minimum = this.Maximum;
                this.Maximum = temp;
            }
        }

        /// <summary>
        /// Gets an empty version of the <see cref="Range&lt;T&gt;"/> type
        /// </summary>
        public static Range<T> Empty { get { return Range<T>._Empty; } }

        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj is Range<T>)
            {
                Range<T> value = (Range<T>)obj;
                return (value.Minimum != null && value.Minimum.Equals(this.Minimum) &&
                       (value.Maximum != null && value.Maximum.Equals(this.Maximum)));
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (this.Minimum == null ? 0 : this.Minimum.GetHashCode());
                hash = hash * 31 + (this.Maximum == null ? 0 : this.Maximum.GetHashCode());
                return hash;
            }
        }

        public override string ToString()
        {
            // Example: "Min: 1, Max: 5".
            return string.Format("Min: {0}, Max: {1}", Minimum, Maximum);
        }
        #endregion

    }
}
