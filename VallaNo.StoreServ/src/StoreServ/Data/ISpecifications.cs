namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Common fields shared by all product specifications
	/// </summary>
	public interface ISpecifications
	{
		/// <summary>
		/// Fields shared by every product type, so parts can be listed and looked up uniformly.
		/// </summary>
		int Id { get; set; }
		string PartNumber { get; set; }
		string Description { get; set; }
		string Model { get; set; }
		string Family { get; set; }
	}
}
