/*
 * Holds a retention period as a unit (day, week, month or year) plus an integer count. Parse turns
 * text such as "3 weeks" into an instance, and ToString renders it using unit words from
 * LanguageResources. Equality and hashing use both Unit and Value. Parse returns a zero-day
 * interval for any input it cannot read.
 */
using System;

namespace VallaNo.Data {
    [Serializable]
    public class RetentionInterval : Bindable {
        #region Private Members

        RetentionUnits _Unit;
        int _Value;

        #endregion Private Members

        #region Constructors
        public RetentionInterval() {
        }

        /// <summary>
        /// Copies through the property setters, so SetProperty runs for both fields. The source
        /// must be non-null.
        /// </summary>
        public RetentionInterval(RetentionInterval source) {
            this.Unit = source.Unit;
            this.Value = source.Value;
        }

        /// <summary>
        /// Assigns the fields directly, so SetProperty is not involved during construction.
        /// </summary>
        public RetentionInterval(RetentionUnits unit, int value) {
            this._Unit = unit;
            this._Value = value;
        }
        #endregion Constructors

        #region Public Properties
        public RetentionUnits Unit {
            get {
                return this._Unit;
            }
            set {
                this.SetProperty(ref this._Unit, value);
            }
        }

        public int Value {
            get {
                return this._Value;
            }
            set {
                this.SetProperty(ref this._Value, value);
            }
        }
        #endregion Public Properties

        #region Overrides
        public override bool Equals(object obj) {
            if (obj is RetentionInterval) {
                RetentionInterval target = (RetentionInterval)obj;
                return target.Unit == this.Unit && target.Value == this.Value;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode() {
            unchecked {
                // Multiplying by 397 and XOR-ing mixes both fields. The unchecked block lets
                // overflow wrap instead of throwing.
                return (this.Unit.GetHashCode() * 397) ^ this.Value;
            }
        }

        public override string ToString() {
            return ToString(this.Unit);
        }
        #endregion Overrides

        #region Public Members
        /// <summary>
        /// The word comes from LanguageResources and is placed after the count, for example Value 3
        /// with Week gives "3 " followed by LanguageResources.Weeks. A unit outside the four cases
        /// yields an empty string.
        /// </summary>
        public virtual string ToString(RetentionUnits unit) {
            string result = string.Empty;
            switch (unit) {
                case RetentionUnits.Day:
                    result = string.Format("{0} {1}", this.Value, LanguageResources.Days);
                    break;
                case RetentionUnits.Week:
                    result = string.Format("{0} {1}", this.Value, LanguageResources.Weeks);
                    break;
                case RetentionUnits.Month:
                    result = string.Format("{0} {1}", this.Value, LanguageResources.Months);
                    break;
                case RetentionUnits.Year:
                    result = string.Format("{0} {1}", this.Value, LanguageResources.Years);
                    break;
            }

            return result;
        }
        #endregion Public Members

        #region Shared Members
        public static RetentionInterval Parse(string value) {
            // Null or empty input gives a zero-day interval instead of failing.
            if (string.IsNullOrEmpty(value)) {
                return new RetentionInterval(RetentionUnits.Day, 0);
            }

            char[] Delimiter = { ' ' };
            // Splitting on spaces with empty entries removed turns "  2   Months " into ["2",
            // "Months"]. Any tokens after the second are ignored.
            string[] Parts = value.Trim().Split(Delimiter, StringSplitOptions.RemoveEmptyEntries);
            if (Parts != null && Parts.Length > 1) {
                int intValue = 0;
                // The count must parse as an int and be positive, so "0 Days" or "-1 Days" fall
                // through to the zero-day default.
                if (int.TryParse(Parts[0], out intValue) && intValue > 0) {
                    // The unit matches case-insensitively against the enum name or its plural, so
                    // "3 weeks" becomes Week with a count of 3.
                    if (string.Compare(Parts[1], RetentionUnits.Day.ToString(), true) == 0 || 
                        string.Compare(Parts[1], "Days", true) == 0) {
                        return new RetentionInterval(RetentionUnits.Day, intValue);
                    }

                    if (string.Compare(Parts[1], RetentionUnits.Week.ToString(), true) == 0 || 
                        string.Compare(Parts[1], "Weeks", true) == 0) {
                        return new RetentionInterval(RetentionUnits.Week, intValue);
                    }

                    if (string.Compare(Parts[1], RetentionUnits.Month.ToString(), true) == 0 || 
                        string.Compare(Parts[1], "Months", true) == 0) {
                        return new RetentionInterval(RetentionUnits.Month, intValue);
                    }

                    if (string.Compare(Parts[1], RetentionUnits.Year.ToString(), true) == 0 || 
                        string.Compare(Parts[1], "Years", true) == 0) {
                        return new RetentionInterval(RetentionUnits.Year, intValue);
                    }
                }
            }

            // Reached for a single token, an unreadable count or an unknown unit word.
            return new RetentionInterval(RetentionUnits.Day, 0);
        }
        #endregion Shared Members
    }
}
