using System.IO;
using Newtonsoft.Json;

namespace VallaNo.Modules.StoreServ.Managers
{
    /// <summary>
    /// Opens and saves the current project as a JSON .ns file. One instance serves every module
    /// that designs StoreServ arrays, so opening a file refills the same Configurations
    /// collection that their views are bound to.
    /// </summary>
    public class ProjectManager
    {
        public StoreServProject Project { get; } = new StoreServProject();

        /// <summary>
        /// Replaces the project's arrays, datasets and settings with those in the file.
        /// </summary>
        public bool Open(string path)
        {
            var json = File.ReadAllText(path);
            Project.Configurations.Clear();
            Project.ApplicationDatasets.Clear();
            JsonConvert.PopulateObject(json, Project);
            return true;
        }

        public bool Save(string path)
        {
            Project.Date = System.DateTime.Now;
            File.WriteAllText(path, JsonConvert.SerializeObject(Project, Formatting.Indented));
            return true;
        }
    }
}
