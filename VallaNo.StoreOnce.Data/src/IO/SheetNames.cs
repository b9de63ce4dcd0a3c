/*
 * Names the ten worksheets ResourceModelReader opens through XmlTableReader.Create, one constant
 * each. The values must match the tab names in the workbook, spaces included, so a tab renamed in
 * the workbook has to be renamed here too.
 */
namespace VallaNo.StoreOnce.IO
{
    using System;

    public sealed class SheetNames
    {
        public const string BACKUP_DATA_TYPES               = "Backup Data Types";
        public const string DATA_RETENTION_SCHEMES          = "Data Retention Schemes";
        public const string BACKUP_TYPE_RETENTION_SCHEMES   = "Backup Type Retention Schemes";
        public const string DRIVE_TYPES                     = "Drive Types";
        public const string PRODUCTS                        = "Products";
        public const string THROUGHPUT                      = "Throughput";
        public const string HEAT_POWER                      = "Heat Power";
        public const string CAPACITY                        = "Capacity";
        public const string BACKUP_MODELS                   = "BackupModels";
        public const string FLEX_IO_CARDS                   = "FlexIOCards";
    }
}
