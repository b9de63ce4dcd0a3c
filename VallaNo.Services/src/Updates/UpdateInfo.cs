/*
 * Holds one update feed entry as deserialized from JSON. ServerVersion parses the raw version
 * string on every read.
 */
using System;

namespace VallaNo.Services.Updates
{
    public class UpdateInfo
    {
        public string version { get; set; }
        public Version ServerVersion
        {
            get
            {
                // Throws when version is null or not a valid version string.
                return Version.Parse(version);
            }
        }
        public string Description { get; set; }
        public bool Mandatory { get; set; }
        public string ReleaseNotesUri { get; set; }
        public string[] UpdateFiles { get; set; }
    }
}
