/*
 * Tests the static PEM service. It reports itself disabled until InitializeAsync runs, and
 * NewConfig and NewWorkload map the UI's strings to the engine's enum values. Also tested are the
 * string extension mappers, the option lists for media and access types, and the throughput text,
 * interpolation and error text. IsInitialized is static, so its value is shared by every test that
 * touches it.
 */
using System.Linq;
using System.Threading.Tasks;
using PEM.Data;
using VallaNo.Services;
using Xunit;
using Svc = VallaNo.Services.PEM;

namespace VallaNo.Tests.PEM
{
    public class PEMTests
    {
        [Fact]
        public async Task StartUpTurnsTheEngineOnAndOffQueriesSaySo()
        {
            // With the service turned off, GetPerformanceMetrics returns null while GetMetrics
            // returns a result carrying the error text.
            Svc.IsInitialized = false;
            var cfg = Svc.NewConfig("8400", 4, 5, "10K", 96, VolumeType.VOLUME_CPVV);
            var wl = Svc.NewWorkload("random", 8192, 70);
            Assert.Null(Svc.GetPerformanceMetrics(cfg, wl));
            Assert.Equal("PEM is disabled", Svc.GetMetrics(cfg, wl).ErrorMessage);

            await Svc.InitializeAsync(); // asks the native engine (stand-in) for its products
            Assert.True(Svc.IsInitialized);
        }

        [Fact]
        public void ConfigAndWorkloadAreMappedFromTheUIsStrings()
        {
            var cfg = Svc.NewConfig("A670 1TB", 4, 6, "ssd", 24, VolumeType.VOLUME_TDVV);
            Assert.Equal((ProductType.PRODUCT_670, RaidType.RAID_6, DiskType.DISK_CMLC3840, 0),
                (cfg.product, cfg.raidLevel, cfg.diskType, cfg.numPorts));
            Assert.Equal(AccessType.ACCESS_SEQUENTIAL, Svc.NewWorkload("Sequential_Access", 65536, 40).accessMode);
        }

        [Fact]
        public void MappersMatchByTheirOwnRules()
        {
            // A leading space gives PRODUCT_UNKNOWN, so the product mapper doesn't trim its input.
            Assert.Equal(ProductType.PRODUCT_UNKNOWN, " 8400".ToPEM_ProductType());
            Assert.Equal(RaidType.RAID_5, "RAID 5 (3+1)".ToPEM_Raid());
            // A null string maps to DISK_UNKNOWN instead of throwing.
            Assert.Equal(DiskType.DISK_UNKNOWN, ((string)null).ToPEM_DiskType());
            Assert.Equal(VolumeType.VOLUME_TDVV_COMP, "tdvv_comp".ToPEM_VolumeType());
            Assert.Equal(PortType.PORT_FC32, "PORT_FC32".ToPEM_PortType());
            // ToPEM_PortType knows only the enum names; ConvertPortType turns UI text such as
            // "16Gb FC" into an enum name and returns text it doesn't know unchanged.
            Assert.Equal(PortType.PORT_UNKNOWN, "16Gb FC".ToPEM_PortType());
            Assert.Equal("PORT_FC16", "16Gb FC".ConvertPortType());
            Assert.Equal("FC", "FC".ConvertPortType());
        }

        [Fact]
        public void OptionListsFollowMediaAndAccess()
        {
            Assert.Equal(6, Svc.GetSupportedVolumeTypes("ssd").Count);
            Assert.Equal(new[] { VolumeType.VOLUME_CPVV, VolumeType.VOLUME_TPVV }, Svc.GetSupportedVolumeTypes("NL"));
            Assert.Equal(32 * 1024, Svc.GetSupportedBlockSizes(AccessType.ACCESS_SEQUENTIAL).First().Value);
            Assert.Null(Svc.GetSupportedReadWrites(AccessType.ACCESS_HOME_DIRECTORY).Single().Value);
            Assert.DoesNotContain(RaidType.RAID_UNKNOWN, new Svc().GetSupportedRaid());
        }

        [Fact]
        public void ThroughputTextAndInterpolation()
        {
            // 3145728 bytes is 3 × 1024 × 1024, shown with one decimal as MB/s; 2048 with an empty
            // second argument is shown as whole KB/s.
            Assert.Equal(string.Format("{0:N1} {1}", 3m, "MB/s"), Svc.ThroughputConverter(3145728));
            Assert.Equal(string.Format("{0:N0} {1}", 2m, "KB/s"), Svc.ThroughputConverter(2048, ""));
            var points = new System.Collections.Generic.SortedList<double, double> { { 100, 1000 }, { 0, 400 } };
            // SortedList orders the keys whatever the insertion order, so 70 lies between 0 and
            // 100: 400 + (1000 − 400) × 70 / 100 = 820.
            Assert.Equal(820, Svc.LinearInterpolation(points, 70), 6);
            // An error code with no entry gets the generic message.
            Assert.Equal("an unknown PEM error occured", Svc.GetPEMerror(99));
        }
    }
}
