/*
 * A bindable currency record holding the ISO code, display symbol and English name. Each setter
 * goes through SetProperty, so bound views see changes.
 */
namespace VallaNo.Infrastructure.Logistics
{
	using System;
	using VallaNo.Data;
	using PropertyChanged;

	[Serializable, AddINotifyPropertyChangedInterface]
	public class CurrencyInfo : Bindable
	{
		private string _IsoSymbol;
		private string _Symbol;
		private string _EnglishName;

		public CurrencyInfo() { }

		public string IsoSymbol
		{
			get => _IsoSymbol;
			set => SetProperty(ref _IsoSymbol, value);
		}

		public string Symbol
		{
			get => _Symbol;
			set => SetProperty(ref _Symbol, value);
		}

		public string EnglishName
		{
			get => _EnglishName;
			set => SetProperty(ref _EnglishName, value);
		}
	}
}
