/*
 * Integer and floating-point helpers that split a total into parts or round to a multiple.
 * Distribute and DivideEvenly are lazy iterators that give the remainder to the first parts. The
 * split method puts whole chunks in a list and adds the remainder to the first chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreServ
{
    public class MathFx
    {
        /// <summary>
        /// Each part is a multiple of modulo. With (10, 3), 10/2 = 5 splits three ways as 1 r 2, so
        /// the parts are 4, 4, 2. A leftover below modulo is dropped, so 11 gives the same parts.
        /// </summary>
        public static IEnumerable<int> Distribute(int numerator, int denominator, int modulo = 2)
        {
            int rem, div = Math.DivRem(numerator / modulo, denominator, out rem);
            for (int i = 0; i < denominator; i++) yield return i < rem ? (div + 1) * modulo : div * modulo;
        }

        /// <summary>
        /// With (10, 3) the parts are 4, 3, 3; a zero denominator throws only when the result is
        /// enumerated.
        /// </summary>
        public static IEnumerable<long> DivideEvenly(long numerator, long denominator)
        {
            long rem, div = Math.DivRem(numerator, denominator, out rem);
            for (int i = 0; i < denominator; i++) yield return i < rem ? div + 1 : div;
        }

        /// <summary>
        /// With (10, 3) the result is 4, 3, 3; with (2, 3) it is just 2; with 0 it is empty.
        /// </summary>
        public static List<int> split(int num, int splitBy)
        {
            var retlist = new List<int>();
            int number_int = num / splitBy;
            retlist.AddRange(Enumerable.Repeat(splitBy, number_int));
            int remainder = num % splitBy;
            if (remainder != 0)
            {
                if (retlist.Count == 0)
                    retlist.Add(remainder);
                else
                    retlist[0] = retlist[0] + remainder;
            }
            return retlist;
        }

        /// <summary>
        /// With significance 5, 7 gives 10 and -7 gives -5; exact multiples come back unchanged.
        /// </summary>
        public static double Ceiling(double value, double significance)
        {
            if (value % significance != 0)
                return (((int)Math.Floor(value / significance)) * significance) + significance;
            else
                return value;
        }

        public static double Floor(double value, double significance)
        {
            if (value % significance != 0)
                return (((int)Math.Floor(value / significance))) * significance;
            else
                return value;
        }

        /// <summary>
        /// Integer division truncates toward zero, so 1 is subtracted when the signs differ. With
        /// -7 and 5, -1 - 1 = -2, and -10 + 5 = -5.
        /// </summary>
        public static int Ceiling(int value, int significance)
        {
            if (value % significance != 0)
                return (value / significance - ((value < 0) != (significance < 0) ? 1 : 0)) * significance + significance;
            else
                return value;
        }

        public static int Floor(int value, int significance)
        {
            if (value % significance != 0)
                return (value / significance - ((value < 0) != (significance < 0) ? 1 : 0)) * significance;
            else
                return value;
        }

        /// <summary>
        /// Because -3 % 2 is -1, testing against zero also catches negative odd numbers.
        /// </summary>
        public static bool IsOdd(int value)
        {
            return value % 2 != 0;
        }

        public static bool IsEven(int value)
        {
            return !IsOdd(value);
        }

        public static bool IsDivisible(int x, int n)
        {
            return (x % n) == 0;
        }
    }
}
