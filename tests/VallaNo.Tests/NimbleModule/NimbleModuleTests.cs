/*
 * Tests the Nimble module's model and view models against the shared repository and a static
 * SystemFactory. SystemFactory builds arrays from a controller and base size, from capacity needs
 * and from a SKU string. Edits go through ActionManager with change events and undo and redo, and
 * a project is saved to and reopened from a .ns file. Calculations are checked in the cache
 * summary, data reduction calculator, currency dialog and capacity requirements. The sizing wizard
 * is run from login against a local HTTP service through to a recommended array. The change-event
 * test sets the static StorageArray.EventAggregator and sets it back to null in finally, so arrays
 * built afterwards don't publish into its aggregator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GuiLabs.Undo;
using Infosight.Models;
using Infosight.ViewModels.Wizard;
using InfosightService;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Newtonsoft.Json;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Services.Dialogs;
using Reactive.Bindings.Extensions;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Managers;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.ViewModels;
using Xunit;

namespace VallaNo.Tests.NimbleModule
{
    public class NimbleModuleTests
    {
        static readonly NimbleRepository Repo = NimbleRepository.Instance;
        static readonly SystemFactory Factory = new SystemFactory(Repo, null);

        [Fact]
        public void FactoryBuildsFromAControllerWithShelvesCacheNetworkAndServices()
        {
            // SmallExpansion gives the HF20 controller shelf plus two ES3 expansion shelves.
            var array = Factory.CreateConfiguration(Repo.GetController("HF20"), ConfigBaseSize.SmallExpansion, 1.5);
            Assert.Equal("Nimble HF20", array.Name);
            Assert.Equal(new[] { "HF20", "ES3", "ES3" }, array.Enclosures.Select(x => x.Name));
            // MaxCacheTB is multiplied by 1000 to compare with a cache total kept in GB.
            Assert.True(array.RawTB <= array.Controller.MaxCapacityTB && array.TotalCacheGB <= array.Controller.MaxCacheTB * 1000);
            Assert.All(array.Enclosures, x => Assert.NotNull(x.CachePack));
            // Every enclosure keeps a back-reference to its array, and the controller shelf starts
            // out selected.
            Assert.Same(array, array.Enclosures[2].Parent);
            Assert.Same(array.ControllerShelf, array.SelectedEnclosure);
            // The default network is keyed 2F and has 2 ports in total, summed over its slots.
            Assert.Equal(("2F", 2), (array.Network.NetworkKey, array.Network.Slots.Sum(x => x.Ports)));
            Assert.Equal((1, 3), (array.Services.ServiceType, array.Services.Years));
        }

        [Fact]
        public void FactoryBuildsFromCapacityNeedsAndFromASku()
        {
            // For a 120 TB capacity need the factory picks an 84T and a 42T pack, and the
            // effective usable capacity it recommends covers the 120.
            var array = Factory.CreateConfiguration("HF20", 120, 2, 1.5);
            Assert.Equal(new[] { "84T", "42T" }, array.Enclosures.Select(x => x.DrivePack.Name));
            Assert.True(array.MaxRecommendedEffectiveUsableTB >= 120);

            // A SKU string is split into model, drive pack and cache pack; the network comes out
            // as Q8C63A, the same NIC GetNIC gives for CS4000, and NimbleSKU rebuilds the input
            // exactly.
            array = Factory.CreateConfiguration("CS4000-4F-21T-480GB");
            Assert.Equal(("CS4000", "21T", "480GB"), (array.Model, array.ControllerShelf.DrivePack.Name, array.ControllerShelf.CachePack.Name));
            Assert.Equal(("Q8C63A", "CS4000-4F-21T-480GB"), (array.Network.NetworkSKU, array.NimbleSKU));
            // A model the catalogue doesn't know makes the factory throw ApplicationException.
            Assert.Throws<ApplicationException>(() => Factory.CreateConfiguration("XX99-4F-21T"));
        }

        [Fact]
        public void ChangesArePublishedAndUndoneAndRedone()
        {
            var events = new EventAggregator();
            var seen = new List<NimbleComponent>();
            StorageArray array = null;
            // Other test classes build arrays at the same time; only this one's events count.
            events.GetEvent<ConfigurationChangedEvent>().Subscribe(e => { if (e.StorageArray == array) seen.Add(e.Component); }, keepSubscriberReferenceAlive: true);
            // Set before the array is built and cleared in finally, because it is static and
            // shared by every StorageArray.
            StorageArray.EventAggregator = events;
            try
            {
                array = Factory.CreateConfiguration(Repo.GetController("AF40"), ConfigBaseSize.S);
                var shelf = array.ControllerShelf;
                // The AF40 small build starts at 11 TB, asserted after Undo, and this 46T pack
                // replaces it.
                var bigger = Repo.GetSSD(array.Controller).Single(x => x.Name == "46T");
                var manager = new ActionManager();
                // The page takes a ratio push after a selection as the user's edit of the project ratio.
                var ratioPushes = 0;
                // ObserveProperty pushes the current value once on subscribe, so a count of 1 at
                // the end means none of the edits below pushed a new ratio.
                array.ObserveProperty(x => x.ReductionRatio).Subscribe(_ => ratioPushes++);
                // Drops events raised while the array was being built.
                seen.Clear();
                // Going through ActionManager records the old pack, so Undo and Redo switch
                // between 11 and 46 TB and the change raises one DrivePack event.
                manager.SetProperty(shelf, "DrivePack", bigger);
                Assert.Equal(46, array.RawTB);
                Assert.Equal(NimbleComponent.DrivePack, seen.Single());
                manager.Undo();
                Assert.Equal(11, array.RawTB);
                manager.Redo();
                Assert.Equal(46, array.RawTB);
                seen.Clear();
                // A second shelf with the same 46T pack gives 46 + 46 = 92 TB raw.
                manager.AddItem(array.Enclosures, new Enclosure(Repo.GetChassis("AF40").Single(), bigger));
                Assert.Equal((92, NimbleComponent.DrivePack, 1), (array.RawTB, seen.Single(), ratioPushes));
                manager.Undo();
                // Undoing AddItem removes the added shelf again.
                Assert.Single(array.Enclosures);
            }
            finally
            {
                StorageArray.EventAggregator = null;
            }
        }

        [Fact]
        public async Task ProjectIsSavedAndReopenedFromANsFile()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ns");
            try
            {
                // The project is written and read through the manager, with only the repository
                // supplied.
                var manager = new ProjectManager(null, null, Repo);
                var array = Factory.CreateConfiguration(Repo.GetController("HF40"), ConfigBaseSize.M, 2);
                array.Services.Years = 5;
                manager.Project.Configurations.Add(array);
                // The second configuration is a clone taken after Years was set to 5, so the
                // reopened copy must carry 5.
                manager.Project.Configurations.Add((StorageArray)array.Clone());
                manager.Project.DataReductionRatio = 3;
                await manager.SaveAsync(path);
                // The saved file is JSON whose top-level Type names the module.
                Assert.Equal("Nimble", (string)JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(path)).Type);

                var reopened = new ProjectManager(null, null, Repo);
                // The list reference is taken before opening to check that OpenAsync fills the
                // existing collection rather than replacing it.
                var list = reopened.Project.Configurations;
                Assert.True(await reopened.OpenAsync(path));
                Assert.Same(list, reopened.Project.Configurations);
                Assert.Equal(3, reopened.Project.DataReductionRatio);
                var copy = reopened.Project.Configurations[1];
                Assert.Equal((array.NimbleSKU, array.RawTB, array.TotalCacheGB, 5, 2.0), (copy.NimbleSKU, copy.RawTB, copy.TotalCacheGB, copy.Services.Years, copy.ReductionRatio));
                // The reopened controller is the repository's own instance, not a separate
                // deserialized object.
                Assert.Same(Repo.GetController("HF40"), copy.Controller);
                // Parent links from the network and the controller shelf to the array are restored
                // after loading.
                Assert.Same(copy, copy.Network.Parent);
                Assert.Same(copy, copy.ControllerShelf.Parent);

                // A file whose Type isn't Nimble makes OpenAsync throw InvalidDataException rather
                // than return false.
                File.WriteAllText(path, "{\"Type\":\"3PAR\"}");
                await Assert.ThrowsAsync<InvalidDataException>(() => reopened.OpenAsync(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CacheSummaryFollowsTheSelectedArray()
        {
            var events = new EventAggregator();
            var summary = new CacheSummaryViewModel(null, Repo, null, events, null);
            var array = Factory.CreateConfiguration(Repo.GetController("HF20"), ConfigBaseSize.S);
            // The summary updates only when SelectedArrayChangedEvent is published on the
            // aggregator it was given.
            events.GetEvent<SelectedArrayChangedEvent>().Publish(array);
            // The ratio is cache over usable capacity as a whole percent, truncated by the int
            // cast; 0.48 TB over 10 TB gives 4.8 and then 4.
            Assert.Equal((int)(array.CacheTB / array.UsableTB * 100), summary.FlashToDiskRatio);
            Assert.Equal(20, summary.ChartMax);
            Assert.Equal(array.UsableTB, summary.CDC, 6);
            // 2.88 TB matches the 2880GB pack, the largest in HF20's cache list.
            Assert.Equal(2.88, summary.MaxPossibleCacheSize, 6);
            Assert.False(summary.CacheMaxedOut);
        }

        [Fact]
        public void DataReductionCalculatorGivesTheOverallRatio()
        {
            var calculator = new DataReductionCalculatorViewModel(Repo);
            var app = calculator.ReductionRatios.First();
            // Two datasets: 30 TB tied to the first application and 10 TB with no application.
            calculator.OnDialogOpened(new DialogParameters
            {
                { "ApplicationDatasets", new List<ApplicationDataset> { new ApplicationDataset { App = app, Capacity = 30 }, new ApplicationDataset { Capacity = 10 } } },
            });
            // The overall ratio is total capacity over the sum of each dataset's capacity divided
            // by its ratio, and the dataset with no app counts at 1; with a guaranteed ratio of 2
            // it is 40 / (15 + 10) = 1.6.
            Assert.Equal(40 / (30 / app.GuaranteedRatio + 10), calculator.OverallRatio, 6);
            // Turning on thin provisioning multiplies the app's ratio by 1.5, while the dataset
            // with no app stays at 1.0.
            calculator.IncludeThinP = true;
            var expected = 40 / (30 / (app.GuaranteedRatio * 1.5) + 10 / 1.0);
            Assert.Equal(expected, calculator.OverallRatio, 6);

            IDialogResult result = null;
            calculator.RequestClose += r => result = r;
            // Confirming closes with OK and passes the overall ratio back as DataReductionRatio.
            calculator.ConfirmCommand.Execute();
            Assert.Equal(ButtonResult.OK, result.Result);
            Assert.Equal(expected, result.Parameters.GetValue<double>("DataReductionRatio"), 6);
        }

        [Fact]
        public void CurrencyDialogSelectsTheCurrentCurrencyWhenOpened()
        {
            var dialog = new CurrencySelectionViewModel(Repo);
            // Opening with CurrentCurrency selects the currency whose IsoSymbol matches it.
            dialog.OnDialogOpened(new DialogParameters { { "CurrentCurrency", "EUR" } });
            Assert.Equal("EUR", dialog.SelectedCurrency.IsoSymbol);
        }

        [Fact]
        public void CapacityRequirementsKeepTheChartAxisAboveTheCurrentCapacity()
        {
            var requirements = new CapacityRequirements { RequestedCapacity = 100, CurrentArrayCapacity = 200 };
            // 220 is 1.1 × 200, above the current capacity, which is the larger of the two values.
            Assert.Equal(220, requirements.VerticalAxisMaximum, 6);
        }

        [Fact]
        public void CapacityRequirementsProjectGrowthAndSnapshots()
        {
            var requirements = new CapacityRequirements { RequestedCapacity = 100, AnnualGrowthRate = 0.1, Years = 3, DailyChangeRate = 0.01, SnapshotRetentionDays = 10, CurrentArrayCapacity = 150 };
            // Growth gives 100 × 1.1³ = 133.1, and snapshots add 100 × 0.01 × 10 = 10 on the
            // requested size, so 143.1 is required and the delta is 150 − 143.1 = 6.9.
            Assert.Equal(133.1 + 10, requirements.ArrayCapacityRequired, 6);
            Assert.Equal(6.9, requirements.Delta, 6);
            // The series steps up a year at a time and holds its last value to the end date.
            Assert.Equal(new[] { 100, 110, 121, 121.0 }, requirements.CapacityProjection.Select(x => x.Value));
        }

        [Fact]
        public async Task SizingWizardLogsInAsksAndRecommends()
        {
            // Port 0 lets the OS pick a free port; the listener is stopped so the local service
            // can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var service = new InfosightStandIn($"http://127.0.0.1:{port}"))
            {
                var inputs = new Inputs();
                inputs.Data.MyApps.Add(new StockApplication("SQL") { cap = { sizeTB = 40 }, perf = { iops = 150000 } });
                // The answer JSON is what the wizard sends to the service, naming two series and
                // one SQL workload.
                var answer = "{\"projection_years\":0,\"selectedSeries\":[\"Adaptive Flash Array (Gen5)\",\"All Flash Array (Gen5)\"],"
                    + "\"Data\":{\"apps\":{\"app1\":{\"name\":\"SQL\",\"app_cat\":\"SQL Server\",\"cap\":{\"sizeTB\":40,\"yoy_growth\":30},"
                    + "\"perf\":{\"iops\":150000,\"pct_reads\":30,\"ns_read_kB\":16,\"ns_write_kB\":8}}}}}";

                var login = await new UserApi(service.BaseAddress).LoginAsync(new LoginRequest(username: "admin", password: "x"));
                var api = new InfosightServiceApi(service.BaseAddress);
                // Without an Authorization header the call fails with ApiException, so the bearer
                // token from the login is needed.
                await Assert.ThrowsAsync<ApiException>(() => api.AllStatsAsync(new InputParameters(answer: answer, async: true)));
                api.Configuration.DefaultHeader.Add("Authorization", "Bearer " + login.AccessToken);
                var response = await api.AllStatsAsync(new InputParameters(answer: answer, async: true));
                Assert.True(response.Success);

                // The service's answer is parsed into an ExpandoObject and yields three workloads,
                // although one app was sent.
                var output = new InfosightOuput(JsonConvert.DeserializeObject<System.Dynamic.ExpandoObject>(response.OutputParameters.Answer.ToString()));
                Assert.Equal(3, output.Workloads.Count);
                var recommendations = new RecommendationsViewModel(Repo, null);
                // The series on the inputs must match those in the answer for the short list
                // below.
                inputs.selectedSeries = new List<string> { "Adaptive Flash Array (Gen5)", "All Flash Array (Gen5)" };
                recommendations.LoadRecommendations(output, inputs);
                Assert.Equal(new[] { "HF40", "AF40" }, recommendations.ShortList.Select(x => x.Model));
                var best = recommendations.CurrentRecommendation;
                Assert.Equal((40.0, 4.0, 3.0), (best.UsableCapacityNeedsTB, best.CacheNeedsTB, best.ExpectedReductionRatio));

                // The recommended model and needs feed the capacity-based factory overload, and
                // the built array must cover the 40 TB.
                var array = Factory.CreateConfiguration(best.Model, best.UsableCapacityNeedsTB, best.CacheNeedsTB, best.ExpectedReductionRatio, true);
                Assert.True(array.MaxRecommendedEffectiveUsableTB >= 40);
            }
        }
    }
}
