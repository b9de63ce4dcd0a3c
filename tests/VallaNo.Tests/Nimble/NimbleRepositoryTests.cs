/*
 * Checks the shared NimbleRepository singleton against the catalogue it loads. The first test
 * compares it with a fresh ResourceModelReader read of the embedded workbook. The others check its
 * lookups for controllers, drive packs, cache packs, port bundles, NICs, power cords, SAS cables,
 * service and OS SKUs and performance data against fixed model names and expected lists. Every
 * test reads the one static Repo, so anything another test class changes on that instance is
 * visible here.
 */
using System;
using System.Linq;
using Nimble.Data;
using Nimble.Data.Model;
using VallaNo.Nimble.IO;
using Xunit;

namespace VallaNo.Tests.Nimble
{
    public class NimbleRepositoryTests
    {
        /// <summary>
        /// The same NimbleRepository.Instance is used by the BOM and module tests, including the
        /// price-file import, so state on it is shared across test classes.
        /// </summary>
        static readonly NimbleRepository Repo = NimbleRepository.Instance;
        static Chassis Ctl(string sku) => Repo.GetController(sku);
        /// <summary>
        /// Keeps the order in which the repository returned the packs, so an array comparison
        /// checks order as well as membership.
        /// </summary>
        static string[] Names(System.Collections.Generic.IEnumerable<DrivePack> packs) => packs.Select(x => x.Name).ToArray();

        [Fact]
        public void EmbeddedCatalogueIsTheWorkbookRead()
        {
            // Reads the workbook separately from the repository so the two can be compared; when
            // Succeeded is false, ErrorMessage becomes the assertion message.
            var read = ResourceModelReader.Read();
            Assert.True(read.Succeeded, read.ErrorMessage);
            // Chassis are compared by SKU and in order, while the next assertion packs four
            // collection counts into one tuple and compares only counts.
            Assert.Equal(read.Value.Chassis.Select(x => x.SKU), Repo.Components.Chassis.Select(x => x.SKU));
            Assert.Equal((read.Value.Cache.Count, read.Value.DRARORO_SKUs.Count, read.Value.PowerCords.Count, read.Value.SASCables.Count),
                (Repo.Components.Cache.Count, Repo.Components.DRARORO_SKUs.Count, Repo.Components.PowerCords.Count, Repo.Components.SASCables.Count));
            Assert.Equal(read.Value.CacheRules.Count, Repo.Components.CacheRules.Count);
            var dynamicSkus = ResourceModelReader.ReadDynSKU();
            Assert.True(dynamicSkus.Succeeded, dynamicSkus.ErrorMessage);
            // Both sides are sorted because the check is on which dynamic SKUs are valid, not on
            // their order.
            Assert.Equal(dynamicSkus.Value.ValidDynamicSKUs.OrderBy(x => x), Repo.Components.ValidDynamicSKUs.OrderBy(x => x));
        }

        [Fact]
        public void ControllersAreActiveAndCompatibleBySeries()
        {
            Assert.Equal(new[] { "HF20", "HF40", "AF40", "CS4000" }, Repo.GetControllers().Select(x => x.SKU));
            // The list of controllers compatible with HF40 includes HF40 itself and HF20, but not
            // AF40.
            Assert.Equal(new[] { "HF20", "HF40" }, Repo.GetCompatibleControllers(Ctl("HF40")).Select(x => x.Name));
            // Single fails the test if HF20 has no chassis or more than one.
            Assert.Equal("ES3", Repo.GetChassis("HF20").Single().Name);
        }

        [Fact]
        public void SupportedDrivesFollowEnclosureAndBanks()
        {
            // With no enclosure name HF20 gets all three HDD packs; naming the ES3 expansion shelf
            // in the next line narrows the list to 42T.
            Assert.Equal(new[] { "21T", "42T", "84T" }, Names(Repo.GetSupportedDrives(Ctl("HF20"))));
            Assert.Equal(new[] { "42T" }, Names(Repo.GetSupportedDrives(Ctl("HF20"), "ES3")));
            Assert.Equal(new[] { "11T", "22T-2", "23T", "34T-2", "46T", "46T-2", "57T-2", "69T-2", "92T-2" },
                Names(Repo.GetSupportedDrives(Ctl("AF40"))));
            // GetSSD with the AFS3 shelf leaves two of the nine AF40 packs listed above.
            Assert.Equal(new[] { "23T", "46T-2" }, Names(Repo.GetSSD(Ctl("AF40"), "AFS3")));
        }

        [Fact]
        public void PreferredDrivePackBySize()
        {
            // The second argument is null and only the base size varies: for HF20, sizes S, M and
            // L give 21T, 42T and 84T.
            Assert.Equal("21T", Repo.GetPreferredDrivePack(Ctl("HF20"), null, ConfigBaseSize.S).Name);
            Assert.Equal("42T", Repo.GetPreferredDrivePack(Ctl("HF20"), null, ConfigBaseSize.M).Name);
            Assert.Equal("84T", Repo.GetPreferredDrivePack(Ctl("HF20"), null, ConfigBaseSize.L).Name);
            Assert.Equal("23T", Repo.GetPreferredDrivePack(Ctl("AF40"), null, ConfigBaseSize.M).Name);
        }

        [Fact]
        public void CachePacksFollowRulesAndShelf()
        {
            // Sorted by CacheGB because the repository's own order isn't asserted here; 960GB
            // appears twice, so two packs share that name.
            Assert.Equal(new[] { "480GB", "960GB", "960GB", "1440GB", "1920GB", "2880GB" },
                Names(Repo.GetCache("HF20", null, "Q8G27A").OrderBy(x => x.CacheGB)));
            // HEAD-42T has a rule of at least 1440 GB cache on the head shelf
            Assert.Equal(new[] { "AB", "BB", "C" }, Repo.GetCache("HF20", "HF20", "Q8G28A").Select(x => x.SKU).OrderBy(x => x));
            // Here the repository's own order is asserted, with the ES3 shelf and Q8G37A.
            Assert.Equal(new[] { "960GB", "1440GB" }, Names(Repo.GetCache("HF20", "ES3", "Q8G37A")));
            var hdd = Repo.GetHDD(Ctl("HF20")).First();
            // The default cache pack is chosen from the first HDD pack HF20 supports.
            Assert.Equal("AB", Repo.GetDefaultCachePack("HF20", null, hdd, 3).SKU);
        }

        [Fact]
        public void Gen5PortCombinations()
        {
            // The bundles run from 2 to 12 ports in steps of 2; the second bundle, with 4 ports,
            // uses a single adapter keyed QF.
            var bundles = Repo.GetAvailablePortCombinations(NimbleRepository.FC16Gb, 3).ToList();
            Assert.Equal(new[] { 2, 4, 6, 8, 10, 12 }, bundles.Select(x => x.TotalPorts));
            Assert.Equal("QF", bundles[1].Adapters.Single().Key);
            Assert.Equal(4, Repo.GetDefaultNetworkConfigurationGen5(Ctl("HF40")).TotalPorts);
            // The network type list starts with "None", so a shelf can have no optional network.
            Assert.Equal(new[] { "None", "16Gb FC", "10GbaseT" }, Repo.GetNetworkTypes("HF40"));
        }

        [Fact]
        public void LegacyNics()
        {
            Assert.Equal("Q8C63A", Repo.GetNIC(Ctl("CS4000")).SKU);
            // The legacy path takes the type as a string rather than a port constant.
            Assert.Equal(new[] { 2, 4 }, Repo.GetAvailablePortCombinationsLegacy("CS4000", "16Gb FC").Select(x => x.TotalPorts));
            // With 10GbaseT chosen first at 2 ports, the secondary choice is limited to None or
            // 16Gb FC.
            Assert.Equal(new[] { "None", "16Gb FC" }, Repo.GetSecondaryNetworkTypes("CS4000", "10GbaseT", 2));
            // Adding the primary type and count cuts the 16Gb FC combinations from 2 and 4 ports
            // to only 2.
            Assert.Equal(new[] { 2 }, Repo.GetAvailablePortCombinationsLegacy("CS4000", "16Gb FC", "10GbaseT", 2).Select(x => x.TotalPorts));
        }

        [Fact]
        public void PowerCordsAndSasCables()
        {
            Assert.Equal(2, Repo.GetPowerCords("C13", "Gen5").Count());
            Assert.Equal("Q8H80A", Repo.GetDefaultPowerCord("C13", "Gen5").SKU);
            Assert.Equal("Q8H81A", Repo.GetPowerCord("C13", "NEMA5-15P", "Gen5").SKU);
            // Adaptive Flash Array cables come in lengths 1 and 3, and the legacy generation gives
            // the same lengths.
            Assert.Equal(new[] { 1, 3 }, Repo.GetSASCables("Gen5", "Adaptive Flash Array").Select(x => x.Length));
            Assert.Equal("Q8H92A", Repo.GetDefaultSASCable("Gen5", "All Flash Array").SKU);
            Assert.Equal("Q8H80A", Repo.GetPowerCord("C13", "C14", "Legacy").SKU);
            Assert.Equal(new[] { 1, 3 }, Repo.GetSASCables("Legacy", "Adaptive Flash Array").Select(x => x.Length));
        }

        [Fact]
        public void ServiceAndOsSkus()
        {
            var sku = Repo.GetServiceSKU(1, true, 3);
            Assert.Equal("HT6Z1A3", sku.PartNumber);
            Assert.Equal("DRARORO NS 3Y FC 4H Parts Exchange with DMR Support", sku.GetDescription(true));
            // The full service SKU list has 32 entries.
            Assert.Equal(32, Repo.GetAllServiceSKUs().Count());
            Assert.Equal("Q8H49A", Repo.GetNOS().First().PartNumber);
        }

        [Fact]
        public void PerformanceByDedupeMode()
        {
            // Mode 2 gives 160000 for RandomMixed, HF40 has four performance rows, and mode 4
            // throws NotSupportedException instead of returning null.
            Assert.Equal(160000, Repo.GetArrayPerformance("HF40", 2).RandomMixed);
            Assert.Equal(4, Repo.GetAllPerformanceData("HF40").Count());
            Assert.Throws<NotSupportedException>(() => Repo.GetArrayPerformance("HF40", 4));
            // GetRecommendedMinPorts is used as a method group over model names; HF60 gets a value
            // although GetControllers doesn't list it, so the lookup isn't limited to that list.
            Assert.Equal(new[] { 4, 8, 2 }, new[] { "HF40", "HF60", "HF20" }.Select(Repo.GetRecommendedMinPorts));
        }
    }
}
