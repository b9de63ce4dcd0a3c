/*
 * Holds the catalogue of StoreServ hardware, license and configuration specifications as one
 * serializable object graph, with a process-wide current instance kept in a static field.
 * DataRepository loads a model from a binary file or embedded resource and installs it through
 * Current. The RAID level list has no setter and is built in code the first time it is read.
 */
using VallaNo.StoreServ.Data;
using System;
using System.Collections.Generic;

namespace VallaNo.StoreServ.Data
{
    [Serializable]
    public class DataModel
    {
        /// <summary>
        /// Shared by every caller of Current; it stays null until the first read or assignment.
        /// </summary>
        private static DataModel _Current;
        /// <summary>
        /// Set once, in UTC, when the instance is constructed.
        /// </summary>
        public DateTime Created { get; } = DateTime.UtcNow;
        public DataModel()
        {
        }

        public static DataModel Current
        {
            get
            {
                // If nothing has been installed, or null was assigned, the getter creates and
                // keeps an empty model. Every list property of that model is null; only RaidLevels
                // has content.
                if (_Current == null)
                {
                    _Current = new DataModel();
                }
                return _Current;
            }
            set
            {
                // Assigning null is allowed; the next get then replaces it with a new empty model.
                _Current = value;
            }
        }

        public List<StorageArraySpecifications> StorageArrays { get; set; }
        public List<DriveSpecifications> Drives { get; set; }
        public List<StorageEnclosureSpecifications> Enclosures { get; set; }
        public List<HostBusAdapterSpecifications> HostBusAdapters { get; set; }
        public List<ServiceProcessorSpecifications> ServiceProcessors { get; set; }
        public List<SoftwareLicenseSpecifications> Licenses { get; set; }
        public List<RackSpecifications> Racks { get; set; }
        public List<DataReductionSpecification> DataReductionTemplates { get; set; }
        public List<SCMSpecifications> SCMCards { get; set; }
        public List<DriveSupportMatrixItem> DriveSupportMatrix { get; set; }
        public List<SKU> SKUs { get; set; }
        public List<CablingConfiguration> CageConfigurations { get; set; }

        private List<Raid> _raidLevels;

        public List<Raid> RaidLevels
        {
            get
            {
                if (_raidLevels == null)
                {
                    // Built once and then reused, so every caller shares and can modify the same
                    // list instance.
                    _raidLevels = GetRaidLevels();
                }
                return _raidLevels;
            }
        }
        public List<ChassisSpecifications> Chassis { get; set; }

        /// <summary>
        /// Returns a fixed table of thirteen RAID layouts: one mirrored set, seven RAID 5 sets and
        /// five RAID 6 sets.
        /// </summary>
        private List<Raid> GetRaidLevels()
        {
            return new List<Raid>()
            {
                // Raid 10 shelf min with all capacity consumed
                new Raid("Raid 1", 1, 2, 4, 2, 2, 2, true, 1),

                // Raid 5 minimum with all capacity consumed
                new Raid("Raid 5 (2+1)", 5, 3, 6, 3, 1.5, 4, false, 2),
                new Raid("Raid 5 (3+1)", 5, 4, 8, 4, 1.3333333333333333, 4, false, 2),
                new Raid("Raid 5 (4+1)", 5, 5, 10, 5, 1.25, 4, false, 2),
                new Raid("Raid 5 (5+1)", 5, 6, 12, 6, 1.2, 4, false, 2),
                new Raid("Raid 5 (6+1)", 5, 7, 14, 7, 1.1666666666666667, 4, false, 2),
                new Raid("Raid 5 (7+1)", 5, 8, 16, 8, 1.1428571428571428, 4, false, 2),
                new Raid("Raid 5 (8+1)", 5, 9, 18, 9, 1.125, 4, false, 2),

                // Raid 6 minimum with all capacity consumed
                new Raid("Raid 6 (4+2)", 6, 3, 12, 6, 1.5, 6, true, 3),
                new Raid("Raid 6 (6+2)", 6, 4, 16, 8, 1.3333333333333333, 6.66, true, 3),
                new Raid("Raid 6 (8+2)", 6, 5, 20, 10, 1.25, 6, true, 3),
                new Raid("Raid 6 (10+2)", 6, 6, 24, 12, 1.2, 6.66, true, 3),
                new Raid("Raid 6 (14+2)", 6, 8, 32, 16, 1.1428571428571428, 6, true, 3),
            };
        }
    }
}
