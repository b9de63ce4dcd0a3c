/*
 * Exercises the storage array module's view models and project manager without views. It covers
 * the capacity wizard's drive solutions, the network port bundles, and saving then reopening a
 * project file. The static constructor runs once for the class before any test. It clears the
 * engine flag and then initialises the repository.
 */
using System.IO;
using System.Linq;
using Prism.Services.Dialogs;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Xunit;

namespace VallaNo.Tests.StoreServModule
{
    // Shares the static catalogue with the StoreServ tests; the engine stays off (see there).
    [Collection("StoreServ")]
    public class StoreServModuleTests
    {
        static StoreServModuleTests()
        {
            // The flag is cleared before Initialize runs.
            VallaNo.Services.PEM.IsInitialized = false;
            DataRepository.Instance.Initialize();
        }

        /// <summary>
        /// Every test array is an 8200 with factory integration, and only the name differs.
        /// </summary>
        static StorageArray NewArray(string name) => new StorageArray("8200", 2, IntegrationOptions.Factory, name);

        [Fact]
        public void CapacityWizardOffersTheFewestDrivesOfEachModelThatHoldTheCapacity()
        {
            var array = NewArray("A");
            var wizard = new CapacityWizardViewModel();
            // The capacity unit is TiB, so the requested space below is read as TiB. The array to
            // size is passed in.
            wizard.OnDialogOpened(new DialogParameters
            {
                { "Title", "Add" }, { "IsNew", true }, { "MagOverride", false },
                { "DefaultCapacityUnit", "TiB" }, { "SelectedArray", array },
            });
            wizard.RequestedSpace = 20;
            // Executing the refresh command is what fills Solutions for the new request.
            wizard.RefreshIfDirtyCommand.Execute();

            // Equal totals (the engine is off, so no performance score): the smaller capacity leads.
            Assert.Equal(new[] { ("3.84TB SSD", 10, 1, 3), ("1.92TB SSD", 18, 3, 1) },
                wizard.Solutions.Select(x => (x.Model, x.Quantity, x.PriceScore, x.QuantityScore)));
            Assert.All(wizard.Solutions, x => Assert.InRange(x.UsableTiB, 20, 25));
            // The wizard sizes a copy; the caller's array is left as it was.
            Assert.Empty(array.DiskGroups);
        }

        [Fact]
        public void NetworkPortBundlesCountTheBuiltInHostPorts()
        {
            // With one PCI slot, the 16Gb FC bundles total 4 and 12 ports, as in the order test on
            // the same model.
            var network = new NetworkSelectionViewModel { SelectedArray = NewArray("A"), PCISlots = 1, SelectedNetworkType = "16Gb FC" };
            Assert.Equal(new[] { 4, 12 }, network.Ports.Select(x => x.TotalPorts));
        }

        [Fact]
        public void ProjectIsSavedToAndReopenedFromANsFile()
        {
            var manager = new ProjectManager();
            var array = NewArray("A");
            array.DiskGroups.Add("SSD", 16, QuickSpecs.Data.Drives.Single(x => x.Model == "3.84TB SSD"));
            // Two SFF enclosures are added. The reopened count of 3 implies the new array starts
            // with 1.
            array.EnclosuresSFF += 2;
            manager.Project.Configurations.Add(array);
            manager.Project.Configurations.Add(NewArray("B"));
            manager.Project.DataReductionRatio = 3;
            var path = Path.GetTempFileName() + ".ns";
            Assert.True(manager.Save(path));

            var configurations = manager.Project.Configurations;
            configurations.Add(NewArray("C"));
            var other = new ProjectManager();
            Assert.True(other.Open(path));
            // The fresh manager reads the file on its own. The original reopens over the unsaved
            // array C.
            Assert.True(manager.Open(path));

            // Opening refills the collection the views are bound to with the file's arrays only.
            Assert.Same(configurations, manager.Project.Configurations);
            foreach (var project in new[] { manager.Project, other.Project })
            {
                Assert.Equal(new[] { "A", "B" }, project.Configurations.Select(x => x.Name));
                var dg = project.Configurations[0].DiskGroups.Single();
                // The reopened group must match the original's model, count, RAID level and
                // effective TiB. Its parent's enclosure count must match as well.
                Assert.Equal(("3.84TB SSD", 16, array.DiskGroups[0].Raid, array.DiskGroups[0].TotalCapacityEffectiveTiB, 3), (dg.Model, dg.DriveCount, dg.Raid, dg.TotalCapacityEffectiveTiB, dg.Parent.EnclosuresSFF));
                // The reopened disk group must point back at the reopened array itself.
                Assert.Same(project.Configurations[0], dg.Parent);
                Assert.Equal(3, project.DataReductionRatio);
            }
        }
    }
}
