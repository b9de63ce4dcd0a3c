/*
 * Serves the StoreOnce data layer's strings from the embedded resources through one
 * ResourceManager. Each property's own name is its resource key.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace VallaNo.StoreOnce
{
    /// <summary>Strings of the StoreOnce data layer, from DataResources.resx.</summary>
    public static class DataResources
    {
        /// <summary>
        /// The base name must match the namespace-qualified name of the embedded .resx; a mismatch
        /// makes every lookup throw MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager Manager = new ResourceManager("VallaNo.StoreOnce.DataResources", typeof(DataResources).Assembly);

        /// <summary>
        /// Null leaves the choice to ResourceManager, which then uses the current UI culture.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// CallerMemberName fills key with the calling property's name, so BackupDataType_DB2 looks
        /// up "BackupDataType_DB2"; a property renamed without its resource entry returns null.
        /// </summary>
        private static string Get([CallerMemberName] string key = null) => Manager.GetString(key, Culture);

        public static string All => Get();
        public static string Retain => Get();
        public static string Type => Get();
        public static string None => Get();
        public static string Drawer => Get();
        public static string CapacityKit => Get();
        public static string CloudBank => Get();
        public static string NewScenario => Get();
        public static string CapacityRangeFormat => Get();
        public static string Event_General => Get();
        public static string BackupDataType_CADVideoMedical => Get();
        public static string BackupDataType_DB2 => Get();
        public static string BackupDataType_DbTransactionLogs => Get();
        public static string BackupDataType_Exchange => Get();
        public static string BackupDataType_FileAndPrint => Get();
        public static string BackupDataType_JpegTiffPngAudio => Get();
        public static string BackupDataType_LotusNotes => Get();
        public static string BackupDataType_Mixed => Get();
        public static string BackupDataType_NonDedupe => Get();
        public static string BackupDataType_Oracle => Get();
        public static string BackupDataType_SAP_HANA => Get();
        public static string BackupDataType_SAP_HANA_Logs => Get();
        public static string BackupDataType_SQLServer => Get();
        public static string BackupDataType_SharePoint => Get();
        public static string BackupDataType_TSMProgressive => Get();
        public static string BackupDataType_VirtualMachineImages => Get();
        /// <summary>
        /// The error message properties follow the same rule: each property's name must equal a key
        /// in the .resx.
        /// </summary>
        public static string ERROR_BackupJob_BackupWindow_Empty => Get();
        public static string ERROR_BackupJob_NoName => Get();
        public static string ERROR_BackupJob_SizePositive => Get();
        public static string ERROR_Incorrect_Catalog_Product => Get();
        public static string ERROR_NPP_Import_Contains_No_BackupJobs => Get();
        public static string ERROR_NPP_Import_InvalidFile => Get();
        public static string ERROR_NPP_SourceFile_NoExist => Get();
    }
}
