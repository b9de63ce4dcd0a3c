using VallaNo.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Represents a list of unique products within a scenario
	/// </summary>
	[Serializable]
	public class ProductList : Bindable
	{
		/// <summary>
		/// Items is created on first read, and Synchronize replaces the whole collection, so
		/// bindings get a property change instead of a stream of adds.
		/// </summary>
		private ObservableCollection<ProductItem> _Items;

		/// <summary>
		/// Default Constructor
		/// </summary>
		public ProductList() { }

		/// <summary>
		/// Gets or sets the collection of aggregated items
		/// </summary>
		public ObservableCollection<ProductItem> Items { get { if (_Items == null) _Items = new ObservableCollection<ProductItem>(); return _Items; } set { SetProperty(ref _Items, value); } }

		/// <summary>
		/// Synchronizes the list with the Scenario's current configuration
		/// </summary>
		/// <param name="scenario">Scenario to synchronize</param>
		public void Synchronize(Scenario scenario)
		{
			Items.Clear();
			if (scenario != null)
				Synchronize(scenario.Products);
		}

		/// <summary>
		/// Synchronizes the product item list with the specified product <paramref name="configuration"/>
		/// </summary>
		public void Synchronize(IList<ProductModel> configuration)
		{
			// Items is cleared first, so a failure partway through leaves an empty list rather
			// than stale totals.
			this.Items.Clear();
			HashSet<ProductItem> items = new HashSet<ProductItem>();

			// A null configuration throws here.
			foreach (ProductModel model in configuration)
			{
				// Tabulate each model
				Aggregate(items, model);

				// Tabulate each drawer
				foreach (Drawer drawer in model.Drawers)
				{
					Aggregate(items, drawer);

					// Tabulate each kit in the drawer
					foreach (CapacityKit kit in drawer.Kits)
						Aggregate(items, kit);
				}

				// Slot 3 is never counted. Cards with a null or empty SKU, such as
				// FlexIOCard.None, are left out.
				if (model.Slot1Card != null && !string.IsNullOrEmpty(model.Slot1Card.SKU))
					Aggregate(items, model.Slot1Card);
				if (model.Slot2Card != null && !string.IsNullOrEmpty(model.Slot2Card.SKU))
					Aggregate(items, model.Slot2Card);
				if (model.Slot4Card != null && !string.IsNullOrEmpty(model.Slot4Card.SKU))
					Aggregate(items, model.Slot4Card);
				if (model.Slot5Card != null && !string.IsNullOrEmpty(model.Slot5Card.SKU))
					Aggregate(items, model.Slot5Card);
			}

			// The HashSet gives no fixed order, so rows may come out in any order.
			Items = new ObservableCollection<ProductItem>(items.ToList());
		}

		/// <summary>
		/// Used for adding a product to the ProductItems list
		/// </summary>
		/// <param name="items">List of product items in the list</param>
		/// <param name="element">Product Element to add to the list</param>
		private void Aggregate(HashSet<ProductItem> items, ProductElement element)
		{
			if (element is NullDrawer) return; // We don't aggregate null drawers

			// Elements without a SKU cannot be keyed, so they are skipped.
			if (element.SKU == null) return;
			
			// Matching is by exact, case-sensitive SKU, while FlexIOCard equality ignores case.
			var item = items.Where(checkItem => checkItem.SKU == element.SKU).FirstOrDefault();

			if (item == null)
			{
				item = new ProductItem(element, 1);
				if (element is CapacityKit)
				{
					CapacityKit ck = (CapacityKit)element;
					item.Quantity = ck.Quantity;
				}

				items.Add(item);
			}
			else
			{
				// Example: kits of 3 and 2 with the same SKU give one row with quantity 5; two
				// identical chassis give a row with quantity 2.
				item.Quantity += (element is CapacityKit) ? ((CapacityKit)element).Quantity : 1; // If CapacityKit, then quantity is variable; otherwise, a single instance is 1 to increment
			}
		}
	}
}
