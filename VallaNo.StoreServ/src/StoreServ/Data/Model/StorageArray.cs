/*
 * Enums for the array family, a yes/no answer, and the cabling mode between node ports and drive
 * enclosures.
 */
namespace StoreServ.Data.Model
{
	/// <summary>
	/// Array Type
	/// </summary>
	public enum StorageArrayType
    {
		/// <summary>
		/// First member, so 0 and the default is Unknown.
		/// </summary>
		Unknown,
        Primera,
		StoreServ
    }

	public enum Answer
    {
		/// <summary>
		/// No is 0, so an unset Answer means No.
		/// </summary>
		No,
		Yes
    }

	[System.ComponentModel.TypeConverter(typeof(EnumDisplayTypeConverter))]
	public enum CablingMode
	{
		/// <summary>
		/// Unknown is 0, so an unset CablingMode shows as "n/a"; the other members carry a label
		/// and a description of how node ports reach the cages.
		/// </summary>
		[System.ComponentModel.DataAnnotations.Display(Name = "n/a", Description = "Information not available")]
		Unknown = 0,
		[System.ComponentModel.DataAnnotations.Display(Name = "Split Cage", Description = "Two pairs of node ports on a node pair connect to the same cage. Like direct connect with twice the cables.")]
		SplitCage = 1,
		[System.ComponentModel.DataAnnotations.Display(Name = "Direct Connect", Description = "One pair of node ports on a node pair connect to the same cage")]
		DirectConnect = 2,
		[System.ComponentModel.DataAnnotations.Display(Name = "Direct Connect/Daisy Chain", Description = "Mix of Direct Connect and Daisy Chain")]
		DirectConnectAndDaisyChain = 3,
		[System.ComponentModel.DataAnnotations.Display(Name = "Daisy Chain", Description = "One pair of node ports on a node pair connect to the same chain of cage.")]
		DaisyChain = 4
	}
}
