using System;

namespace VallaNo.Data
{
	public sealed class UnitUtility
	{
		private const double
			POUNDS_PER_KILO = 2.20462,
			KILOS_PER_POUND = 0.453592;
		
		/// <summary>
		/// Convert LBS to KG
		/// </summary>
		public static double PoundsToKilograms(double lbs)
		{
			return lbs * KILOS_PER_POUND;
		}

		/// <summary>
		/// Convert KG to LBS
		/// </summary>
		public static double KilogramsToPounds(double kilos)
		{
			return kilos * POUNDS_PER_KILO;
		}
	}
}
