using System.Collections.Generic;
using System.Linq;
using VallaNo.Data;
using VallaNo.StoreOnce.Data;

namespace VallaNo.StoreOnce.IO
{
    /// <summary>
    /// The StoreOnce reference data, filled in place by ResourceModelReader from the catalogue workbook.
    /// </summary>
    public class DataModel
    {
        private static DataModel _Current;

        public static DataModel Current
        {
            get { return _Current ?? (_Current = new DataModel()); }
            set { _Current = value; }
        }

        public List<BackupDataType> BackupDataTypes { get; } = new List<BackupDataType>();
        public List<DataRetentionScheme> RetentionSchemes { get; } = new List<DataRetentionScheme>();
        public List<BackupModelDescriptor> BackupModels { get; } = new List<BackupModelDescriptor>();
        public List<DriveType> DriveTypes { get; } = new List<DriveType>();
        public List<CatalogProduct> CatalogProducts { get; } = new List<CatalogProduct>();
        public List<CapacityReferenceMetric> CapacityMetrics { get; } = new List<CapacityReferenceMetric>();
        public List<FlexIOCard> FlexIOCards { get; } = new List<FlexIOCard>();
        public Dictionary<string, ModelPowerMetric> PowerMetrics { get; } = new Dictionary<string, ModelPowerMetric>();
        public List<PerformanceMetric> PerformanceMetrics { get; } = new List<PerformanceMetric>();

        /// <summary>The base configuration of each catalogue system, offered when a scenario starts from a model.</summary>
        public IEnumerable<ProductModel> Models => ModelConfigurations.EmitBaseConfigurationList();

        /// <summary>No sheet holds service levels; the list is empty until one is added.</summary>
        public List<ServiceLevel> ServiceLevels { get; } = new List<ServiceLevel>();
        public IEnumerable<ServicePeriod> ServicePeriods => new[] { 1u, 3u, 5u }.Select(years => new ServicePeriod(years));
    }
}
