/*
 * Round-trips the session singleton through a project file. It also checks that a file of another
 * project type is refused. The save test registers two scenarios, saves, removes one in memory and
 * reopens the file. It expects the saved scenarios, their order, the selection and their details
 * back. Both tests write to temporary .ns paths.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.Shell;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using Xunit;

namespace VallaNo.Tests.StoreOnceModule
{
    [Collection("StoreOnce")]
    public class SessionTests
    {
        public SessionTests() { _ = DataRepository.Instance; }

        [Fact]
        public async Task ScenariosSavedToAProjectAreReopened()
        {
            var session = SessionViewModel.Instance;
            var basic = new Scenario { Name = "Basic", InputModel = InputModels.Basic, ExplicitCapacity = 25e12 };
            var advanced = new Scenario { Name = "Advanced", InputModel = InputModels.Advanced };
            advanced.Jobs.Add(new BackupJob { Name = "Mail", Size = 1e12, DataType = BackupDataTypes.Exchange });
            foreach (var scenario in new[] { basic, advanced })
            {
                scenario.Products.Add(ModelConfigurations.GetConfigurationsOf("SOA100", false)[0]);
                session.OnScenarioCreated(scenario);
            }
            var names = session.Session.Items.Select(s => s.Name).ToList();
            // ChangeExtension only builds a new path beside the temporary file. The .ns file
            // itself appears when the project is saved.
            var file = Path.ChangeExtension(Path.GetTempFileName(), ".ns");

            var saved = await session.SaveProject(file);
            Assert.True(saved.Succeeded, saved.ErrorMessage);
            Assert.Equal("StoreOnce", ProjectRouter.ReadType(file));
            // Removing a scenario after the save lets the reopen show that the session's list
            // comes from the file, not from memory.
            session.Session.Items.Remove(basic);
            var opened = await session.OpenProject(file);
            Assert.True(opened.Succeeded, opened.ErrorMessage);

            Assert.Equal(names, session.Session.Items.Select(s => s.Name));
            // After opening, the first scenario must be the selected one.
            Assert.Same(session.Session.Items[0], session.Session.SelectedItem);
            var reopened = session.Session.Items.Single(s => s.Name == "Basic");
            Assert.Equal(25e12, reopened.ExplicitCapacity);
            Assert.Equal(basic.Products.Single().Capacity, reopened.Products.Single().Capacity);
            Assert.Equal(basic.Products.Single().ToString(), reopened.Products.Single().ToString());
            // The drawer types are compared separately. A drawerless configuration must therefore
            // come back with the same NullDrawer type.
            Assert.Equal(basic.Products.Single().Drawers.Select(d => d.GetType()), reopened.Products.Single().Drawers.Select(d => d.GetType()));
            Assert.Equal(BackupDataTypes.Exchange, session.Session.Items.Single(s => s.Name == "Advanced").Jobs.Single().DataType);
        }

        [Fact]
        public async Task AProjectOfAnotherModuleIsNotOpened()
        {
            var file = Path.ChangeExtension(Path.GetTempFileName(), ".ns");
            // The file holds only a Type naming a different module.
            File.WriteAllText(file, "{\"Type\":\"Nimble\"}");
            var before = SessionViewModel.Instance.Session;

            Assert.False((await SessionViewModel.Instance.OpenProject(file)).Succeeded);
            // A refused open leaves the very same session object in place.
            Assert.Same(before, SessionViewModel.Instance.Session);
        }
    }
}
