/*
 * Drives two view models without their views: the advanced scenario wizard's job editor and the
 * backup scheme editor. The job test checks two cases. An incomplete job is rejected with error
 * text and not added. A valid job is added as the edited instance and enables Next. The scheme
 * test sends an edit request over the broadcast service, then commits. It checks that the edited
 * copy is broadcast back and saved as a user-defined scheme in a JSON file in the personal folder.
 * Tracker and Receiver are the least needed: one ignores analytics calls, and the other keeps the
 * last object received.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Prism.Unity;
using VallaNo.ComponentModel;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Modules.StoreOnce.ViewModels;
using VallaNo.Services;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using Xunit;

namespace VallaNo.Tests.StoreOnceModule
{
    [Collection("StoreOnce")]
    public class WizardTests
    {
        public WizardTests() { _ = DataRepository.Instance; }

        [Fact]
        public void AdvancedWizardCommitsOnlyValidJobs()
        {
            var wizard = new ScenarioCommonViewModel(null);
            var scenario = new Scenario { InputModel = InputModels.Advanced };
            wizard.Notification = new CreateAdvancedScenarioNotification { Scenario = scenario };
            // With no jobs yet, Next must be disabled.
            Assert.False(wizard.NextCommand.CanExecute());

            wizard.NewJobCommand.Execute();
            wizard.SuggestedDataType = BackupDataTypes.Exchange;
            // The new job has no size, so this commit is rejected. The view stays at 1, error text
            // appears, and the scenario stays empty.
            wizard.CommitJobEditCommand.Execute();
            Assert.Equal(1, wizard.SelectedJobView);
            Assert.NotEmpty(wizard.EditorErrorContent);
            Assert.Empty(scenario.Jobs);

            wizard.SelectedJob.Size = 1e12;
            wizard.CommitJobEditCommand.Execute();
            var job = Assert.Single(scenario.Jobs);
            // A successful commit moves the view back to 0.
            Assert.Equal(0, wizard.SelectedJobView);
            Assert.Equal(BackupDataTypes.Exchange, job.DataType);
            // The scenario receives the instance being edited, not a copy.
            Assert.Same(wizard.SelectedJob, job);
            Assert.True(wizard.NextCommand.CanExecute());
        }

        private class Tracker : IAnalytics
        {
            public Task TrackPageView(string pageView, string url) => Task.CompletedTask;
            public Task TrackScreenView(string screenView) => Task.CompletedTask;
            public Task TrackEvent(string category, string action, string label) => Task.CompletedTask;
            public Task TrackEvent(string category, string action, string label, long value) => Task.CompletedTask;
        }

        private class Receiver : IObjectReceiver
        {
            /// <summary>
            /// This field is overwritten on every call, whatever the context string, so it holds
            /// only the last object sent.
            /// </summary>
            public object Data;
            public void OnObjectReceived(string context, object data) => Data = data;
        }

        [Fact]
        public void SchemeEditorHandsBackAndStoresTheCustomScheme()
        {
            var container = new UnityContainerExtension();
            // An IAnalytics is registered under the tracker service name before the editor is
            // built. Most other constructor arguments are null.
            container.RegisterInstance(typeof(IAnalytics), new Tracker(), ServiceNames.TrackerService);
            var editor = new BackupSchemeEditorViewModel(container, null, null, null, null, null, null, DataRepository.Instance, null);
            var receiver = new Receiver();
            BroadcastService.RegisterReceiver("EndBackupSchemeEdit", receiver);
            var scheme = DataRepository.Instance.GetDefaultSchedules().First();
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "StoreOnceSchemes.json");
            // Whether the file existed beforehand decides the cleanup in finally, so a file
            // already present is not deleted.
            var existed = File.Exists(file);
            try
            {
                BroadcastService.Send("EditBackupScheme", new DataRetentionSchemeEdict(BackupApplications.Veeam, TargetEmulation.VTL, scheme));
                Assert.Equal(UIStrings.Custom, editor.SelectedItem.Name);
                // The editor shows a Custom entry holding a copy, so editing leaves the default
                // schedule untouched.
                Assert.NotSame(scheme, editor.SelectedItem.Item);

                editor.CommitCommand.Execute();
                Assert.Same(editor.SelectedItem.Item, receiver.Data);
                // The stored scheme is matched by its string form, because the one read back is a
                // different instance.
                Assert.Contains(DataRepository.Instance.ReadLocalSchemes().Items, s => s.IsUserDefined && s.ToString() == scheme.ToString());
            }
            finally
            {
                // Unregistering keeps this receiver from catching broadcasts sent by later tests.
                BroadcastService.RemoveReceiver("EndBackupSchemeEdit", receiver);
                if (!existed) File.Delete(file);
            }
        }
    }
}
