/*
 * Holds one Scenario for a stepped sizing view, lets the user search its backup jobs, and builds
 * candidate sizing configurations from it. Changes on the Scenario or its BackupWindow go to
 * OnScenarioPropertyChanged, which either refreshes derived display strings or reruns
 * GenerateConfigurations. GenerateConfigurations empties Configurations and runs an asynchronous
 * AutoConfiguration query. When the query completes, it fills Configurations sorted by price, and
 * FilterConfigurations copies the entries matching SelectedProductFamily into
 * VisibleConfigurations. Job search is separate: SearchText and SearchJobsCommand rebuild
 * FilteredJobs and SearchResultText from Scenario.Jobs. Displayed sizes follow the base 2 or base
 * 10 setting in AmbientState.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VallaNo.Data;
using VallaNo.Dialogs;
using VallaNo.IO;
using VallaNo.Modules.StoreOnce.Views;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Configuration;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows;
using VallaNo.Windows.Data;
using VallaNo.Windows.Input;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreOnce.Properties;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class ConfigurationViewModel : SteppedViewModel
    {
        bool _IsPricingAvailable;
        ObservableCollection<SizingConfiguration> _Configurations;
        ObservableCollection<SizingConfiguration> _VisibleConfigurations;
        SizingConfiguration _SelectedConfiguration;
        EnumCollection<TargetEmulation> _BackupTargets;
        Scenario            _Scenario;
        ObservableCollection<BackupJob> _FilteredJobs;
        EnumCollection<DriveSizePreferences> _DriveSizePreferences;
        EnumCollection<CapacityPreferences> _CapacityPreferences;
        EnumCollection<BackupDataTypes> _DataTypes;
        ObservableCollection<uint> _Years;
        ObservableCollection<double> _GrowthValues;
        ObservableCollection<ProductFamily> _ProductFamilies;
        ProductFamily _SelectedProductFamily;
        string _SearchText;
        string _SearchResultText = String.Empty;
        DelegateCommand _SearchCommand;
        /// <summary>
        /// Counts GenerateConfigurations calls; each query captures its own number so its
        /// completion can tell whether a newer query has started since.
        /// </summary>
        int _QueryGeneration;

        public ConfigurationViewModel()
        {
        }
        /// <summary>
        /// Most constructors chain to the empty one, so the base gets no services and only the
        /// properties named here are set; only the six-argument constructor hands everything to the
        /// base.
        /// </summary>
        protected ConfigurationViewModel(IContainerExtension unityContainer, IMessageBoxService messageBoxService)
            : this()
        {
            Container = unityContainer;
            MessageBoxService = messageBoxService;
        }
        protected ConfigurationViewModel(IMessageBoxService messageBoxService)
            : this()
        {
            MessageBoxService = messageBoxService;
        }
        protected ConfigurationViewModel(IEventAggregator eventAggregator)
            : this()
        {
            EventAggregator = eventAggregator;
        }
        protected ConfigurationViewModel(IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            EventAggregator = eventAggregator;
            Logger          = logger;
        }
        protected ConfigurationViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator)
            : this()
        {
            Container       = unityContainer;
            EventAggregator = eventAggregator;
        }
        protected ConfigurationViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            Container       = unityContainer;
            EventAggregator = eventAggregator;
            Logger          = logger;
        }
        protected ConfigurationViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator)
            : this()
        {
            Container       = unityContainer;
            RegionManager   = regionManager;
            EventAggregator = eventAggregator;
        }

        protected ConfigurationViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger)
            : this()
        {
            Container       = unityContainer;
            RegionManager   = regionManager;
            EventAggregator = eventAggregator;
            Logger          = logger;
        }

        protected ConfigurationViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService)
            : this()
        {
            Container       = unityContainer;
            RegionManager   = regionManager;
            EventAggregator = eventAggregator;
            Logger          = logger;
            DialogService   = dialogService;
        }
        /// <summary>
        /// Passes all six services to the base and then assigns them to the properties as well.
        /// </summary>
        protected ConfigurationViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageboxService)
            : base(unityContainer, regionManager, eventAggregator, logger, dialogService, messageboxService)
        {
            Container = unityContainer;
            RegionManager = regionManager;
            EventAggregator = eventAggregator;
            Logger = logger;
            DialogService = dialogService;
            MessageBoxService = messageboxService;
        }

        protected override void OnNotificationChanged()
        {
            base.OnNotificationChanged();

            // Re-read on every notification so pricing visibility follows the current user pricing
            // state; the scenario's compression ratio is recomputed at the same time.
            IsPricingAvailable = UserPricing.IsUserPricingActive;
            if (Scenario != null)
                Scenario.UpdateCompressionRatio();
        }

        //---------------------------------------------------------------------
        // Jobs

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText
        {
            get => _SearchText;
            // Null is ignored, so the field keeps its last value; an actual change runs
            // OnSearchTextChanged, which refreshes the command state and restores the full job
            // list when the text becomes empty.
            set 
            {
                if (value != null)
                    SetProperty(ref _SearchText, value, OnSearchTextChanged);
            }
        }
        public string SearchResultText
        {
            get => _SearchResultText;
            set => SetProperty(ref _SearchResultText, value);
        }

        public bool IsPricingAvailable
        {
            get => _IsPricingAvailable;
            set => SetProperty(ref _IsPricingAvailable, value);
        }

        /// <summary>
        /// Lets validation code write return AsError(...) to record a message and fail in one step.
        /// </summary>
        protected bool AsError(string format, params object[] args)
        {
            ErrorText = String.Format(format, args);
            return false;
        }

        /// <summary>
        /// Formatting String.Empty yields an empty text, so SetError(String.Empty) clears
        /// ErrorText.
        /// </summary>
        protected void SetError(string format, params object[] args)
        {
            var text = String.Format(format, args);
            ErrorText = String.IsNullOrEmpty(text) ? String.Empty: text;
        }


        //---------------------------------------------------------------------
        // Configurations

        public ObservableCollection<SizingConfiguration> Configurations
        {
            get
            {
                if (_Configurations == null)
                    _Configurations = new ObservableCollection<SizingConfiguration>();
                return _Configurations;
            }
        }

        /// <summary>
        /// Seeded once with a copy of Configurations on first access; after that it is a separate
        /// collection that only FilterConfigurations refills, so adding to Configurations alone
        /// does not change it.
        /// </summary>
        public ObservableCollection<SizingConfiguration> VisibleConfigurations
        {
            get
            {
                if (_VisibleConfigurations == null)
                    _VisibleConfigurations = new ObservableCollection<SizingConfiguration>(Configurations);
                return _VisibleConfigurations;
            }
        }

        public SizingConfiguration SelectedConfiguration
        {
            get => _SelectedConfiguration;
            set => SetProperty(ref _SelectedConfiguration, value);
        }

        /// <summary>
        /// Built once from ProductFamily.GetProductFamilies(true); GenerateConfigurations takes its
        /// first entry as the default selection.
        /// </summary>
        public ObservableCollection<ProductFamily> ProductFamilies
        {
            get
            {
                if (_ProductFamilies == null)
                    _ProductFamilies = new ObservableCollection<ProductFamily>(ProductFamily.GetProductFamilies(true));
                return _ProductFamilies;
            }
        }

        /// <summary>
        /// Choosing a family re-filters VisibleConfigurations right away.
        /// </summary>
        public ProductFamily SelectedProductFamily
        {
            get => _SelectedProductFamily;
            set => SetProperty(ref _SelectedProductFamily, value, OnProductFamilyChanged);
        }

        public EnumCollection<TargetEmulation> BackupTargets
        {
            get
            {
                if (_BackupTargets == null)
                    _BackupTargets = new EnumCollection<TargetEmulation>();
                return _BackupTargets;
            }
        }

        /// <summary>
        /// Gets or sets the scenario.
        /// </summary>
        /// <value>The scenario.</value>
        public Scenario Scenario
        {
            get
            {
                // Created directly in the field rather than through the setter, so no
                // property-changed handlers are attached to this instance.
                if (_Scenario == null)
                    _Scenario = new Scenario();
                return _Scenario;
            }
            set
            {
                if (_Scenario != value)
                {
                    // Detaching from the old scenario and its BackupWindow first keeps a replaced
                    // scenario from still driving this view model.
                    if (_Scenario != null)
                    {
                        _Scenario.PropertyChanged -= OnScenarioPropertyChanged;
                        _Scenario.BackupWindow.PropertyChanged -= OnScenarioPropertyChanged;
                    }
                    SetProperty(ref _Scenario, value);
                    if (_Scenario != null)
                    {
                        // The scenario and its BackupWindow report to the same handler, which
                        // tells them apart only by property name.
                        _Scenario.PropertyChanged += OnScenarioPropertyChanged;
                        _Scenario.BackupWindow.PropertyChanged += OnScenarioPropertyChanged;
                    }
                    // The summary and search result texts depend on the scenario's jobs, so
                    // bindings are told to re-read them.
                    RaisePropertyChanged("SummaryText");
                    RaisePropertyChanged("SearchResultText");
                }
            }
        }

        /// <summary>
        /// Gets the search jobs command.
        /// </summary>
        /// <value>The search jobs command.</value>
        public DelegateCommand SearchJobsCommand
        {
            get
            {
                if (_SearchCommand == null)
                    _SearchCommand = new DelegateCommand(OnSearchJobs, CanSearchJobs);
                return _SearchCommand;
            }
        }

        protected void OnProductFamilyChanged()
        {
            FilterConfigurations();
        }

        /// <summary>
        /// Rebuilds VisibleConfigurations from scratch. No family, or the All family, shows every
        /// configuration; otherwise only configurations whose ContainsAnyOfFamily is true for the
        /// chosen family are kept, in the order of Configurations.
        /// </summary>
        protected void FilterConfigurations()
        {
            VisibleConfigurations.Clear();
            if (SelectedProductFamily == null || SelectedProductFamily.Family == VallaNo.StoreOnce.DataResources.All)
            {
                VisibleConfigurations.AddRange(Configurations);
            }
            else
            {
                foreach (var configuration in Configurations)
                {
                    if (configuration.ContainsAnyOfFamily(SelectedProductFamily.Family))
                        VisibleConfigurations.Add(configuration);
                }

            }
        }

        private void OnSearchTextChanged()
        {
            // The search command is enabled only while the text is non-empty, so its state is
            // refreshed on every change.
            SearchJobsCommand.RaiseCanExecuteChanged();
            // Clearing the box resets FilteredJobs to all jobs without the command being run.
            if (String.IsNullOrEmpty(SearchText))
                ClearSearch();
        }

        /// <summary>
        /// Passing null keeps the current SearchText, which is empty here, so OnSearchJobs lists
        /// every job.
        /// </summary>
        private void ClearSearch()
        {
            OnSearchJobs(null);
        }

        protected void OnSearchJobs(object context)
        {
            // A string parameter replaces SearchText; a null or non-string parameter keeps the
            // current text.
            SearchText = context != null && context is string? (string)context : SearchText;

            var items = Scenario.Jobs;
            // Matching uses string.Contains, which is case-sensitive. Searching "SQL" keeps a job
            // named "SQL Nightly" or one whose data type name contains "SQL", but not one named
            // "sql backup".
            if (!String.IsNullOrEmpty(SearchText))
            {
                var results = items.Where(item => item.Name.Contains(SearchText) || item.DataType.ToString().Contains(SearchText));
                if (results != null)
                    FilteredJobs = new ObservableCollection<BackupJob>(results);
            }
            else FilteredJobs = new ObservableCollection<BackupJob>(items);

            // The count is taken from the filtered list; with empty search text it equals
            // Scenario.Jobs.Count.
            SearchResultText = String.Format(UIStrings.JobSearchFormat, FilteredJobs.Count);

            RaisePropertyChanged("SummaryText");
        }

        private bool CanSearchJobs(object context)
        {
            return !String.IsNullOrEmpty(SearchText);
        }
        
        public ObservableCollection<BackupJob> FilteredJobs
        {
            get
            {
                if (_FilteredJobs == null)
                    _FilteredJobs = new ObservableCollection<BackupJob>();
                return _FilteredJobs;
            }
            set => SetProperty<ObservableCollection<BackupJob>>(ref _FilteredJobs, value);
        }

        /// <summary>
        /// Recomputed on every read from the current jobs, so it changes only when a change event
        /// is raised for it, as the job and growth handlers do.
        /// </summary>
        public string SummaryText
        {
            get
            {
                string summary = string.Empty;

                if (Scenario != null)
                {
                    // Sizes are shown in base 10 unless the ambient setting is base 2; the third
                    // ToString argument is true for base 10.
                    bool toBase2 = AmbientState.Instance.SizingNumericBase == NumBase.Base2;
                    const int DIGITS = 2;

                    // Sizes are summed only when there are jobs; with none, the simpler format
                    // shows only the count of zero.
                    if (Scenario.Jobs.Count > 0)
                    {
                        MemorySize cumulativeJobSize = new MemorySize(Scenario.Jobs.Sum(x => x.Size));
                        MemorySize cumulativeCompressedJobSize = new MemorySize(Scenario.Jobs.Sum(x => x.FullCompressedSize));

                        summary = string.Format(UIStrings.JobSummary, Scenario.Jobs.Count, cumulativeJobSize.ToString(DIGITS, null, !toBase2), cumulativeCompressedJobSize.ToString(DIGITS, null, !toBase2));
                    }
                    else
                    {
                        summary = string.Format(UIStrings.JobSummarySimple, Scenario.Jobs.Count);
                    }

                    // The growth projection is appended only when both years and growth are
                    // positive; a zero in either leaves only the job part.
                    if (Scenario.SizeForYears > 0 && Scenario.AnnualGrowth > 0)
                    {
                        MemorySize projectedCapacity = new MemorySize(Scenario.ProjectedCapacity);
                        summary += string.Format(UIStrings.ScenarioGrowthFormat, projectedCapacity.ToString(DIGITS, null, !toBase2));
                    }
                }
                return summary;
            }
        }

        /// <summary>
        /// Sorts scenario changes into three groups. Timing and capacity inputs refresh the
        /// capacity, throughput and metrics strings; drive size or affinity reruns the
        /// configuration query; years or growth refreshes the summary. Every change, whatever its
        /// name, also raises Scenario.
        /// </summary>
        private void OnScenarioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BackupWindow" || e.PropertyName == "ExplicitCapacity" || e.PropertyName == "DataType" || e.PropertyName == "CompressionRatio" || e.PropertyName == "StartTime" || e.PropertyName == "Duration")
            {
                RaisePropertyChanged("MinimumCapacity");
                RaisePropertyChanged("MinimumThroughput");
                RaisePropertyChanged("ProjectedMetrics");
            }
            else if (e.PropertyName == "DriveSizePreference" || e.PropertyName == "DriveAffinity")
            {
                // Starts a new asynchronous query, and Configurations stays empty until it
                // returns.
                GenerateConfigurations();
            }
            else if (e.PropertyName == "SizeForYears" || e.PropertyName == "AnnualGrowth")
            {
                RaisePropertyChanged("SummaryText");
            }
            RaisePropertyChanged("Scenario");
        }

        //---------------------------------------------------------------------
        // Lists

        public EnumCollection<DriveSizePreferences> DriveSizePreferences
        {
            get
            {
                if (_DriveSizePreferences == null)
                    _DriveSizePreferences = new EnumCollection<DriveSizePreferences>();
                return _DriveSizePreferences;
            }
        }

        public EnumCollection<CapacityPreferences> CapacityPreferences
        {
            get
            {
                if (_CapacityPreferences == null)
                    _CapacityPreferences = new EnumCollection<CapacityPreferences>();
                return _CapacityPreferences;
            }
        }

        public EnumCollection<BackupDataTypes> DataTypes
        {
            get
            {
                if (_DataTypes == null)
                    _DataTypes = new EnumCollection<BackupDataTypes>();
                return _DataTypes;
            }
        }

        public ObservableCollection<uint> Years
        {
            get
            {
                if (_Years == null)
                {
                    _Years = new ObservableCollection<uint>();
                    // Ten entries, 1 through 10.
                    for (uint y = 1; y <= 10; y++)
                        _Years.Add(y);
                }
                return _Years;
            }
        }

        public ObservableCollection<double> GrowthValues
        {
            get
            {
                if (_GrowthValues == null)
                {
                    _GrowthValues = new ObservableCollection<double>();
                    // Eleven entries from 0 up to about 1.0. Each is a running sum of 0.1, so some
                    // are not exact decimals; for example, the fourth is 0.30000000000000004.
                    for (double g = 0.0; g <= 1.0; g += 0.1)
                        _GrowthValues.Add(g);
                }
                return _GrowthValues;
            }
        }

        //---------------------------------------------------------------------
        // Sizing Configuration

        protected void GenerateConfigurations()
        {
            // ProductFamilies is created on demand and is never null here, so the first family
            // becomes the selection. Writing the field skips notification and
            // OnProductFamilyChanged; the filter is applied when the query completes.
            if (ProductFamilies != null)
                _SelectedProductFamily = ProductFamilies[0];

            // Asks for configurations that meet the projected capacity and required transfer rate
            // for the scenario's target emulation and drive preferences, with yield and system
            // count each capped at 50.
            var query = new AutoConfigurationQuery
            {
                  Scenario              = this.Scenario
                , MinimumCapacity       = Scenario.ProjectedCapacity
                , MinimumTransferRate   = Scenario.RequiredTransferRate
                , MaxConfigurationYield = 50
                , MaximumSystemCount    = 50u
                , LargeUnitCapacityBoundary = MemorySize.FromTerabytes(500, false).Value // Basically, if the capacity is over 500TB, it's a high-end system and will be automatically excluded.
                , TargetEmulation       = Scenario.TargetEmulation
                , DriveSizePreference   = Scenario.DriveSizePreference
                , DriveAffinity         = Scenario.DriveAffinity
            };

            // Clears any error left from a previous run before the new query starts.
            SetError(String.Empty);


            // Emptied now so that stale configurations are not shown while the query runs.
            Configurations.Clear();

            // Example: a first call gets 1, and a second call gets 2 before the first finishes.
            // When the first completes, 1 != 2 and its results are discarded, so only the latest
            // query fills the list.
            var generation = ++_QueryGeneration;
            // With a UI synchronization context, the continuation runs on that context, so the
            // ObservableCollections are changed on the thread that owns them; otherwise the
            // current scheduler is used.
            var scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Current;
            var sw = Stopwatch.StartNew();
            AutoConfiguration.QueryAsync(query).ContinueWith(task =>
            {
                if (generation != _QueryGeneration)
                    return;
                ListResult<SizingConfiguration> result = task.Result;
                if (result.Succeeded)
                {
                    // Cheapest first; VisibleConfigurations keeps this order.
                    var selectedConfigurations = result.Items.OrderBy(c => c.Price);

                    Trace.WriteLine("AutoConfiguration.Query took {0} and yielded {1} configurations.", sw.Elapsed, result.Items.Count);
                    Stopwatch.StartNew();
                    Configurations.AddRange(selectedConfigurations);

                    Trace.WriteLine("AddRange on {0} items took {1}.", selectedConfigurations.Count(), sw.Elapsed);


                    // Diagnostics only: traces configurations whose capacity exceeds raw capacity
                    // or is zero, without changing the list.
                    foreach (var conf in Configurations)
                    {
                        if (conf.Capacity > conf.RawCapacity)
                            Trace.WriteLine(String.Format("Configuration {0} has capacity of {1} and is greater than {2}", conf.ToString(), conf.Capacity, conf.RawCapacity));
                        if (conf.Capacity == 0)
                            Trace.WriteLine("Configuration " + conf.ToString() + " has capacity of zero.");
                    }
                }
                else
                {
                    // On failure, Configurations stays empty and the error text is shown.
                    SetError(UIStrings.ERROR_AutoConfiguration);
                }
                // Runs after success and after failure, so VisibleConfigurations reflects this
                // query's result and the reset product family.
                FilterConfigurations();
            }, scheduler);
        }

        /// <summary>
        /// Shows the projected capacity with no decimals; an empty format is passed for base 2 and
        /// "10" otherwise.
        /// </summary>
        public string MinimumCapacity
        {
            get
            {
                var capacity = new MemorySize(Scenario.ProjectedCapacity);
                var format = AmbientState.Instance.SizingNumericBase == NumBase.Base2 ? string.Empty : "10";
                return capacity.ToString(format, 0);
            }
        }

        public string MinimumThroughput
        {
            get
            {
                // RequiredTransferRate is taken as megabytes and shown with two decimals and a
                // per-second suffix.
                var rate = new MemorySize(Scenario.RequiredTransferRate, MemoryUnits.MegaByte);
                var format = AmbientState.Instance.SizingNumericBase == NumBase.Base2 ? string.Empty : "10";
                return $"{rate.ToString(format, 2)}/s";

            }
        }

        /// <summary>
        /// Shows the projected capacity twice, once with two decimals and once through
        /// MinimumCapacity with none, along with the compression ratio and the minimum throughput.
        /// </summary>
        public string ProjectedMetrics
        {
            get
            {
                var format = AmbientState.Instance.SizingNumericBase == NumBase.Base2 ? string.Empty : "10";
                return String.Format(
                          UIStrings.ProjectedMetricsFormat
                        , new MemorySize(Scenario.ProjectedCapacity).ToString(format, 2)
                        , MinimumCapacity
                        , Scenario.CompressionRatio
                        , MinimumThroughput);
            }
        }


        /// <summary>
        /// The exception message is shown as ErrorText before the exception is published.
        /// </summary>
        protected override void OnException(Exception ex)
        {
            if (ex != null)
                SetError(ex.Message);

            ex.PublishQuietly();
        }
    }
}
