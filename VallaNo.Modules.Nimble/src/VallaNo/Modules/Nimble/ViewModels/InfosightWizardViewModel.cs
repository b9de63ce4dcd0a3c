/*
 * View model for a three-step wizard that sizes storage arrays from a list of workloads. The user
 * adds, edits and removes StockApplication entries, which live in the MyApps collection of one
 * shared Inputs object. Each input property change, array-family toggle, committed edit, removal
 * or retry calls PullRefreshAsync. That method serializes the whole Inputs object to JSON, sends
 * it through an InfosightServiceApi client that logs in again once its token has expired, and
 * turns the dynamic answer into histogram charts and recommendations. Failures are stored in
 * ErrorMessage, which blocks Next on the first step. Confirming closes the dialog with the current
 * recommendation.
 */
using Infosight.Models;
using Infosight.ViewModels.Wizard;
using IO.Swagger.Api;
using IO.Swagger.Client;
using IO.Swagger.Model;
using Nimble.Data;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using IdentityModel.Client;

using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Helpers;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Properties;
using VallaNo.Services;

using Newtonsoft.Json;

using Prism.Ioc;
using Prism.Commands;
using System.Dynamic;

using Telerik.Windows.Controls.ChartView;
using Prism.Services.Dialogs;
using Prism.Regions;

using IDialogService = VallaNo.Dialogs.IDialogService;

namespace VallaNo.Modules.Nimble.ViewModels
{
    /// <summary>
    /// Shows either the workload list or the workload editor, chosen by SelectedView, and holds the
    /// state shared by the commands and the refresh call.
    /// </summary>
    public class InfosightWizardViewModel : WizardViewModelBase
    {
        #region filds

        private readonly IMessageBoxService _messageBoxService;
        private readonly NimbleRepository _repository;
        private readonly IDialogService _dialogService;
        private readonly IContainerExtension _container;
        /// <summary>
        /// Set to false just after New creates a workload and to true after Commit or Edit; Cancel
        /// uses it to decide whether the selected workload is a fresh, unconfirmed one that must be
        /// discarded.
        /// </summary>
        private bool used = false;

        /// <summary>
        /// Read from settings on each access; its host is pinged by the availability check, and the
        /// full address is the base for both the login API and the service API.
        /// </summary>
        private static string InfosightUri => Settings.Default.InfosightServiceUri;

        ILocalizerService _localizerService;
        RecommendationsViewModel _viewModel;
        private ReadOnlyDataPointCollection _selectedDataPoints = new Telerik.Windows.Controls.ChartView.ReadOnlyDataPointCollection();

        /// <summary>
        /// Values for SelectedView; the first step's index check in CanMoveNext also compares
        /// against WORKLOAD_LIST, which is 0.
        /// </summary>
        private const int WORKLOAD_LIST = 0;
        private const int WORKLOAD_EDITOR = 1;
        int _SelectedView;
        Infosight.Models.Inputs _infosightInputs;
        Infosight.Models.StockApplication _SelectedWorkload;
        string _defaultWorkloadName;
        string _EditorErrorContent;
        /// <summary>
        /// Workload colors are taken from this palette's global entries in turn.
        /// </summary>
        private ChartPalette _palette = ChartPalettes.Windows8;
        List<string> _applicationCategories;
        private ChartViewModel _readPctHisto;
        private List<ChartViewModel> _histo;
        private List<ChartViewModel> _size_histo;
        private bool _isValid;
        private string _errorMessage;
        private string _infoMessage;
        BindingList<ArrayFamily> _arrayCategories;
        private DelegateCommand _initializedCommand;
        /// <summary>
        /// Only AcquireToken uses tokenResponse, but tokenExpiration is shared: both AcquireToken
        /// and InitClientAPIAsync write it.
        /// </summary>
        private TokenResponse tokenResponse;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first refresh always finds the token expired and
        /// logs in.
        /// </summary>
        private DateTime tokenExpiration;
        private CancellationToken _cancellationToken;
        private CancellationTokenSource tokenSource;
        private String accessToken;

        /// <summary>
        /// Replaced by a new authenticated client each time PullRefreshAsync finds the token
        /// expired.
        /// </summary>
        private InfosightServiceApi client;
        #endregion

        /// <summary>
        /// Initializes a new instance of the InfosightWizardViewModel class.
        /// </summary>
        public InfosightWizardViewModel(IContainerExtension containerExtension,
                                       NimbleRepository repository,
                                       IMessageBoxService messageBoxService,
                                       IDialogService dialogService)
        {
            _repository = repository;
            _messageBoxService = messageBoxService;
            _dialogService = dialogService;
            _container = containerExtension;

            // The commands must exist before SelectedWorkload is ever set, because its change
            // callback raises CanExecuteChanged on three of them.
            InitCommands();

            StepCount = 3;
            StepIndex = 0;

            // _SelectedView starts at 0 (WORKLOAD_LIST), so this assignment passes the setter's
            // inequality check and disables navigation while the editor is shown.
            SelectedView = WORKLOAD_EDITOR;

            // Reading Workloads creates InfosightInputs through its lazy getter, so the
            // input-change subscription is already in place when construction ends.
            Workloads.CollectionChanged += OnWorkloadsChanged;
        }

        #region Properties

        public ILocalizerService LocalizerService
        {
            get
            {
                if (_localizerService == null)
                {
                    // Resolved by its registered name on first use, then cached.
                    _localizerService = _container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);
                }

                return _localizerService;
            }
        }

        public ReadOnlyDataPointCollection SelectedDataPoints
        {
            get { return _selectedDataPoints; }
            set
            {
                SetProperty(ref _selectedDataPoints, value, OnSelectionChanged);
            }
        }

        public RecommendationsViewModel RecoVM
        {
            get
            {
                if (_viewModel == null)
                    _viewModel = new RecommendationsViewModel(_repository, _dialogService);
                return _viewModel;
            }
        }

        public int SelectedView
        {
            get { return _SelectedView; }

            set
            {
                // Assigning the current value does nothing, so NavigationDisabled is recomputed
                // only on a real change.
                if (value != _SelectedView)
                {
                    SetProperty(ref _SelectedView, value);
                    // Navigation is disabled whenever any view other than the list is shown, that
                    // is, while the editor is open.
                    NavigationDisabled = _SelectedView != WORKLOAD_LIST;
                }

            }
        }

        // set the initial state of the Input variables
        public Inputs InfosightInputs
        {
            get
            {
                if (_infosightInputs == null)
                {
                    _infosightInputs = new Inputs();
                    // Any property change on the inputs object triggers a full refresh against the
                    // service.
                    _infosightInputs.PropertyChanged += OnInputsChangedAsync;
                }
                return _infosightInputs;
            }
        }

        public StockApplication SelectedWorkload
        {
            get { return _SelectedWorkload; }
            set
            {
                // Changing the selection re-evaluates whether Commit, Edit and Remove can run.
                SetProperty(ref _SelectedWorkload, value, OnSelectedWorkloadChanged);
            }
        }

        public string DefaultWorkloadName
        {
            get { return _defaultWorkloadName; }
            set { SetProperty(ref _defaultWorkloadName, value); }
        }

        public string EditorErrorContent
        {
            get { return _EditorErrorContent; }
            // Null is stored as an empty string.
            set { SetProperty(ref _EditorErrorContent, string.IsNullOrEmpty(value) ? string.Empty : value); }
        }

        public List<string> ApplicationCategories
        {
            get
            {
                // The list is rebuilt when it is null or has been emptied.
                if (_applicationCategories == null || !_applicationCategories.Any())
                {
                    _applicationCategories = GetApplicationCategories();
                }

                return _applicationCategories;
            }
        }

        public ChartViewModel ReadPctHisto
        {
            get { return _readPctHisto; }
            set { SetProperty(ref _readPctHisto, value); }
        }

        public List<ChartViewModel> Histograms
        {
            get { return _histo; }
            set { SetProperty(ref _histo, value); }
        }

        public List<ChartViewModel> Size_Histograms
        {
            get { return _size_histo; }
            set { SetProperty(ref _size_histo, value); }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        public String ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                SetProperty(ref _errorMessage, value);
                // IsError is derived from _errorMessage and has no setter, so its change must be
                // announced here.
                RaisePropertyChanged("IsError");
            }
        }

        public Boolean IsError
        {
            get { return !String.IsNullOrEmpty(_errorMessage); }
        }

        public String InfoMessage
        {
            get { return _infoMessage; }
            set { SetProperty(ref _infoMessage, value); }
        }
        public ChartPalette Palette
        {
            get { return _palette; }
            set
            {
                SetProperty(ref _palette, value);
            }
        }

        public ObservableCollection<StockApplication> Workloads
        {
            // Returns the collection held by the inputs object itself, so adding or removing here
            // changes what the next refresh serializes.
            get { return InfosightInputs.Data.MyApps; }
        }

        public BindingList<ArrayFamily> ArrayCategories
        {
            get
            {
                if (_arrayCategories == null)
                {
                    // Four families; only the two Gen5 ones start enabled.
                    _arrayCategories = new BindingList<ArrayFamily>()
                    {
                        new ArrayFamily( "Adaptive Flash Array (Gen5)", true),
                        new ArrayFamily( "All Flash Array (Gen5)", true),
                        new ArrayFamily( "Adaptive Flash Array", false),
                        new ArrayFamily( "All Flash Array", false)
                    };

                    // Any ListChanged raised by the list starts a refresh.
                    _arrayCategories.ListChanged += OnCategoriesChangedAsync;
                }
                return _arrayCategories;
            }
        }

        public List<string> GetSelectedArrayCategories()
        {
            // Names of the enabled families, in list order. With the defaults this gives the two
            // Gen5 names, which PullRefreshAsync copies into selectedSeries.
            return ArrayCategories.Where(x => x.Enabled).Select(x => x.Name).ToList();
        }

        #endregion

        #region notifications
        private async void OnCategoriesChangedAsync(object sender, ListChangedEventArgs e)
        {
            if (InfosightInputs != null)
                await PullRefreshAsync(true);
        }

        private void OnWorkloadsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Colors are reassigned on every add, remove or move, so each color follows the
            // workload's position in the list.
            SetWorkloadsColors();
        }

        private async void OnInputsChangedAsync(object sender, PropertyChangedEventArgs e)
        {
            await PullRefreshAsync(true);
        }

        private void OnSelectedWorkloadChanged()
        {
            // Keeps the toolbar buttons in step with whether a workload is selected.
            CommitWorkloadEditCommand.RaiseCanExecuteChanged();
            EditWorkloadCommand.RaiseCanExecuteChanged();
            RemoveWorkloadCommand.RaiseCanExecuteChanged();
        }
        #endregion

        #region Commands

        protected override void OnExecuteNextAsync()
        {
            base.OnExecuteNextAsync();
        }


        #region Workload browsing

        public DelegateCommand NewWorkloadCommand { get; set; }

        public DelegateCommand EditWorkloadCommand { get; set; }

        public DelegateCommand RetryCommand { get; set; }

        public DelegateCommand RemoveWorkloadCommand { get; set; }

        public DelegateCommand CancelWorkloadEditCommand { get; set; }

        public DelegateCommand CommitWorkloadEditCommand { get; set; }
        #endregion

        public DelegateCommand InitializedCommand
        {
            get
            {
                if (_initializedCommand == null)
                {
                    // Created lazily on first access to the property.
                    _initializedCommand = new DelegateCommand(OnInitializedCommandExecuteAsync);
                }
                return _initializedCommand;
            }
        }

        private void InitCommands()
        {
            // New and Commit can always run; Edit and Remove need a selected workload.
            NewWorkloadCommand = new DelegateCommand(OnNewWorkloadCommandExecute,
                                CanNewWorkloadCommandExecute);

            EditWorkloadCommand = new DelegateCommand(OnEditWorkloadCommandExecute,
                                CanEditWorkloadCommandExecute);

            RemoveWorkloadCommand = new DelegateCommand(OnRemoveWorkloadCommandExecuteAsync,
                                CanRemoveWorkloadCommandExecute);

            RetryCommand = new DelegateCommand(OnRetryCommandExecuteAsync,
                            CanRetryCommandExecute);

            CommitWorkloadEditCommand = new DelegateCommand(OnCommitWorkloadCommandExecuteAsync,
                            CanCommitWorkloadCommandExecute);

            CancelWorkloadEditCommand = new DelegateCommand(OnCancelWorkloadEditCommandExecuteAsync);
        }

        protected override bool CanMoveNext()
        {
            // On the first step, Next is also blocked while an error message is shown; on later
            // steps only the base rule applies.
            bool can = base.CanMoveNext();

            if (StepIndex == WORKLOAD_LIST)
            {
                return can && !IsError;
            }
            else
                return can;
        }

        private bool CanRetryCommandExecute()
            => true;

        private async void OnRetryCommandExecuteAsync()
        {
            // Runs the same full refresh as an input change, so a failed request can be repeated
            // after the problem is resolved.
            if (InfosightInputs != null)
                await PullRefreshAsync(true);
        }

        private void OnSelectionChanged()
        {
        }

        private void OnInitializedCommandExecuteAsync()
        {
            // With no workloads yet, the wizard opens directly in the editor on a freshly created
            // one; otherwise it starts on the list and chart view.
            if (Workloads != null & !Workloads.Any())
            {
                OnNewWorkloadCommandExecute();
                return;
            }

            // make default view the graphs
            SelectedView = WORKLOAD_LIST;
        }

        private async void OnCancelWorkloadEditCommandExecuteAsync()
        {
            // The list view is shown again before anything is removed.
            SelectedView = WORKLOAD_LIST;

            //if the cancel is after a new workload creation ()
            if (Workloads != null && Workloads.Any() && !used)
            {
                // A workload that was created and never committed or edited is discarded without
                // contacting the service.
                await RemoveAsync(SelectedWorkload, false);

                // If discarding it leaves no workloads, the whole wizard is cancelled.
                if (!Workloads.Any()) base.CancelDialogCommand.Execute();
            }

        }

        private async void OnCommitWorkloadCommandExecuteAsync()
        {
            if (SelectedWorkload != null)
            {
                // The view returns to the list only when validation passes; Next is refreshed and
                // used is set either way.
                if (ValidateJob())
                {
                    SelectedView = WORKLOAD_LIST;

                    // The service is queried again only if the workload was marked dirty after
                    // editing started; an unchanged edit sends no request.
                    if (SelectedWorkload.IsDirty)
                    {
                        await PullRefreshAsync(true);
                    }

                }

                NextCommand.RaiseCanExecuteChanged();
                // Marks the selected workload as confirmed, so a later Cancel will not remove it.
                used = true;
            }
        }

        private void OnNewWorkloadCommandExecute()
        {
            // The localized default name is fetched here and passed to NewName.
            string workloadName = LocalizerService.GetLocalizedValue<string>(@"InfosightUIStrings",
                                    "DefaultWorkloadName");
            // The new workload is added to the shared collection before it is selected, so the
            // collection-changed handler colors it right away.
            var nwapp = new StockApplication(NewName(workloadName));
            InfosightInputs.Data.MyApps.Add(nwapp);
            SelectedWorkload = nwapp;
            SelectedView = WORKLOAD_EDITOR;
            // Marks the new workload as unconfirmed until Commit.
            used = false;
        }

        private void OnEditWorkloadCommandExecute()
        {
            if (SelectedWorkload != null)
            {
                // Clearing IsDirty sets the baseline, so Commit refreshes only if IsDirty is set
                // again while editing.
                SelectedWorkload.IsDirty = false;
                SelectedView = WORKLOAD_EDITOR;
                used = true;
            }
        }

        private async void OnRemoveWorkloadCommandExecuteAsync()
        {
            if (SelectedWorkload != null)
            {
                // Anything other than OK on the confirmation box stops here with no change.
                if (_messageBoxService.Show(UIStrings.ConfirmRemove, UIStrings.ConfirmWorkloadRemove
                        , MessageBoxButtons.OKCancel, MessageBoxImage.Exclamation) != InteractionResult.OK) return;

                if (Workloads != null)
                {
                    // Removal through this command always refreshes the service results
                    // afterwards.
                    await RemoveAsync(SelectedWorkload);
                }
            }

            // Next is re-evaluated because removals and refreshes can change IsError.
            NextCommand.RaiseCanExecuteChanged();
        }

        private bool CanEditWorkloadCommandExecute()
            => SelectedWorkload != null;

        private bool CanRemoveWorkloadCommandExecute()
            => SelectedWorkload != null;

        private bool CanCommitWorkloadCommandExecute()
            => true;

        private bool CanNewWorkloadCommandExecute()
            => true;
        #endregion

        #region ???
        public override void OnDialogClosed()
        {
            base.OnDialogClosed();
        }

        protected override void ConfirmDialogCommandExecute()
        {

            // The dialog closes only when the recommendations short list is non-empty; otherwise
            // confirming does nothing.
            if (RecoVM.ShortList != null && RecoVM.ShortList.Any())
            {
                var parameters = new DialogParameters();
                // The chosen recommendation is passed back under the "Recommendation" key.
                parameters.Add("Recommendation", RecoVM?.CurrentRecommendation);

                RaiseRequestClose(new DialogResult(ButtonResult.OK, parameters));
            };
        }
        #endregion

        #region Helper methods

        private string NewName(string name = @"New Application")
        {
            // Candidates are tried as "New Application 1", "New Application 2" and so on, and the
            // first name not used by any existing app is returned. With apps named 1 and 2
            // present, the loop tests 1, then 2, and returns "New Application 3".
            int num = 1;
            bool nameTaken = true;
            var candidateName = name;

            while (nameTaken)
            {
                candidateName = $"New Application {num++}";
                // Names are compared exactly, with case and spaces counted.
                nameTaken = InfosightInputs.Data.MyApps.Any(x => { return x.name.Equals(candidateName); });
            }
            return candidateName;

        }

        private bool ValidateJob()
        {
            return true;
        }

        private async Task RemoveAsync(StockApplication workload, bool infosightRefresh = true)
        {
            // A workload that is not in the collection is ignored, so there is neither a selection
            // change nor a refresh.
            if (Workloads.Contains(workload))
            {
                Workloads.Remove(workload);
                // After removal, the first remaining workload is selected, or nothing if the list
                // is now empty.
                SelectedWorkload = Workloads.Count > 0 ? Workloads[0] : null;

                if (infosightRefresh)
                {
                    await PullRefreshAsync(true);
                }
            }
        }

        /// <summary>
        /// Used to check if remote Infosight service is online
        /// </summary>
        /// <returns>true if Infosight service is available</returns>
        private async Task<bool> CheckServiceIsAvailableAsync()
        {
            // Stays false unless there is a network connection, internet access and a successful
            // ping to the service host.
            bool result = false;
            try
            {
                if (Networking.IsConnected && Networking.IsConnectedToInternet)
                {
                    using (var pingTester = new Ping())
                    {
                        // The ping waits at most 1000 ms; any exception, such as a host that
                        // cannot be resolved, leaves the result false.
                        var reply = await pingTester.SendPingAsync(new Uri(InfosightUri).Host, 1000);
                        result = (reply.Status == IPStatus.Success);
                    }
                }
            }
            catch (Exception)
            {

            }

            return result;
        }
        //for testing and debugging
        static private string GetSampleParams()
        {
            // Fixed JSON input with two sample applications, used for testing and debugging.
            return @"{ ""projection_years"":0, ""selectedSeries"":[ ""Adaptive Flash Array"", ""All Flash Array"" ], ""capRisk"":50, ""showMultipleHeadshelves"":false, ""cpuRisk"":50, ""cache_lat"":2,""Data"": { ""apps"": { ""app1"": { ""name"": ""New Application 1"",""app_cat"": ""Virtual Server"",""features"": { ""comp_on"": true,""dedupe_on"": true,""prot_on"": false,""encr_on"": false },""cap"": { ""sizeTB"":     20,""yoy_growth"":     30,""is_cap"": true,""comp_X"":    1.5,""dedupe_X"":      2 },""perf"": { ""iops"":  10000,""is_work"": true,""pct_reads"":     30,""pct_seq_reads"":     10,""pct_seq_writes"":     60,""seq_read_kB"":    128,""seq_write_kB"":    128,""ns_read_kB"":     16,""ns_write_kB"":      8 },""prot"": { ""snap_on"": true,""snap_freq"":      1,""snap_ret"":     48,""is_change_rate"": true,""change_rate"":    0.1,""repl_on"": false,""repl_every"":     12 } },""app2"": { ""name"": ""New Application 2"",""app_cat"": ""Virtual Server"",""features"": { ""comp_on"": true,""dedupe_on"": true,""prot_on"": false,""encr_on"": false },""cap"": { ""sizeTB"":     20,""yoy_growth"":     30,""is_cap"": true,""comp_X"":    1.5,""dedupe_X"":      2 },""perf"": { ""iops"":  10000,""is_work"": true,""pct_reads"":     30,""pct_seq_reads"":     10,""pct_seq_writes"":     60,""seq_read_kB"":    128,""seq_write_kB"":    128,""ns_read_kB"":     16,""ns_write_kB"":      8 },""prot"": { ""snap_on"": true,""snap_freq"":      1,""snap_ret"":     48,""is_change_rate"": true,""change_rate"":    0.1,""repl_on"": false,""repl_every"":     12 } } },""configs"": { ""fam"": """",""shelves"": [] } } }";
        }

        private void InitializeHistograms(InfosightOuput infosightData)
        {
            // Output rows are grouped by parameter name. Names containing "pct" become percentage
            // charts. Within each chart there is one series per app and one data point per bin.
            // For example, a row with parameter "pct_reads", app "app1", bin 10 and value 5 ends
            // up in a chart whose group is read, in series "app1", as a point with category "10"
            // and value 5.
            Histograms = infosightData.Workloads.GroupBy(grp => grp.parameter)
                    .Where(x => x.Key.Contains("pct"))
                    .Select(x =>
                        new ChartViewModel
                        {
                            Title = LocalizerService.GetLocalizedValue<string>(@"InfosightUIStrings", x.Key),
                            Group = x.Key.Contains(@"read") ? @"read" : @"write",
                            Items = from app in x.GroupBy(g => g.app)
                                    select new SeriesViewModel
                                    {
                                        Title = app.Key,
                                        Items = from i in app
                                                select new DataItem()
                                                {
                                                    Category = i.bin.ToString(),
                                                    Value = i.value,
                                                    Title = i.app
                                                }
                                    }
                        }).OrderBy(x => x.Group).ToList();

            // Same shaping as above, applied to parameter names containing "kB" to build the
            // transfer-size charts.
            Size_Histograms = infosightData.Workloads.GroupBy(grp => grp.parameter)
                    .Where(x => x.Key.Contains("kB"))
                    .Select(x =>
                        new ChartViewModel
                        {
                            Title = LocalizerService.GetLocalizedValue<string>(@"InfosightUIStrings", x.Key),
                            Group = x.Key.Contains(@"read") ? @"read" : @"write",
                            Items = from app in x.GroupBy(g => g.app)
                                    select new SeriesViewModel
                                    {
                                        Title = app.Key,
                                        Items = from i in app
                                                select new DataItem()
                                                {
                                                    Category = i.bin.ToString(),
                                                    Value = i.value,
                                                    Title = i.app
                                                }
                                    }
                        }).OrderBy(x => x.Group).ToList();

            // Validity depends only on the percentage charts; the size charts do not affect it.
            IsValid = (Histograms != null && Histograms.Any());
        }

        private void SetWorkloadsColors()
        {
            int i = 0;
            foreach (var wl in InfosightInputs.Data.MyApps)
            {
                // Colors cycle by index modulo the palette size. With a four-entry palette, the
                // fifth workload gets the first color again.
                wl.Color = _palette.GlobalEntries[i++ % _palette.GlobalEntries.Count].Fill;
            }
        }

        /// <summary>
        /// A new list is returned on each call; ApplicationCategories caches it.
        /// </summary>
        private List<string> GetApplicationCategories() => new List<string>
        {
            "Exchange",
            "File Server",
            "Oracle",
            "Other",
            "Sharepoint",
            "SQL Server",
            "Virtual Desktop",
            "Virtual Server"
        };

        #endregion

        public async Task PullRefreshAsync(bool full = false)
        {
            // Puts the UI into its busy state before the request starts.
            VallaNo.Infrastructure.UIServices.SetBusyState();
            var chrono = Stopwatch.StartNew();
            // Old messages are cleared first, so an earlier error stops blocking Next while the
            // new request runs.
            InfoMessage = null;
            ErrorMessage = null;
            // The current family selection is copied into the inputs before they are serialized,
            // so the request always reflects the checkboxes.
            InfosightInputs.selectedSeries = GetSelectedArrayCategories();

            // The whole inputs object travels as a JSON string in the answer field.
            var inputs = new InputParameters(
                    answer: JsonConvert.SerializeObject(InfosightInputs),
                    async: true);

            try
            {
                // With no workloads, no request is sent and the percentage charts are cleared.
                if (Workloads != null && Workloads.Any())
                {
                    IsBusy = true;

                    // The client is rebuilt only after expiry, so most refreshes reuse the
                    // existing client and token.
                    if (DateTime.Now > tokenExpiration)
                        client = await InitClientAPIAsync();

                    var response = await client.AllStatsAsync(inputs);

                    // A missing Success value counts as failure.
                    if (response.Success.GetValueOrDefault())
                    {
                        InfoMessage = $"Data fetched from Infosight in {chrono.Elapsed.TotalSeconds} sec";
                        Console.WriteLine(response.OutputParameters.Answer.ToString());
                        // result changes then raise property changed events
                        // rest of page will update when it uses 2 way bindings,
                        // but histograms and top recoms are one way, so need to be updated
                        // when input changes
                        dynamic output = JsonConvert.DeserializeObject<ExpandoObject>(response.OutputParameters.Answer.ToString());
                        InfosightOuput infosightData = new InfosightOuput(output);
                        InitializeHistograms(infosightData);

                        // Recommendations are reloaded only when the answer contains controllers;
                        // otherwise the previous ones stay.
                        if (infosightData?.Controllers != null && infosightData.Controllers.Any())
                        {
                            this.RecoVM.LoadRecommendations(infosightData, InfosightInputs);
                        }
                    }
                    else
                    {
                        // Turning a failed response into an exception sends its message through
                        // the general catch below, into ErrorMessage.
                        throw new ApplicationException(response.ErrorMessage);
                    }
                }
                else
                {
                    Histograms = null;
                }
            }
            catch (ApiException ex)
            {
                // For API errors, the response body is shown, not the exception's message.
                ErrorMessage =  $"{ex.ErrorContent}";
            }
            catch (Exception ex)
            {
                ErrorMessage = $"{ex.Message}";
            }
            finally
            {
                // IsBusy is cleared on success, failure and the no-workload path alike.
                IsBusy = false;
            }
        }

        private async Task<InfosightServiceApi> InitClientAPIAsync()
        {
            // A fresh login is made on every client rebuild; the returned access token becomes the
            // bearer token for the service client.
            UserApi userApi = new UserApi(InfosightUri);

            LoginRequest request = new LoginRequest(
                username: "admin",
                password: "<password>");

            var response = await userApi.LoginAsync(request);

            accessToken = response.AccessToken;
            // ExpiresOn is read as seconds since the Unix epoch and converted to local time, so it
            // can be compared with DateTime.Now. A value that is not numeric makes long.Parse
            // throw, and the refresh reports that as ErrorMessage.
            tokenExpiration = FromUnixTime(long.Parse(response.ExpiresOn)).ToLocalTime();

            InfosightServiceApi client = new InfosightServiceApi(InfosightUri);
            var defaultConfigHeader = client.Configuration.DefaultHeader;

            // Removing the Authorization entry first means the Add that follows never meets an
            // existing entry with the same key.
            defaultConfigHeader.Remove("Authorization");
            defaultConfigHeader.Add("Authorization", "Bearer " + accessToken);
            return client;
        }


        private DateTime FromUnixTime(long unixTime)
        {
            // The epoch is built as UTC, so the ToLocalTime call made by the caller converts it
            // correctly. For example, 86400 gives midnight UTC one day after the epoch.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return epoch.AddSeconds(unixTime);
        }

        private async Task AcquireToken(string discoUrl)
        {
            // A new token is requested only when there is none yet, the last one failed, or it has
            // expired.
            if (tokenResponse == null || tokenResponse.IsError || DateTime.Now > tokenExpiration)
            {
                tokenResponse = await Infosight.Identity.RequestTokenAsync("http://localhost:5000");
                if (tokenResponse.IsError)
                {
                    // A failed token response is raised as its exception, so the caller sees the
                    // failure.
                    throw tokenResponse.Exception;
                }

                // Expiry is computed from the relative ExpiresIn seconds and local now. It
                // overwrites the same field that InitClientAPIAsync sets.
                tokenExpiration = DateTime.Now.AddSeconds(tokenResponse.ExpiresIn);
            }
        }
    }
}
