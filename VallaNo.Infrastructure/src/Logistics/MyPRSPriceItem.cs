/*
 * One line of a price file: SKU, name and price. The strings start empty rather than null, and
 * each change raises a notification.
 */
namespace VallaNo.Infrastructure.Logistics
{
	using VallaNo.Data;
	using PropertyChanged;

	[AddINotifyPropertyChangedInterface]
	public class MyPRSPriceItem : Bindable
	{
		public MyPRSPriceItem() { }

		private double _Price;
		private string _SKU = string.Empty;
		private string _Name = string.Empty;
		
		public string SKU
		{
			get => _SKU;
			set => SetProperty(ref _SKU, value);
		}

		public string Name
		{
			get => _Name;
			set => SetProperty(ref _Name, value);
		}

		public double Price
		{
			get => _Price;
			set => SetProperty(ref _Price, value);
		}
	}
}
