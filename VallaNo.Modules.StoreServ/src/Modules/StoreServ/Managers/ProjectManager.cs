using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VallaNo.StoreServ;

namespace VallaNo.Modules.StoreServ.Managers
{
    /// <summary>
    /// Opens and saves the current project as a JSON .ns file. One instance serves every module
    /// that designs StoreServ arrays, so opening a file refills the same Configurations
    /// collection that their views are bound to.
    /// </summary>
    public class ProjectManager
    {
        static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings { Converters = { new StorageArrayReader() } };

        public StoreServProject Project { get; } = new StoreServProject();

        /// <summary>
        /// Replaces the project's arrays, datasets and settings with those in the file.
        /// </summary>
        public bool Open(string path)
        {
            var json = File.ReadAllText(path);
            Project.Configurations.Clear();
            Project.ApplicationDatasets.Clear();
            JsonConvert.PopulateObject(json, Project, JsonSettings);
            return true;
        }

        public bool Save(string path)
        {
            Project.Date = DateTime.Now;
            File.WriteAllText(path, JsonConvert.SerializeObject(Project, Formatting.Indented, JsonSettings));
            return true;
        }

        /// <summary>
        /// Rebuilds an array from its constructor values, then its settings, host adapters, SCM
        /// card, chosen licences and drive groups, which its constructor has already created.
        /// </summary>
        class StorageArrayReader : JsonConverter<StorageArray>
        {
            public override bool CanWrite => false;

            public override void WriteJson(JsonWriter writer, StorageArray value, JsonSerializer serializer) => throw new NotSupportedException();

            public override StorageArray ReadJson(JsonReader reader, Type objectType, StorageArray existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                var json = JObject.Load(reader);
                var array = new StorageArray((string)json["Model"], (int)json["Nodes"], json["Integration"].ToObject<IntegrationOptions>(), (string)json["Name"], (double)json["ReductionRatio"]);
                var parts = new[] { "DiskGroups", "NetworkConfig", "SCMConfig", "Licenses" }.ToDictionary(x => x, x => json[x]);
                foreach (var name in parts.Keys) json.Remove(name);
                serializer.Populate(json.CreateReader(), array);
                serializer.Populate(parts["NetworkConfig"].CreateReader(), array.NetworkConfig);
                serializer.Populate(parts["SCMConfig"].CreateReader(), array.SCMConfig);
                foreach (var license in array.Licenses)
                    license.IsSelected = (bool?)parts["Licenses"].FirstOrDefault(x => (string)x["Key"] == license.Key)?["IsSelected"] ?? license.IsSelected;
                foreach (var dg in parts["DiskGroups"])
                {
                    // A group counts its drives only once it has its array.
                    var group = dg.ToObject<StorageDiskGroup>(serializer);
                    array.DiskGroups.Add(group);
                    group.DriveCount = (int)dg["DriveCount"];
                }
                // The groups recounted the enclosures as they came in: the counts chosen come back and
                // the groups are validated against them.
                array.EnclosuresSFF = (int)json["EnclosuresSFF"];
                array.EnclosuresLFF = (int)json["EnclosuresLFF"];
                array.Invalidate();
                return array;
            }
        }
    }
}
