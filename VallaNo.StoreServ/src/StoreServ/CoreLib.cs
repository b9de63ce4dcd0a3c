/*
 * Shared enums and small contracts for the quoting code: workload settings (read/write mix, chain
 * depth, host protocol, workload type, volume type), spare and availability policies, integration
 * options, a license-item interface and a change-event delegate. Display attributes give members a
 * short label and, on some, a longer description, which EnumDisplayTypeConverter is attached to
 * read on the enums that carry it. Explicit numeric values are given wherever the number itself
 * matters.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using VallaNo.StoreServ.Data;
using StoreServ.Data;

namespace VallaNo.StoreServ
{
	/// <summary>
	/// Each underlying value equals the read percentage, so a cast to int gives the percent
	/// directly; the member named Read00 carries 10 and the label "10%".
	/// </summary>
	public enum ReadWriteMix
    {
		[Display(Name = "100%")]
		Read100 = 100,
		[Display(Name = "90%")]
		Read90 = 90,
		[Display(Name = "80%")]
		Read80 = 80,
		[Display(Name = "70%")]
		Read70 = 70,
		[Display(Name = "60%")]
		Read60 = 60,
		[Display(Name = "50%")]
		Read50 = 50,
		[Display(Name = "40%")]
		Read40 = 40,
		[Display(Name = "30%")]
		Read30 = 30,
		[Display(Name = "20%")]
		Read20 = 20,
		[Display(Name = "10%")]
		Read00 = 10,
		[Display(Name = "0%")]
		Read0 = 0
    }

	/// <summary>
	/// Default is 0, so an unset ChainDepth field or default(ChainDepth) means the deep chain.
	/// </summary>
	[TypeConverter(typeof(EnumDisplayTypeConverter))]
	public enum ChainDepth
	{
		[Display(Name = "Default", Description = "Deep Chain")]
		Default = 0,
		[Display(Name = "Short", Description = "Short Chain")]
		Short = 1,


	}

	/// <summary>
	/// Members with the PORT_ prefix are block port kinds with speeds, PROTO_ members are file
	/// protocols; the two file entries carry only a Name, no Description.
	/// </summary>
	[TypeConverter(typeof(EnumDisplayTypeConverter))]
	public enum WorkloadProtocol
    {

		/// <summary>
		/// 16Gb Fiber Channel
		/// </summary>
		[Display(Name = "16Gb FC", Description = "16Gb Fibre Channel")]
		PORT_FC16 = 0,

		/// <summary>
		/// 32Gb Fiber Channel
		/// </summary>
		[Display(Name = "32Gb FC", Description = "32Gb Fibre Channel")]
		PORT_FC32 = 1,

		/// <summary>
		/// 10GbE iSCSI
		/// </summary>
		[Display(Name = "10GbE iSCSI", Description = "10GbE iSCSI")]
		PORT_ISCSI10 = 2,

		/// <summary>
		/// Network File System
		/// </summary>
		[Display(Name = "NFS")]
		PROTO_NFS = 3,

		/// <summary>
		/// Server Messaging Block
		/// </summary>
		[Display(Name = "SMB")]
		PROTO_SMB = 4

    }

	/// <summary>
	/// Random and Sequential have no Display attribute and this enum has no type converter, so
	/// their labels fall back to the member names.
	/// </summary>
	public enum WorkloadType
	{
		[Display(Name = "Unknown")]
		UNKNOWN = 0,
		Random = 1,
		Sequential = 2,
		[Display(Name = "Home Directory")]
		Home_Directory = 3
	}
	
	/// <summary>
	/// Values 0 to 3 are thin volumes with no reduction, deduplication, compression, or both; 4 is
	/// the file volume kind.
	/// </summary>
	[TypeConverter(typeof(EnumDisplayTypeConverter))]
	public enum WorkloadVolume
    {

		/// <summary>
		/// Thin Vitual Volume
		/// </summary>
		[Display(Name = "Thin", Description = "A 3PAR thin provisioned virtual volume")]
		VOLUME_TPVV = 0,

		/// <summary>
		/// Thin Virtual Volume with Data Dedublicon
		/// </summary>
		[Display(Name = "Deduplication", Description = "A 3PAR thin dedupe provisioned virtual volume")]
		VOLUME_TDVV = 1,

		/// <summary>
		/// Thin Virtual Volume with Data Compression
		/// </summary>
		[Display(Name = "Compression", Description = "A 3PAR thin provisioned virtual volume with data compression")]
		VOLUME_TPVV_COMP = 2,

		/// <summary>
		/// Thin Virtual Volume with Data Dedublication and Data Compression
		/// </summary>
		[Display(Name = "DeCo", Description = "A 3PAR thin dedup provisioned virtual volume with data compression")]
		VOLUME_TDVV_COMP = 3,

		/// <summary>
		/// File Persona Volume
		/// </summary>
		[Display(Name = "File Persona", Description = "File Persona volume")]
		VOLUME_FILE_PERSONA = 4
		
    }

	/// <summary>
	/// Implicit values are 0, 1 and 2, so default(SparePolicy) is Default.
	/// </summary>
	public enum SparePolicy
	{
		Default,
		Minimum,
		Maximum
	}

	public enum Availability
	{
		[Display(Name = "AUTO")]
		AUTO = 0,
		[Display(Name = "HA MAG", Description = "HA MAG means that no two members of the same RAID set are in the same drive magazine. This allows a wider stripe with fewer drive enclosures.", ShortName = "HA_Cage_ToolTip_Description")]
		MAG = 1,
		[Display(Name = "HA CAGE", Description = "HA CAGE means that no two members of the same RAID set can be in the same drive enclosure.", ShortName = "HA_Cage_ToolTip_Description")]
		CAGE = 2,
		[Display(Name = "PORT")]
		PORT = 3,
		/// <summary>
		/// These aliases share the values above (Mag, HA_MAG and MAG are all 1), so parsing either
		/// spelling gives the same value, but Enum.ToString on such a value may return any of the
		/// alias names.
		/// </summary>
		Mag = MAG, Port = PORT, HA_MAG = MAG, HA_CAGE = CAGE
	}


	public interface ILicenseItem
	{
		string Key { get; set; }
		string Title { get; set; }
		string Description { get; set; }
	}

	/// <summary>
	/// Implicit values are Field 0, Factory 1, FactoryStorageCentric 2, Inventory 3; Inventory has
	/// no Display attribute.
	/// </summary>
	public enum IntegrationOptions
	{
		[Display(Name = "Field Integrated", Description = "Field Integrated in existing rack")]
		Field,
		[Display(Name = "Factory Integrated", Description = "Factory Integrated in DRARORO rack")]
		Factory,
		[Display(Name = "Factory Storage Centric", Description = "Factory Integrated in DRARORO rack in a Storage Centric Configuration")]
		FactoryStorageCentric,
		Inventory
	}

	/// <summary>
	/// Same signature as the standard EventHandler.
	/// </summary>
	public delegate void ChangedEventHandler(object sender, EventArgs e);
}
