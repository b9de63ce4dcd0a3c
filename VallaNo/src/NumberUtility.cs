namespace VallaNo
{
    public class NumberUtility
    {
        /// <summary>
        /// Returns true if the number is between a low and high boundary, inclusive
        /// </summary>
        public static bool IsBetween(int number, int low, int high)
        {
            // Both ends are inclusive; when low is greater than high the result is always false.
            return (number >= low) && (number <= high);
        }

        /// <summary>
        /// Determines whether or not a flag is set
        /// </summary>
        /// <param name="flagSet">Input integer to perform comparison on</param>
        /// <param name="flag">flag</param>
        public static bool IsFlagSet(int flagSet, int flag)
        {
            // True when any bit of flag is set, so a partial overlap counts; e.g. flagSet 4 with
            // flag 6 returns true.
            return (flagSet & flag) != 0;
        }

        /// <summary>
        /// Turns a flag on or off
        /// </summary>
        /// <param name="flagSet">reference to the bit flag set</param>
        /// <param name="flag">flag to operate on</param>
        /// <param name="on">If true then the flag will be added, if false it will be removed if it exists</param>
        public static void SetFlag(ref int flagSet, int flag, bool on)
        {
            // Uses arithmetic on the set; e.g. flagSet 5 with flag 2 on gives 7, and flag 4 off
            // gives 1.
            if (on && ((flagSet & flag) == 0))
                flagSet += flag;
            else if (!on && ((flagSet & flag) != 0))
                flagSet -= flag;
        }

        /// <summary>
        /// Determines whether the parameter is an integer by testing its string form against Int64 (long)
        /// </summary>
        public static bool IsIntegral(object token)
        {
            long number;
            // Only integer text parses, so "1.0" fails here but passes IsNumeric.
            return (token != null) && (long.TryParse(token.ToString(), out number));
        }

        // test for a number, i.e. 1.0 or 1.1 
        public static bool IsNumeric(object token)
        {
            double number;
            // Parsing follows the current culture, so the decimal and group separators accepted
            // vary by locale.
            return (token != null) && (double.TryParse(token.ToString(), out number));
        }
    }
}
