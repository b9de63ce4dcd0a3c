/*
 * Pairs a family key with a display name, and builds a list of such pairs from the models in the
 * current data model.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.IO;
using System.Collections.Generic;

namespace VallaNo.StoreOnce.Data
{
	public class ProductFamily : Bindable
	{
		private string _Family = string.Empty;
		private string _Name = string.Empty;

		public ProductFamily()
		{ }

		public ProductFamily(string family, string name)
		{
			this.Family = family;
			this.Name = name;
		}

		public string Family { get { return _Family; } set { SetProperty(ref _Family, value); } }
		public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }

		/// <summary>
		/// Optionally starts with an All entry, then adds one entry per model with FamilyName in
		/// both fields. Two models of the same family give two entries, because nothing removes
		/// duplicates.
		/// </summary>
		public static List<ProductFamily> GetProductFamilies(bool includeAll = true)
		{
			var families = new List<ProductFamily>();
			if (includeAll)
				families.Add(new ProductFamily(DataResources.All, DataResources.All));

			foreach (var model in DataModel.Current.Models)
				families.Add(new ProductFamily(model.FamilyName, model.FamilyName));

			return families;
		}
	}
}
