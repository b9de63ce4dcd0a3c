/*
 * Serves the backup application display names from the embedded resources. Each property passes
 * its own name as the resource key through CallerMemberName, and Culture picks the language; a
 * null Culture lets ResourceManager use the current UI culture.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VallaNo.StoreOnce.Data
{
    /// <summary>Display names of the backup applications, from BackupApplicationNames.resx.</summary>
    public static class BackupApplicationNames
    {
        private static readonly ResourceManager Manager = new ResourceManager("VallaNo.StoreOnce.Data.BackupApplicationNames", typeof(BackupApplicationNames).Assembly);

        public static CultureInfo Culture { get; set; }

        private static string Get([CallerMemberName] string key = null) => Manager.GetString(key, Culture);

        public static string BackupExec => Get();
        public static string CommVault => Get();
        public static string DataProtector => Get();
        public static string NetBackup => Get();
        public static string Networker => Get();
        public static string Other => Get();
        public static string Veeam => Get();
    }
}
