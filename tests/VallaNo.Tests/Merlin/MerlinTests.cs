using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using GuiLabs.Undo;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Unity;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Loggers;
using VallaNo.Modules.Merlin.ViewModels;
using VallaNo.Modules.StoreServ;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Services;
using VallaNo.Shell;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Xunit;

namespace VallaNo.Tests.Merlin
{
    // Shares the static catalogue with the StoreServ tests; the engine stays off (see there). The
    // file dialogs (price template, OCA export), the gallery, the rack layout and the performance
    // gauges need WPF types, which do not load here.
    [Collection("StoreServ")]
    public class MerlinTests
    {
        static MerlinTests()
        {
            VallaNo.Services.PEM.IsInitialized = false;
            DataRepository.Instance.Initialize();
        }

        readonly EventAggregator events = new EventAggregator();
        readonly ProjectManager manager = new ProjectManager();
        readonly ActionManager actions = new ActionManager();
        readonly UnityContainerExtension container = new UnityContainerExtension();

        MerlinViewModel NewViewModel()
        {
            var tracker = (Analytics)RuntimeHelpers.GetUninitializedObject(typeof(Analytics));
            tracker.OptOut = true;
            container.RegisterInstance(typeof(IAnalytics), tracker, ServiceNames.TrackerService);
            container.RegisterInstance(typeof(ILocalizerService), RuntimeHelpers.GetUninitializedObject(typeof(LocalizerService)), ServiceNames.LocalizerService);
            return new MerlinViewModel(container, null, events, new Logger(), null, null, manager, NewBOM(), null, actions, new GlobalSettingService(), null);
        }

        BillOfMaterialsViewModel NewBOM() => new BillOfMaterialsViewModel(container, events, new Logger(), null, null);

        // The command first sets the busy cursor (WPF); the array it adds is built here.
        StorageArray NewArray(MerlinViewModel vm) => (StorageArray)typeof(MerlinViewModel)
            .GetMethod("NewArray", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(vm, new object[] { QuickSpecs.Data.StorageArrays.Single(x => x.Brand == "PRIMERA"), false });

        [Fact]
        public void NewArrayHasSixteenBestFitDrivesPerNodePairAndTheProjectRatio()
        {
            var vm = NewViewModel();
            manager.Project.DataReductionRatio = 3;
            var array = NewArray(vm);
            var group = array.DiskGroups.Single();
            Assert.Equal(("Primera1", "1.92TB SSD", 16, 3d), (array.Name, group.Model, group.DriveCount, array.ReductionRatio));
            Assert.Empty(array.Alerts);
        }

        [Fact]
        public void BillOfMaterialsIsPricedFromThePriceFile()
        {
            var array = NewArray(NewViewModel());
            var bom = NewBOM();
            events.GetEvent<StorageArraySelectedEvent>().Publish(array);
            var material = bom.BillOfMaterials.First();
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "PN Basket:", "List\t(US-USD-7-B-2021-6-30-EN)\tx", "PN\tDescription\tPrice", material.PartNumber + "\tPriced\t10" });
            bom.PriceList = VallaNo.Services.MyPRS.Data.ImportPriceFile(path);
            Assert.Equal((10 * material.Quantity, "Priced"), (bom.TotalPrice, bom.BillOfMaterials.First().Description));
            Assert.True(bom.ShowPricing);
        }

        // Saving through the command is out of reach here (its error path names a WPF type); the
        // project the page stamps "Primera" opens on the Merlin page with its arrays.
        [Fact]
        public void ProjectOpensOnTheMerlinPageWithItsArrays()
        {
            var vm = NewViewModel();
            manager.Project.Configurations.Add(NewArray(vm));
            var path = Path.GetTempFileName() + ".ns";
            Assert.True(manager.Save(path));
            Assert.StartsWith("VallaNo.Modules.Merlin.Views.DefaultView?", ProjectRouter.NavigationPath(path));
            var other = new ProjectManager();
            Assert.True(other.Open(path));
            Assert.Equal("PRIMERA", other.Project.Configurations.Single().Specifications.Brand);
        }

        // The module builds the page at start, behind the Home page: the shell's title events
        // carry the page's title only once the page is shown (OnNavigatedTo needs WPF here).
        [Fact]
        public void BuildingThePageLeavesTheShellTitleAlone()
        {
            var titles = new System.Collections.Generic.List<string>();
            events.GetEvent<TitleUpdateEvent>().Subscribe(titles.Add);
            events.GetEvent<ViewActivateEvent>().Subscribe(titles.Add);
            Assert.Equal("Primera Sizer", NewViewModel().Title);
            Assert.Empty(titles);
        }

        [Fact]
        public void UndoAndRedoReachTheArrayThroughTheGlobalCommands()
        {
            var vm = NewViewModel();
            var array = NewArray(vm);
            vm.IsActive = true;
            try
            {
                actions.SetProperty(array, "Name", "Renamed");
                Commands.UndoCommand.Execute(null);
                Assert.Equal("Primera1", array.Name);
                Commands.RedoCommand.Execute(null);
                Assert.Equal("Renamed", array.Name);
            }
            finally { vm.IsActive = false; }
        }

        // The capacity wizard's 40 TB of 1.92 TB drives is 28 drives, more than the controller
        // enclosure's 24 bays: the array takes a shelf, which the rack finds under the array's
        // integration. Selecting it shows its alert; the rack is then drawn with WPF types
        // (brushes, enclosure controls), which do not load here. WPF registers the pack scheme.
        [Fact]
        public void ArrayNeedingAShelfFindsItAndShowsItsAlert()
        {
            var vm = NewViewModel();
            var array = NewArray(vm);
            var wizard = new VallaNo.Modules.StoreServ.ViewModels.CapacityWizardViewModel();
            wizard.OnDialogOpened(new DialogParameters { { "Title", "Add" }, { "IsNew", true }, { "MagOverride", false }, { "DefaultCapacityUnit", "TB" }, { "SelectedArray", array } });
            wizard.RequestedSpace = 40;
            wizard.RefreshIfDirtyCommand.Execute();
            var solution = wizard.Solutions.Single(x => x.Model == "1.92TB SSD");
            array.DiskGroups.Clear();
            array.DiskGroups.Add(new StorageDiskGroup(array, solution.Name, solution.Quantity, solution.Model, solution.RaidLevel, solution.isHA, Availability.HA_CAGE));
            array.ValidateConfiguration();
            Assert.Equal((28, 2), (array.DiskGroups.Single().DriveCount, array.EnclosuresSFF));
            Assert.Equal("ENC-SFF6", QuickSpecs.StoreServ.GetSupportedEnclosures(array.Model, array.Integration.ToString()).Single(x => x.DriveFormFactor == "SFF").PartNumber);

            if (!UriParser.IsKnownScheme("pack")) UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            Assert.IsType<FileNotFoundException>(Record.Exception(() => vm.SelectedArray = array));
            Assert.Same(array.Alerts.Single(), vm.Alert);
        }
    }
}
