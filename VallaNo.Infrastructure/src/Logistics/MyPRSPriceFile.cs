/*
 * Describes a price file and its items. The metadata constructor reads the text inside the first
 * pair of parentheses and splits it on hyphens into country, currency, price list id, price term,
 * year, month, day and language.
 */
namespace VallaNo.Infrastructure.Logistics
{
	using System;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using PropertyChanged;

	[AddINotifyPropertyChangedInterface]
	public class MyPRSPriceFile
	{
		public MyPRSPriceFile() { }

		public MyPRSPriceFile(string metadata)
		{
			// The lazy pattern stops at the first ")"; for "(a-b-c-d-y-m-d-e)" there are eight
			// parts, and text with no parentheses yields one empty part, so nothing is set.
			var parts = Regex.Match(metadata, @"(?<=\().+?(?=\))").Value.Split('-');
			// At least eight parts are needed; extra parts are ignored, and FileType keeps its
			// default otherwise.
			if (parts.Length > 7)
			{
				FileType = PriceFileType.MyPRS;

				Country = parts[0];
				Currency = parts[1];
				PriceListId = parts[2];
				PriceTerm = parts[3];
				Language = parts[7];

				// If any of year, month or day fails to parse, Date keeps its default; parsed but
				// out-of-range values make new DateTime throw.
				if (int.TryParse(parts[4], out int year) && parts.Length > 5 && int.TryParse(parts[5], out int month) && parts.Length > 6 && int.TryParse(parts[6], out int day))
					Date = new DateTime(year, month, day);
			}
		}

		public string FileName { get; set; }
		/// <summary>
		/// Defaults to the time of construction.
		/// </summary>
		public DateTime Date { get; set; } = DateTime.Now;
		public string Country { get; set; }
		public string Language { get; set; }
		public string Currency { get; set; }
		public string CurrencySymbol { get; set; }
		public string CurrencyEnglishName { get; set; }
		public string PriceListId { get; set; }
		public string PriceTerm { get; set; }

		public PriceFileType FileType { get; set; }
		public List<MyPRSPriceItem> Items { get; set; } = new List<MyPRSPriceItem>();

		/// <summary>
		/// A null currency clears all three fields.
		/// </summary>
		public void SetCurrency(CurrencyInfo currency)
		{
			Currency = currency?.IsoSymbol;
			CurrencySymbol = currency?.Symbol;
			CurrencyEnglishName = currency?.EnglishName;
		}
	}
}
