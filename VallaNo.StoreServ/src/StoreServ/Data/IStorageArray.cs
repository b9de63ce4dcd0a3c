using System.Collections.Generic;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;

namespace StoreServ.Data
{
	/// <summary>
	/// A quoted array: its name, model, bill of materials and read-only specifications.
	/// </summary>
	public interface IStorageArray
    {

		/// <summary>
		/// Name of 3PAR
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
        string Name { get; set; }

		/// <value>
		/// The model.
		/// </value>
		string Model { get; set; }

		/// <summary>
		/// Full bill of materials
		/// </summary>
		/// <value>
		/// The bill of materials.
		/// </value>
		List<Material> BillOfMaterials { get; set; }

		/// <value>
		/// The specifications.
		/// </value>
		StorageArraySpecifications Specifications { get; }
    }
}
