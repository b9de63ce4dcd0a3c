using Newtonsoft.Json;
using Nimble.Data;
using Prism.Logging;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Services;

namespace VallaNo.Modules.Nimble.Managers
{
    /// <summary>
    /// Holds the open <see cref="NimbleProject"/> and reads and writes it as a .ns file (JSON).
    /// </summary>
    public class ProjectManager
    {
        private readonly IAnalytics _tracker;
        private readonly ILoggerFacade _logger;
        private readonly NimbleRepository _repository;

        public ProjectManager(IAnalytics tracker, ILoggerFacade logger, NimbleRepository repository)
        {
            _tracker = tracker;
            _logger = logger;
            _repository = repository;
        }

        /// <summary>The project stays the same object; opening a file replaces its contents.</summary>
        public NimbleProject Project { get; } = new NimbleProject();

        public async Task SaveAsync(string path)
        {
            Project.Date = DateTime.Now;
            Project.Version = AppHelper.ApplicationVersion;
            File.WriteAllText(path, JsonConvert.SerializeObject(Project, Formatting.Indented));
            _logger?.Debug($"Saved {path}");
            await (_tracker?.TrackEvent("Nimble", "Save", Project.Configurations.Count.ToString()) ?? Task.CompletedTask);
        }

        /// <summary>
        /// Reads a Nimble project file. Catalogue parts are matched again against the repository by
        /// SKU, so the arrays use the current catalogue. Other projects' files are refused.
        /// </summary>
        public async Task<bool> OpenAsync(string path)
        {
            var project = JsonConvert.DeserializeObject<NimbleProject>(File.ReadAllText(path));
            if (project?.Type != Project.Type)
            {
                throw new InvalidDataException($"{Path.GetFileName(path)} is not a Nimble project ({project?.Type}).");
            }

            Project.Name = project.Name;
            Project.Description = project.Description;
            Project.Date = project.Date;
            Project.Version = project.Version;
            Project.ApplicationDatasets = project.ApplicationDatasets;
            Project.DataReductionRatio = project.DataReductionRatio;
            Project.IncludeThinP = project.IncludeThinP;
            Project.CapacityRequirements = project.CapacityRequirements;
            Project.Configurations.Clear();
            foreach (var array in project.Configurations)
            {
                foreach (var enclosure in array.Enclosures)
                {
                    var sku = enclosure.SKU;
                    enclosure.Specifications = _repository?.Components?.Chassis.FirstOrDefault(x => x.SKU == sku) ?? enclosure.Specifications;
                }
                array.EndInit();
                Project.Configurations.Add(array);
            }

            _logger?.Debug($"Opened {path}");
            await (_tracker?.TrackEvent("Nimble", "Open", Project.Configurations.Count.ToString()) ?? Task.CompletedTask);
            return true;
        }
    }
}
