using System.Collections.Generic;
using System.Linq;
using VallaNo.Services.StoreServ;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.IO;
using PEM.Data;

namespace VallaNo.StoreServ
{
    /// <summary>
    /// Provides static methods for access QuickSpec data and other references in the solution.
    /// Also static references to things like Data, Third Party references
    /// </summary>
    public static class QuickSpecs
    {
        /// <summary>
        /// Filled lazily from the full table on first read; a value assigned through the setter
        /// replaces it.
        /// </summary>
        private static List<Raid> _raidlevels;

        public static DataModel Data { get; set; }
        public static IStoreServService StoreServ { get; set; } = new StoreServService();

        /// <summary>
        /// The global possible list of raid enumerations similar to what is in the UI.
        /// </summary>
        public static List<Raid> Raidlevels
        {
            get
            {
                if (_raidlevels == null)
                {

                    _raidlevels = GetAllRaidLevels();
                }
                return _raidlevels;
            }
            set { _raidlevels = value; }
        }

        // Returns based on the string specified
        public static Raid GetRaidLevel(string raid)
        {
            if (string.IsNullOrEmpty(raid))
                return null;

            // Matching ignores case and reads from a fresh full table, not from Raidlevels, so
            // assigning Raidlevels does not change lookups. Unknown names return null.
            return GetAllRaidLevels().Where(x => (x.Name.ToLower() == raid.ToLower())).FirstOrDefault();
        }

        /// <summary>
        /// Return a list of Raids depending upon auto raid and flashcache status
        /// </summary>
        /// <param name="storageArray"></param>
        /// <param name="IsAFC"></param>
        /// <returns></returns>
        public static List<Raid> GetRaidLevels(StorageArray storageArray, bool IsAFC)
        {
            // The 600 family is checked before IsAFC, so a 600 array gets only the RAID 6 layouts
            // even with flash cache on.
            if (storageArray?.Specifications.Family == "600")
            {
                return new List<Raid>()
                {
                    new Raid("Raid 6 (4+2)", 6, 3, 12, 6, 1.5, 6.0, true, 3),
                    new Raid("Raid 6 (6+2)", 6, 4, 16, 8, 1.3333333333333333, 6.0, true, 3),
                    new Raid("Raid 6 (8+2)", 6, 5, 20, 10, 1.25, 6.0, true, 3),
                    new Raid("Raid 6 (10+2)", 6, 6, 24, 12, 1.2, 6.0, true, 3)
                };
            }

            // With flash cache, only RAID 0 and RAID 1 are offered.
            if (IsAFC)
            {
                return new List<Raid>()
                {
                    new Raid("Raid 0", 1, 0, 1, 1, 1, 1, false, 0),
                    new Raid("Raid 1", 1, 2, 4, 2, 2, 2, true, 1)
                };
            }

            // Full list of raid configurations
            return new List<Raid>()
            {
                new Raid("Raid 6 (4+2)", 6, 3, 12, 6, 1.5, 6.0, true, 3),
                new Raid("Raid 6 (6+2)", 6, 4, 16, 8, 1.3333333333333333, 6.66, true, 3),
                new Raid("Raid 6 (8+2)", 6, 5, 20, 10, 1.25, 6.0, true, 3),
                new Raid("Raid 6 (10+2)", 6, 6, 24, 12, 1.2, 6.66, true, 3),
                new Raid("Raid 6 (14+2)", 6, 8, 32, 16, 1.1428571428571428, 6.0, true, 3),
                new Raid("Raid 5 (2+1)", 5, 3, 6, 3, 1.5, 4.0, false, 2),
                new Raid("Raid 5 (3+1)", 5, 4, 8, 4, 1.3333333333333333, 4.0, false, 2),
                new Raid("Raid 5 (4+1)", 5, 5, 10, 5, 1.25, 4.0, false, 2),
                new Raid("Raid 5 (5+1)", 5, 6, 12, 6, 1.2, 4.0, false, 2),
                new Raid("Raid 5 (6+1)", 5, 7, 14, 7, 1.1666666666666667, 4.0, false, 2),
                new Raid("Raid 5 (7+1)", 5, 8, 16, 8, 1.1428571428571428, 4.0, false, 2),
                new Raid("Raid 5 (8+1)", 5, 9, 18, 9, 1.125, 4.0, false, 2),
                new Raid("Raid 1", 1, 2, 4, 2, 2, 2, true, 1)
            };
        }

        // A fairly complete list of possible raid configurations
        private static List<Raid> GetAllRaidLevels()
        {
            return new List<Raid>()
            {
                new Raid("Raid 0", 1, 0, 1, 1, 1.0, 1.0, false, 0),
                new Raid("Raid 1", 1, 2, 4, 2, 2.0, 2.0, true, 1),
                new Raid("Raid 5 (2+1)", 5, 3, 6, 3, 1.5, 4.0, false, 2),
                new Raid("Raid 5 (3+1)", 5, 4, 8, 4, 1.3333333333333333, 4.0, false, 2),
                new Raid("Raid 5 (4+1)", 5, 5, 10, 5, 1.25, 4.0, false, 2),
                new Raid("Raid 5 (5+1)", 5, 6, 12, 6, 1.2, 4.0, false, 2),
                new Raid("Raid 5 (6+1)", 5, 7, 14, 7, 1.1666666666666667, 4.0, false, 2),
                new Raid("Raid 5 (7+1)", 5, 8, 16, 8, 1.1428571428571428, 4.0, false, 2),
                new Raid("Raid 5 (8+1)", 5, 9, 18, 9, 1.125, 4.0, false, 2),
                new Raid("Raid 6 (4+2)", 6, 3, 12, 6, 1.5, 6.0, true, 3),
                new Raid("Raid 6 (6+2)", 6, 4, 16, 8, 1.3333333333333333, 6.66, true, 3),
                new Raid("Raid 6 (8+2)", 6, 5, 20, 10, 1.25, 6.0, true, 3),
                new Raid("Raid 6 (10+2)", 6, 6, 24, 12, 1.2, 6.66, true, 3),
                new Raid("Raid 6 (14+2)", 6, 8, 32, 16, 1.1428571428571428, 6.0, true, 3)
            };
        }

        /// <summary>
        /// Returns a StorageSpecification object based upon a model number.
        /// </summary>
        /// <param name="model">Required. The model number STRING to use.</param>
        /// <param name="nodes">Optional. the node count. if nodecount is greater than
        /// max node count, use the max node count for this array model, otherwise
        /// use the specified node count.</param>
        /// <returns>A StorageArraySpecification that has the nodecount and matches specified model.</returns>
        public static StorageArraySpecifications GetArrayByModel(string model, int nodes = 2)
        {
            // Returns null when nothing matches, either the model or the clamped node count.
            StorageArraySpecifications specs = null;

            //Find the max nodes for this array.
            var models = Data?.StorageArrays?.Where(x => x.Model == model);
            // If Data or its array list is null, models is null here and Any() throws.
            if (models.Any())
            {
                // If the node count specified is greater than
                // then use what is available
                nodes = System.Math.Min(nodes, models.FirstOrDefault().MaxNodes);
                specs = models.Where(x => x.Nodes == nodes).FirstOrDefault();
            }
            else
                Trace.WriteLine($"ERROR: Cannot find specifications for {model}");

            return specs;
        }

        /// <summary>
        /// This returns the drive specifications that are supported by this array.
        /// </summary>
        /// <param name="ArrayModel">The Array Model as a Target Specification</param>
        /// <returns> A Collection of drives specifications that are supported.</returns>
        public static IEnumerable<DriveSpecifications> GetSupportedDrives(string ArrayModel)
        {
            // Matching is by Contains on each drive's Systems value, so a drive matches any array
            // model listed there. The empty result is still returned after logging.
            var driveSpecs = Data?.Drives?.Where(x => x.Systems.Contains(ArrayModel));
            if (!driveSpecs.Any())
                Trace.WriteLine($"ERROR: Cannot find drive specifications for {ArrayModel}");

            return driveSpecs;
        }

        public static int GetMaxSupportedNodes(string ArrayModel)
        {
            // Throws when no array matches, because Max has nothing to work on.
            return Data.StorageArrays.Where(x => x.Model == ArrayModel).Max(x => x.Nodes);
        }

        /// <summary>
        /// This returns the HostBusAdapterSpecification that are supported by this array.
        /// </summary>
        /// <param name="ArrayModel">The Array Model as a Target Specification</param>
        /// <returns> A Collection of HBA specifications that are supported.</returns>
        public static IEnumerable<HostBusAdapterSpecifications> GetSupportedHBAs(string ArrayModel)
        {
            // Data?. guards only Data. A null HostBusAdapters list throws.
            var hbaSpecs = Data?.HostBusAdapters.Where(x => x.Systems.Contains(ArrayModel));
            if (!hbaSpecs.Any())
                Trace.WriteLine($"ERROR: Cannot find HBA specifications for {ArrayModel}");

            return hbaSpecs;
        }

        /// <summary>
        /// Returns a list of enclosures that is supported by the model specified.
        /// </summary>
        /// <param name="ArrayModel">Target storage array model that you want the supported enclosures for.</param>
        /// <returns></returns>
        public static IEnumerable<StorageEnclosureSpecifications> GetSupportedEnclosures(string ArrayModel, string integration = "Factory")
        {
            // Enclosures with no Integration value match any requested integration.
            var enclosureSpecs = Data?.Enclosures?.Where(x => x.Systems.Contains(ArrayModel) &&
                                          (string.IsNullOrEmpty(x.Integration) || x.Integration.Equals(integration)));

            if (!enclosureSpecs.Any())
                Trace.WriteLine($"ERROR: Cannot find drive enclosure specifications for {ArrayModel}");
            return enclosureSpecs;
        }

        public static IEnumerable<PortType> GetSupportedPortTypes()
        {
            // The list holds iSCSI twice.
            return new List<PortType>() { PortType.PORT_FC8, PortType.PORT_FC16, PortType.PORT_ISCSI10, PortType.PORT_ISCSI10 };
        }

        public static SKU GetSKU(string partNumber)
        {
            return Data.SKUs.Where(x => x.PartNumber.Equals(partNumber)).FirstOrDefault();
        }

        public static IEnumerable<SoftwareLicenseSpecifications> GetLicenseByTitle(string description, string family)
        {
            var result = new List<SoftwareLicenseSpecifications>();
            // Matching is a case-insensitive substring on Description plus an exact Family match.
            // With no license data, the result is an empty list.
            if (Data?.Licenses != null)
                result = Data?.Licenses.Where(x => (x.Description.ToLower().Contains(description.ToLower()) && (x.Family == family)))?.ToList();
            return result;
        }

        /// <summary>
        /// This returns the volume types that are supported by this array.
        /// </summary>
        /// <param name="ArrayFamily">The Array Family as a Target Specification</param>
        /// <param name="media">The drive media type</param>
        /// <returns> A Collection of volume types that are supported.</returns>
        public static List<VolumeType> GetSupportedVolumeTypes(string ArrayFamily, string media)
        {
            // Media other than SSD always gets TPVV only, whatever the family.
            List<VolumeType> sp = new List<VolumeType>() { VolumeType.VOLUME_TPVV };

            if (media == "SSD")
            {
                switch (ArrayFamily)
                {
                    case "600":
                        {
                            sp = new List<VolumeType>() { VolumeType.VOLUME_TDVV_COMP, VolumeType.VOLUME_TPVV };
                            break;
                        }
                    default:
                        {
                            sp = new List<VolumeType>() { VolumeType.VOLUME_TPVV, VolumeType.VOLUME_TDVV, VolumeType.VOLUME_TDVV_COMP, VolumeType.VOLUME_CPVV };
                            break;
                        }
                }
            }

            return sp;
        }

        public static ChassisSpecifications GetChassis(string ChassisSKU)
        {
            // Returns null when no chassis has that part number.
            return Data.Chassis.Where(x => x.PartNumber == ChassisSKU).FirstOrDefault();
        }

        public static DriveSupportMatrixItem GetDriveInformation(string driveModel)
        {
            return Data.DriveSupportMatrix
                .Where(x => (x.Model == driveModel))
                .FirstOrDefault();
        }
    }
}
