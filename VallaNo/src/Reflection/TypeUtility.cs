using System;

namespace VallaNo.Reflection {
    public sealed class TypeUtility {
        /// <summary>
        /// Returns true if the value is numeric (to include floating point).
        /// </summary>
        public static bool IsNumeric(object value) {
            // Non-numeric types fall back to parsing their text with the current culture, so "1e3"
            // and "1,000" count as numeric.
            if(value == null) {
                return false;
            }

            double d = 0;
            if(value is double || value is float || value is decimal || IsIntegral(value)) {
                return true;
            }
            return Double.TryParse(value.ToString(), out d);
        }

        /// <summary>
        /// Returns true if value represents an integral value.
        /// </summary>
        public static bool IsIntegral(object value) {
            // Other values count when their text parses as UInt64. So 3.0 passes as "3", "-5"
            // fails, and a boxed int -5 passes by its type.
            if(value == null) {
                return false;
            }

            ulong l = 0;
            if(value is ulong || value is long || value is uint || value is int ||
                value is ushort || value is short || value is sbyte || value is byte) {
                return true;
            }
            return UInt64.TryParse(value.ToString(), out l);
        }
    }
}
