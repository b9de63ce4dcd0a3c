using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Prism.Regions;
using VallaNo.Infrastructure;

namespace VallaNo.Shell
{
    /// <summary>
    /// Every module saves its project as a .ns file; the Type its project manager stamps in the file
    /// picks the module whose main page opens it (through the Open navigation parameter).
    /// </summary>
    public static class ProjectRouter
    {
        /// <summary>Type stamp → navigation name of the module's main page.</summary>
        public static readonly Dictionary<string, string> MainPages = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "3PAR", "VallaNo.Modules.StoreServ.Views.DefaultView" },
            { "Nimble", "VallaNo.Modules.Nimble.Views.DefaultView" },
            { "Merlin", "VallaNo.Modules.Merlin.Views.DefaultView" },
            { "Primera", "VallaNo.Modules.Merlin.Views.DefaultView" },
            { "StoreOnce", "VallaNo.Modules.StoreOnce.Views.DefaultView" },
        };

        /// <summary>The top-level "Type" of a JSON project file, or null.</summary>
        public static string ReadType(string path)
        {
            using (var reader = new JsonTextReader(File.OpenText(path)))
            {
                while (reader.Read())
                {
                    if (reader.Depth == 1 && reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "Type")
                        return reader.ReadAsString();
                }
            }
            return null;
        }

        /// <summary>The navigation path that opens the project, or null when no module owns its Type.</summary>
        public static string NavigationPath(string path)
        {
            if (!MainPages.TryGetValue(ReadType(path) ?? "", out var page)) return null;
            return page + new NavigationParameters { { NavParameterNames.Open, path } };
        }
    }
}
