/*
 * Runs the module's Infosight client and import wizard against an in-process InfosightPortal that
 * is seeded with systems, node pairs and disks. The module setting InfosightUrl is pointed at the
 * portal before any client is created. The first test covers sign-in with wrong and right
 * passwords, listing systems, following the node-pair and disk URIs, and signing out by the sync
 * and async paths. The second test drives the wizard from opening to confirming, and reads the
 * StorageArray it returns.
 */
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Prism.Services.Dialogs;
using VallaNo.Infrastructure.Loggers;
using VallaNo.Modules.StoreServ.Properties;
using VallaNo.Modules.StoreServ.Services;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.StoreServ;
using VallaNo.Tests.StoreServ;
using Xunit;

namespace VallaNo.Tests.StoreServModule
{
    // The portal is the local stand-in; the client reads its address from the module's settings.
    [Collection("StoreServ")]
    public class PortalImportTests
    {
        /// <summary>
        /// Each system lists 8 drives of a known model plus 2 "UNLISTED" ones, all 1.7 TiB SSD.
        /// Import should count 8 + 2 = 10 drives.
        /// </summary>
        static JObject System(string name, string family) => JObject.FromObject(new
        {
            companyName = name,
            system = new { systemName = name, model = "8200", productFamily = family },
            capacity = new { total = new { allocatedCapacityTiB = 12.5, freeTiB = 7.5 } },
            disks = new { diskModels = new[] { new { count = 8, model = "DOPM1920S5", sizeTiB = 1.7, type = "SSD" }, new { count = 2, model = "UNLISTED", sizeTiB = 1.7, type = "SSD" } } },
        });

        [Fact]
        public async Task SignedInClientListsSystemsAndFetchesNodePairsAndDisks()
        {
            using var portal = new InfosightPortal.InfosightPortal("user", "secret");
            portal.AddSystem(System("array1", "8000"),
                JArray.FromObject(new[] { new { nodePair = "0", cages = new { cageCount = 1, members = new[] { new { cageId = 0, cageType = "DCN2" } } } } }),
                JArray.FromObject(Enumerable.Range(0, 8).Select(i => new { location = new { nodePair = "0", cage = 0, magazinePosition = i }, inventory = new { model = "DOPE1920S5", type = "ssd" } })));
            // This system is of family "20000", so the listing is expected to leave it out.
            portal.AddSystem(System("other", "20000"), new JArray(), new JArray());
            // This must be set before the client is constructed at the next step.
            Settings.Default.InfosightUrl = portal.BaseUrl;

            var client = new InfosightClient();
            // A wrong password returns null on both the async and sync paths and leaves the client
            // signed out.
            Assert.Null(await client.AuthenticateAsync("user", "wrong"));
            Assert.Null(client.Authenticate("user", "wrong"));
            Assert.False(client.SignedIn);
            await client.AuthenticateAsync("user", "secret");
            Assert.True(client.SignedIn);

            // Only systems of the default family are listed.
            var systems = await client.GetSystemsAsync();
            var member = Assert.Single(systems.members);
            // The total is 1 because the "20000" system is filtered out. The count 8 is that of
            // the first disk model.
            Assert.Equal((1, "array1", 12.5, 8), (systems.total, member.system.systemName, member.capacity.total.allocatedCapacityTiB, member.disks.diskModels[0].Count));

            // The client follows the membersUri the system listing gave, rather than building its
            // own path.
            var nodePairs = await client.GetNodePairsAsync(member.nodePairs.membersUri);
            Assert.Equal("DCN2", nodePairs.Single().Cages.Members.Single().CageType);
            var disks = await client.GetDisksAsync(member.disks.membersUri);
            Assert.Equal(Enumerable.Range(0, 8), disks.Select(x => x.Location.MagazinePosition));
            Assert.All(disks, x => Assert.Equal(("0", 0, "DOPE1920S5"), (x.Location.NodePair, x.Location.Cage, x.Inventory.Model)));

            // Signing out, either way, leaves the client signed out.
            await client.LogoutAsync();
            Assert.False(client.SignedIn);
            client.Authenticate("user", "secret");
            client.Logout();
            Assert.False(client.SignedIn);
        }

        // A search that leaves one system selects it and builds the import; a drive the support
        // matrix lacks is matched by size and type. The node pair reports no cage: the rack's
        // enclosures are WPF controls, which do not load here.
        [Fact]
        public async Task SearchLeavingOneSystemImportsIt()
        {
            // Reading Catalogue loads the StoreServ data that the import matches drives against.
            _ = StorageArrayTests.Catalogue;
            using var portal = new InfosightPortal.InfosightPortal("user", "secret");
            foreach (var name in new[] { "array1", "array2" })
                portal.AddSystem(System(name, "8000"), JArray.FromObject(new[] { new { nodePair = "0", cages = new { cageCount = 0, members = new object[0] } } }), new JArray());
            Settings.Default.InfosightUrl = portal.BaseUrl;
            // The first three constructor arguments are null; only a logger is given.
            var wizard = new InfosightWizardViewModel(null, null, null, new Logger());
            // The wizard's private client is read by reflection and signed in, so the dialog opens
            // already signed in.
            await ((InfosightClient)typeof(InfosightWizardViewModel).GetField("_infosightClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wizard)).AuthenticateAsync("user", "secret");

            // Opened while still signed in, the dialog lists the systems at once.
            wizard.OnDialogOpened(null);
            // Systems load in the background, so the test polls up to 200 × 50 ms, about 10
            // seconds.
            for (var i = 0; i < 200 && wizard.Members.Count == 0; i++) await Task.Delay(50);
            Assert.Equal(2, wizard.Members.Count);
            wizard.FilterText = "array2";
            // Polling ends once the import finishes or an error is set, so a failure does not wait
            // out the full loop.
            for (var i = 0; i < 200 && wizard.ImportedArray == null && wizard.ErrorMessage == null; i++) await Task.Delay(50);
            IDialogResult result = null;
            // The handler is attached before Execute so the close result is captured.
            wizard.RequestClose += r => result = r;
            wizard.ConfirmDialogCommand.Execute();
            var array = result.Parameters.GetValue<StorageArray>("ImportedArray");
            Assert.Equal(("array2", 1, "array2"), (wizard.Selected.system.systemName, wizard.StepIndex, array?.Name));
            // Both drive models fall into one "1.92TB SSD" group of 8 + 2 = 10 drives.
            Assert.Equal(("1.92TB SSD", 10), (array.DiskGroups.Single().Model, array.DiskGroups.Single().DriveCount));
        }
    }
}
