/*
 * Translates free-form model, RAID, disk, access, port and volume strings (plus an integer RAID
 * level) into the PEM.Data enumerations through static string extension methods. Every mapping is
 * independent and stateless, and any input it does not recognise falls back to that enumeration's
 * UNKNOWN member instead of throwing. ToPEM_ProductType matches exactly, while the RAID, disk,
 * access and volume mappings normalise case first. ConvertPortType is the exception: it returns a
 * string and hands back its input when the lookup fails.
 */
using System;

namespace VallaNo.Services
{
	public static class PEMExtensions
	{
		/// <summary>
		/// Matches the whole string exactly, with no trimming or case folding, so "a630" or "A630 "
		/// give PRODUCT_UNKNOWN. Several model strings share one result, e.g. "A670 1TB" and "C670"
		/// both give PRODUCT_670.
		/// </summary>
		public static global::PEM.Data.ProductType ToPEM_ProductType(this string model)
		{
			if(model != null)
			{
				switch(model)
				{
					case "A630":
                    case "C630":
						return global::PEM.Data.ProductType.PRODUCT_630;
                    case "A650":
                    case "C650":
                        return global::PEM.Data.ProductType.PRODUCT_650;
                    case "A670":
                    case "A670 1TB":
                    case "C670":
                    case "C670 1TB":
                        return global::PEM.Data.ProductType.PRODUCT_670;
                    case "7200":
						return global::PEM.Data.ProductType.PRODUCT_7200;
					case "7400":
						return global::PEM.Data.ProductType.PRODUCT_7400;
					case "7450":
						return global::PEM.Data.ProductType.PRODUCT_7450;
                    case "7200C":
                        return global::PEM.Data.ProductType.PRODUCT_7200C;
                    case "7400C":
                        return global::PEM.Data.ProductType.PRODUCT_7400C;
                    case "7440C":
                        return global::PEM.Data.ProductType.PRODUCT_7440C;
                    case "7450C":
                        return global::PEM.Data.ProductType.PRODUCT_7450C;
                    case "8200":
						return global::PEM.Data.ProductType.PRODUCT_8200;
					case "8400":
						return global::PEM.Data.ProductType.PRODUCT_8400;
					case "8440":
						return global::PEM.Data.ProductType.PRODUCT_8440;
					case "8450":
						return global::PEM.Data.ProductType.PRODUCT_8450;
					case "9450":
						return global::PEM.Data.ProductType.PRODUCT_9450;
                    // Two different model strings collapse to the single PRODUCT_10000 value.
                    case "10400":
                    case "10800":
						return global::PEM.Data.ProductType.PRODUCT_10000;
                    case "20450":
                        return global::PEM.Data.ProductType.PRODUCT_20450;
                    case "20800":
                        return global::PEM.Data.ProductType.PRODUCT_20800;
                    case "20840":
						return global::PEM.Data.ProductType.PRODUCT_20840;
                    case "20850":
                        return global::PEM.Data.ProductType.PRODUCT_20850;
					case "20800R2":
						return global::PEM.Data.ProductType.PRODUCT_20800R2;
					case "20840R2":
						return global::PEM.Data.ProductType.PRODUCT_20840R2;
					case "20850R2":
						return global::PEM.Data.ProductType.PRODUCT_20850R2;
				}
			}
			// Reached for null and for any string not listed above.
			return global::PEM.Data.ProductType.PRODUCT_UNKNOWN;
		}

		public static global::PEM.Data.RaidType ToPEM_Raid(this string raid)
		{
			// Lower-casing first makes "RAID5", "Raid 5" and "raid5" equivalent.
			string r = raid?.ToLower();
			if(r == null) { return global::PEM.Data.RaidType.RAID_UNKNOWN; }
			// Prefix tests ignore anything after the digit, so "RAID 6 (8+2)" still gives RAID_6.
			if(r.StartsWith("raid 1") || r.StartsWith("raid1")) { return global::PEM.Data.RaidType.RAID_1; }
			else if(r.StartsWith("raid 5") || r.StartsWith("raid5")) {  return global::PEM.Data.RaidType.RAID_5; }
			else if(r.StartsWith("raid 6") || r.StartsWith("raid6")) {  return global::PEM.Data.RaidType.RAID_6; }
			return global::PEM.Data.RaidType.RAID_UNKNOWN;
		}
		/// <summary>
		/// Only the integers 1, 5 and 6 map to a level; 0, negatives and every other number give
		/// RAID_UNKNOWN.
		/// </summary>
		public static global::PEM.Data.RaidType ToPEM_Raid(this int raid)
		{
			if(raid == 1) { return global::PEM.Data.RaidType.RAID_1; }
			else if(raid == 5) { return global::PEM.Data.RaidType.RAID_5; }
			else if(raid == 6) { return global::PEM.Data.RaidType.RAID_6; }
			return global::PEM.Data.RaidType.RAID_UNKNOWN;
		}
		public static global::PEM.Data.DiskType ToPEM_DiskType(this string MediaType)
		{
			// Null or empty input becomes an empty string, which matches no case and ends at
			// DISK_UNKNOWN instead of failing on ToUpper.
			if(string.IsNullOrEmpty(MediaType)) { MediaType = string.Empty; }
			switch(MediaType.ToUpper())
			{
				case "NL":
					return global::PEM.Data.DiskType.DISK_7K;
				
				case "10K":
					return global::PEM.Data.DiskType.DISK_10K;
				
				case "15K":
					return global::PEM.Data.DiskType.DISK_15K;
				
				case "SLC":
					return global::PEM.Data.DiskType.DISK_SLC;
				
				case "MLC":
					return global::PEM.Data.DiskType.DISK_MLC;

				case "MLC_480":
					return global::PEM.Data.DiskType.DISK_CMLC480;
				
				case "MLC_1920":
					return global::PEM.Data.DiskType.DISK_CMLC1920;
				
				// Three capacity-suffixed names and the bare "SSD" all fall through to the same
				// DISK_CMLC3840 value.
				case "MLC_3840":
				case "MLC_7680":
				case "MLC_15360":
				case"SSD":
					return global::PEM.Data.DiskType.DISK_CMLC3840;
			}
			return global::PEM.Data.DiskType.DISK_UNKNOWN;
		}
		public static global::PEM.Data.AccessType ToPEM_AccessType(this string accessType)
		{
			if(string.IsNullOrEmpty(accessType)) { return global::PEM.Data.AccessType.ACCESS_UNKNOWN; }

			// Comparison is on the lower-cased input, and each access kind accepts a short form
			// plus spaced, underscored and joined spellings.
			switch(accessType.ToLower())
			{
				case "random":
				case "rnd":
				case "random access":
				case "random_access":
				case "randomaccess":
					return global::PEM.Data.AccessType.ACCESS_RANDOM;
				
				case "sequential":
				case "seq":
				case "sequential access":
				case "sequential_access":
				case "sequentialaccess":
					return global::PEM.Data.AccessType.ACCESS_SEQUENTIAL;
				
				// "file" is treated as another spelling of home-directory access.
				case "home":
				case "file":
				case "home directory":
				case "home_directory":
				case "homedirectory":
					return global::PEM.Data.AccessType.ACCESS_HOME_DIRECTORY;
			}
			return global::PEM.Data.AccessType.ACCESS_UNKNOWN;
		}
		public static global::PEM.Data.PortType ToPEM_PortType(this string portType)
		{
			// Enum.TryParse without the ignoreCase flag is case-sensitive and also accepts numeric
			// strings such as "2", even when no member has that value; null or unmatched text
			// gives PORT_UNKNOWN.
			if(Enum.TryParse(portType, out global::PEM.Data.PortType pt))
			{
				return pt;
			}
			return global::PEM.Data.PortType.PORT_UNKNOWN;
		}
		public static string ConvertPortType(this string portType)
		{
			// Starts from the input so that null, empty or a failed lookup all return the caller's
			// original string.
			string _portType = portType;
			try
			{
				if(!string.IsNullOrEmpty(portType))
				{
					// The resolved enum value is turned back into its name via ToString.
					_portType = global::EnumHelper<global::PEM.Data.PortType>.GetValueFromName(portType).ToString();
				}
			}
			catch(Exception) { }
			return _portType;
		}
		public static global::PEM.Data.VolumeType ToPEM_VolumeType(this string volType)
		{
			if(string.IsNullOrEmpty(volType)) { volType = string.Empty; }
			// Upper-casing makes the match case-insensitive, e.g. "tpvv_comp" gives
			// VOLUME_TPVV_COMP.
			switch(volType.ToUpper())
			{
				case "CPVV":
					return global::PEM.Data.VolumeType.VOLUME_CPVV;
				
				case "TPVV":
					return global::PEM.Data.VolumeType.VOLUME_TPVV;
				
				case "TDVV":
					return global::PEM.Data.VolumeType.VOLUME_TDVV;

				case "CPVV_COMP":
					return global::PEM.Data.VolumeType.VOLUME_CPVV_COMP;

				case "TPVV_COMP":
					return global::PEM.Data.VolumeType.VOLUME_TPVV_COMP;

				case "TDVV_COMP":
					return global::PEM.Data.VolumeType.VOLUME_TDVV_COMP;
			}
			return global::PEM.Data.VolumeType.VOLUME_UNKNOWN;
		}

	}

}
