using System;
using System.Collections.Generic;

namespace VallaNo.Infrastructure
{
    /// <summary>
    /// MathFunctions: provides math functions 
    /// similar to Excel and other functions that
    /// are not part of the System.Math class
    /// </summary>
    public static class MathFunctions
    {
        #region  DivideEvenly

        /// <summary>
        /// DivideEvenly: divides a number of units into a set divisor evenly
        /// </summary>
        /// <param name="numerator"></param>
        /// <param name="denominator"></param>
        /// <returns></returns>
        public static IEnumerable<long> DivideEvenly(long numerator, long denominator)
        {
            long remainder;
            // Splits numerator into denominator parts that differ by at most one, with the larger
            // parts first. For example, 10 over 3 yields 4, 3, 3. This is an iterator, so a zero
            // denominator throws DivideByZeroException only when enumeration starts.
            long division = Math.DivRem(numerator, denominator, out remainder);
            for (int i = 0; i < denominator; i++)
            {
                yield return i < remainder ? division + 1 : division;
            }
        }

        #endregion DivideEvenly

        #region Ceiling

        /// <summary>
        /// Ceiling: rounds a given double to the next significant digit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="significance"></param>
        /// <returns></returns>
        public static double Ceiling(double value, double significance)
        {
            // Example: 7.2 with significance 0.5 gives (int)14.4 = 14, and 14 * 0.5 + 0.5 = 7.5.
            // The quotient is cast to int, so it must fit in Int32.
            if ((value % significance) != 0)
            {
                return (int)Math.Floor(value / significance) * (significance) + significance;
            }
            else
            {
                // Exact multiples are returned unchanged.
                return value;
            }
        }

        #endregion Ceiling

        #region Floor
        /// <summary>
        /// Floor: rounds a given double down to 
        /// the given significance
        /// </summary>
        /// <param name="value"></param>
        /// <param name="significance"></param>
        /// <returns></returns>
        public static double Floor(double value, double significance)
        {
            // Example: 7.2 with significance 0.5 gives (int)14.4 = 14, and 14 * 0.5 = 7.0. The
            // quotient must fit in Int32.
            if ((value % significance) != 0)
            {
                return (int)Math.Floor(value / significance) * (significance);
            }
            else
            {
                return value;
            }
        }
        #endregion Floor

        #region Ceiling Int
        /// <summary>
        /// Ceiling: rounds an int value up to 
        /// the next significant digit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="significance"></param>
        /// <returns></returns>
        public static int Ceiling(int value, int significance)
        {
            // Example: 17 with significance 5 gives 15 + 5 = 20, and 20 stays 20. A zero
            // significance throws DivideByZeroException.
            if ((value % significance) != 0)
            {
                return ((value / significance - ((value < 0) != (significance < 0) ? 1 : 0)) * significance) + significance;
            }
            return value;
        }
        #endregion Ceiling Int

        #region Floor Int
        /// <summary>
        /// Floor: rounds an int value down to the next 
        /// significant digit
        /// </summary>
        /// <param name="value"></param>
        /// <param name="significance"></param>
        /// <returns></returns>
        public static int Floor(int value, int significance)
        {
            // Example: 17 with significance 5 gives 15. A zero significance throws
            // DivideByZeroException.
            if ((value % significance) != 0)
            {
                return ((value / significance - ((value < 0) != (significance < 0) ? 1 : 0)) * significance);
            }
            return value;
        }
        #endregion Floor Int

        #region Even/Odd
        /// <summary>
        /// IsOdd: returns true if the number is odd
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsOdd(this int value)
        {
            // In C#, value % 2 is -1 for negative odd numbers, so the test is != 0 rather than ==
            // 1.
            return (value % 2 != 0);
        }

        /// <summary>
        /// IsEven: returns true if the number is even
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsEven(int value)
        {
            return (!IsOdd(value));
        }
        #endregion Even/Odd

        #region Divisible
        /// <summary>
        /// IsDivisible: checks if a number is divisible by a number
        /// </summary>
        /// <param name="x"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static bool IsDivisible(int x, int n)
        {
            // An n of zero throws DivideByZeroException.
            return (x % n == 0);
        }
        #endregion Divisible

        #region Compound Growth
        /// <summary>
        /// Amortize: performs compound interest
        /// </summary>
        /// <param name="initialValue"></param>
        /// <param name="periods"></param>
        /// <param name="growthRate"></param>
        /// <returns></returns>
        public static double Amortize(this double initialValue, uint periods, double growthRate)
        {
            // Compounds once per period. For example, 100 at 0.1 over 2 periods gives 110, then
            // 121. Zero periods returns initialValue unchanged.
            double value = initialValue;
            for (uint i = 0; i < periods; i++)
            {
                value += value * growthRate;
            }
            return value;
        }
        #endregion Compound Growth
    }
}
