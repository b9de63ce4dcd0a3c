namespace VallaNo.Infrastructure.Logistics
{
	using System;
	using System.IO;

	public sealed class MyPRSUtility
	{
		public const string PN_BASKET = "PN Basket:";

		/// <summary>
		/// Only the first line is read; an empty file gives null, so false, and a missing file
		/// throws.
		/// </summary>
		public static bool IsValidPRSPricingFile(string filename)
		{
			using (var sr = new StreamReader(filename))
				return sr.ReadLine()?.StartsWith(PN_BASKET) == true;
		}
	}
}
