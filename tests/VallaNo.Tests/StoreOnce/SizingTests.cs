/*
 * Checks the sizing layer against the catalogue loaded from the embedded workbook. It covers the
 * catalogue's contents, capacity and dedupe figures for backup jobs, automatic configuration
 * queries, model configurations, bill of materials counts and replication routing. Every test
 * reads the static DataModel.Current. The class therefore sits in a named xUnit collection, which
 * keeps it from running in parallel with other classes in that collection. The expected numbers
 * are those of the shipped catalogue, so a workbook change moves them.
 */
using System.Linq;
using VallaNo.Data;
using VallaNo.StoreOnce.Configuration;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using Xunit;

namespace VallaNo.Tests.StoreOnce
{
    [Collection("StoreOnce")]
    public class SizingTests
    {
        /// <summary>
        /// The repository singleton is read and discarded so that its static initialisation has run
        /// before any test body reads DataModel.Current.
        /// </summary>
        public SizingTests() { _ = DataRepository.Instance; }

        [Fact]
        public void CatalogueIsReadFromTheEmbeddedWorkbook()
        {
            var model = DataModel.Current;
            Assert.Equal(5, model.CatalogProducts.Count);
            // Single throws if zero or several schemes carry this id, so a duplicate in the
            // workbook fails the test instead of picking one.
            var weekly = model.RetentionSchemes.Single(s => s.Id == "Daily Incremental, Weekly Full");
            Assert.Equal(28, weekly.Days.Count);
            // Index 7 is the eighth day. HasFlag lets that day carry other flags besides Weekly.
            Assert.True(weekly.Days[7].Flags.HasFlag(DataRetentionDayFlags.Weekly));
            Assert.Equal(3, model.BackupDataTypes.Single(t => t.DataType == BackupDataTypes.Mixed).StockRetentionSchemes.Count);
            Assert.Contains(model.BackupModels, m => m.Application == BackupApplications.Veeam && m.Emulation == TargetEmulation.NAS_NFS);
            Assert.Equal(100, model.PowerMetrics["SOB220"].NormalPower[PowerStandards.V240].Watts);
            // Every metric must give a positive throughput for every TargetEmulation value, so an
            // enum member added without catalogue data fails here.
            Assert.All(model.PerformanceMetrics, m => Assert.All(System.Enum.GetValues<TargetEmulation>(), e => Assert.True(m.ThroughputMetrics[e] > 0)));
        }

        [Fact]
        public void JobsSizeTheRequiredCapacityAndDedupeRatio()
        {
            var scenario = new Scenario { InputModel = InputModels.Advanced };
            var scheme = DataModel.Current.RetentionSchemes.Single(s => s.Id == "Daily Full");
            // The size is 1e12. The change rates are set in the initializer, not through the
            // constructor.
            var job = new BackupJob("Files", BackupApplications.Veeam, scheme, TargetEmulation.CatalystHighBand, BackupTypes.Fulls, 1.5, 1, BackupDataTypes.FileAndPrint, 1e12)
            { DailyChangeRate = 0.02, WeeklyChangeRate = 0.05, MonthlyChangeRate = 0.1, AnnualChangeRate = 0.2 };
            scenario.Jobs.Add(job);

            double required = CapacityCalculations.CalculateRequiredCapacity(scenario);
            double ratio = CapacityCalculations.CalculateDedupeRatio(scenario);

            // The bounds are loose. The lower one is the size divided by 1.5, and the upper one,
            // 14e12, is fourteen times the 1e12 source.
            Assert.InRange(required, 1e12 / 1.5, 14e12);
            // The ratio must equal 14e12 over the required capacity, rounded to two places. For
            // example, a required capacity of 7e12 gives 2.0.
            Assert.Equal(System.Math.Round(14e12 / required, 2), ratio);
            // The second job comes from the copy constructor, with only Size overridden, and the
            // added data must strictly raise the required capacity.
            scenario.Jobs.Add(new BackupJob(job) { Size = 2e12 });
            Assert.True(CapacityCalculations.CalculateRequiredCapacity(scenario) > required);
        }

        [Fact]
        public void FirstFullIsSizedWithTheInitialCompression()
        {
            var scheme = DataModel.Current.RetentionSchemes.Single(s => s.Id == "Daily Full");
            var calculation = new CapacityCalculation();
            // The two calls differ only in the fifth argument. Raising it from 1.5 to 2.0 must
            // give a smaller capacity for the same size, second value and scheme.
            Assert.True(calculation.CalculateCapacity(1e12, 5e10, scheme, true, 2.0, 1.5) < calculation.CalculateCapacity(1e12, 5e10, scheme, true, 1.5, 1.5));
        }

        [Fact]
        public void FullsTotalCountsEachJobsOwnSize()
        {
            var scenario = new Scenario { InputModel = InputModels.Advanced };
            var scheme = DataModel.Current.RetentionSchemes.Single(s => s.Id == "Daily Full");
            scenario.Jobs.Add(new BackupJob("A", BackupApplications.Veeam, scheme, TargetEmulation.CatalystHighBand, BackupTypes.Fulls, 1.5, 1, BackupDataTypes.Mixed, 1e12));
            // The total is captured after one job. The second, identical job must double it to six
            // decimal places, so each job contributes its own size.
            double single = scenario.TotalSizeFulls;
            scenario.Jobs.Add(new BackupJob("B", BackupApplications.Veeam, scheme, TargetEmulation.CatalystHighBand, BackupTypes.Fulls, 1.5, 1, BackupDataTypes.Mixed, 1e12));
            Assert.True(single > 0);
            Assert.Equal(2 * single, scenario.TotalSizeFulls, 6);
        }

        [Fact]
        public void AutoConfigurationYieldsCheapestSetsMeetingTheMinimums()
        {
            // The hyper-converged wizard's default target.
            var result = AutoConfiguration.Query(new AutoConfigurationQuery { MinimumCapacity = 60e12, MinimumTransferRate = 1000, TargetEmulation = TargetEmulation.B24ELRBucket });

            Assert.True(result.Succeeded);
            Assert.NotEmpty(result.Items);
            Assert.All(result.Items, c => Assert.True(c.Capacity >= 60e12 && c.Performance >= 1000));
            // Comparing the prices with their sorted copy asserts cheapest-first order. Equal
            // prices pass because OrderBy is stable.
            Assert.Equal(result.Items.Select(c => c.Price).OrderBy(p => p), result.Items.Select(c => c.Price));

            var limited = AutoConfiguration.Query(new AutoConfigurationQuery { MinimumCapacity = 60e12, MinimumTransferRate = 1000, MaximumSystemCount = 3, MaxConfigurationYield = 2 });
            Assert.InRange(limited.Items.Count, 1, 2);
            // MaximumSystemCount is 3, yet every item must hold fewer than 3 products.
            // MaxConfigurationYield of 2 caps the item count.
            Assert.All(limited.Items, c => Assert.True(c.Products.Count < 3));
        }

        [Fact]
        public void ModelConfigurationsBuildBaseMinimumDrawersAndKits()
        {
            var drawered = ModelConfigurations.GetConfigurationsOf("SOB200", false);
            Assert.Equal(12, drawered.Count);
            // With the second argument false, twelve configurations are expected. Each has at most
            // two drawers, and each drawer has at most four kits.
            Assert.All(drawered, c => Assert.True(c.Drawers.Count <= 2 && c.Drawers.All(d => d.Kits.Count <= 4)));
            Assert.Equal(288e12, drawered[0].Capacity);

            var drawerless = ModelConfigurations.GetConfigurationsOf("SOA100", false);
            // The capacities run from 32e12 down to 8e12. Each configuration holds one NullDrawer
            // rather than an empty drawer list.
            Assert.Equal(new[] { 32e12, 20e12, 8e12 }, drawerless.Select(c => c.Capacity));
            Assert.IsType<NullDrawer>(drawerless[0].Drawers.Single());
            Assert.Equal(36000, drawerless[0].TotalPrice);

            var minimum = ModelConfigurations.GetMinimumConfigurationOf("SOB200", 8);
            // With 8 as the second argument, the minimum configuration has exactly one drawer with
            // exactly one kit.
            Assert.Equal("SOB220", minimum.Drawers.Single().Kits.Single().SKU);
            Assert.Equal(36e12, ModelConfigurations.GetBaseConfigurationOf("SOB200").Capacity);
        }

        [Fact]
        public void BillOfMaterialsCountsEachSku()
        {
            var scenario = new Scenario();
            var config = ModelConfigurations.GetConfigurationsOf("SOB200", false)[0];
            scenario.Products.Add(config);
            // The configuration is added once as itself and once as a clone. The quantities below
            // are therefore double one configuration's counts: 1 base, 2 SOB210 and 8 SOB220 each.
            scenario.Products.Add(config.Clone());

            var list = new ProductList();
            list.Synchronize(scenario);

            Assert.Equal(2u, list.Items.Single(i => i.SKU == "SOB200").Quantity);
            Assert.Equal(4u, list.Items.Single(i => i.SKU == "SOB210").Quantity);
            Assert.Equal(16u, list.Items.Single(i => i.SKU == "SOB220").Quantity);
        }

        [Fact]
        public void RoutedJobsAreBackedUpByTheSourceAndReplicatedToTheTarget()
        {
            // Routing ends are "unit id.point id"; SO1 must not take SO12's ends as its own.
            var scenario = new Scenario();
            var so1 = new ProductModel { UnitId = "SO1" };
            var so12 = new ProductModel { UnitId = "SO12" };
            var a = new BackupJob { Name = "A", UnitId = "SO1" };
            var b = new BackupJob { Name = "B", UnitId = "SO12" };
            scenario.Jobs.Add(a);
            scenario.Jobs.Add(b);
            // B's end is on SO12 and targets SO1, while A's end is on SO1 and targets SO12. Each
            // system thus backs up one job and receives the other.
            scenario.Routings.Add(new ReplicationRouting { JobId = "SO12." + b.Id, TargetHost = "SO1.In" });
            scenario.Routings.Add(new ReplicationRouting { JobId = "SO1." + a.Id, TargetHost = "SO12.In" });

            Assert.Equal(new[] { (a.Id, BackupJobInstancing.BackedUpBy), (b.Id, BackupJobInstancing.ReplicatedTo) },
                scenario.GetJobsForSystem(so1).Select(j => (j.Id, j.Instancing)));
            Assert.Equal(new[] { (b.Id, BackupJobInstancing.BackedUpBy), (a.Id, BackupJobInstancing.ReplicatedTo) },
                scenario.GetJobsForSystem(so12).Select(j => (j.Id, j.Instancing)));
            Assert.Equal(b.Id, scenario.GetReplicatedJobsForSystem(so1).Single().Id);
        }
    }
}
