using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using VallaNo.Modules.StoreServ.Properties;
using VallaNo.Modules.StoreServ.Services;
using Xunit;

namespace VallaNo.Tests.StoreServModule
{
    // The portal is the local stand-in; the client reads its address from the module's settings.
    public class PortalImportTests
    {
        static JObject System(string name, string family) => JObject.FromObject(new
        {
            system = new { systemName = name, model = "8200", productFamily = family },
            capacity = new { total = new { allocatedCapacityTiB = 12.5, freeTiB = 7.5 } },
            disks = new { diskModels = new[] { new { count = 8, model = "DOPE1920S5", sizeTiB = 1.7, type = "SSD" } } },
        });

        [Fact]
        public async Task SignedInClientListsSystemsAndFetchesNodePairsAndDisks()
        {
            using var portal = new InfosightPortal.InfosightPortal("user", "secret");
            portal.AddSystem(System("array1", "8000"),
                JArray.FromObject(new[] { new { nodePair = "0", cages = new { cageCount = 1, members = new[] { new { cageId = 0, cageType = "DCN2" } } } } }),
                JArray.FromObject(Enumerable.Range(0, 8).Select(i => new { location = new { nodePair = "0", cage = 0, magazinePosition = i }, inventory = new { model = "DOPE1920S5", type = "ssd" } })));
            portal.AddSystem(System("other", "20000"), new JArray(), new JArray());
            Settings.Default.InfosightUrl = portal.BaseUrl;

            var client = new InfosightClient();
            await Assert.ThrowsAnyAsync<global::System.Exception>(() => client.AuthenticateAsync("user", "wrong"));
            Assert.False(client.SignedIn);
            await client.AuthenticateAsync("user", "secret");
            Assert.True(client.SignedIn);

            // Only systems of the default family are listed.
            var systems = await client.GetSystemsAsync();
            var member = Assert.Single(systems.members);
            Assert.Equal((1, "array1", 12.5, 8), (systems.total, member.system.systemName, member.capacity.total.allocatedCapacityTiB, member.disks.diskModels[0].Count));

            var nodePairs = await client.GetNodePairsAsync(member.nodePairs.membersUri);
            Assert.Equal("DCN2", nodePairs.Single().Cages.Members.Single().CageType);
            var disks = await client.GetDisksAsync(member.disks.membersUri);
            Assert.Equal(Enumerable.Range(0, 8), disks.Select(x => x.Location.MagazinePosition));
            Assert.All(disks, x => Assert.Equal(("0", 0, "DOPE1920S5"), (x.Location.NodePair, x.Location.Cage, x.Inventory.Model)));
        }
    }
}
