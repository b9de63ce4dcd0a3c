/*
 * Keeps one shared session, created on first use, and watches whichever Session object is current,
 * so that selecting a non-null scenario in it sends a "ScenarioActivated" broadcast. Created and
 * edited scenarios pass through here into that session. SaveProject and OpenProject read or write
 * the file on a worker thread through Task.Run and turn any exception into a failed ServiceResult
 * rather than throwing. Opening swaps in the file's Session through the private setter, which
 * moves the change handler first, so selecting its first item is broadcast as well.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VallaNo.ComponentModel;
using VallaNo.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>
    /// The open session: the scenarios being sized, one of them active. It is saved as a project file
    /// (.ns, JSON, Type "StoreOnce") and opened from one. Selecting a scenario activates it on the main
    /// screen through the "ScenarioActivated" broadcast.
    /// </summary>
    public class SessionViewModel : Bindable
    {
        public const string PROJECT_TYPE = "StoreOnce";

        private static SessionViewModel _Instance;
        private Session _Session;

        public static SessionViewModel Instance => _Instance ?? (_Instance = new SessionViewModel());

        public Session Session
        {
            // The getter goes through the setter, so even a default session gets the change
            // handler attached.
            get { return _Session ?? (Session = new Session()); }
            private set
            {
                // Unhooking the old session stops a replaced one from still sending broadcasts.
                if (_Session != null) _Session.PropertyChanged -= OnSessionPropertyChanged;
                SetProperty(ref _Session, value);
                _Session.PropertyChanged += OnSessionPropertyChanged;
            }
        }

        private void OnSessionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A cleared selection sends nothing.
            if (e.PropertyName == nameof(Session.SelectedItem) && Session.SelectedItem != null)
                BroadcastService.Send("ScenarioActivated", Session.SelectedItem);
        }

        public void OnScenarioCreated(Scenario scenario)
        {
            Session.OnScenarioActivated(scenario);
        }

        /// <summary>The edited scenario takes the place of the one it was copied from.</summary>
        public void OnScenarioUpdated(Scenario oldScenario, Scenario newScenario)
        {
            // Example: items [A, B] and an update from B to B2 give [A, B2]; if B is no longer
            // listed, B2 is appended instead.
            int index = Session.Items.IndexOf(oldScenario);
            if (index >= 0)
                Session.Items[index] = newScenario;
            else
                Session.Items.Add(newScenario);
            Session.SelectedItem = newScenario;
        }

        public async Task<ServiceResult> SaveProject(string fileName)
        {
            try
            {
                // The file name without its folder or extension becomes the project name, so
                // "plan.ns" gives "plan"; Type keeps its default.
                var project = new ProjectFile { Name = Path.GetFileNameWithoutExtension(fileName), Date = DateTime.Now, Session = Session };
                var json = JsonConvert.SerializeObject(project, Formatting.Indented);
                await Task.Run(() => File.WriteAllText(fileName, json));
                return ServiceResult.Success;
            }
            catch (Exception ex)
            {
                return ServiceResult.FromException(ex);
            }
        }

        /// <summary>The project's scenarios replace the session's; the first becomes active.</summary>
        public async Task<ServiceResult> OpenProject(string fileName)
        {
            try
            {
                var json = await Task.Run(() => File.ReadAllText(fileName));
                var project = JsonConvert.DeserializeObject<ProjectFile>(json);
                if (project == null || project.Type != PROJECT_TYPE || project.Session == null || project.Session.Items.Count == 0)
                    return ServiceResult.FromError("{0} is not a StoreOnce project.", fileName);

                // Pricing is applied to the loaded session before it becomes the current one.
                if (UserPricing.IsUserPricingActive)
                    UserPricing.ApplyToSession(project.Session);
                Session = project.Session;
                Session.SelectedItem = Session.Items[0];
                return ServiceResult.Success;
            }
            catch (Exception ex)
            {
                return ServiceResult.FromException(ex);
            }
        }

        /// <summary>What a project file holds.</summary>
        public class ProjectFile
        {
            /// <summary>
            /// A file with no Type keeps this default when it is read, so it passes the type check
            /// in OpenProject.
            /// </summary>
            public string Type { get; set; } = PROJECT_TYPE;
            public string Name { get; set; }
            public DateTime Date { get; set; }
            public Session Session { get; set; }
        }
    }
}
