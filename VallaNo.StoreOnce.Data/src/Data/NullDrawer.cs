using VallaNo.StoreOnce.Data;
using System;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// A drawer placeholder that the product list skips when it counts items, so it never reaches
	/// the bill of materials.
	/// </summary>
	[Serializable]
	public class NullDrawer : Drawer
	{
		/// <summary>
		/// Basic constructor
		/// </summary>
		public NullDrawer() 
		{ }

		/// <summary>
		/// Copy-Constructor
		/// </summary>
		/// <param name="source">Drawer to deep-copy</param>
		public NullDrawer(Drawer source) : base(source)
		{ }
		/// <summary>
		/// Perform a deep-copy of the Drawer
		/// </summary>
		public override Drawer Clone()
		{
			// Clone keeps the type, so a copied null drawer is still skipped by the product list.
			return new NullDrawer(this);
		}
	}
}
