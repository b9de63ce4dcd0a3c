using System;

namespace VallaNo.Data
{
	public sealed class UnitUtility
	{
		private const double
			KILOS_PER_POUND = 2.20462,
			POUNDS_PER_KILO = 0.453592;
		
		/// <summary>
		/// Convert LBS to KG
		/// </summary>
		public static double PoundsToKilograms(double lbs)
		{
			return lbs * POUNDS_PER_KILO;
		}

		/// <summary>
		/// Convert KG to LBS
		/// </summary>
		public static double KilogramsToPounds(double kilos)
		{
			return kilos * KILOS_PER_POUND;
		}
	}
}
