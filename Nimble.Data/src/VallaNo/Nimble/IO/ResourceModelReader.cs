/*
 * Loads product catalogue data from Excel workbooks into the shared DataModel.Current instance.
 * Read opens the main workbook from a file in the working directory when one exists, otherwise
 * from the assembly's embedded resource. ReadWorkbook then runs one extractor per worksheet in a
 * fixed order; each uses an XmlTableReader to map named columns of every row onto a model object
 * and appends it to a list on the model. ReadDynSKU follows the same file-or-resource pattern for
 * a second workbook and replaces the model's set of valid dynamic SKUs. Failures come back as a
 * failed ServiceResult instead of being thrown.
 */
namespace VallaNo.Nimble.IO
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	using ClosedXML.Excel;

	using VallaNo.Infrastructure;
	using VallaNo.Infrastructure.Data;
	using global::Nimble.Data.Model;
	using VallaNo.ServiceModel;

	/// <summary>
	/// Imports product data from resource into the application
	/// </summary>
	public class ResourceModelReader
	{
		/// <summary>
		/// Excel Workbook to read, as file or resource name
		/// </summary>
		private const string EXCEL_RESOURCE_FILE = "Nimble.Data.NimbleData.xlsx";

		/// <summary>
		/// Second workbook, looked up by ReadDynSKU the same way as the main one: first as a
		/// relative file path, then as a manifest resource name.
		/// </summary>
		private const string DYNSKU_RESOURCE_FILE = "Nimble.Data.valid_sku_list_120318.xlsx";

		private static List<Drive> _allDrives;

		#region Public Methods

		/// <summary>
		/// Reads the Excel workbook from a local file or the embedded resource.
		/// </summary>
		/// <returns>ServiceResult of DataModel</returns>
		public static ServiceResult<DataModel> Read()
		{
			// Starts as Success and is replaced only if an exception escapes; ReadWorkbook already
			// turns workbook errors into a failed result, so this catch mainly receives failures
			// from opening the file or the resource stream.
			ServiceResult<DataModel> result = ServiceResult<DataModel>.Success;
			try
			{
				var watch = System.Diagnostics.Stopwatch.StartNew();
				// File.Exists resolves the relative name against the current working directory, so
				// a copy of the workbook there takes precedence over the embedded resource.
				if (File.Exists(EXCEL_RESOURCE_FILE))
				{
					using (Stream file = new FileStream(EXCEL_RESOURCE_FILE, FileMode.Open, FileAccess.Read))
					{
						result = ReadWorkbook(file);
					}
				}
				else
				{
					// Manifest resource names are dotted full names, so the constant must match
					// the name the assembly gives the embedded file, not just its file name.
					using (Stream file = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_RESOURCE_FILE))
					{
						result = ReadWorkbook(file);
					}
				}
				// The elapsed time covers opening the stream and parsing every sheet; it is not
				// written when opening the stream throws.
				Trace.WriteLine($"Nimble Database Seeding took {watch.ElapsedMilliseconds}ms...");
			}
			catch (Exception ex)
			{
				result = ServiceResult<DataModel>.FromException(ex);
			}
			return result;
		}

		#endregion Public Methods

		/// <summary>
		/// Reads the workbook.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>ServiceResult of DataModel</returns>
		private static ServiceResult<DataModel> ReadWorkbook(Stream stream)
		{
			ServiceResult<DataModel> result = ServiceResult<DataModel>.Success;

			try
			{
				// The extractors write straight into the shared singleton and nothing is cleared
				// first, so a second call appends every row again.
				result.Value = DataModel.Current;

				using (XLWorkbook workbook = new XLWorkbook(stream))
				{
					// Controllers must come before Shelves: both append to model.Chassis, and
					// ExtractControllers reports the full list count, which equals the controller
					// count only because that list is still empty when it runs.
					ExtractControllers(workbook, result.Value);
					ExtractChassis(workbook, result.Value);
					ExtractNICs(workbook, result.Value);
					ExtractSimplifiedNIC(workbook, result.Value);
					// The three drive sheets share one row layout and each fills its own list;
					// Cache is the list created by a property initialiser.
					ExtractDrives(workbook, result.Value.HDD, "HDD");
					ExtractDrives(workbook, result.Value.Cache, "CacheOptions");
					ExtractDrives(workbook, result.Value.SSD, "SSD");
					// Both sheets append to the same DRARORO_SKUs list, so the trace from the
					// second call reports the combined count.
					ExtractParts(workbook, result.Value, "DRARORO SKU Legacy");
					ExtractParts(workbook, result.Value, "DRARORO SKU New");
					ExtractPowerCords(workbook, result.Value);
					ExtractSasCables(workbook, result.Value);
					ExtractCompressionRatios(workbook, result.Value);
					ExtractPerformanceData(workbook, result.Value);
					// An exception in any extractor skips the remaining sheets, yet the lists
					// already filled keep their rows on the shared model even though the result
					// reports failure.
					ExtractCacheRules(workbook, result.Value.CacheRules, "CacheRules");
				}
			}
			catch (Exception ex)
			{
				result = ServiceResult<DataModel>.FromException(ex);
			}
			return result;
		}

		/// <summary>
		/// Extracts the controllers.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		private static void ExtractControllers(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Controllers"))
			{
				while (dataReader.Read())
				{
					// ComponentType "Controller" is what separates these rows from shelves in the
					// shared Chassis list; the flag columns compare to 1, so 0 or any other number
					// becomes false.
					Chassis controller = new Chassis
					{
						Category = dataReader.GetString("Category"),
						CategoryOrder = dataReader.GetInt32("Category_Order"),
						Name = dataReader.GetString("Name"),
						SKU = dataReader.GetString("SKU"),
						Description = dataReader.GetString("Description"),
						StartDate = dataReader.GetDateTime("StartDate"),
						EndDate = dataReader.GetDateTime("EndDate"),
						ComponentType = "Controller",
						Active = dataReader.GetInt32("active") == 1,
						UpgradeOnly = dataReader.GetInt32("sku_valid_for_upgrades_only") == 1,
						PowerConnector = dataReader.GetString("PowerConnector"),
						InputVoltage = dataReader.GetString("InputVoltage"),
						MinInputVoltage = dataReader.GetInt32("MinInputVoltage"),
						Power = dataReader.GetInt32("Power"),
						Cooling = dataReader.GetInt32("Cooling"),
						Weight = dataReader.GetDouble("Weight"),
						Height = dataReader.GetDouble("Height"),
						Width = dataReader.GetDouble("Width"),
						Depth = dataReader.GetDouble("Depth"),
						RackU = dataReader.GetInt32("Rack_Units"),
						MaxCapacityTB = dataReader.GetInt32("MaxCapacityTB"),
						MinCapacityTB = dataReader.GetInt32("MinCapacityTB"),
						MaxCacheTB = dataReader.GetInt32("MaxCacheTB"),
						MaxDedupCapacityTB = dataReader.GetDouble("Max_Dedup_Capacity_TB"),
						MinSSDsForDedup = dataReader.GetInt32("Min_ssds_for_dedup"),
						IsGen5 = dataReader.GetInt32("Gen5") == 1,
						PCISlots = dataReader.GetInt32("PCISlots"),
						SSD_Banks = dataReader.GetInt32("ssd_banks"),
					};

					model.Chassis.Add(controller);
				}
			}
			Trace.WriteLine($"Read {model.Chassis.Count} Controllers from Resource...");
		}

		/// <summary>
		/// Extracts the chassis.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		private static void ExtractChassis(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Shelves"))
			{
				while (dataReader.Read())
				{
					// Systems is split on commas with empty entries dropped and duplicates removed
					// by the hash set, e.g. "A,,B,A" gives {"A","B"}; parts are not trimmed, so
					// "A, B" yields " B" with a leading space.
					Chassis shelf = new Chassis
					{
						Category = dataReader.GetString("Category"),
						Name = dataReader.GetString("Name"),
						SKU = dataReader.GetString("SKU"),
						Description = dataReader.GetString("Description"),
						ComponentType = "Chassis",
						Systems = dataReader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet(),
						StartDate = dataReader.GetDateTime("StartDate"),
						EndDate = dataReader.GetDateTime("EndDate"),
						Active = dataReader.GetInt32("active") == 1,
						UpgradeOnly = dataReader.GetInt32("sku_valid_for_upgrades_only") == 1,
						Power = dataReader.GetInt32("Power"),
						PowerConnector = dataReader.GetString("PowerConnector"),
						InputVoltage = dataReader.GetString("InputVoltage"),
						MinInputVoltage = dataReader.GetInt32("MinInputVoltage"),
						Cooling = dataReader.GetInt32("Cooling"),
						Weight = dataReader.GetDouble("Weight"),
						Height = dataReader.GetDouble("Height"),
						Width = dataReader.GetDouble("Width"),
						Depth = dataReader.GetDouble("Depth"),
						RackU = dataReader.GetInt32("Rack_Units"),
						ChassisMax = dataReader.GetInt32("Max"),
					};
					model.Chassis.Add(shelf);
				}
			}
			// Filters on ComponentType because the list also holds the controllers read earlier.
			Trace.WriteLine($"Read {model.Chassis.Count(x => x.ComponentType == "Chassis")} Exp Shelf from Resource...");
		}

		/// <summary>
		/// Extracts the NICs.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		private static void ExtractNICs(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "NIC"))
			{
				while (dataReader.Read())
				{
					// Each NIC row carries two port groups; note the mapping: the "PortsA" column
					// is the text label (PortsLabelA) and "PortCountA" is the number (PortsA), and
					// likewise for B.
					NIC nic = new NIC
					{
						Name = dataReader.GetString("Name"),
						SKU = dataReader.GetString("SKU"),
						Key = dataReader.GetString("Key"),
						Description = dataReader.GetString("Description"),
						TypeA = dataReader.GetString("TypeA"),
						PortsLabelA = dataReader.GetString("PortsA"),
						PortsA = dataReader.GetInt32("PortCountA"),
						TypeB = dataReader.GetString("TypeB"),
						PortsLabelB = dataReader.GetString("PortsB"),
						PortsB = dataReader.GetInt32("PortCountB"),
						PCISlots = dataReader.GetInt32("PCISlots"),
						StartDate = dataReader.GetDateTime("StartDate"),
						EndDate = dataReader.GetDateTime("EndDate"),
						ComponentType = "NIC",
						Systems = dataReader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet(),

					};

					model.NIC.Add(nic);
				}
			}
			Trace.WriteLine($"Read {model.NIC.Count} NICs from Resource...");
		}

		private static void ExtractSimplifiedNIC(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Simplified_NIC"))
			{
				while (dataReader.Read())
				{
					// Simplified_NIC rows become PCI objects in model.PCI with a single Type and
					// Ports pair; they share ComponentType "NIC" with the full NIC records but
					// live in a separate list.
					PCI pci = new PCI
					{
						Name = dataReader.GetString("Name"),
						SKU = dataReader.GetString("SKU"),
						Key = dataReader.GetString("Key"),
						Description = dataReader.GetString("Description"),
						Type = dataReader.GetString("Type"),
						Ports = dataReader.GetInt32("Ports"),
						StartDate = dataReader.GetDateTime("StartDate"),
						EndDate = dataReader.GetDateTime("EndDate"),
						ComponentType = "NIC",
						Active = dataReader.GetInt32("active") == 1,
					};

					model.PCI.Add(pci);
				}
			}
			Trace.WriteLine($"Read {model.PCI.Count} Simplified_NIC records from Resource...");
		}

		/// <summary>
		/// Extracts the power cords.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		private static void ExtractPowerCords(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Power Cords"))
			{
				while (dataReader.Read())
				{
					// The "Geo" column feeds CountryCode, and the length column is kept as text
					// rather than a number.
					PowerCord powerCord = new PowerCord
					{
						Name = dataReader.GetString("Name"),
						Description = dataReader.GetString("Description"),
						ProductFamily = dataReader.GetString("Product Family"),
						SKU = dataReader.GetString("SKU"),
						CountryCode = dataReader.GetString("Geo"),
						Country = dataReader.GetString("Country"),
						ConnectorType = dataReader.GetString("ConnectorType"),
						Standard = dataReader.GetString("Standard"),
						MaxRating = dataReader.GetString("MaxRating"),
						Volts = dataReader.GetInt32("Volts"),
						Amp = dataReader.GetInt32("Amp"),
						Lenght = dataReader.GetString("Lenght"),
						ShortDescription = dataReader.GetString("DRARORO Short Description"),
						LongDescription = dataReader.GetString("DRARORO Long Description"),
					};

					model.PowerCords.Add(powerCord);
				}
			}
			Trace.WriteLine($"Read {model.PowerCords.Count} Power Cords from Resource...");
		}

		/// <summary>
		/// Extracts the SAS cables.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		private static void ExtractSasCables(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "SAS Cables"))
			{
				while (dataReader.Read())
				{
					// Unlike power cords, SAS cable Length and Quantity are read as integers.
					SasCable sasCable = new SasCable
					{
						Name = dataReader.GetString("Name"),
						Description = dataReader.GetString("Description"),
						ProductFamily = dataReader.GetString("Product Family"),
						ProductCategory = dataReader.GetString("ProductCategory"),
						SKU = dataReader.GetString("SKU"),
						Quantity = dataReader.GetInt32("Quantity"),
						Length = dataReader.GetInt32("Length"),
						ShortDescription = dataReader.GetString("DRARORO Short Description"),
						LongDescription = dataReader.GetString("DRARORO Long Description")
					};

					model.SASCables.Add(sasCable);
				}
			}
			Trace.WriteLine($"Read {model.SASCables.Count} SAS cables from Resource...");
		}

		/// <summary>
		/// Extracts the drives.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="Drives">The collection to add to...</param>
		/// <param name="sheetName">Name of the sheet.</param>
		private static void ExtractDrives(XLWorkbook workbook, List<Drive> Drives, string sheetName)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, sheetName))
			{
				while (dataReader.Read())
				{
					// Enum.Parse matches the "Type" text against DriveEnclosureType names
					// case-sensitively and throws ArgumentException for any other value, which
					// abandons the whole ReadWorkbook pass.
					Drive drive = new Drive
					{
						Systems = dataReader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet(),
						Name = dataReader.GetString("Name"),
						SKU = dataReader.GetString("SKU"),
						Key = dataReader.GetString("Key"),
						Description = dataReader.GetString("Description"),
						HDD_Size_GB = dataReader.GetInt64("hdd_size_gb"),
						SSD_Size_GB = dataReader.GetInt64("ssd_size_gb"),
						num_ssd = dataReader.GetInt32("num_ssd"),
						RawTB = dataReader.GetDouble("RawTB"),
						UsableTB = dataReader.GetDouble("UsableTB"),
						UsableTiB = dataReader.GetDouble("UsableTiB"),
						StartDate = dataReader.GetDateTime("StartDate"),
						EndDate = dataReader.GetDateTime("EndDate"),
						ComponentType = dataReader.GetString("component_type"),
						Active = dataReader.GetInt32("active") == 1,
						EnclosureType = (DriveEnclosureType)Enum.Parse(typeof(DriveEnclosureType), dataReader.GetString("Type")),
					};

					Drives.Add(drive);
				}
			}
			// The count is of the whole target list, and "s" is appended to the sheet name, giving
			// for example "HDDs".
			Trace.WriteLine($"Read {Drives.Count} {sheetName}s from Resource...");
		}

		private static void ExtractCacheRules(XLWorkbook workbook, List<CacheRule> Rules, string sheetName)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, sheetName))
			{
				while (dataReader.Read())
				{
					// Each rule takes the drive pack key from the "Name" column and pairs an HDD
					// capacity with a minimum cache size, both read as 64-bit gigabyte values, for
					// the listed systems.
					CacheRule rule = new CacheRule
					{
						Systems = dataReader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToHashSet(),
						DrivePackKey = dataReader.GetString("Name"),
						CapacityGB = dataReader.GetInt64("hdd_capacity"),
						MinCacheGB = dataReader.GetInt64("min_cache_gb"),
					};
					Rules.Add(rule);
				}
			}
			Trace.WriteLine($"Read {Rules.Count} {sheetName}s from Resource...");
		}

		private static void ExtractPerformanceData(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Performance"))
			{
				while (dataReader.Read())
				{
					// Column suffixes _Off, _1X, _2X and _10X map to the unsuffixed, _1X, _2X and
					// _10X property groups; random figures are read as Int64 and sequential ones
					// as double.
					ArrayPerformance performance = new ArrayPerformance
					{
						Controller = dataReader.GetString("Controller").Trim(),
						RandomMixed4K = dataReader.GetInt64("Random_Mixed_Off"),
						RandomRead4K = dataReader.GetInt64("Random_Read_Off"),
						RandomWrite4K = dataReader.GetInt64("Random_Write_Off"),
						SequentialRead256K = dataReader.GetDouble("Sequential_Read_Off"),
						SequentialWrite256K = dataReader.GetDouble("Sequential_Write_Off"),

						RandomMixed4K_1X = dataReader.GetInt64("Random_Mixed_1X"),
						RandomRead4K_1X = dataReader.GetInt64("Random_Read_1X"),
						RandomWrite4K_1X = dataReader.GetInt64("Random_Write_1X"),
						SequentialRead256K_1X = dataReader.GetDouble("Sequential_Read_1X"),
						SequentialWrite256K_1X = dataReader.GetDouble("Sequential_Write_1X"),

						RandomMixed4K_2X = dataReader.GetInt64("Random_Mixed_2X"),
						RandomRead4K_2X = dataReader.GetInt64("Random_Read_2X"),
						RandomWrite4K_2X = dataReader.GetInt64("Random_Write_2X"),
						SequentialRead256K_2X = dataReader.GetDouble("Sequential_Read_2X"),
						SequentialWrite256K_2X = dataReader.GetDouble("Sequential_Write_2X"),

						RandomMixed4K_10X = dataReader.GetInt64("Random_Mixed_10X"),
						RandomRead4K_10X = dataReader.GetInt64("Random_Read_10X"),
						RandomWrite4K_10X = dataReader.GetInt64("Random_Write_10X"),
						SequentialRead256K_10X = dataReader.GetDouble("Sequential_Read_10X"),
						SequentialWrite256K_10X = dataReader.GetDouble("Sequential_Write_10X")
					};

					model.PerformanceData.Add(performance);
				}
			}
			Trace.WriteLine($"Read {model.PerformanceData.Count} Performance Datapointsfrom Resource...");
		}

		/// <summary>
		/// Builds a new list from the sheet without touching the model, then renumbers unique_id
		/// from Index upward.
		/// </summary>
		private static List<NimbleSKU> ExtractNimbleSKUs(XLWorkbook workbook, string sheetName, int Index)
		{
			List<NimbleSKU> Collection = new List<NimbleSKU>();

			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, sheetName))
			{
				while (dataReader.Read())
				{
					NimbleSKU sku = new NimbleSKU
					{
						unique_id = dataReader.GetInt32("unique_id"),
						dynamic_sku = dataReader.GetString("dynamic_sku").Trim(),
						product_family = dataReader.GetString("product_family"),
						product = dataReader.GetString("product"),
						component_type = dataReader.GetString("component_type"),
						component = dataReader.GetString("component"),
						draroro_product_sku = dataReader.GetString("draroro_product_sku"),
						description = dataReader.GetString("description"),
						dynamic_sku_name = dataReader.GetString("dynamic_sku_name").Trim(),
						sku_valid_for_upgrades_only = dataReader.GetInt32("sku_valid_for_upgrades_only"),
						start_date = dataReader.GetDateTime("start_date"),
						end_date = dataReader.GetDateTime("end_date"),
						first_release = dataReader.GetString("first_release"),

					};
					Collection.Add(sku);
				}
			}
			// Handle duplicates.  the unique ID is in reality the dynamic SKU number, but some dynamic SKUs have multiple components.
			foreach (var group in Collection.GroupBy(x => x.unique_id))
			{
				foreach (var item in group)
				{
					item.unique_id = Index;
				}
				// Index is a by-value parameter, so the caller never sees the final counter.
				Index += 1;
			}

			Trace.WriteLine($"Read {Collection.Count} {sheetName} from Resource...");
			return Collection;
		}

		private static void ExtractCompressionRatios(XLWorkbook workbook, DataModel model)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, "Compression"))
			{
				while (dataReader.Read())
				{
					// EstimatedRatio comes from the cumulative_reduction column, and the five
					// percentile columns are copied as read.
					ApplicationCompression compression = new ApplicationCompression
					{
						Name = dataReader.GetString("Application").Trim(),
						EstimatedRatio = dataReader.GetDouble("cumulative_reduction"),
						GuaranteedRatio = dataReader.GetDouble("Ratio_for_Guarantee"),
						Pctl_10 = dataReader.GetDouble("pctl_10"),
						Pctl_20 = dataReader.GetDouble("pctl_20"),
						Pctl_50 = dataReader.GetDouble("pctl_50"),
						Pctl_80 = dataReader.GetDouble("pctl_80"),
						Pctl_90 = dataReader.GetDouble("pctl_90")
					};

					model.ApplicationCompressionRatios.Add(compression);
				}
			}
			Trace.WriteLine($"Read {model.ApplicationCompressionRatios.Count} Compression ratios from Resource...");
		}

		/// <summary>
		/// Extracts the DRARORO SKUs.
		/// </summary>
		/// <param name="workbook">The workbook.</param>
		/// <param name="model">The model.</param>
		/// <param name="sheetName">Name of the sheet.</param>
		private static void ExtractParts(XLWorkbook workbook, DataModel model, string sheetName)
		{
			using (XmlTableReader dataReader = XmlTableReader.Create(workbook, sheetName))
			{
				while (dataReader.Read())
				{
					global::Nimble.Data.Model.SKU sku = new global::Nimble.Data.Model.SKU
					{
						// The "Part no." column feeds NimbleSKU and the "SKU" column feeds
						// PartNumber; every field is trimmed.
						NimbleSKU = dataReader.GetString("Part no.").Trim(),
						PartNumber = dataReader.GetString("SKU").Trim(),
						ShortDescription = dataReader.GetString("DRARORO Short Description").Trim(),
						Description = dataReader.GetString("DRARORO Long Description").Trim(),
						NimbleSKUtype = dataReader.GetString("Nimble SKU type").Trim(),
					};
					model.DRARORO_SKUs.Add(sku);
				}
			}
			Trace.WriteLine($"Read {model.DRARORO_SKUs.Count} DRARORO SKUs from Resource...");
		}

		public static ServiceResult<DataModel> ReadDynSKU()
		{
			ServiceResult<DataModel> result = ServiceResult<DataModel>.Success;
			try
			{
				// Works on the same shared instance that Read fills, but neither method depends on
				// the other having run.
				result.Value = DataModel.Current;
				if (File.Exists(DYNSKU_RESOURCE_FILE))
				{
					using (Stream file = new FileStream(DYNSKU_RESOURCE_FILE, FileMode.Open, FileAccess.Read))
					{
						ImportDynSKUWorkbook(file, result.Value);
					}
				}
				else
				{
					using (Stream file = Assembly.GetExecutingAssembly().GetManifestResourceStream(DYNSKU_RESOURCE_FILE))
					{
						ImportDynSKUWorkbook(file, result.Value);
					}
				}
			}
			catch (Exception ex)
			{
				result = ServiceResult<DataModel>.FromException(ex);
			}
			return result;
		}

		private static void ImportDynSKUWorkbook(Stream stream, DataModel model)
		{

			using (XLWorkbook wb = new XLWorkbook(stream))
			{
				// Uses the first worksheet whatever its name, skips rows whose first cell is an
				// empty string, and takes the first field of each remaining row.
				IEnumerable<string> skus = wb.Worksheet(1).GetTableRange()
					 .DataRange.Rows()
					 .Where(r => !String.IsNullOrEmpty(r.FirstCell().GetString()))
					 .Select(r => r.Field(0).GetString()).Distinct();

				// Assigns a new set rather than adding to the old one, so a repeated call keeps
				// only the latest workbook's SKUs; lookups use the default case-sensitive string
				// comparer.
				model.ValidDynamicSKUs = new HashSet<string>(skus);
			}

		}
	}
}
