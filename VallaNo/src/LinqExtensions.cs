/*
 * Computes a weighted mean: the sum of value times weight, divided by the sum of weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo
{
    public static class LinqExtensions
    {
        public static double WeightedAverage<T>(this IEnumerable<T> records, Func<T, double> value, Func<T, double> weight)
        {
            // Values 2 and 4 with weights 1 and 3 give 14 / 4 = 3.5.
            double weightedValue = records.Sum(x => (value(x) * weight(x)));
            double totalWeight = records.Sum(x => weight(x));

            // A zero total weight, including an empty sequence, throws.
            if (totalWeight != 0)
                return weightedValue / totalWeight;
            else
                throw new DivideByZeroException("Your message here");
        }
    }
}
