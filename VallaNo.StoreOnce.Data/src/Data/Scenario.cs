using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using VallaNo.Controls;
using VallaNo.Data;
using VallaNo.Infrastructure;
using VallaNo.StoreOnce.IO;
using VallaNo.Windows.Data;

namespace VallaNo.StoreOnce.Data {
  /// <summary>
  /// Root of a sizing run. Jobs, import jobs and products are re-parented to this scenario whenever
  /// they are added, so they can read its settings. Most totals are computed on every read and are
  /// never cached.
  /// </summary>
  [Serializable]
  public class Scenario : VolatileViewModel, ICloneable {
    private InputModels _InputModel;
    private static readonly Regex NAME_VALIDATOR = new Regex(@"[^\w\s]");

    private ObservableCollection<BackupJob> _ImportJobs;
    private ObservableCollection<BackupJob> _Jobs;
    private Guid _Id = Guid.NewGuid();
    private string _Name = DataResources.NewScenario;
    private bool _IsDirty;
    private DriveSizePreferences _DriveSizePreference;
    private ConfigurationDriveSizeAffinity _DriveAffinity;
    private CapacityPreferences _CapacityPreference;
    private TargetEmulation _TargetEmulation = TargetEmulation.CatalystHighBand;
    private DateTime _Created = DateTime.UtcNow;
    private DateTime _Modified = DateTime.UtcNow;
    private uint _SizeForYears = 5;
    private double _IncrementalPercentage = 0.1D;
    private double _AnnualGrowth = 0.1D;
    private double _RequiredTransferRate;
    private BackupWindow _BackupWindow = BackupWindow.Empty;
    private BackupDataTypes _DataType = BackupDataTypes.Mixed;
    private double _CompressionRatio = 1.0D;
    private double _ExplicitCapacity;
    private double _DataCompactionRatio;
    private ObservableCollection<ProductModel> _Products;
    private ServiceOptions _Services;
    private ObservableCollection<ReplicationRouting> _Routings;
    /// <summary>
    /// Defaults to an incremental scheme. Its arguments are passed to
    /// DataRetentionScheme.AsIncremental unchanged.
    /// </summary>
    private DataRetentionScheme _BackupSchedule = DataRetentionScheme.AsIncremental(14, true, true, true, 4, 12, 5);
    private ReplicationNode _CloudBank;
    private string _SeedModelSKU = string.Empty;
    private DateTime? _ReplicationLastEdit;
    private ObservableCollection<DedupeMetric> _DedupeMetrics;

    /// <summary>
    /// Gets or sets a value that indicates
    /// whether any products have been configured.
    /// </summary>
    [JsonPropertyAttribute]
    public Boolean IsConfigured {
      get {
        // Derived only from Products.Count. The setter stores nothing and only raises a change
        // notification, so ApplyTo's assignment of true just refreshes bindings.
        return Products.Count > 0;
      }
      set {
        RaisePropertyChanged(nameof(IsConfigured));
      }
    }

    /// <summary>
    /// Gets or sets a value that indicates the 
    /// unique ID of the scenario.
    /// </summary>
    [JsonPropertyAttribute]
    public Guid Id {
      get { return this._Id; }
      set { SetProperty(ref _Id, value, nameof(Id)); }
    }

    /// <summary>
    /// Gets the name of the scenario.
    /// </summary>
    [JsonPropertyAttribute]
    public String Name {
      get { return this._Name; }
      set { SetProperty(ref _Name, value, nameof(Name)); }
    }

    /// <summary>
    /// Gets or sets the input model.
    /// </summary>
    [JsonPropertyAttribute]
    public InputModels InputModel {
      get { return _InputModel; }
      set { SetProperty(ref _InputModel, value, nameof(InputModel)); }
    }
    /// <summary>
    /// Gets the collection of backup jobs.
    /// </summary>
    [JsonPropertyAttribute]
    public ObservableCollection<BackupJob> Jobs {
      get {
        if (_Jobs == null) {
          _Jobs = new ObservableCollection<BackupJob>();
          _Jobs.CollectionChanged += OnJobsCollectionChanged;
        }
        return _Jobs;
      }
      set {
        // A reference check stops the same collection from being unhooked and hooked again, which
        // would otherwise risk a double subscription.
        if (!object.ReferenceEquals(_Jobs, value)) { 
          if (_Jobs != null) {
            _Jobs.CollectionChanged -= OnJobsCollectionChanged;
          }
          SetProperty(ref _Jobs, value, nameof(Jobs));
          if (_Jobs != null) {
            _Jobs.CollectionChanged += OnJobsCollectionChanged;
            // Items already in an assigned collection raise no Add events, so they are pointed at
            // this scenario here.
            CascadeScenarioToJobs(_Jobs);
          }
        }
      }
    }

    private void OnJobsCollectionChanged(Object sender, NotifyCollectionChangedEventArgs e) {
      if (e.NewItems != null) {
        // Only added items are re-parented. Removed jobs keep their Scenario reference.
        foreach (BackupJob item in e.NewItems) {
          item.Scenario = this;
        }
      }
    }


    /// <summary>
    /// Gets the collection of backup jobs.
    /// </summary>
    [JsonPropertyAttribute]
    public ObservableCollection<BackupJob> ImportJobs {
      get {
        if (_ImportJobs == null) {
          _ImportJobs = new ObservableCollection<BackupJob>();
          _ImportJobs.CollectionChanged += OnImportJobsCollectionChanged;
        }
        return _ImportJobs;
      }
      // Unlike Jobs, this setter has no reference check. Assigning the same collection unhooks the
      // handler and hooks it again, and re-parents every item.
      set {
        if (_ImportJobs != null) {
          _ImportJobs.CollectionChanged -= OnImportJobsCollectionChanged;
        }
        SetProperty(ref _ImportJobs, value, nameof(ImportJobs));
        if (_ImportJobs != null) {
          _ImportJobs.CollectionChanged += OnImportJobsCollectionChanged;
          CascadeScenarioToJobs(_ImportJobs);
        }
      }
    }

    /// <summary>
    /// Excluded from JSON, so metrics are rebuilt after every load rather than restored.
    /// </summary>
    [JsonIgnoreAttribute]
    public ObservableCollection<DedupeMetric> DedupeMetrics {
      get {
        if (_DedupeMetrics == null) {
          _DedupeMetrics = new ObservableCollection<DedupeMetric>();
        }
        return _DedupeMetrics;
      }
    }

    private void OnImportJobsCollectionChanged(System.Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
      if (e.NewItems != null) {
        foreach (BackupJob item in e.NewItems) {
          item.Scenario = this;
        }
      }
    }

    private void CascadeScenarioToJobs(IList<BackupJob> items) {
      if (items != null) {
        foreach (BackupJob backupJob in items) {
          backupJob.Scenario = this;
        }
      }
    }

    public static Scenario Default {
      get {
        MemorySize capacity = MemorySize.FromTerabytes(50);
        // Default scenario: 50 TB of explicit capacity, an 8-hour window starting at zero, and a
        // 2:1 compression ratio.
        return new Scenario(capacity.Value, new BackupWindow(TimeSpan.Zero, TimeSpan.FromHours(8)), 2);
      }
    }

    /// <summary>
    /// Default Contructor
    /// </summary>
    public Scenario() { }

    public Scenario(double capacity, BackupWindow backupWindow, double compressionRatio) {
      this.ExplicitCapacity = capacity;
      this.BackupWindow = backupWindow;
      this.CompressionRatio = compressionRatio;
      this.InputModel = InputModels.Basic;
    }

    /// <summary>
    /// Gets or sets the date the scenario was created.
    /// </summary>
    [JsonPropertyAttribute]
    public DateTime Created {
      get { return this._Created; }
      set { SetProperty(ref _Created, value, nameof(Created)); }
    }

    /// <summary>
    /// Gets or sets the date the scenario was last modified.
    /// </summary>
    [JsonPropertyAttribute]
    public DateTime Modified {
      get { return this._Modified; }
      set { SetProperty(ref _Modified, value, nameof(Modified)); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the scenario is dirty.
    /// </summary>
    [JsonPropertyAttribute]
    public bool IsDirty {
      get { return this._IsDirty; }
      set { SetProperty(ref _IsDirty, value, nameof(IsDirty)); }
    }

    /// <summary>
    /// Gets or sets the drive preference.
    /// </summary>
    [JsonPropertyAttribute]
    public DriveSizePreferences DriveSizePreference {
      get { return this._DriveSizePreference; }
      set { SetProperty(ref _DriveSizePreference, value, nameof(DriveSizePreference)); }
    }

    /// <summary>
    /// Gets or sets the configuration Drive preference.
    /// </summary>
    [JsonPropertyAttribute]
    public ConfigurationDriveSizeAffinity DriveAffinity {
      get { return this._DriveAffinity; }
      set { SetProperty(ref _DriveAffinity, value, nameof(DriveAffinity)); }
    }

    /// <summary>
    /// Gets or sets the capacity preference.
    /// </summary>
    [JsonPropertyAttribute]
    public CapacityPreferences CapacityPreference {
      get { return this._CapacityPreference; }
      set { SetProperty(ref _CapacityPreference, value, nameof(CapacityPreference)); }
    }

    /// <summary>
    /// Gets or Sets the tuple containing
    /// the performance emulation needed to 
    /// satisfy this scenario.
    /// </summary>
    [JsonPropertyAttribute]
    public TargetEmulation TargetEmulation {
      get { return this._TargetEmulation; }
      set { SetProperty(ref _TargetEmulation, value, new Action(OnPerformanceChanged), nameof(TargetEmulation)); }
    }

    /// <summary>
    /// Gets or sets the assumed incremental percentage
    /// used for calculating capacity sizing.
    /// </summary>
    [JsonPropertyAttribute]
    public double IncrementalPercentage {
      get { return this._IncrementalPercentage; }
      set { SetProperty(ref _IncrementalPercentage, value, nameof(IncrementalPercentage)); }
    }

    /// <summary>
    /// Gets or sets the number of years to size for.
    /// </summary>
    [JsonPropertyAttribute]
    public uint SizeForYears {
      get { return _SizeForYears; }
      set { SetProperty(ref _SizeForYears, value, nameof(SizeForYears)); }
    }

    /// <summary>
    /// Gets or sets the annual growth rate to use during calculations.
    /// </summary>
    [JsonPropertyAttribute]
    public double AnnualGrowth {
      get { return _AnnualGrowth; }
      // The value is clamped to 0..1, so 1.25 is stored as 1.0 and -0.2 as 0.
      set { SetProperty(ref _AnnualGrowth, Math.Max(0, Math.Min(1.0, value)), nameof(AnnualGrowth)); }
    }
    /// <summary>
    /// Gets the basic plan policy.
    /// </summary>
    [JsonPropertyAttribute]
    public DataRetentionScheme BackupSchedule {
      get {
        if (_BackupSchedule == null) {
          _BackupSchedule = new DataRetentionScheme();
        }
        return _BackupSchedule;
      }
      set {
        // This is a reference comparison. Assigning an equal but separate scheme still raises a
        // notification.
        if (_BackupSchedule != value) {
          _BackupSchedule = value;
          RaisePropertyChanged(nameof(BackupSchedule));
        }
      }
    }
    
    /// <summary>
    /// Gets the collection of replication routings.
    /// </summary>
    [JsonPropertyAttribute]
    public ObservableCollection<ReplicationRouting> Routings {
      get {
        if (_Routings == null) {
          _Routings = new ObservableCollection<ReplicationRouting>();
        }
        return _Routings;
      }
      set {
        SetProperty(ref _Routings, value, nameof(Routings));
      }
    }

    /// <summary>
    /// Returns jobs backed up by the system, then jobs replicated to it. A job that appears in both
    /// lists keeps only its BackedUpBy entry, because the first match by Id wins.
    /// </summary>
    public List<BackupJobInstance> GetJobsForSystem(ProductModel instance) {
      List<BackupJobInstance> jobs = new List<BackupJobInstance>();
      jobs.AddRange(GetBackupJobsForSystem(instance));
      foreach (BackupJobInstance job in GetReplicatedJobsForSystem(instance)) {
        if (jobs.Where(item => item.Id == job.Id).FirstOrDefault() == null) {
          jobs.Add(job);
        }
      }
      return jobs;
    }

    public List<BackupJobInstance> GetBackupJobsForSystem(ProductModel instance) {
      List<BackupJobInstance> jobs = new List<BackupJobInstance>();
      // Jobs with a null or empty UnitId are never matched, even when the instance's UnitId is
      // empty too.
      IEnumerable<BackupJob> items = Jobs.Where(job => !String.IsNullOrEmpty(job.UnitId) && job.UnitId == instance.UnitId);
      if (items != null) { 
        foreach (BackupJob job in items) {
          jobs.Add(new BackupJobInstance(job, BackupJobInstancing.BackedUpBy));
        }
      }
      // Routing JobIds are the unit id, a '.', then the job id: matched by the unit id up to its
      // separator and by suffix to the job.
      foreach (ReplicationRouting routing in Routings.Where(routing => routing.JobId.StartsWith(instance.UnitId + "."))) {
        BackupJob matchJob = Jobs.Where(job => routing.JobId.EndsWith(job.Id)).FirstOrDefault();
        if (matchJob != null) {
          if (jobs.Where(item => item.Id == matchJob.Id).FirstOrDefault() == null) { 
            jobs.Add(new BackupJobInstance(matchJob, BackupJobInstancing.BackedUpBy));
          }
        }
      }
      return jobs;
    }

    public List<BackupJobInstance> GetReplicatedJobsForSystem(ProductModel instance) {
      List<BackupJobInstance> jobs = new List<BackupJobInstance>();
      // Routings are matched on the TargetHost's unit id, up to its '.' separator.
      foreach (ReplicationRouting routing in Routings.Where(routing => routing.TargetHost.StartsWith(instance.UnitId + "."))) {
        BackupJob job = Jobs.Where(item => routing.JobId.EndsWith(item.Id)).FirstOrDefault();
        if (job != null) { 
          jobs.Add(new BackupJobInstance(job, BackupJobInstancing.ReplicatedTo));
        }
      }
      return jobs;
    }

    [JsonPropertyAttribute]
    public DateTime? ReplicationLastEdit {
      get { return this._ReplicationLastEdit; }
      set { SetProperty(ref _ReplicationLastEdit, value, nameof(ReplicationLastEdit)); }
    }

    [JsonPropertyAttribute]
    public ReplicationNode CloudBank {
      get {
        if (_CloudBank == null) {
          _CloudBank = new ReplicationNode() {
            Id = "System_CloudBank",
            UnitId = "System_CloudBank",
            Label = DataResources.CloudBank,
            Name = DataResources.CloudBank,
            FamilyName = String.Empty,
            Left = 500.0,
            Top = 32.0
          };
        }
        return _CloudBank;
      }
      set {
        SetProperty(ref _CloudBank, value, nameof(CloudBank));
      }
    }

    public Int32 AnnualGrowthPercent {
      get {
        // The result is truncated, not rounded. For example, 0.125 becomes 12.
        return (Int32)(AnnualGrowth * 100.0);
      }
    }

    /// <summary>
    /// Gets the total disk size required by this scenario.
    /// </summary>
    public Double TotalSize {
      get {
        double total = 0.0;
        // Advanced and Simplivity sum the compressed full sizes of the jobs. Basic divides the
        // explicit capacity by the ratio, never by less than 1. Any other model sums the product
        // capacities.
        if (InputModel == InputModels.Advanced || InputModel == InputModels.Simplivity) {
          foreach (BackupJob job in Jobs) {
            total += job.FullCompressedSize;
          }
        } else if (InputModel == InputModels.Basic) {
          // 50 TB with a 2:1 ratio gives 25 TB.
          total = ExplicitCapacity / Math.Max(1.0, CompressionRatio);
        } else {
          total = Products.Sum((p) => p.Capacity);
        }
        return total;
      }
    }

    /// <summary>
    /// Gets the total amount of installed capacity in this scenario prior to deduplication.
    /// </summary>
    public Double TotalRawCapacity {
      get {
        return Products.Sum((p) => p.RawCapacity);
      }
    }

    public Double TotalSizeFulls {
      get {
        double total = 0.0;
        // Only Advanced uses the per-job retention. Simplivity and every other non-Basic model
        // fall through to the scenario schedule applied to the product capacity.
        if (InputModel == InputModels.Advanced) {
          foreach (BackupJob job in Jobs) {
            total += ComputeFullSize(job);
          }
        } else if (InputModel == InputModels.Basic) {
          total = SimulatBasicScheduleGetFulls(TotalSize);
        } else {
          total = SimulatBasicScheduleGetFulls(Products.Sum((p) => p.Capacity));
        }
        return total;
      }
    }

    internal DataRetentionScheme GetBasicRetentionScheme() {
      return BackupSchedule;
    }

    private Double SimulatBasicScheduleGetFulls(Double rawSize) {
      return GetBasicRetentionScheme().TotalFullCount * rawSize;
    }

    private Double ComputeFullSize(BackupJob job) {
      Double remainingSize = 0;
      // Each job uses its own raw size, so every Advanced job counts only its own data.
      Double sizePerDailyCheckpoint = job.Size;
      DataRetentionScheme retentionScheme = job.BackupSchedule;

      // The first daily full is excluded, and the count never drops below zero. For example, 3
      // daily fulls with 10 TB gives 2 × 10 = 20 TB.
      remainingSize = Math.Max(retentionScheme.DailyFullCount - 1, 0) * sizePerDailyCheckpoint;
      if (retentionScheme.HasInterval(DataRetentionIntervalFlags.Weekly)) {
        // Weekly, monthly and yearly copies are divided by the job's compression ratio. Daily
        // copies are not. Each Value is read only when its flag is set.
        remainingSize += (retentionScheme.WeeklyRetention.Value) * (sizePerDailyCheckpoint / job.CompressionRatio);
      }
      if (retentionScheme.HasInterval(DataRetentionIntervalFlags.Monthly)) {
        remainingSize += (retentionScheme.MonthlyRetention.Value) * (sizePerDailyCheckpoint / job.CompressionRatio);
      }
      if (retentionScheme.HasInterval(DataRetentionIntervalFlags.Yearly)) {
        remainingSize += (retentionScheme.YearlyRetention.Value) * (sizePerDailyCheckpoint / job.CompressionRatio);
      }

      return remainingSize;
    }

    /// <summary>
    /// Gets the total number of systems in this scenario.
    /// </summary>
    public UInt32 SystemCount {
      get { return (UInt32)Products.Count; }
    }
    /// <summary>
    /// Gets the total number of required rack units.
    /// </summary>
    public UInt32 TotalRackUnits {
      // Rack units are summed as double and then cast, so any fraction is truncated.
      get { return (UInt32)Products.Sum(p => p.TotalRackUnits); }
    }
    /// <summary>
    /// Gets the total weight of the mix.
    /// </summary>
    public Double TotalWeight {
      get { return Products.Sum(p => p.TotalWeight); }
    }
    /// <summary>
    /// Gets the total price of the mix.
    /// </summary>
    public Double TotalPrice {
      get { return Products.Sum(p => p.TotalPrice); }
    }
    /// <summary>
    /// Gets the projected size of the data in the scenario based
    /// on the scheduled backups.
    /// </summary>
    public Double RawDataSize {
      get {
        Double size = 0.0;
        if (InputModel == InputModels.Advanced) {
          // Advanced sums the raw job sizes. Basic uses the explicit capacity uncompressed. Other
          // models fall back to TotalSize.
          size += Jobs.Sum(j => j.Size);
        } else if (InputModel == InputModels.Basic) {
          size = ExplicitCapacity;
        } else {
          size = TotalSize;
        }
        return size;
      }
    }

    /// <summary>
    /// Gets or sets the explicit capacity.
    /// </summary>
    [JsonPropertyAttribute]
    public Double ExplicitCapacity {
      get { return this._ExplicitCapacity; }
      set { SetProperty(ref _ExplicitCapacity, value, nameof(ExplicitCapacity)); }
    }

    /// <summary>
    /// Gets or sets the window of time for backup operations.
    /// </summary>
    [JsonPropertyAttribute]
    public BackupWindow BackupWindow {
      get { return this._BackupWindow; }
      set { SetProperty(ref _BackupWindow, value, nameof(BackupWindow)); }
    }

    /// <summary>
    /// Gets the type of data
    /// </summary>
    [JsonPropertyAttribute]
    public BackupDataTypes DataType {
      get { return this._DataType; }
      set {
        SetProperty(ref _DataType, value, nameof(DataType));
        // This runs even when DataType is unchanged, so setting the same type again resets
        // CompressionRatio from the data model lookup.
        UpdateCompressionRatio();
      }
    }

    /// <summary>
    /// Gets the compression ratio to use for calculations.
    /// </summary>
    [JsonPropertyAttribute]
    public double CompressionRatio {
      get {
        if (InputModel == InputModels.Basic || InputModel == InputModels.Manual) {
          // Basic and Manual use the stored ratio. Other models use the average over jobs, with no
          // jobs giving 1.0. Jobs with ratios 1.5 and 3 give 2.25. The stored value is ignored for
          // those models.
          return Math.Max(Math.Max(1.0, _CompressionRatio), 1.0);
        } else {          
          return Jobs.Count > 0 ? Math.Max(1.0, Jobs.Average(j => j.CompressionRatio)) : 1.0;
        }
      }
      set {
        // Ratios below 1 are raised to 1. Expansion is never modelled.
        double newValue = Math.Max(1.0, value);

        SetProperty(ref _CompressionRatio, newValue, new Action(OnCompressionRatioChanged), nameof(CompressionRatio));
      }
    }

    public Double DataCompactionRatio {
      get {
        // This recomputes on every read and overwrites any value set through the setter.
        _DataCompactionRatio = CapacityCalculations.CalculateDedupeRatio(this);
        return _DataCompactionRatio;
      }
      set {
        SetProperty(ref _DataCompactionRatio, value, nameof(DataCompactionRatio));
      }
    }

    private void OnCompressionRatioChanged() {
      RaisePropertyChanged(nameof(EffectiveCapacity));
      RaisePropertyChanged(nameof(DataCompactionRatio));
      // Product effective capacities depend on this ratio, so each model's cached value is
      // invalidated here.
      ComputeModelEffectiveCapacities();
    }

    private void ComputeModelEffectiveCapacities() {
      foreach (ProductModel model in Products) {
        model.InvalidateVolatiles(ProductModelVolatileFlags.EffectiveCapacity);
      }
    }

    /// <summary>
    /// Gets the effective capacity of available backup target.
    /// </summary>
    public Double EffectiveCapacity { 
      get {
        // 20 TB available with a 2:1 ratio gives 40 TB effective.
        return AvailableCapacity * Math.Max(1.0, CompressionRatio);
      }
    }

    /// <summary>
    /// Gets the selected SEED model SKU for recommendations.
    /// </summary>
    [JsonPropertyAttribute]
    public String SeedModelSKU {
      get { return this._SeedModelSKU; }
      set {
        SetProperty(ref _SeedModelSKU, value, nameof(SeedModelSKU));
      }
    }

    /// <summary>
    /// Gets the collection of recommended models.
    /// </summary>
    [JsonPropertyAttribute]
    public ObservableCollection<ProductModel> Products {
      get {
        if (_Products == null) {
          _Products = new ObservableCollection<ProductModel>();
          _Products.CollectionChanged += OnProductsChanged;
        }
        return _Products;
      }
      set {
        // A reference check prevents a second handler subscription when the same collection is
        // assigned again.
        if (value != _Products) {
          if (_Products != null) {
            _Products.CollectionChanged -= OnProductsChanged;
          }
          SetProperty(ref _Products, value, nameof(Products));
          if (_Products != null) {
            _Products.CollectionChanged += OnProductsChanged;
          }
        }
      }
    }

    private void OnProductsChanged(Object sender, NotifyCollectionChangedEventArgs e) {
      if (e.NewItems != null) {
        foreach (Object item in e.NewItems) {
          ProductModel model = item as ProductModel;
          // Items that are not ProductModel are skipped silently.
          if (model != null) {
            model.Scenario = this;
          }
        }
      }
    }

    public Double ComputeEffectiveCapacityFor(ProductModel model) {
      return model.Capacity * Math.Max(1.0, CompressionRatio);
    }
    /// <summary>
    /// Gets or sets additional service options.
    /// </summary>
    [JsonPropertyAttribute]
    public ServiceOptions Services {
      get {
        if (_Services == null) {
          _Services = new ServiceOptions();
        }
        return _Services;
      }
      set {
        SetProperty(ref _Services, value, nameof(Services));
      }
    }

    /// <summary>
    /// Invoked to compute new throughput.
    /// </summary>
    private void OnPerformanceChanged() {
      foreach (ProductModel model in Products) {
        model.TransferRate = DataRepository.Instance.GetProductThroughput(model, this);
      }
      RaisePropertyChanged(nameof(AvailableTransferRate));
    }

    /// <summary>
    /// The clone keeps the same Id, so it identifies as the same scenario.
    /// </summary>
    public object Clone() {
      Scenario target = new Scenario();
      ApplyTo(target);
      return target;
    }

    /// <summary>
    /// Applies this scenarios properties to the passed scenarios.
    /// </summary>
    /// <param name="target">Scenario targe to apply properties to.</param>
    public void ApplyTo(Scenario target) {
      target.AnnualGrowth = AnnualGrowth;
      target.BackupWindow = BackupWindow;
      // CapacityPreference, DriveSizePreference and Services are assigned by reference and shared
      // with the source. Jobs, products, routings, schedule and CloudBank get new copies.
      target.CapacityPreference = CapacityPreference;
      // CompressionRatio is copied before InputModel, while the target still has its default
      // model. Because the getter branches on the model, the value read here is the source's
      // effective ratio.
      target.CompressionRatio = CompressionRatio;
      target.Created = Created;
      // Setting DataType re-runs the compression lookup, which can replace the ratio copied just
      // above.
      target.DataType = DataType;
      target.DriveSizePreference = DriveSizePreference;
      target.ExplicitCapacity = ExplicitCapacity;
      target.Id = Id;
      target.InputModel = InputModel;
      target.IsConfigured = true;
      target.IsDirty = IsDirty;
      target.Modified = Modified;
      target.Name = Name;
      target.Services = Services;
      target.SizeForYears = SizeForYears;
      target.TargetEmulation = TargetEmulation;
      target.CloudBank = CloudBank.Clone();

      target.Jobs = new ObservableCollection<BackupJob>();
      foreach (BackupJob job in Jobs) {
        BackupJob targetJob = job.Clone();
        target.Jobs.Add(targetJob);
      }

      target.Products = new ObservableCollection<ProductModel>();
      foreach (ProductModel model in Products) {
        target.Products.Add(model.Clone());
      }

      target.BackupSchedule = new DataRetentionScheme(BackupSchedule);
      target.Routings = new ObservableCollection<ReplicationRouting>();
      foreach (ReplicationRouting routing in Routings) {
        target.Routings.Add(routing.Clone());
      }
    }

    public Double ProjectedCapacity {
      get {
        double capacity = TotalSize;
        // The current total is grown over SizeForYears at AnnualGrowth using
        // MathFunctions.Amortize.
        return MathFunctions.Amortize(capacity, SizeForYears, AnnualGrowth);
      }
    }

    /// <summary>
    /// Gets the available backup target capacity for all proposed models.
    /// </summary>
    public double AvailableCapacity {
      get {
        double available = 0;
        foreach (ProductModel model in Products) {
          available += model.Capacity;
        }
        return available;
      }
    }

    /// <summary>
    /// Gets or sets the required transfer rate per hour
    /// for all backup jobs.
    /// </summary>
    public double RequiredTransferRate {
      get {
        if (InputModel == InputModels.Advanced || InputModel == InputModels.Simplivity) {
          return Jobs.Sum(j => j.RequiredTransferRate);
        } else if (InputModel == InputModels.Basic) {
          // Basic falls back to 500 when the rate is 0, and stores that default. Models other than
          // Advanced, Simplivity and Basic report the available rate as the required one, so the
          // two always match.
          if (_RequiredTransferRate == 0)
            _RequiredTransferRate = 500;
          return _RequiredTransferRate;
        }
        return AvailableTransferRate;
      }
      set {
        SetProperty(ref _RequiredTransferRate, value, nameof(RequiredTransferRate));
      }
    }

    /// <summary>
    /// Gets the available transfer rate per our proposed
    /// product models.
    /// </summary>
    public double AvailableTransferRate {
      get {
        double available = 0;
        foreach (ProductModel model in Products) {
          available += model.TransferRate;
        }
        return available;
      }
    }

    /// <summary>
    /// Raises the change notifications for the specified changes.
    /// </summary>
    /// <param name="flags">The changes to notify for.</param>
    public void RaiseChanged(ScenarioChangeFlags flags = ScenarioChangeFlags.All) {
      // Each flag must be fully present in the mask. All covers both groups.
      if ((flags & ScenarioChangeFlags.Capacity) == ScenarioChangeFlags.Capacity) {
        RaisePropertyChanged(nameof(TotalSize));
        RaisePropertyChanged(nameof(AvailableCapacity));
        RaisePropertyChanged(nameof(ProjectedCapacity));
      }

      if ((flags & ScenarioChangeFlags.Performance) == ScenarioChangeFlags.Performance) {
        RaisePropertyChanged(nameof(RequiredTransferRate));
        RaisePropertyChanged(nameof(AvailableTransferRate));
      }
    }
    /// <summary>
    /// Updates the compression ratio based upon the current
    /// settings.
    /// </summary>
    public void UpdateCompressionRatio() {
      BackupDataType dataTypeItem = DataModel.Current.BackupDataTypes.Where(item => item.DataType == DataType).FirstOrDefault();
      if (dataTypeItem != null) {
        CompressionRatio = dataTypeItem.CompressionRatio;
      } else {
        Trace.WriteLine("Unable to lookup compression ratio for data type '{0}'", DataType);
      }
    }

    public static bool IsValidName(string name) {
      if (String.IsNullOrEmpty(name)) {
        return false;
      }
      // A name containing any character that is neither a word character nor whitespace is
      // rejected. Punctuation such as '-' or '.' makes the name invalid.
      if (NAME_VALIDATOR.IsMatch(name)) {
        return false;
      }
      return true;
    }

    public void OnUnitSystemChanged() {
      InvalidateMetrics();
    }

    /// <summary>
    /// Each product's derived values are refreshed before the scenario totals are announced,
    /// because those totals read from the products.
    /// </summary>
    public void InvalidateMetrics() {
      foreach (ProductModel model in Products) {
        model.OnVolatilesChanged();
      }
      RaisePropertyChanged("TotalSize");
      RaisePropertyChanged("AvailableCapacity");
      RaisePropertyChanged("EffectiveCapacity");
      RaisePropertyChanged("ProjectedCapacity");
      RaisePropertyChanged("RawDataSize");
    }
  }
}
