/*
 * A bindable holder for one category name, set through SetProperty.
 */
using VallaNo.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class ProductCategory :Bindable
	{
		private string _Name;

		public ProductCategory()
		{ }
		public ProductCategory(string name)
		{ Name = name; }

		public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }
	}
}
