/*
 * Loads the hardware and pricing catalogue from an Excel workbook into a DataModel and then links
 * each storage array to the parts that fit it. Read opens a workbook file in the working directory
 * when one exists, or else the manifest resource embedded in the executing assembly under the same
 * name. ReadWorkbook hands the open workbook to one Extract method per sheet, and each of those
 * fills one list on the model. SetOptionTree must run after every sheet has been read, because it
 * filters the drive, enclosure, adapter, service processor, SCM and chassis lists into per-array
 * option lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Infra = VallaNo.Infrastructure;
using VallaNo.StoreServ.Data;
using Newtonsoft.Json;
using VallaNo.ServiceModel;

namespace VallaNo.StoreServ.IO
{
    using Data = VallaNo.Infrastructure.Data;

    /// <summary>
    /// Stateless static reader. The only state it touches is the DataModel obtained from
    /// DataModel.Current, which ReadWorkbook fills and SetOptionTree then links.
    /// </summary>
    public static class ResourceModelReader
    {
        /// <summary>
        /// Serves both as a relative file path and as a manifest resource name. File.Exists
        /// resolves a relative path against the process working directory, so a workbook with this
        /// exact name there is read instead of the embedded copy.
        /// </summary>
        private const string EXCEL_RESOURCE_FILE = @"StoreServ.Data.StoreServ.xlsx";

        /// <summary>
        /// Returns the populated model wrapped in a ServiceResult. The result starts as Success, is
        /// replaced by what ReadWorkbook returns, and is then linked in place by SetOptionTree.
        /// Exceptions from reading, parsing or linking are not turned into a failed result; they
        /// leave this method.
        /// </summary>
        public static ServiceResult<DataModel> Read()
        {
            ServiceResult<DataModel> result = ServiceResult<DataModel>.Success;

            try
            {
                // Started before the workbook is opened, so the logged time covers opening,
                // reading every sheet and linking the option lists.
                Stopwatch timer = Stopwatch.StartNew();

                // A loose file takes precedence. The embedded resource is used only when no file
                // with that relative name exists.
                if (File.Exists(EXCEL_RESOURCE_FILE))
                {
                    // Opened read-only. The using block disposes the stream once ReadWorkbook has
                    // returned, after the whole workbook has been consumed.
                    using (Stream stream = new FileStream(EXCEL_RESOURCE_FILE, FileMode.Open, FileAccess.Read))
                    {
                        result = ReadWorkbook(stream);
                    }
                }
                else
                {
                    // The same constant is used as the manifest resource name, so the embedded
                    // workbook must carry exactly this name inside the executing assembly.
                    using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EXCEL_RESOURCE_FILE))
                    {
                        result = ReadWorkbook(stream);
                    }
                }

                // Must follow ReadWorkbook. It reads the lists that the Extract methods create and
                // writes the per-array option lists back onto the same array objects.
                SetOptionTree(result);

                // Written through Trace, so the timing shows only where trace listeners are
                // configured.
                Trace.WriteLine($"3PAR Database Seeding took {timer.ElapsedMilliseconds}ms...");
            }
            catch (Exception e)
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see where the read actually failed.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Builds the option tree in place. For every array it keeps only the catalogue entries
        /// that match that array. Each per-array list is a new list created by ToList, but it holds
        /// the same specification objects as the global lists, so one drive can appear under
        /// several arrays. Running it twice recomputes the lists rather than appending to them.
        /// </summary>
        private static void SetOptionTree(ServiceResult<DataModel> result)
        {            
            try
            {
                foreach (StorageArraySpecifications item in result.Value.StorageArrays)
                {
                    // Systems is a list of strings, so Contains checks for an exact whole element.
                    // A drive whose Systems cell is "A,B" belongs to arrays whose Model is exactly
                    // "A" or "B". It does not match "AB", and it does not match " B" either,
                    // because the split never trims spaces.
                    item.Drives = result.Value.Drives.Where(x => x.Systems.Contains(item.Model)).ToList();
                    // An enclosure needs two matches: the same Integration string as the array and
                    // the array's Model listed in its Systems. An enclosure listed for the model
                    // but with another Integration value is left out.
                    item.Enclosures = result.Value.Enclosures.Where(x => x.Integration.Equals(item.Integration) && x.Systems.Contains(item.Model)).ToList();
                    // Adapters are matched on Family alone, by exact string equality. The Systems
                    // column does not take part here.
                    item.HostBusAdapters = result.Value.HostBusAdapters.Where(x => x.Family.Equals(item.Family)).ToList();
                    // Family here is a string, so Contains is a substring test rather than a list
                    // lookup. A processor whose Family is "F1/F2" is attached to arrays of family
                    // "F1" and of family "F2", and also to any array whose Family is a substring
                    // of it.
                    item.ServiceProcessors = result.Value.ServiceProcessors.Where(x => x.Family.Contains(item.Family)).ToList();
                    // Uses the same substring test on Family as the service processors. The
                    // Systems list that ExtractSCMCards reads is not consulted when linking.
                    item.SCM = result.Value.SCMCards.Where(x => x.Family.Contains(item.Family)).ToList();
                    // Chassis follow the same exact-element rule on Systems as drives. The array's
                    // ChassisPartNumber does not take part in this filter.
                    item.Chassis = result.Value.Chassis.Where(x => x.Systems.Contains(item.Model)).ToList();
                }
            }
            catch (Exception e)
            {
                throw;
            }
        }

        /// <summary>
        /// Fills the object returned by DataModel.Current and returns it as the result value. Each
        /// Extract call replaces one list on that object rather than appending to it, so reading
        /// again rebuilds the catalogue from scratch. The sheets are read independently, so their
        /// order here does not matter to any later step.
        /// </summary>
        private static ServiceResult<DataModel> ReadWorkbook(Stream stream)
        {
            ServiceResult<DataModel> result = ServiceResult<DataModel>.Success;

            try
            {
                // The model comes from DataModel.Current instead of being constructed here, so the
                // lists filled below land on the object that this property returns.
                result.Value = DataModel.Current;
                // The workbook is disposed when the block ends. The caller's using block still
                // owns the stream and disposes it afterwards.
                using (XLWorkbook workbook = new XLWorkbook(stream))
                {
                    ExtractStorageArrays(workbook, result.Value);
                    ExtractEnclosures(workbook, result.Value);
                    ExtractChassis(workbook, result.Value);
                    ExtractHBAs(workbook, result.Value);
                    ExtractDrives(workbook, result.Value);
                    ExtractSCMCards(workbook, result.Value);
                    ExtractSKUs(workbook, result.Value);
                    ExtractServiceProcessors(workbook, result.Value);
                    ExtractRacks(workbook, result.Value);                    
                    ExtractLicenses(workbook, result.Value);
                    ExtractDataReductionTemplates(workbook, result.Value);
                    ExtractSASCagesConfiguration(workbook, result.Value);
                }
            }
            catch (Exception e)
            {
                throw;
            }


            return result;
        }

        /// <summary>
        /// Each row of the "Arrays" sheet becomes one StorageArraySpecifications. The numeric and
        /// boolean getters are given a second argument, 0 or false, beside the column name. The
        /// per-array option lists are not set here; SetOptionTree fills them after every sheet has
        /// been read.
        /// </summary>
        private static void ExtractStorageArrays(XLWorkbook workbook, DataModel model)
        {
            // A fresh list is assigned before reading, so any arrays from an earlier read are
            // dropped.
            model.StorageArrays = new List<StorageArraySpecifications>();

            // The reader is bound to one sheet by its name. Read advances one data row per call
            // and returns false when no rows remain, which ends the loop.
            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Arrays"))
            {
                while (reader.Read())
                {
                    // Several properties come from columns with different names:
                    // DefaultChassisPartNumber feeds ChassisPartNumber, Watts feeds Power,
                    // MaxCapacity feeds MaxCapacityTiB, AutoRAID feeds IsAutoRAID and PCI_Slots
                    // feeds PCISlots. Renaming a column in the workbook means changing the string
                    // here. Model, Family and Integration are the keys that SetOptionTree matches
                    // against.
                    var specifications = new StorageArraySpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Model = reader.GetString("Model"),
                        Name = reader.GetString("Name"),
                        Brand = reader.GetString("Brand"),
                        Integration = reader.GetString("Integration"),
                        Description = reader.GetString("Description"),
                        PartNumber = reader.GetString("PartNumber"),
                        ChassisPartNumber = reader.GetString("DefaultChassisPartNumber"),
                        Family = reader.GetString("Family"),
                        MenuGroup = reader.GetString("MenuGroup"),
                        MinDrives = reader.GetInt32("MinDrives", 0),
                        MaxDrives = reader.GetInt32("MaxDrives", 0),
                        MinSSD = reader.GetInt32("MinSSD", 0),
                        MaxSSD = reader.GetInt32("MaxSSD", 0),
                        DriveIncrement = reader.GetInt32("DriveIncrement", 0),
                        Nodes = reader.GetInt32("Nodes", 0),
                        MaxNodes = reader.GetInt32("MaxNodes", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        RackU = reader.GetInt32("RackU", 0),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),
                        MaxCapacityTiB = reader.GetDouble("MaxCapacity", 0),
                        MaxSSDCapacityTiB = reader.GetDouble("MaxSSDCapacityTiB", 0),
                        MaxEnclosures = reader.GetInt32("MaxEnclosures", 0),
                        DataCacheGB = reader.GetInt32("DataCacheGB", 0),
                        FlashCacheGB = reader.GetInt32("FlashCacheGB", 0),
                        OnNodeCacheGB = reader.GetInt32("OnNodeCacheGB", 0),
                        DriveBays = reader.GetInt32("DriveBays", 0),
                        MaxHostPorts = reader.GetInt32("MaxHostPorts", 0),
                        MaxUsableFileCapacityTiB = reader.GetInt32("MaxUsableFileCapacityTiB", 0),
                        AcousticsMin = reader.GetDouble("AcousticsMin", 0),
                        AcousticsMax = reader.GetDouble("AcousticsMax", 0),
                        HostPorts = reader.GetInt32("HostPorts", 0),
                        HostPortType = reader.GetString("HostPortType"),
                        OnboardNetworkPortPerNodePair = reader.GetInt32("OnboardNetworkPortPerNodePair", 0),
                        OnboardNetworkPortType = reader.GetString("OnboardNetworkPortType"),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        Processors = reader.GetString("Processors"),
                        Category = reader.GetString("Category"),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate"),
                        IsAutoRAID = reader.GetBoolean("AutoRAID", false),
                        PCISlots = reader.GetInt32("PCI_Slots", 0),
                        IsSelectableChainDepth = reader.GetBoolean("SelectableChainDepth", false)
                    };

                    model.StorageArrays.Add(specifications);
                }
            }
            // Logs the row count once the sheet has been read, which gives a quick check that the
            // sheet was found and parsed.
            Trace.WriteLine($"Read {model.StorageArrays.Count} Arrays from Resource...");
        }

        private static void ExtractSCMCards(XLWorkbook workbook, DataModel model)
        {
            model.SCMCards = new List<SCMSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "SCM"))
            {
                while (reader.Read())
                {
                    // The card's Model is taken from the "Name" column. The comma-separated
                    // Systems cell is split with empty entries removed, so "A,,B" gives two
                    // systems, but the pieces keep any spaces they contain.
                    var specifications = new SCMSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        Model = reader.GetString("Name"),
                        Family = reader.GetString("Family"),
                        Type = reader.GetString("Type"),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate")
                    };

                    model.SCMCards.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.SCMCards.Count} SCM Cards from Resource...");
        }

        private static void ExtractSKUs(XLWorkbook workbook, DataModel model)
        {
            model.SKUs = new List<SKU>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "SKUs"))
            {
                while (reader.Read())
                {
                    // SKUs carry no Id. A row maps its list price to Price, keyed only by the part
                    // number taken from the sheet.
                    var specifications = new SKU()
                    {
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        Price = reader.GetDouble("ListPrice", 0)
                    };

                    model.SKUs.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.SKUs.Count} SKUs from Resource...");
        }

        private static void ExtractEnclosures(XLWorkbook workbook, DataModel model)
        {
            model.Enclosures = new List<StorageEnclosureSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Enclosures"))
            {
                while (reader.Read())
                {
                    // Systems and Integration together decide which arrays an enclosure is offered
                    // for in SetOptionTree. Integration must equal the array's value exactly,
                    // including case, because string.Equals compares ordinally.
                    var specifications = new StorageEnclosureSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Model = reader.GetString("Model"),
                        Family = reader.GetString("Family"),
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        Integration = reader.GetString("Integration"),
                        DriveBays = reader.GetInt32("DriveBays", 0),
                        DriveFormFactor = reader.GetString("DriveFormFactor"),
                        DriveIncrement = reader.GetInt32("DriveIncrement", 0),
                        RackU = reader.GetInt32("RackU", 0),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        AcousticsMin = reader.GetDouble("AcousticsMin", 0),
                        AcousticsMax = reader.GetDouble("AcousticsMax", 0),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate")
                    };

                    model.Enclosures.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.Enclosures.Count} Enclosures from Resource...");
        }

        private static void ExtractHBAs(XLWorkbook workbook, DataModel model)
        {
            model.HostBusAdapters = new List<HostBusAdapterSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "HBA"))
            {
                while (reader.Read())
                {
                    // Family is the only field SetOptionTree uses to attach adapters to arrays.
                    // The A and B port groups are read as separate type and count columns,
                    // alongside a separate TotalPorts column.
                    var specifications = new HostBusAdapterSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Model = reader.GetString("Model"),
                        Family = reader.GetString("Family"),
                        PEM_PortType = reader.GetString("PEM_PortType"),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        PortTypeA = reader.GetString("PortTypeA"),
                        PortTypeB = reader.GetString("PortTypeB"),
                        PortsA = reader.GetInt32("PortsA",0),
                        PortsB = reader.GetInt32("PortsB", 0),
                        TotalPorts = reader.GetInt32("TotalPorts", 0),
                        MaxPerNode = reader.GetInt32("MaxPerNode", 0),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate")
                    };

                    model.HostBusAdapters.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.HostBusAdapters.Count} HBAs from Resource...");
        }

        private static void ExtractDrives(XLWorkbook workbook, DataModel model)
        {
            model.Drives = new List<DriveSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Drives"))
            {
                while (reader.Read())
                {
                    // Capacities are read as 64-bit integers, so values larger than the 32-bit
                    // range used for the other counts can be stored. Both a decimal GB value and a
                    // binary GiB value come from their own columns rather than being computed one
                    // from the other.
                    var specifications = new DriveSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Model = reader.GetString("Model"),
                        Family = reader.GetString("Family"),
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        PartNumberFIPS = reader.GetString("PartNumberFIPS"),
                        DescriptionFIPS = reader.GetString("DescriptionFIPS"),
                        Type = reader.GetString("Type"),
                        MediaType = reader.GetString("MediaType"),
                        FormFactor = reader.GetString("FormFactor"),
                        CapacityGB = reader.GetInt64("CapacityGB",0),
                        CapacityGiB = reader.GetInt64("CapacityGiB", 0),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate"),
                        RPMx1000 = reader.GetDouble("RPMx1000", 0),
                    };

                    model.Drives.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.Drives.Count} Drives from Resource...");
        }

        private static void ExtractLicenses(XLWorkbook workbook, DataModel model)
        {
            model.Licenses = new List<SoftwareLicenseSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Licenses"))
            {
                while (reader.Read())
                {
                    // Licenses keep their Systems list, but SetOptionTree does not attach them to
                    // arrays. Callers filter them from model.Licenses themselves.
                    var specifications = new SoftwareLicenseSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        Name = reader.GetString("Name"),
                        Family = reader.GetString("Family"),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                    };

                    model.Licenses.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.Licenses.Count} Licenses from Resource...");
        }

        private static void ExtractRacks(XLWorkbook workbook, DataModel model)
        {
            model.Racks = new List<RackSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Racks"))
            {
                while (reader.Read())
                {
                    // Racks are matched to nothing during linking. Depth and RackU are plain
                    // integers straight from the sheet.
                    var specifications = new RackSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Depth = reader.GetInt32("Depth", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        RackU = reader.GetInt32("RackU", 0),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        IsObsolete = reader.GetBoolean("IsObsolete", false)
                    };

                    model.Racks.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.Racks.Count} Racks from Resource...");
        }

        private static void ExtractChassis(XLWorkbook workbook, DataModel model)
        {
            model.Chassis = new List<ChassisSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Chassis"))
            {
                while (reader.Read())
                {
                    // Chassis are attached to arrays through the Systems list alone. Nodes here is
                    // the chassis's own column and is not compared with the array's Nodes.
                    var specifications = new ChassisSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        RackU = reader.GetInt32("RackU", 0),
                        Nodes = reader.GetInt32("Nodes", 0),
                        Family = reader.GetString("Family"),
                        Model = reader.GetString("Model"),
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),                        
                        IsObsolete = reader.GetBoolean("IsObsolete", false),
                        StartDate = reader.GetDateTime("StartDate"),
                        EndDate = reader.GetDateTime("EndDate")
                    };

                    model.Chassis.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.Chassis.Count} Chassis from Resource...");
        }

        private static void ExtractServiceProcessors(XLWorkbook workbook, DataModel model)
        {
            model.ServiceProcessors = new List<ServiceProcessorSpecifications>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "SP"))
            {
                while (reader.Read())
                {
                    // Service processors are linked by a substring test on Family in
                    // SetOptionTree, so their Family cell may name several array families in one
                    // string.
                    var specifications = new ServiceProcessorSpecifications()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Model = reader.GetString("Model"),
                        Family = reader.GetString("Family"),
                        Power = reader.GetDouble("Watts", 0),
                        PowerIddle = reader.GetDouble("Watts_Iddle", 0),
                        BTU = reader.GetDouble("BTU", 0),
                        BTUIddle = reader.GetDouble("BTU_Iddle", 0),
                        Weight = reader.GetDouble("Weight", 0),
                        RackU = reader.GetInt32("RackU", 0),
                        PartNumber = reader.GetString("PartNumber"),
                        Description = reader.GetString("Description"),
                        IsObsolete = reader.GetBoolean("IsObsolete", false)
                    };

                    model.ServiceProcessors.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.ServiceProcessors.Count} SP from Resource...");
        }

        private static void ExtractDataReductionTemplates(XLWorkbook workbook, DataModel model)
        {
            model.DataReductionTemplates = new List<DataReductionSpecification>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Data Reduction"))
            {
                while (reader.Read())
                {
                    // The dataset label comes from the "Dataset" column. The ratios and the
                    // DDS_Pct percentage are stored exactly as written in the sheet; nothing in
                    // this method derives one from another.
                    var specifications = new DataReductionSpecification()
                    {
                        Id = reader.GetInt32("Id", 0),
                        Name = reader.GetString("Dataset"),
                        Description = reader.GetString("Description"),
                        ReductionRatio = reader.GetDouble("ReductionRatio", 0),
                        DedupRatio = reader.GetDouble("DeduplicationRatio", 0),
                        CompressionRatio = reader.GetDouble("CompressionRatio", 0),
                        DDSPercent = reader.GetDouble("DDS_Pct", 0)
                    };

                    model.DataReductionTemplates.Add(specifications);
                }
            }
            Trace.WriteLine($"Read {model.DataReductionTemplates.Count} DataReductionTemplates from Resource...");
        }

        private static void ExtractSASCagesConfiguration(XLWorkbook workbook, DataModel model)
        {
            model.CageConfigurations = new List<CablingConfiguration>();

            using (Data.XmlTableReader reader = Data.XmlTableReader.Create(workbook, "Cage Configurations"))
            {
                while (reader.Read())
                {
                    // The sheet columns SplitCage, DirectConnect, MixDaisyDirect and DaisyChain
                    // feed the matching Max properties, and the HBA column feeds AdditionalHBA.
                    // These configurations are not linked to arrays here.
                    var specifications = new CablingConfiguration()
                    {
                        Systems = reader.GetString("Systems").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        Name = reader.GetString("Name"),
                        Nodes = reader.GetInt32("Nodes", 0),
                        SplitCageMax = reader.GetInt32("SplitCage", 0),
                        DirectConnectMax = reader.GetInt32("DirectConnect", 0),
                        MixedMax = reader.GetInt32("MixDaisyDirect", 0),
                        DaisyChainMax = reader.GetInt32("DaisyChain", 0),
                        AdditionalHBA = reader.GetBoolean("HBA", false),
                        OptimizedNumCages = reader.GetString("OptimizedNumEnclosures").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()
                    };

                    model.CageConfigurations.Add(specifications);
                }
            }
            // Last sheet read. Once this returns, ReadWorkbook hands the filled model back, and
            // Read then runs SetOptionTree on it.
            Trace.WriteLine($"Read {model.CageConfigurations.Count} CageConfigurations from Resource...");
        }
    }
}
