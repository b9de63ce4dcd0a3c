/*
 * One drive model and its quantity within a drive group, with an encryption flag that switches
 * which part number and description are shown.
 */
namespace VallaNo.StoreServ.Data
{
	public class DriveGroupItem
	{
		public bool IsEncrypted { get; set; }
		public int Quantity { get; set; } = 0;
		public DriveSpecifications Specifications { get; set; }
		public string Key { get; set; }
		/// <summary>
		/// FIPS text is used only when encrypted and PartNumberFIPS is non-empty; a null
		/// Specifications yields null.
		/// </summary>
		public string Description { get => this.IsEncrypted && !string.IsNullOrEmpty(this.Specifications?.PartNumberFIPS) ? this.Specifications.DescriptionFIPS : this.Specifications?.Description; }
		public string PartNumber { get => this.IsEncrypted && !string.IsNullOrEmpty(this.Specifications?.PartNumberFIPS) ? this.Specifications.PartNumberFIPS : this.Specifications?.PartNumber; }
	}
}
