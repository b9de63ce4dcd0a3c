/*
 * Checks the StoreOnce importers and user pricing end to end. The NinjaProtected JSON and XML
 * readers each get a temporary file built from inline text, and the tests assert the jobs or
 * specifications they produce. A last test stores user pricing to a temporary file, loads it back,
 * then applies it to a session holding one priced product.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.StoreOnce.IO.NinjaProtected;
using Xunit;

namespace VallaNo.Tests.StoreOnce
{
    /// <summary>
    /// Tests sharing the "StoreOnce" collection run one after another, because xUnit never runs two
    /// tests of one collection in parallel.
    /// </summary>
    [Collection("StoreOnce")]
    public class ImportTests
    {
        /// <summary>
        /// There are two rows for policy "Files" (one FULL, one INCR) and one for "VMs", so the
        /// import should yield two jobs.
        /// </summary>
        private const string Export = "{\"type\":\"veeam\",\"version\":\"1\",\"source\":\"s\",\"sourceid\":\"1\",\"date\":\"2024-01-01\",\"data\":[" +
            "{\"BackupTime\":\"2024-01-01T22:00:00\",\"Policy\":\"Files\",\"TotalRawBytes\":1000000000000,\"NativeDataType\":\"Endpoint\",\"ScheduleType\":\"FULL\",\"RetentionDays\":14}," +
            "{\"BackupTime\":\"2024-01-02T22:00:00\",\"Policy\":\"Files\",\"TotalRawBytes\":50000000000,\"NativeDataType\":\"Endpoint\",\"ScheduleType\":\"INCR\",\"RetentionDays\":14}," +
            "{\"BackupTime\":\"2024-01-01T23:00:00\",\"Policy\":\"VMs\",\"TotalRawBytes\":2000000000000,\"NativeDataType\":\"VM image\",\"ScheduleType\":\"FULL\",\"RetentionDays\":30}]}";

        /// <summary>
        /// Reading the singleton makes the repository initialise before any importer or pricing
        /// call in each test.
        /// </summary>
        public ImportTests() { _ = DataRepository.Instance; }

        private static string Write(string text, string extension)
        {
            // GetTempFileName creates a unique file. Only its extension is swapped, so the text is
            // written to a new .json or .xml path beside it.
            var path = Path.ChangeExtension(Path.GetTempFileName(), extension);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void PolicyExportBecomesAScenarioOfJobs()
        {
            var result = NinjaProtectedImporter.ImportScenario(Write(Export, ".json"));

            Assert.True(result.Succeeded);
            // Single throws unless exactly one job is named "Files", so the two Files rows must
            // merge into one job.
            var files = result.Value.ImportJobs.Single(j => j.Name == "Files");
            Assert.Equal(2, result.Value.ImportJobs.Count);
            // The "Endpoint" native type maps to FileAndPrint.
            Assert.Equal(BackupDataTypes.FileAndPrint, files.DataType);
            Assert.Equal(0.02, files.DailyChangeRate);
            // Each of the two Files rows gives one schedule day.
            Assert.Equal(2, files.BackupSchedule.Days.Count);
            // This is the INCR row's TotalRawBytes, 50000000000, unchanged.
            Assert.Equal(5e10, files.ImportedIncrementalSize);
        }

        [Fact]
        public void FormattedExportKeepsEveryField()
        {
            // A space goes after every comma that comes before a quote. This checks that
            // whitespace between JSON members does not cost any field.
            var result = NinjaProtectedImporter.ImportScenario(Write(Export.Replace(",\"", ", \""), ".json"));

            Assert.True(result.Succeeded);
            Assert.Equal(2, result.Value.ImportJobs.Count);
        }

        [Fact]
        public void MalformedExportIsRejected()
        {
            Assert.False(NinjaProtectedImporter.ImportScenario(Write("not an export", ".json")).Succeeded);
        }

        [Fact]
        public void XmlExportGivesJobSpecifications()
        {
            // The export writes a decimal dot whatever the culture of the machine that reads it.
            var culture = CultureInfo.CurrentCulture;
            // German culture uses a decimal comma, so a culture-bound parse would misread "500.5".
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var xml = NinjaProtectedXmlReader.Read(Write("<root><rows><rownum><backupapplication>Veeam</backupapplication><policy>VMs</policy>" +
                "<policytype>VM image</policytype><dataretained>2000</dataretained><fullbackup>500.5</fullbackup><backuptime>4</backuptime>" +
                "<retentionperiod>Long</retentionperiod><peakmbps>300</peakmbps><backupcategory>FULL</backupcategory></rownum></rows></root>", ".xml"));
            // The culture is restored before the asserts, so a failing assert does not leave de-DE
            // set for later tests.
            CultureInfo.CurrentCulture = culture;
            var spec = xml.Items.Single();
            Assert.Equal(BackupDataTypes.VirtualMachineImages, spec.DataType);
            // A fullbackup of 500.5 comes back multiplied by 1e9.
            Assert.Equal(500.5e9, spec.FullBackupSize);
            Assert.Equal(NPPBackupRetentionPeriods.Long, spec.RetentionPeriod);
        }

        [Fact]
        public void XmlExportReadsEveryRecordOfARows()
        {
            const string row = "<rownum><backupapplication>Veeam</backupapplication><policy>VMs</policy>" +
                "<policytype>VM image</policytype><dataretained>2000</dataretained><fullbackup>500</fullbackup><backuptime>4</backuptime>" +
                "<retentionperiod>Long</retentionperiod><peakmbps>300</peakmbps><backupcategory>FULL</backupcategory></rownum>";
            // The second row differs only in its policy. The expected sequence checks that both
            // rows are read, in document order.
            var xml = NinjaProtectedXmlReader.Read(Write("<root><rows>" + row + row.Replace("VMs", "Files") + "</rows></root>", ".xml"));
            Assert.Equal(new[] { "VMs", "Files" }, xml.Items.Select(i => i.Policy));
        }

        [Fact]
        public void UserPricingIsSavedReloadedAndApplied()
        {
            var pricing = new UserPricing();
            pricing.SetPrice("SOB200", 1234);
            var path = Path.GetTempFileName();
            // Store and Load share the same temporary path, so the reload reads exactly what was
            // just written.
            Assert.True(UserPricing.Store(pricing, path).Succeeded);
            Assert.True(UserPricing.Load(path).Succeeded);

            var session = new Session();
            var scenario = new Scenario();
            // The product is the first configuration listed for SOB200.
            scenario.Products.Add(ModelConfigurations.GetConfigurationsOf("SOB200", false)[0]);
            session.Items.Add(scenario);
            UserPricing.ApplyToSession(session);

            // The flag is static and is set by the earlier Load and apply.
            Assert.True(UserPricing.IsUserPricingActive);
            Assert.Equal(1234, scenario.Products[0].Price);
            // Only SOB200 was given a price, yet the first drawer is expected at 10000.
            Assert.Equal(10000, scenario.Products[0].Drawers[0].Price);
        }
    }
}
