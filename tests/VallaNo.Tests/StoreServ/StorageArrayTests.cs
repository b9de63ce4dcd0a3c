/*
 * Builds the StoreServ catalogue once from the embedded workbook, then exercises the StorageArray
 * model. The tests cover drive counts and RAID choice, spare capacity, usable and effective
 * capacity, enclosure counts, validation alerts and cloning. Every test in the collection shares
 * the static Catalogue and the repository state, which is why parallel runs are disabled. A second
 * class blocks the StoreServ.bin path with a folder and checks that the shipped catalogue matches
 * a fresh read of the workbook and matrix.
 */
using System.IO;
using System.Linq;
using PEM.Data;
using VallaNo.Services.StoreServ;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.IO;
using VallaNo.StoreServ.Model;
using Xunit;

namespace VallaNo.Tests.StoreServ
{
    // Kept apart from parallel tests: the engine switch and the catalogue are static.
    [CollectionDefinition("StoreServ", DisableParallelization = true)]
    public class StoreServCollection { }

    [Collection("StoreServ")]
    public class StorageArrayTests
    {
        /// <summary>
        /// This is initialised once, the first time the class is used. Other test classes read it
        /// to make sure the catalogue is loaded.
        /// </summary>
        internal static readonly DataModel Catalogue = Load();

        // The repository builds StoreServ.bin from the embedded workbook when none is beside it.
        // The engine stays off: PEM marshals its curves as SAFEARRAYs, which only Windows does.
        static DataModel Load()
        {
            VallaNo.Services.PEM.IsInitialized = false;
            File.Delete("StoreServ.bin");
            // Value is taken without checking Succeeded, so a failed build surfaces only when a
            // test touches Catalogue.
            return DataRepository.Instance.Initialize().Value;
        }

        /// <summary>
        /// Single throws if the model is missing or listed twice.
        /// </summary>
        internal static DriveSpecifications Drive(string model) => Catalogue.Drives.Single(x => x.Model == model);

        /// <summary>
        /// Each array gets two nodes unless a count is given.
        /// </summary>
        internal static StorageArray NewArray(string model, int nodes = 2) => new StorageArray(model, nodes, IntegrationOptions.Factory, "Test");

        [Fact]
        public void CatalogueIsReadFromTheWorkbookAndLinkedToEachArray()
        {
            // Load wrote a fresh StoreServ.bin, which it deleted just before.
            Assert.True(File.Exists("StoreServ.bin"));
            Assert.Same(Catalogue, QuickSpecs.Data);
            // Although 8 is passed, the spec returned reports 4 nodes.
            var spec = QuickSpecs.GetArrayByModel("8400", 8);
            Assert.Equal(4, spec.Nodes);
            Assert.Equal(new[] { "1.92TB SSD", "3.84TB SSD", "1.2TB 10K", "6TB NL" }, spec.Drives.Select(x => x.Model));
            // The service must return the same drive list as the spec for its Id.
            Assert.Equal(spec.Drives, new StoreServService().GetArrayDrives(spec.Id, true));
            Assert.Equal(new[] { "SFF", "LFF" }, spec.Enclosures.Select(x => x.DriveFormFactor));
            Assert.Equal(3, spec.HostBusAdapters.Count);
            // All three entries of the support matrix are for the "8000" system.
            Assert.Equal(new[] { "8000", "8000", "8000" }, Catalogue.DriveSupportMatrix.Select(x => x.System));
            // The lookup is by part number, and the result carries the SKU list.
            Assert.Equal(new[] { "SSD-1T9-F" }, QuickSpecs.GetDriveInformation("DOPE1920S5").SKU);
        }

        [Fact]
        public void DriveCountIsRoundedAndRaidChosen()
        {
            var array = NewArray("8200");
            var dg = array.DiskGroups.Add("SSD", 9, Drive("1.92TB SSD"));
            // A request for 9 drives is raised to 10 with RAID 6 (6+2), and a "Note" alert reports
            // the change.
            Assert.Equal((10, "Raid 6 (6+2)", "Note"), (dg.DriveCount, dg.Raid, dg.Alert.Title));
            Assert.True(dg.IsDiskCountAdjusted);

            // With two node pairs the set may equal the drives per pair.
            var big = NewArray("8400", 4).DiskGroups.Add("SSD", 20, Drive("3.84TB SSD"));
            Assert.Equal((20, "Raid 6 (8+2)"), (big.DriveCount, big.Raid));

            // A 10+2 set with HA lifts the count to 12, one full set. Turning best practice off
            // drops it back to 10 and raises the HA cage alert.
            dg.Raid = "Raid 6 (10+2)";
            dg.HA = true;
            Assert.Equal(12, dg.DriveCount);
            array.IsBestPractices = false;
            Assert.Equal((10, "Imbalanced HA Cage configuration"), (dg.DriveCount, dg.Alert.Title));
        }

        [Fact]
        public void SparesFollowTheMediaClasses()
        {
            var array = NewArray("8200");
            var ssd = array.DiskGroups.Add("SSD", 10, Drive("1.92TB SSD"));
            var hdd = array.DiskGroups.Add("10K", 16, Drive("1.2TB 10K"));
            var nl = array.DiskGroups.Add("NL", 24, Drive("6TB NL"));
            // Two spare drives per class; the NL pool is offset by what the 10K pool holds.
            Assert.Equal((3574d, 2234d, 2d * 5588 - 2234), (ssd.SpareCapacityGiB, hdd.SpareCapacityGiB, nl.SpareCapacityGiB));

            // Minimum sparing keeps one drive per class, which halves both figures.
            array.SparingPolicy = SparePolicy.Minimum;
            Assert.Equal((1787d, 1117d), (ssd.SpareCapacityGiB, hdd.SpareCapacityGiB));
        }

        [Fact]
        public void UsableCapacityRemovesSparesAndRaidAndEffectiveAddsReduction()
        {
            var array = NewArray("8200");
            var ssd = array.DiskGroups.Add("SSD", 48, Drive("1.92TB SSD"));
            var hdd = array.DiskGroups.Add("10K", 24, Drive("1.2TB 10K"));
            // Raw is 48 × 1787 = 85776 GiB. Spares are taken off, the result is turned into TiB,
            // and it is divided by the RAID overhead.
            Assert.Equal((48 * 1787 - ssd.SpareCapacityGiB) / 1024 / ssd.RaidOverHead, ssd.TotalCapacityUseableTiB, 6);

            array.ReductionRatio = 2;
            // A ratio of 2 doubles effective capacity on SSD, while the 10K group's effective
            // capacity stays equal to its usable capacity.
            Assert.Equal(2 * ssd.TotalCapacityUseableTiB, ssd.TotalCapacityEffectiveTiB, 6);
            Assert.Equal(hdd.TotalCapacityUseableTiB, hdd.TotalCapacityEffectiveTiB);

            // The 72 drives fill 3 SFF enclosures. At 50% occupancy the count doubles to 6.
            Assert.Equal(3, array.EnclosuresSFF);
            array.EnclosureOccupancyPercent = 0.5;
            Assert.Equal(6, array.EnclosuresSFF);
        }

        [Fact]
        public void TurningDataReductionOffGivesTheFullVolumeType()
        {
            var workload = new DriveWorkload();
            NewArray("8200").DiskGroups.Add("SSD", 16, Drive("1.92TB SSD")).Workloads.Add(workload);
            // An SSD group with data reduction on defaults to a compressed dedup volume. Turning
            // reduction off gives CPVV.
            Assert.Equal(VolumeType.VOLUME_TDVV_COMP, workload.VolType);
            workload.UseDataReduction = false;
            Assert.Equal(VolumeType.VOLUME_CPVV, workload.VolType);
        }

        [Fact]
        public void TurningFlashCacheOffChoosesARaidLevelAgain()
        {
            var dg = NewArray("8200").DiskGroups.Add("SSD", 16, Drive("1.92TB SSD"));
            // Switching flash cache on and then off must leave a RAID level chosen and a finite
            // usable capacity.
            dg.IsAdaptiveFlashCache = true;
            dg.IsAdaptiveFlashCache = false;
            Assert.NotNull(dg.Raid);
            Assert.True(double.IsFinite(dg.TotalCapacityUseableTiB));
        }

        [Fact]
        public void ValidationRaisesAlertsForABadConfiguration()
        {
            var array = NewArray("8200");
            // 200 SSDs on an 8200 must raise a Critical "Too many SSDs" alert.
            array.DiskGroups.Add("SSD", 100, Drive("1.92TB SSD"));
            array.DiskGroups.Add("SSD", 100, Drive("3.84TB SSD"));
            array.ValidateConfiguration();
            Assert.Contains(array.Alerts, x => x.AlertLevel == AlertMode.Critical && x.Title == "Too many SSDs");

            var primera = NewArray("A630");
            primera.DiskGroups.Add("SSD", 80, Drive("1.92TB SSD"));
            primera.ValidateConfiguration();
            // 80 SSDs on an A630 take 4 SFF enclosures, and "Unbalanced configuration" is the only
            // alert raised.
            Assert.Equal(4, primera.EnclosuresSFF);
            Assert.Equal("Unbalanced configuration", Assert.Single(primera.Alerts).Title);
        }

        [Fact]
        public void CloneKeepsSettingsAndGroupsButNotTheOriginal()
        {
            var array = NewArray("8200");
            array.DiskGroups.Add("SSD", 16, Drive("1.92TB SSD"));
            array.IsEncrypted = true;
            var clone = (StorageArray)array.Clone();
            Assert.Equal((16, true), (clone.DiskGroups.Single().DriveCount, clone.IsEncrypted));
            // The cloned group points to the clone as its parent, not to the array it was copied
            // from.
            Assert.Same(clone, clone.DiskGroups.Single().Parent);
            Assert.Equal(array.NetworkConfig.PType, clone.NetworkConfig.PType);

            // Clearing the clone's groups leaves the original's single group in place, so the
            // collections are separate.
            clone.DiskGroups.Clear();
            Assert.Single(array.DiskGroups);
        }
    }

    [Collection("StoreServ")]
    public class CatalogueFallbackTests
    {
        // A folder in the way of StoreServ.bin: none to read and none can be written, so the
        // repository reads the catalogue the assembly ships, which is the workbook and matrix read.
        [Fact]
        public void ShippedCatalogueIsReadWhenTheWorkingFolderHasNone()
        {
            // Both statics are saved so the finally block can restore them for the other tests.
            var (data, current) = (QuickSpecs.Data, DataModel.Current);
            // An existing catalogue is moved aside and moved back in the finally block.
            if (File.Exists("StoreServ.bin")) File.Move("StoreServ.bin", "StoreServ.kept");
            Directory.CreateDirectory("StoreServ.bin");
            try
            {
                var shipped = DataRepository.Instance.Initialize();
                Assert.True(shipped.Succeeded, shipped.ErrorMessage);
                var read = ResourceModelReader.Read().Value;
                // The shipped catalogue is compared with a direct workbook read by part number, in
                // order, for arrays, drives and enclosures, and with the matrix read by model.
                Assert.Equal(read.StorageArrays.Select(x => x.PartNumber), shipped.Value.StorageArrays.Select(x => x.PartNumber));
                Assert.Equal(read.Drives.Select(x => x.PartNumber), shipped.Value.Drives.Select(x => x.PartNumber));
                Assert.Equal(read.Enclosures.Select(x => x.PartNumber), shipped.Value.Enclosures.Select(x => x.PartNumber));
                Assert.Equal(DriveMatrixModelReader.Read().Select(x => x.Model), shipped.Value.DriveSupportMatrix.Select(x => x.Model));
            }
            finally
            {
                Directory.Delete("StoreServ.bin");
                if (File.Exists("StoreServ.kept")) File.Move("StoreServ.kept", "StoreServ.bin");
                (QuickSpecs.Data, DataModel.Current) = (data, current);
            }
        }
    }
}
