/*
 * Checks how a storage array becomes order data. This covers a priced bill of materials, the
 * nested OCA structure and its XML form, host port bundles, and the cabling mode chosen for an
 * enclosure count. NewArray, Drive and Catalogue come from the storage array tests through the
 * static using. The class shares their collection because the catalogue is static.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Prism.Events;
using Prism.Unity;
using VallaNo.Infrastructure.Loggers;
using VallaNo.Modules.StoreServ;
using VallaNo.Modules.StoreServ.ViewModels;
using StoreServ.Data.Model;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Xunit;
using static VallaNo.Tests.StoreServ.StorageArrayTests;

namespace VallaNo.Tests.StoreServ
{
    [Collection("StoreServ")]
    public class OrderTests
    {
        /// <summary>
        /// Builds a fresh encrypted array with 40 SSDs and 24 NL drives on every call, so a test
        /// that changes its array cannot affect another.
        /// </summary>
        static StorageArray EncryptedArray()
        {
            var array = NewArray("8400", 4);
            array.DiskGroups.Add("SSD", 40, Drive("1.92TB SSD"));
            array.DiskGroups.Add("NL", 24, Drive("6TB NL"));
            array.IsEncrypted = true;
            return array;
        }

        [Fact]
        public void BomIsPricedFromAPriceFile()
        {
            // Catalogue is read only so that its static initialisation has run before ToBOM.
            _ = Catalogue;
            var array = EncryptedArray();
            // Order is asserted along with the quantities, so a reordered BOM fails even with the
            // same parts.
            Assert.Equal(new[] { "CH-8400 1", "A8400-BASE 1", "A8400-NP 1", "ENC-LFF8 1", "SSD-1T9-F 40", "HDD-6T 24", "SP-PHYS 1", "LIC-ENC8 1" },
                array.ToBOM().Select(x => $"{x.PartNumber} {x.Quantity}"));

            // The module's pane builds the list of the selected array and prices it.
            var events = new EventAggregator();
            var pane = new BillOfMaterialsViewModel(new UnityContainerExtension(), events, new Logger(), null, null);
            // The pane learns of the array only through this published selection event.
            events.GetEvent<StorageArraySelectedEvent>().Publish(array);
            var path = Path.GetTempFileName();
            // Three header lines come before tab-separated part number, description and price rows
            // built from the catalogue's own SKUs. Each part is therefore priced at its catalogue
            // price.
            File.WriteAllLines(path, new[] { "PN Basket:", "List\t(US-USD-1-A-2024-1-31-EN)\tx", "PN\tDescription\tPrice" }
                .Concat(QuickSpecs.Data.SKUs.Select(x => $"{x.PartNumber}\t{x.Description}\t{x.Price}")));
            pane.PriceList = VallaNo.Services.MyPRS.Data.ImportPriceFile(path);
            Assert.Equal(152600, pane.TotalPrice);
        }

        [Fact]
        public void OcaNestsDrivesInTheirPartitionsAndEnclosures()
        {
            var oca = EncryptedArray().toOCA();
            Assert.Equal(new[] { "CH-8400", "SP-PHYS", "LIC-ENC8" }, oca.Select(x => x.PartNumber));
            // The SSDs are split 20 and 20 over partitions 2 and 1. The base parts sit in
            // partition 0.
            Assert.Equal(new[] { "SSD-1T9-F 20 2", "SSD-1T9-F 20 1", "A8400-BASE 1 0", "A8400-NP 1 0", "ENC-LFF8 1 1" },
                oca[0].Items.Select(x => $"{x.PartNumber} {x.Quantity} {x.Partition}"));
            // The last item, ENC-LFF8, nests all 24 HDD-6T drives.
            Assert.Equal(("HDD-6T", 24), oca[0].Items.Last().Items.Select(x => (x.PartNumber, x.Quantity)).Single());

            var xml = new StringWriter();
            new XmlSerializer(typeof(OCA)).Serialize(xml, oca);
            var root = XDocument.Parse(xml.ToString()).Root;
            Assert.Equal("Items", root.Name.LocalName);
            // The last top-level element, LIC-ENC8, is serialised without a Partition attribute.
            Assert.Null(root.Elements().Last().Attribute("Partition"));
        }

        [Fact]
        public void HostPortBundleSetsAdaptersPortsAndBom()
        {
            var array = NewArray("8200");
            var fc = array.Specifications.SupportedHostPorts.Single(x => x.Name == "16Gb FC");
            Assert.Equal(new[] { 4, 12 }, fc.Ports.Select(x => x.TotalPorts));
            // The 16Gb FC option offers bundles of 4 and 12 ports, and the array starts at 4.
            Assert.Equal(4, array.NetworkConfig.PortCountPEM);

            array.NetworkConfig.SelectedPortsBundle = fc.Ports.Last();
            Assert.Equal(("PORT_FC16", 12), (array.NetworkConfig.PortTypePEM, array.NetworkConfig.PortCountPEM));
            // Choosing the 12-port bundle sets the port type and count. It also puts two
            // HBA-FC16-4 parts on the BOM.
            Assert.Contains(array.ToBOM(), x => x.PartNumber == "HBA-FC16-4" && x.Quantity == 2);
        }

        [Theory]
        [InlineData(2, false, CablingMode.SplitCage, true)]
        [InlineData(7, false, CablingMode.DaisyChain, false)]
        [InlineData(8, true, CablingMode.DirectConnect, true)]
        public void CablingFollowsTheCageLimits(int enclosures, bool hba, CablingMode mode, bool optimized)
        {
            _ = Catalogue;
            var info = QuickSpecs.StoreServ.GetCablingInformation("A630", 2, enclosures, hba);
            Assert.Equal((mode, optimized), (info.Type, info.IsOptimized));
        }
    }
}
