/*
 * Describes one kind of backup data by its compression ratios, its daily, weekly, monthly and
 * yearly change rates and a list of stock retention schemes. GetNameOf turns a BackupDataTypes
 * value into a display name from DataResources. Other types, such as BackupDataTypeFilter, use it
 * to build their labels. Setters clamp on the way in: both ratios never drop below 1 and the
 * change rates never drop below 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaNo.Data;


namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class BackupDataType : Bindable
    {
        /// <summary>
        /// The default data type is CADVideoMedical, even though GetNameOf falls back to the Mixed
        /// name.
        /// </summary>
        private BackupDataTypes _DataType = BackupDataTypes.CADVideoMedical;
        /// <summary>
        /// Both ratios start at 1, the lowest value their setters accept.
        /// </summary>
        private double _CompressionRatio = 1.0;
        private double _InitialCompressionRatio = 1.0;
        /// <summary>
        /// Change rates start at 0 and have no upper bound.
        /// </summary>
        private double _DailyChange;
        private double _WeeklyChange;
        private double _MonthlyChange;
        private double _YearlyChange;
        private List<DataRetentionScheme> _StockRetentionSchemes;


        public BackupDataType()
        {
        }


        public BackupDataTypes DataType
        {
            get => _DataType;
            set {
                SetProperty(ref _DataType, value, "DataType");
            }
        }


        public double CompressionRatio
        {
            get => _CompressionRatio;
            set {
                // Values below 1 are raised to 1, so 0.5 is stored as 1. The value 1 is kept.
                SetProperty(ref _CompressionRatio, Math.Max(1, value), "CompressionRatio");
            }
        }


        public double InitialCompressionRatio
        {
            get => _InitialCompressionRatio;
            set {
                // Same floor of 1 as CompressionRatio.
                SetProperty(ref _InitialCompressionRatio, Math.Max(1, value), "InitialCompressionRatio");
            }
        }


        public double DailyChange
        {
            get => _DailyChange;
            set {
                // Negative values are stored as 0, so -3 becomes 0. Positive values pass through
                // unchanged.
                SetProperty(ref _DailyChange, Math.Max(0, value), "DailyChange");
            }
        }


        public double WeeklyChange
        {
            get => _WeeklyChange;
            set {
                // Same floor of 0 as DailyChange.
                SetProperty(ref _WeeklyChange, Math.Max(0, value), "WeeklyChange");
            }
        }


        public double MonthlyChange
        {
            get => _MonthlyChange;
            set {
                // Same floor of 0 as DailyChange.
                SetProperty(ref _MonthlyChange, Math.Max(0, value), "MonthlyChange");
            }
        }


        public double YearlyChange
        {
            get => _YearlyChange;
            set {
                // Same floor of 0 as DailyChange.
                SetProperty(ref _YearlyChange, Math.Max(0, value), "YearlyChange");
            }
        }


        /// <summary>
        /// Created empty on first read, with no setter, so callers fill and edit this same list in
        /// place.
        /// </summary>
        public List<DataRetentionScheme> StockRetentionSchemes {
            get {
                if (_StockRetentionSchemes == null) {
                    _StockRetentionSchemes = new List<DataRetentionScheme>();
                }

                return _StockRetentionSchemes;
            }
        }


        /// <summary>
        /// Maps each listed enum value to its resource string. A value with no case keeps the Mixed
        /// name set before the switch.
        /// </summary>
        public static string GetNameOf(BackupDataTypes which)
        {
            string value = DataResources.BackupDataType_Mixed;
            switch (which) {
                case BackupDataTypes.CADVideoMedical:
                    value = DataResources.BackupDataType_CADVideoMedical;
                    break;

                case BackupDataTypes.DB2:
                    value = DataResources.BackupDataType_DB2;
                    break;

                case BackupDataTypes.DbTransactionLogs:
                    value = DataResources.BackupDataType_DbTransactionLogs;
                    break;

                case BackupDataTypes.Exchange:
                    value = DataResources.BackupDataType_Exchange;
                    break;

                case BackupDataTypes.FileAndPrint:
                    value = DataResources.BackupDataType_FileAndPrint;
                    break;

                case BackupDataTypes.JpegTiffPngAudio:
                    value = DataResources.BackupDataType_JpegTiffPngAudio;
                    break;

                case BackupDataTypes.LotusNotes:
                    value = DataResources.BackupDataType_LotusNotes;
                    break;

                case BackupDataTypes.Mixed:
                    value = DataResources.BackupDataType_Mixed;
                    break;

                case BackupDataTypes.NonDedupe:
                    value = DataResources.BackupDataType_NonDedupe;
                    break;

                case BackupDataTypes.Oracle:
                    value = DataResources.BackupDataType_Oracle;
                    break;

                case BackupDataTypes.SAP_HANA:
                    value = DataResources.BackupDataType_SAP_HANA;
                    break;

                case BackupDataTypes.SAP_HANA_logs:
                    value = DataResources.BackupDataType_SAP_HANA_Logs;
                    break;

                case BackupDataTypes.SharePoint:
                    value = DataResources.BackupDataType_SharePoint;
                    break;

                case BackupDataTypes.SQLServer:
                    value = DataResources.BackupDataType_SQLServer;
                    break;

                case BackupDataTypes.TSMProgressive:
                    value = DataResources.BackupDataType_TSMProgressive;
                    break;

                case BackupDataTypes.VirtualMachineImages:
                    value = DataResources.BackupDataType_VirtualMachineImages;
                    break;
            }

            return value;
        }
    }
}
