/*
 * Models one backup job for capacity planning: it holds size, windows, change rates, compression
 * and retention schedule, and exposes derived sizes, a breakdown and a transfer rate computed from
 * them by CapacityCalculations and CapacityBreakdownCalculations. Setters that pass
 * OnVolatileChanged to SetProperty, plus any PropertyChanged from the held retention schedule,
 * funnel into one path that clamps IncrementalPercentage, recalculates the dedupe ratio and raises
 * notices for FullCompressedSize and ProjectedSizeBreakDown so bindings re-read them. The copy
 * constructor goes through those setters, so recalculation runs many times while a copy is built,
 * whereas the field-assigning constructor runs none. JSON persistence uses Newtonsoft attributes
 * to pick which properties are written.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using VallaNo.Data;
using VallaNo.Infrastructure;


namespace VallaNo.StoreOnce.Data
{
    /// <summary>
    /// One backup job with its size, schedules and rates; changes to inputs that affect capacity
    /// recompute the dedupe ratio and refresh the derived size properties.
    /// </summary>
    [Serializable]
    public class BackupJob : Bindable
    {
        /// <summary>
        /// Each new instance gets a fresh GUID string, but the copy constructor overwrites it with
        /// the source's Id, so a clone carries the same Id as its source.
        /// </summary>
        private string _Id = Guid.NewGuid().ToString();
        private string _Name = string.Empty;
        private double _Size;
        /// <summary>
        /// Default window starts at 22:00 and runs 8 hours, ending at 06:00.
        /// </summary>
        private BackupWindow _BackupWindow = new BackupWindow(new TimeSpan(22, 0, 0), new TimeSpan(8, 0, 0));
        /// <summary>
        /// Starts at 06:00 and runs 6 hours, beginning where the default 22:00 plus 8 hour backup
        /// window ends.
        /// </summary>
        private BackupWindow _ReplicationWindow = new BackupWindow(new TimeSpan(6, 0, 0), new TimeSpan(6, 0, 0));
        private BackupDataTypes _DataType = BackupDataTypes.Mixed;
        private double _CompressionRatio = 1.0;
        /// <summary>
        /// Null means no override; CompressionRatio then falls back to _CompressionRatio.
        /// </summary>
        private double? _ExplicitCompressionRatio;
        private double _InitialCompressionRatio = 1.0;
        private double _DailyChangeRate;
        private double _WeeklyChangeRate;
        private double _MonthlyChangeRate;
        private double _AnnualChangeRate;
        /// <summary>
        /// 0.1, a 10% fraction; OnVolatileChanged keeps it no lower than DailyChangeRate.
        /// </summary>
        private double _IncrementalPercentage = 10 / 100.0;
        /// <summary>
        /// Starts at the same 0.1 as the percentage, but its setter has no recalculation callback
        /// and OnVolatileChanged never updates it.
        /// </summary>
        private double _IncrementalSize = 10 / 100.0;
        private double _ImportedIncrementalSize;
        private double _DedupeRatio = 1.0;
        private BackupApplications _Application = BackupApplications.Other;
        private BackupTypes _BackupType = BackupTypes.Incremental;
        /// <summary>
        /// Field initializers run before every constructor body, so each job starts with this
        /// schedule; the field-assigning constructor replaces it without hooking the given one.
        /// </summary>
        private DataRetentionScheme _BackupSchedule = new DataRetentionScheme();
        private TargetEmulation _BackupTarget;
        /// <summary>
        /// Null until first read; the getter creates one lazily.
        /// </summary>
        private ReplicationSchedule _ReplicationSchedule;
        private bool _IsReplicated;
        private string _UnitId = string.Empty;
        private ObservableCollection<CapacityMetric> _Metrics;
        private ObservableCollection<CapacityGraphElement> _JobSizeBreakDown;


        /// <summary>
        /// Hooks the default schedule so that edits inside it trigger recalculation.
        /// </summary>
        public BackupJob()
        {
            if (_BackupSchedule != null) {
                // Routes any property change inside the schedule to OnVolatileChanged through
                // OnBackupScheduleChanged.
                _BackupSchedule.PropertyChanged += OnBackupScheduleChanged;
            }
        }


        /// <summary>
        /// Copies the windows and schedules so the copy can be edited apart from the source;
        /// BackupTarget and Scenario stay shared, and the setters run recalculation as they go.
        /// </summary>
        public BackupJob(BackupJob source)
        {
            Id = source.Id;
            Name = source.Name;
            Size = source.Size;
            this.BackupWindow = new BackupWindow(source.BackupWindow.StartTime, source.BackupWindow.Duration);
            ReplicationWindow = new BackupWindow(source.ReplicationWindow.StartTime, source.ReplicationWindow.Duration);
            DataType = source.DataType;
            // The getter returns the effective ratio, so the copy stores that in
            // _CompressionRatio; with source _CompressionRatio 2 and explicit 3, the copy's stored
            // ratio becomes 3, and clearing the explicit ratio later leaves the copy at 3 while
            // the source reads 2.
            CompressionRatio = source.CompressionRatio;
            InitialCompressionRatio = source.InitialCompressionRatio;
            ExplicitCompressionRatio = source.ExplicitCompressionRatio;
            DailyChangeRate = source.DailyChangeRate;
            WeeklyChangeRate = source.WeeklyChangeRate;
            MonthlyChangeRate = source.MonthlyChangeRate;
            AnnualChangeRate = source.AnnualChangeRate;
            IncrementalPercentage = source.IncrementalPercentage;
            UnitId = source.UnitId;
            // Setters after this one that run OnVolatileChanged, such as Application and
            // BackupSchedule, call CalculateDedupeRatio again once the copied ratio is in place.
            DedupeRatio = source.DedupeRatio;
            Application = source.Application;
            BackupType = source.BackupType;
            // Goes through the setter, which unhooks the default schedule and hooks this new copy.
            BackupSchedule = new DataRetentionScheme(source.BackupSchedule);
            BackupTarget = source.BackupTarget;
            // Reading source.ReplicationSchedule creates an empty schedule on the source if it had
            // none.
            ReplicationSchedule = new ReplicationSchedule(source.ReplicationSchedule);
            Scenario = source.Scenario;
            IsReplicated = source.IsReplicated;
        }


        /// <summary>
        /// Assigns fields directly, so no recalculation runs and the given schedule is not hooked
        /// for change notifications.
        /// </summary>
        public BackupJob(string name, BackupApplications application, DataRetentionScheme backupSchedule, TargetEmulation target,
            BackupTypes backupType, double compressionRatio, double dedupeRatio, BackupDataTypes dataType, double size)
        {
            _Name = name;
            _Application = application;
            // The given schedule may be null; the BackupSchedule getter then creates and hooks a
            // new one on first read.
            _BackupSchedule = backupSchedule;
            _BackupTarget = target;
            _BackupType = backupType;
            _CompressionRatio = compressionRatio;
            _DedupeRatio = dedupeRatio;
            _DataType = dataType;
            _Size = size;
            _IsReplicated = false;
        }


        /// <summary>
        /// Created on first read and never written to JSON.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<CapacityMetric> Metrics {
            get {
                if (_Metrics == null) {
                    _Metrics = new ObservableCollection<CapacityMetric>();
                }

                return _Metrics;
            }
        }


        /// <summary>
        /// Not serialized, so a deserialized job has no scenario until one is assigned, and
        /// RequiredTransferRate then uses the plain Size.
        /// </summary>
        [JsonIgnore]
        public Scenario Scenario {
            get; set;
        }


        [JsonProperty] public string Id {
            get => _Id;
            set {
                SetProperty(ref _Id, value, "Id");
            }
        }


        [JsonProperty] public string Name {
            get => _Name;
            set {
                SetProperty(ref _Name, value, "Name");
            }
        }


        [JsonProperty]
        public double Size {
            get => _Size;
            set {
                // Size is a capacity input, so a change runs the full recalculation path.
                SetProperty(ref _Size, value, OnVolatileChanged, "Size");
            }
        }


        [JsonProperty]
        public double IncrementalPercentage {
            get => _IncrementalPercentage;
            set {
                SetProperty(ref _IncrementalPercentage, value, OnVolatileChanged, "IncrementalPercentage");
            }
        }


        [JsonIgnore]
        public double IncrementalSize {
            get => _IncrementalSize;
            set {
                // No callback here, so changing it recalculates nothing.
                SetProperty(ref _IncrementalSize, value, "IncrementalSize");
            }
        }


        [JsonIgnore]
        public double ImportedIncrementalSize {
            get => _ImportedIncrementalSize;
            set {
                SetProperty(ref _ImportedIncrementalSize, value, "ImportedIncrementalSize");
            }
        }


        /// <summary>
        /// Newtonsoft reads the rounded getter when writing, so a stored 1.23456 is saved as 1.23
        /// and reloads at that precision.
        /// </summary>
        [JsonProperty]
        public double DedupeRatio {
            // Reads back rounded to two places while the full value is kept; 1.23456 reads as
            // 1.23.
            get => Math.Round(_DedupeRatio, 2);
            set {
                SetProperty(ref _DedupeRatio, value, "DedupeRatio");
            }
        }


        [JsonProperty]
        public bool IsReplicated {
            get => _IsReplicated;
            set {
                SetProperty(ref _IsReplicated, value, "IsReplicated");
            }
        }


        [JsonProperty]
        public string UnitId {
            get => _UnitId;
            set {
                SetProperty(ref _UnitId, value, "UnitId");
            }
        }


        public double FullCompressedSize {
            get {
                return CapacityCalculations.CalculateRequiredCapacity(this);
            }
        }


        /// <summary>
        /// Built fresh on every read, so bindings get a new collection each time the property is
        /// raised; a category is left out when its capacity is zero.
        /// </summary>
        public ObservableCollection<CapacityGraphElement> ProjectedSizeBreakDown {
            get {
                var breakdown = CapacityBreakdownCalculations.BreakdownRequiredCapacity(this);

                // The field is replaced on each read; earlier collections handed to bindings are
                // not updated.
                _JobSizeBreakDown = new ObservableCollection<CapacityGraphElement>();

                // Yearly is tested on count, while the other categories are tested on capacity.
                if (breakdown.YearlyCount > 0)
                    _JobSizeBreakDown.Add(new CapacityGraphElement
                        { Category = string.Format("Yearly Fulls ({0})", breakdown.YearlyCount), Value = breakdown.YearlyCapacity });

                if (breakdown.MonthlyCapacity > 0)
                    _JobSizeBreakDown.Add(new CapacityGraphElement
                        { Category = string.Format("Monthy Fulls ({0})", breakdown.MonthlyCount), Value = breakdown.MonthlyCapacity });

                if (breakdown.WeeklyCapacity > 0)
                    _JobSizeBreakDown.Add(new CapacityGraphElement
                        { Category = string.Format("Weekly Fulls ({0})", breakdown.WeeklyCount), Value = breakdown.WeeklyCapacity });

                // Daily entries are labelled with DailyFulls and DailyIncrementals rather than
                // with a ...Count member.
                if (breakdown.FullsCapacity > 0)
                    _JobSizeBreakDown.Add(new CapacityGraphElement
                        { Category = string.Format("Daily Fulls ({0})", breakdown.DailyFulls), Value = breakdown.FullsCapacity });

                if (breakdown.IncrementalsCapacity > 0)
                    _JobSizeBreakDown.Add(new CapacityGraphElement
                        { Category = string.Format("Daily Incrementals ({0})", breakdown.DailyIncrementals), Value = breakdown.IncrementalsCapacity });

                return _JobSizeBreakDown;
            }
        }


        /// <summary>
        /// Counts schedule days whose event type is Incremental or Forever; five incremental days
        /// and one forever day give 6.
        /// </summary>
        private int ComputeIncrementalCount()
        {
            return BackupSchedule.Days.Where(item => item.EventType == DataRetentionEventTypes.Incremental || item.EventType == DataRetentionEventTypes.Forever).Count();
        }


        /// <summary>
        /// Size divided by window seconds, divided by 10^6; for example 3.6e12 over an 8 hour
        /// window (28800 s) gives 125. A zero-length window gives 0.
        /// </summary>
        public double RequiredTransferRate {
            get {
                // With a Scenario, the size grown over its years is used instead of the current
                // size.
                var size = Scenario != null
                    ? MathFunctions.Amortize(Size, Scenario.SizeForYears, Scenario.AnnualGrowth)
                    : Size;
                var transferRateBps = BackupWindow.Duration.TotalSeconds > 0 ? size / BackupWindow.Duration.TotalSeconds : 0;
                return transferRateBps / 1000 / 1000;
            }
        }


        [JsonProperty]
        public BackupDataTypes DataType {
            get => _DataType;
            set {
                SetProperty(ref _DataType, value, OnVolatileChanged, "DataType");
            }
        }


        [JsonProperty]
        public BackupWindow BackupWindow {
            get => _BackupWindow;
            set {
                // Only assigning a new window triggers OnVolatileChanged; unlike BackupSchedule,
                // the job does not subscribe to the window object itself.
                SetProperty(ref _BackupWindow, value, OnVolatileChanged, "BackupWindow");
            }
        }


        [JsonProperty]
        public BackupWindow ReplicationWindow {
            get {
                if (null == _ReplicationWindow) {
                    // A null window, including one read from JSON, becomes BackupWindow.Empty,
                    // which Validate treats as invalid for the backup window.
                    _ReplicationWindow = StoreOnce.Data.BackupWindow.Empty;
                }

                return _ReplicationWindow;
            }
            set {
                SetProperty(ref _ReplicationWindow, value, OnVolatileChanged, "ReplicationWindow");
            }
        }


        [JsonProperty]
        public double DailyChangeRate {
            get => _DailyChangeRate;
            set {
                // Raising the daily rate above IncrementalPercentage also lifts that percentage
                // through OnVolatileChanged.
                SetProperty(ref _DailyChangeRate, value, OnVolatileChanged, "DailyChangeRate");
            }
        }


        [JsonProperty]
        public double WeeklyChangeRate {
            get => _WeeklyChangeRate;
            set {
                SetProperty(ref _WeeklyChangeRate, value, OnVolatileChanged, "WeeklyChangeRate");
            }
        }


        [JsonProperty]
        public double MonthlyChangeRate {
            get => _MonthlyChangeRate;
            set {
                SetProperty(ref _MonthlyChangeRate, value, OnVolatileChanged, "MonthlyChangeRate");
            }
        }


        [JsonProperty]
        public double AnnualChangeRate {
            get => _AnnualChangeRate;
            set {
                SetProperty(ref _AnnualChangeRate, value, OnVolatileChanged, "AnnualChangeRate");
            }
        }


        [JsonProperty]
        public BackupApplications Application {
            get => _Application;
            set {
                SetProperty(ref _Application, value, OnVolatileChanged, "Application");
            }
        }


        [JsonProperty]
        public DataRetentionScheme BackupSchedule {
            get {
                if (_BackupSchedule == null) {
                    _BackupSchedule = new DataRetentionScheme();
                    // Hooks the lazily created schedule just as the parameterless constructor
                    // does, so a job whose schedule was null still recalculates on schedule edits.
                    _BackupSchedule.PropertyChanged += OnBackupScheduleChanged;
                }

                return _BackupSchedule;
            }
            // Moves the change handler from the old schedule to the new one so the job keeps
            // reacting only to the schedule it currently holds.
            set {
                // Reference comparison: assigning the instance already held does nothing and
                // raises no notification.
                if (_BackupSchedule != value) {
                    if (_BackupSchedule != null) {
                        _BackupSchedule.PropertyChanged -= OnBackupScheduleChanged;
                    }

                    _BackupSchedule = value;
                    if (_BackupSchedule != null) {
                        _BackupSchedule.PropertyChanged += OnBackupScheduleChanged;
                    }

                    // This setter bypasses SetProperty, so it raises its own notification before
                    // recalculating.
                    RaisePropertyChanged("BackupSchedule");
                    OnVolatileChanged();
                }
            }
        }


        /// <summary>
        /// Reacts to every schedule property change regardless of its name.
        /// </summary>
        private void OnBackupScheduleChanged(object sender, PropertyChangedEventArgs e)
        {
            OnVolatileChanged();
        }


        [JsonProperty]
        public TargetEmulation BackupTarget {
            get => _BackupTarget;
            set {
                // BackupTarget and BackupType have no callback, so changing them neither
                // recalculates the dedupe ratio nor refreshes the derived sizes.
                SetProperty(ref _BackupTarget, value, "BackupTarget");
            }
        }


        [JsonProperty]
        public BackupTypes BackupType {
            get => _BackupType;
            set {
                SetProperty(ref _BackupType, value, "BackupType");
            }
        }


        [JsonProperty]
        public ReplicationSchedule ReplicationSchedule {
            get {
                if (_ReplicationSchedule == null) {
                    // The lazily created schedule is not hooked, so edits inside it trigger no
                    // recalculation; only assigning a new one through the setter does.
                    _ReplicationSchedule = new ReplicationSchedule();
                }

                return _ReplicationSchedule;
            }
            set {
                SetProperty(ref _ReplicationSchedule, value, OnVolatileChanged, "ReplicationSchedule");
            }
        }


        [JsonProperty]
        public double CompressionRatio {
            // An explicit ratio takes precedence over the stored one, and the result is never
            // below 1.
            get => Math.Max(1.0, _ExplicitCompressionRatio.HasValue ? _ExplicitCompressionRatio.Value : _CompressionRatio);
            set {
                // While an explicit ratio is set, this value is stored but not read back; with
                // explicit 2.5, setting 4 still reads 2.5.
                SetProperty(ref _CompressionRatio, value, OnVolatileChanged, "CompressionRatio");
            }
        }


        [JsonProperty]
        public double InitialCompressionRatio {
            get => Math.Max(1.0, _InitialCompressionRatio);
            set {
                // Clamped on the way in and on the way out, so setting 0.5 stores and reads 1; no
                // recalculation callback is passed.
                SetProperty(ref _InitialCompressionRatio, Math.Max(1, value), "InitialCompressionRatio");
            }
        }


        [JsonProperty]
        public double? ExplicitCompressionRatio {
            get => _ExplicitCompressionRatio;
            set {
                // Nullable comparison treats null and null as equal, so clearing an already clear
                // override does nothing.
                if (value != _ExplicitCompressionRatio) {
                    SetProperty(ref _ExplicitCompressionRatio, value, "ExplicitCompressionRatio");
                    // CompressionRatio depends on the explicit value, so its bindings are told to
                    // refresh as well.
                    RaisePropertyChanged("CompressionRatio");
                    OnVolatileChanged();
                }
            }
        }



        /// <summary>
        /// Grows the size over the scenario's years and divides by compression; this needs a
        /// non-null scenario.
        /// </summary>
        public double GetProjectedSize(Scenario scenario)
        {
            // The grown size is divided by the effective compression ratio; a grown size of 10 TB
            // with ratio 2 returns 5 TB.
            var basicSize = MathFunctions.Amortize(Size, scenario.SizeForYears, scenario.AnnualGrowth);
            return basicSize / CompressionRatio;
        }


        /// <summary>
        /// Reports the first failing check only: name, then positive size, then a non-empty backup
        /// window.
        /// </summary>
        public bool Validate(ref string errorMessage)
        {
            // Cleared first so a caller that gets true also sees an empty message.
            errorMessage = string.Empty;
            if (string.IsNullOrEmpty(Name)) {
                errorMessage = DataResources.ERROR_BackupJob_NoName;
                return false;
            }

            if (Size <= 0d) {
                errorMessage = DataResources.ERROR_BackupJob_SizePositive;
                return false;
            }

            // BackupWindow.Empty is the value ReplicationWindow's getter substitutes for null.
            if (BackupWindow == null || BackupWindow == StoreOnce.Data.BackupWindow.Empty) {
                errorMessage = DataResources.ERROR_BackupJob_BackupWindow_Empty;
                return false;
            }

            return true;
        }



        public BackupJob Clone()
        {
            // Built by the copy constructor, so the clone shares Id, BackupTarget and Scenario
            // with this job.
            return new BackupJob(this);
        }


        private void CalculateDedupeRatio()
        {
            CapacityCalculations.CalculateDedupeRatio(this);
        }


        /// <summary>
        /// Raising IncrementalPercentage up to the daily change rate has to happen before the
        /// dedupe ratio is recalculated, which may depend on it.
        /// </summary>
        private void OnVolatileChanged()
        {
            // Daily rate 0.15 with percentage 0.1 sets the percentage to 0.15; the field is
            // written directly, so this does not re-enter OnVolatileChanged through the setter.
            if (_IncrementalPercentage < _DailyChangeRate) {
                _IncrementalPercentage = _DailyChangeRate;
                RaisePropertyChanged("IncrementalPercentage");
            }

            CalculateDedupeRatio();
            // These properties are computed on read, so the notices make bindings fetch fresh
            // values and rebuild the breakdown.
            RaisePropertyChanged("FullCompressedSize");
            RaisePropertyChanged("ProjectedSizeBreakDown");
        }


        /// <summary>
        /// Raises notifications only; no recalculation runs, so bound views simply re-read the
        /// current values.
        /// </summary>
        public void RaiseValueChanged()
        {
            RaisePropertyChanged("BackupSchedule");
            RaisePropertyChanged("Size");
        }


        /// <summary>
        /// Both Equals and GetHashCode keep the base behaviour, so two jobs with the same Id still
        /// compare as different objects.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }


        public override string ToString()
        {
            // Uses the getters, so Compression shows the effective ratio and Size is formatted
            // through MemorySize.
            return string.Format("Name:{0}, Size:{1} DataType:{2} Compression:{3} App:{4} Daily:{5} Weekly:{6} Monthly:{7} Annual:{8} Schedule:{9}",
                Name, new MemorySize(Size).ToString(2, null, true), DataType, CompressionRatio, Application, DailyChangeRate, WeeklyChangeRate, MonthlyChangeRate, AnnualChangeRate,
                BackupSchedule != null ? BackupSchedule.ToString() : "(null)");
        }
    }
}
