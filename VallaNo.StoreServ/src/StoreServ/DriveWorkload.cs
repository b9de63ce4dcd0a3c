/*
 * Models one workload placed on a storage disk group and keeps its predicted performance up to
 * date. Most setters for performance inputs call Invalidate. Invalidate combines this workload's
 * settings with the disk group (Parent) and that group's array (Parent.Parent) into a PEM
 * configuration, fetches metrics and a drive curve, and notifies the array. Raid, Port and
 * NumPorts fall back to the parent chain when unset locally, so results depend on Parent being
 * assigned. Attaching a parent through the Parent setter picks a default data-reduction choice and
 * recomputes. RelativeLoad then compares RequiredIOPS with the computed curve.
 */
using Newtonsoft.Json;
using VallaNo.Infrastructure;
using VallaNo.Services.Data;
using VallaNo.StoreServ.Model;
using PEM.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VallaNo.StoreServ
{
    [Serializable]
    public class DriveWorkload : StorageBase
    {
        /// <summary>
        /// The owning disk group; its own Parent is the array that supplies model, node count,
        /// network defaults and family.
        /// </summary>
        private StorageDiskGroup _parent;
        private string _name;
        /// <summary>
        /// Null or empty means the Raid getter inherits the disk group's RAID value.
        /// </summary>
        private string _raid;
        /// <summary>
        /// Block size in bytes; ToString divides by 1024, so this default prints as 8K.
        /// </summary>
        private int? _blockSize = 8192;
        private int? _readPercent = 50;
        private int _cacheHitPercent = 0;
        private ProtocolType _protocol = ProtocolType.PROTO_RAW;
        private AccessType _type = AccessType.ACCESS_RANDOM;
        /// <summary>
        /// Null means the Port getter parses a default from the array's network configuration; that
        /// fallback is never stored here.
        /// </summary>
        private WorkloadProtocol? _port;
        /// <summary>
        /// Null means "use the array's port count"; the setter stores 0 as null for the same
        /// effect.
        /// </summary>
        private int? _numPorts;
        private VolumeType _vol;
        /// <summary>
        /// Null means no response-time cap is passed to GetMetrics; the setter turns 0 into null.
        /// </summary>
        private double? _maxResponseTime = null;
        private bool _isDefaultWorkload;
        private string _color;
        private PEMDataCollection _performanceData;
        private double? _requiredIOPS;
        private DataPEM _metrics;
        /// <summary>
        /// Stays null until a parent is first attached, when OnParentChanged picks a value from the
        /// group's media type.
        /// </summary>
        private bool? _useDataReduction = null;

        public DriveWorkload()
        {
        }

        /// <summary>
        /// Copies settings but not parent, metrics or curve data, so the copy computes nothing
        /// until a Parent is set. It reads through the getters, so a Raid, Port or NumPorts
        /// inherited from the source's parent is stored as an explicit value in the copy.
        /// </summary>
        public DriveWorkload(DriveWorkload source)
        {
            this._name = source.Name;
            this._raid = source.Raid;
            this._blockSize = source.BlockSize;
            this._readPercent = source.ReadPercent;
            this._cacheHitPercent = source.CacheHitPercent;
            this._type = source.Type;
            this._protocol = source.Protocol;
            this._port = source.Port;
            this._numPorts = source.NumPorts;
            this._vol = source.VolType;
            this._maxResponseTime = source.MaxRT;
            this._isDefaultWorkload = source.IsDefaultWorkload;
            this._color = source.Color;
            this._requiredIOPS = source.RequiredIOPS;
            this._useDataReduction = source.UseDataReduction;
        }

        /// <summary>
        /// Shows "-" when there are no metrics, IOPS is zero, or the access type has no branch
        /// below. Example: IOPS 12345.6 and 0.84 ms under ACCESS_RANDOM give "12,346 IOPS, 0.8 ms"
        /// with the current culture's separator. It reads _metrics directly, so, unlike the Metrics
        /// getter, it never creates an empty DataPEM.
        /// </summary>
        [JsonIgnore]
        public string PerformanceLabel
        {
            get
            {
                string result = "-";
                if (this._metrics != null && this._metrics.IOPS > 0)
                {
                    if (this.Type == AccessType.ACCESS_RANDOM)
                        result = this._metrics.IOPS.ToString("N0") + " IOPS, " + this._metrics.ResponseTime.ToString("0.0") + " ms";
                    else if (this.Type == AccessType.ACCESS_SEQUENTIAL)
                        result = this._metrics.FormatedThroughput ?? "";
                    else if (this.Type == AccessType.ACCESS_HOME_DIRECTORY)
                        result = this._metrics.IOPS.ToString("N0") + " FOPS, " + this._metrics.ResponseTime.ToString("0.0") + " ms";
                }
                return result;
            }
        }

        [JsonIgnore]
        public bool HasParent => this.Parent != null;

        [JsonIgnore]
        public Raid RaidSpecifications => QuickSpecs.GetRaidLevel(this.Raid);

        /// <summary>
        /// False whenever the disk group or its array is missing.
        /// </summary>
        [JsonIgnore]
        public bool IsPrimera => this.Parent?.Parent?.IsPrimera ?? false;

        [JsonIgnore]
        public bool CacheHitEnabled => !this.IsPrimera;

        [JsonIgnore]
        public double? RelativeLoad => this.GetRelativeLoad();

        /// <summary>
        /// File protocols (NFS, SMB) have no block port, so they keep PORT_FC16; other values are
        /// mapped by matching enum member names.
        /// </summary>
        public PortType PortType
        {
            get
            {
                PortType result = PortType.PORT_FC16;
                if (Port != WorkloadProtocol.PROTO_NFS && Port != WorkloadProtocol.PROTO_SMB)
                    Enum.TryParse(Port.ToString(), out result);
                return result;
            }
        }

        /// <summary>
        /// Assigning the same instance is a no-op. Otherwise it raises Parent and runs
        /// OnParentChanged, which recomputes against the new group.
        /// </summary>
        [JsonIgnore]
        public StorageDiskGroup Parent
        {
            get
            {
                return this._parent;
            }
            set
            {
                if (this._parent == value)
                    return;
                this._parent = value;
                this.OnPropertyChanged("Parent");
                this.OnParentChanged();
            }
        }

        /// <summary>
        /// The getter falls back to the disk group's RAID only when no local value is set. The
        /// setter also raises RaidSpecifications because that property is derived from Raid.
        /// </summary>
        public string Raid
        {
            get
            {
                if (string.IsNullOrEmpty(this._raid) && this.Parent?.Raid != null)
                    return this.Parent.Raid;
                return this._raid;
            }
            set
            {
                if (!(this._raid != value))
                    return;
                this._raid = value;
                this.OnPropertyChanged("Raid");
                this.OnPropertyChanged("RaidSpecifications");
                this.Invalidate(this);
            }
        }

        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                if (!(this._name != value))
                    return;
                this._name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public int? BlockSize
        {
            get
            {
                return this._blockSize;
            }
            set
            {
                if (this._blockSize == value)
                    return;
                this._blockSize = value;
                this.OnPropertyChanged("BlockSize");
                this.Invalidate(this);
            }
        }

        public int? ReadPercent
        {
            get
            {
                return this._readPercent;
            }
            set
            {
                if (this._readPercent == value)
                    return;
                this._readPercent = value;
                this.OnPropertyChanged("ReadPercent");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// Sent to the PEM model as the DRAM hit percentage (dramPct).
        /// </summary>
        public int CacheHitPercent
        {
            get
            {
                return this._cacheHitPercent;
            }
            set
            {
                if (this._cacheHitPercent == value)
                    return;
                this._cacheHitPercent = value;
                this.OnPropertyChanged("CacheHitPercent");
                this.Invalidate(this);
            }
        }

        public bool? UseDataReduction
        {
            get
            {
                return this._useDataReduction;
            }
            set
            {
                if (this._useDataReduction == value)
                    return;
                this._useDataReduction = value;
                this.OnPropertyChanged("UseDataReduction");
                // Turning data reduction off selects CPVV, as OnParentChanged does on first attach.
                // The VolType setter recomputes, which is why this setter has no Invalidate call of
                // its own.
                this.VolType = this._useDataReduction.GetValueOrDefault() ? VolumeType.VOLUME_TDVV_COMP : VolumeType.VOLUME_CPVV;
            }
        }

        public ProtocolType Protocol
        {
            get
            {
                return this._protocol;
            }
            set
            {
                if (this._protocol == value)
                    return;
                this._protocol = value;
                this.OnPropertyChanged("Protocol");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// After a type change, block size, read percent and volume type are reset to the first
        /// supported entry whenever the current value is not valid for the new type. These resets
        /// write fields directly, so they raise no notifications of their own, and one Invalidate
        /// covers all of them. On an empty list the block size becomes 0, the read percent null and
        /// the volume type the enum default.
        /// </summary>
        public AccessType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if (this._type == value)
                    return;
                this._type = value;
                this.OnPropertyChanged("Type");
                if (!this.SupportedBlockSizes.Any<KeyValuePair<string, int>>(x => x.Value == this._blockSize))
                    this._blockSize = new int?(this.SupportedBlockSizes.FirstOrDefault<KeyValuePair<string, int>>().Value);
                if (!this.SupportedReadWrite.Any<KeyValuePair<string, int?>>(x => x.Value == this._readPercent))
                    this._readPercent = this.SupportedReadWrite.FirstOrDefault<KeyValuePair<string, int?>>().Value;
                if (!this.SupportedVolumeTypes.Contains<VolumeType>(this._vol))
                    this._vol = this.SupportedVolumeTypes.FirstOrDefault<VolumeType>();
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// When no port is set, it parses the array's NetworkConfig.PortTypePEM. If there is no
        /// parent chain or the parse fails, it returns null.
        /// </summary>
        public WorkloadProtocol? Port
        {
            get
            {
                if (!this._port.HasValue)
                {
                    WorkloadProtocol result;
                    if (Enum.TryParse<WorkloadProtocol>(this.Parent?.Parent?.NetworkConfig?.PortTypePEM, out result))
                        return new WorkloadProtocol?(result);
                }
                return this._port;
            }
            set
            {
                if (this._port == value)
                    return;
                this._port = value;
                this.OnPropertyChanged("Port");
                this.Invalidate(this);
            }
        }

        public int? NumPorts
        {
            get
            {
                if (!this._numPorts.HasValue)
                    return this.Parent?.Parent?.NetworkConfig?.PortCountPEM;
                return this._numPorts;
            }
            set
            {
                if (this._numPorts == value)
                    return;
                this._numPorts = value == 0 ? null : value;
                this.OnPropertyChanged("NumPorts");
                this.Invalidate(this);
            }
        }

        public VolumeType VolType
        {
            get
            {
                return this._vol;
            }
            set
            {
                if (this._vol == value)
                    return;
                this._vol = value;
                this.OnPropertyChanged("VolType");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// Because 0 is stored as null, entering 0 removes the cap rather than requesting a 0 ms
        /// limit.
        /// </summary>
        public double? MaxRT
        {
            get
            {
                return this._maxResponseTime;
            }
            set
            {
                if (this._maxResponseTime == value)
                    return;
                this._maxResponseTime = value == 0.0 ? null : value;
                this.OnPropertyChanged("MaxRT");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// RelativeLoad is raised as well because GetRelativeLoad divides the curve point nearest
        /// this value by Metrics.IOPS.
        /// </summary>
        public double? RequiredIOPS
        {
            get
            {
                return this._requiredIOPS;
            }
            set
            {
                if (this._requiredIOPS == value)
                    return;
                this._requiredIOPS = value;
                this.OnPropertyChanged("RequiredIOPS");
                this.OnPropertyChanged("RelativeLoad");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// Created lazily. Invalidate sets it to null when it cannot compute, so the next read
        /// yields a fresh empty collection.
        /// </summary>
        [JsonIgnore]
        public PEMDataCollection PerformanceData
        {
            get
            {
                if (this._performanceData == null)
                    this._performanceData = new PEMDataCollection();
                return this._performanceData;
            }
            set
            {
                if (this._performanceData == value)
                    return;
                this._performanceData = value;
                this.OnPropertyChanged("PerformanceData");
            }
        }

        /// <summary>
        /// Also created lazily. Its setter raises PerformanceLabel because that label is formatted
        /// from these metrics.
        /// </summary>
        [JsonIgnore]
        public DataPEM Metrics
        {
            get
            {
                if (this._metrics == null)
                    this._metrics = new DataPEM();
                return this._metrics;
            }
            set
            {
                if (this._metrics == value)
                    return;
                this._metrics = value;
                this.OnPropertyChanged("Metrics");
                this.OnPropertyChanged("PerformanceLabel");
            }
        }

        [JsonIgnore]
        public bool IsDefaultWorkload
        {
            get
            {
                return this._isDefaultWorkload;
            }
            set
            {
                if (this._isDefaultWorkload == value)
                    return;
                this._isDefaultWorkload = value;
                this.OnPropertyChanged("IsDefaultWorkload");
            }
        }

        [JsonIgnore]
        public string Color
        {
            get
            {
                return this._color;
            }
            set
            {
                if (!(this._color != value))
                    return;
                this._color = value;
                this.OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Depends on Type; the Type setter uses this list to validate the block size.
        /// </summary>
        [JsonIgnore]
        public List<KeyValuePair<string, int>> SupportedBlockSizes => Services.PEM.GetSupportedBlockSizes(this.Type);

        [JsonIgnore]
        public List<KeyValuePair<string, int?>> SupportedReadWrite => Services.PEM.GetSupportedReadWrites(this.Type);

        /// <summary>
        /// Home-directory workloads offer only NFS and SMB; every other access type offers FC16,
        /// FC32 and iSCSI 10.
        /// </summary>
        [JsonIgnore]
        public List<WorkloadProtocol> SupportedPortTypes
        {
            get
            {
                return !(this.Type == AccessType.ACCESS_HOME_DIRECTORY) ? new List<WorkloadProtocol>()
      {
        WorkloadProtocol.PORT_FC16,
        WorkloadProtocol.PORT_FC32,
        WorkloadProtocol.PORT_ISCSI10
      } : new List<WorkloadProtocol>() { WorkloadProtocol.PROTO_NFS, WorkloadProtocol.PROTO_SMB };
            }
        }

        /// <summary>
        /// Keyed by the array family and the disk group's drive type; when the parent chain is
        /// missing, null keys are passed.
        /// </summary>
        [JsonIgnore]
        public List<VolumeType> SupportedVolumeTypes => QuickSpecs.GetSupportedVolumeTypes(this.Parent?.Parent?.Specifications?.Family, this.Parent?.Specifications?.Type);

        [JsonIgnore]
        public IEnumerable<AccessType> SupportedWorkloads => Services.PEM.GetSupportedWorkloads();

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the metrics and performance-data objects
        /// with the original. Setting Parent to null detaches only the clone, and OnParentChanged
        /// does nothing for a null parent.
        /// </summary>
        public DriveWorkload Clone()
        {
            DriveWorkload driveWorkload = (DriveWorkload)this.MemberwiseClone();
            driveWorkload.Parent = null;
            return driveWorkload;
        }

        /// <summary>
        /// The data-reduction default is chosen only on the first attach: SSD groups get TDVV_COMP
        /// and all others get CPVV. Fields are written directly so there is a single recomputation.
        /// Port and NumPorts are raised because their fallbacks now read through the new parent.
        /// </summary>
        private void OnParentChanged()
        {
            if (this.Parent != null)
            {
                if (!this._useDataReduction.HasValue)
                {
                    this._useDataReduction = new bool?(this.Parent.Type == MediaType.SSD);
                    this._vol = this._useDataReduction.GetValueOrDefault() ? VolumeType.VOLUME_TDVV_COMP : VolumeType.VOLUME_CPVV;
                }
                this.OnPropertyChanged("NumPorts");
                this.OnPropertyChanged("Port");
                this.Invalidate(this);
            }
        }

        /// <summary>
        /// Example: ACCESS_RANDOM with 8192 bytes and 50% read gives "ACCESS_RANDOM, 8K, 50% read";
        /// integer division means 12288 prints as 12K.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}K, {2}% read", this.Type, this.BlockSize / 1024, this.ReadPercent);
        }

        /// <summary>
        /// Public entry point that recomputes from current state without changing any setting.
        /// </summary>
        public void Invalidate()
        {
            this.Invalidate(this);
        }

        /// <summary>
        /// Computes only with an array, disk-group specifications and at least one drive; otherwise
        /// Metrics and PerformanceData are cleared, and PerformanceLabel then shows "-". An unknown
        /// RAID defaults to level 6, a missing block size to 0 and a missing read percent to 100.
        /// The Protocol property is not sent; PROTO_RAW always is. The curve points are replaced
        /// only when the call succeeds, so after a failure PerformanceData keeps the previous
        /// points. The array is then told that "Workload" changed.
        /// </summary>
        private void Invalidate(DriveWorkload workload)
        {
            if (this.Parent?.Parent != null && this.Parent?.Specifications != null && this.Parent?.DriveCount > 0)
            {
                int raidLevel = workload.RaidSpecifications?.Level ?? 6;
                string driveType = this.Parent.Specifications.Type;
                int driveCount = this.Parent.DriveCount;
                int nodes = this.Parent.Parent.Nodes;
                string model = this.Parent.Parent.Model;
                Services.PEM.Config pemconfig = Services.PEM.NewConfig(model, nodes, raidLevel, driveType, driveCount, workload.VolType, workload.PortType, workload.NumPorts, 0);
                Services.PEM.Workload pemWorkload = new Services.PEM.Workload()
                {
                    accessMode = workload.Type,
                    protocol = ProtocolType.PROTO_RAW,
                    blockSize = workload.BlockSize ?? 0,
                    readPct = workload.ReadPercent ?? 100,
                    dramPct = workload.CacheHitPercent
                };
                this.Metrics = Services.PEM.GetMetrics(pemconfig, pemWorkload, true, workload.MaxRT);
                if (this.Metrics.Success)
                    this.PerformanceData.DataPoints = this.Metrics.GetDriveCurve();
                this.Parent.Parent?.OnChanged(new PropertyChangedEventArgs("Workload"));
            }
            else
            {
                this.Metrics = null;
                this.PerformanceData = null;
            }
        }

        /// <summary>
        /// Returns null without RequiredIOPS, without curve IOPS, or when PreferredIntensity is not
        /// positive. It picks the curve point nearest RequiredIOPS, taking the first one on a tie,
        /// and records that point with the response time at the same index in PerformanceData.
        /// Reading RelativeLoad therefore updates PerformanceData. Example: curve [1000, 2000,
        /// 3000], required 2200, Metrics.IOPS 3000 gives 2000 / 3000 ≈ 0.667. The result is capped
        /// at 1.00001.
        /// </summary>
        private double? GetRelativeLoad()
        {
            if (this.RequiredIOPS.HasValue)
            {
                if (this.Metrics?.DataPoints.iops != null && this.Metrics.PreferredIntensity > 0)
                {
                    double closestIops = this.Metrics.DataPoints.iops.OrderBy(n => Math.Abs(n - this.RequiredIOPS.Value)).FirstOrDefault();

                    for (int index = 0; index < this.Metrics.DataPoints.iops.Length; ++index)
                    {
                        if (this.Metrics.DataPoints.iops[index] == closestIops)
                        {
                            this.PerformanceData.ClosestIOPS = this.Metrics.DataPoints.iops[index];
                            this.PerformanceData.ClosestRT = this.Metrics.DataPoints.rt[index];
                            break;
                        }
                    }
                    double relativeLoad = this.PerformanceData.ClosestIOPS / this.Metrics.IOPS;
                    return new double?(Math.Min(relativeLoad, 1.00001));
                }
            }
            return new double?();
        }
    }
}
