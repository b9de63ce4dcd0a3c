/*
 * Lists the DLL files in a plugin folder together with file metadata, without loading them. Every
 * Plugin starts with Enabled set to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace VallaNo.Services
{
    public class PluginService
    {
        /// <summary>
        /// The default folder is relative to the process's current directory. A missing folder
        /// gives an empty list, and only the top level is searched. Any IO or version-info error is
        /// rethrown wrapped, with the original as the inner exception.
        /// </summary>
        public static List<Plugin> GetPlugins(string folder = "plugins")
        {
            var plugins = new List<Plugin>();

            try
            {
                if (Directory.Exists(folder))
                {
                    var directoryInfo = new DirectoryInfo(folder);

                    foreach (var file in directoryInfo.GetFiles("*.dll"))
                    {
                        // Description and Version come from this resource's Comments and
                        // ProductVersion, which can be null when the file lacks them.
                        var versionInfo = FileVersionInfo.GetVersionInfo(file.FullName);

                        plugins.Add(new Plugin()
                        {
                            FilePath = file.FullName,
                            FileName = file.Name,
                            FileSize = file.Length,
                            Description = versionInfo.Comments,
                            Version = versionInfo.ProductVersion,
                            Enabled = false
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to obtain VallaNo plugins information. See Inner exception for details", ex);
            }

            return plugins;
        }
    }

    /// <summary>
    /// Plain data for one plugin file; Enabled is left for the caller to change.
    /// </summary>
    public class Plugin
    {
        public string FilePath { get; set; }

        public string FileName { get; set; }

        public string Description { get; set; }

        public long FileSize { get; set; }

        public string Version { get; set; }

        public bool Enabled { get; set; }
    }
}
