/*
 * Backs a diagram editor in which backup jobs sit inside system nodes and replication routes link
 * a job to a target system or to a fixed cloud-store node. Setting Notification or Scenario runs
 * Hydrate, which builds the nodes from the scenario's products plus the cloud node, places each
 * routed job and a replica clone of it, fills the unassigned-job list and copies the stored
 * routings into the Routings working list. Callbacks from the DiagramModel base for connectors,
 * drops and deletions keep nodes, Routings and the unassigned list in step, then refresh the cloud
 * totals and the analysis warnings. Saving writes Routings and node layout back into the Scenario
 * through Dehydrate and then invokes CloseCommand. The search text and data-type filter derive
 * FilteredJobs from UnassignedJobs, and the zoom commands step through a fixed table of levels.
 */
using Newtonsoft.Json;
using VallaNo.ComponentModel;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Services;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows.Behaviors;
using VallaNo.Windows.Controls;
using VallaNo.Windows.Controls.Diagrams;
using VallaNo.Windows.Input;
using Prism;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class ReplicationDesignerViewModel : DiagramModel, IActiveAware, IConfirmNavigationRequest, INavigationAware, IInteractionRequestAware
    {
        private Scenario _Scenario;
        /// <summary>
        /// Jobs of the scenario that no node holds; EnumerateUnassignedJobs rebuilds it in place
        /// and FilteredJobs is derived from it.
        /// </summary>
        private ObservableCollection<BackupJob> _UnassignedJobs;
        private BackupJob _SelectedJob;
        private ObservableCollection<ReplicationNode> _ReplicationNodes;
        private ObservableCollection<ReplicationRouting> _Routings;
        private DelegateCommand _DeleteShapeCommand;
        private InvocationCommand<object> _AutoLayoutCommand;
        private InvocationCommand<object> _CloseCommand;
        /// <summary>
        /// Created lazily from ZOOM_LEVELS, so the list offered to the view holds the same values
        /// the zoom commands step through.
        /// </summary>
        private ObservableCollection<double> _MagnificationLevels;
        private ObservableCollection<AnalysisEventItem> _AnalysisItems;
        /// <summary>
        /// Starts at 1.0, which is one of the ZOOM_LEVELS entries, so the first zoom step finds an
        /// exact match.
        /// </summary>
        private double _Zoom = 1.0;
        /// <summary>
        /// OnZoom moves one index up or down in this array, so the entries must stay in ascending
        /// order, and 1.0 must stay in it because it is the fallback index when the current zoom is
        /// not listed.
        /// </summary>
        private double[] ZOOM_LEVELS = new double[] { 0.10, 0.20, 0.30, 0.40, 0.50, 0.60, 0.70, 0.80, 0.90, 1.00, 1.5, 2.0, 2.5, 3.0, 3.5, 4.0, 8.0, 16.0 };
        private object _SelectedItem;
        private BackupJob _RoutingSourceJob;
        private DelegateCommand _ZoomInCommand;
        private DelegateCommand _ZoomOutCommand;
        private InvocationCommand<object> _AutoZoomCommand;
        private DelegateCommand _DeleteCommand;
        private DelegateCommand _SaveCommand;
        private ObservableCollection<BackupJob> _FilteredJobs;
        private DelegateCommand _SearchJobsCommand;
        private string _SearchJobsText = string.Empty;
        private ObservableCollection<DataTypeFilters> _DataTypes;
        /// <summary>
        /// Any (-1) turns the data-type test off, so a new view model filters on the search text
        /// alone.
        /// </summary>
        private DataTypeFilters _SelectedDataType = DataTypeFilters.Any;
        /// <summary>
        /// Default size of a system shape in diagram units; Hydrate also uses the width to space
        /// nodes that have no stored position.
        /// </summary>
        private const double SHAPE_WIDTH = 240.0;
        private const double SHAPE_HEIGHT = 240.0;


        public ReplicationDesignerViewModel()
        {
            // The empty handler means the event always has at least one subscriber, so IsActive
            // can raise it without a null check.
            IsActiveChanged += (c, e) => { };
            Title = UIStrings.StoreOnceReplicationDesigner;
            // Registers this instance with BroadcastService as a receiver from construction on.
            BroadcastService.RegisterReceiver(this);
        }

        /// <summary>
        /// Created on first read so bindings never see null; OnSearchJobs clears and refills this
        /// same instance rather than replacing it.
        /// </summary>
        public ObservableCollection<BackupJob> FilteredJobs
        {
            get
            {
                if (_FilteredJobs == null)
                {
                    _FilteredJobs = new ObservableCollection<BackupJob>();
                }

                return _FilteredJobs;
            }
            set { SetProperty(ref _FilteredJobs, value); }
        }

        public DelegateCommand SearchJobsCommand
        {
            get
            {
                if (_SearchJobsCommand == null)
                {
                    _SearchJobsCommand = new DelegateCommand(OnSearchJobs);
                }

                return _SearchJobsCommand;
            }
        }

        public string SearchJobsText
        {
            get { return _SearchJobsText; }
            set { SetProperty(ref _SearchJobsText, value); }
        }

        /// <summary>
        /// Takes a string context as the new search text, then rebuilds FilteredJobs from
        /// UnassignedJobs by name substring and data type. Because string.Empty is itself a string,
        /// callers that pass string.Empty also reset SearchJobsText to empty.
        /// </summary>
        private void OnSearchJobs(object context)
        {
            if (context != null && context is string)
            {
                SearchJobsText = context.ToString();
            }

            // Null search text is treated as empty, so the name test below can rely on a non-null
            // filter.
            var textFilter = string.IsNullOrEmpty(SearchJobsText) ? string.Empty : SearchJobsText;

            FilteredJobs.Clear();
            // quick filter all
            if (string.IsNullOrEmpty(textFilter) && SelectedDataType == DataTypeFilters.Any)
            {
                // With no text and the Any type every unassigned job is shown, skipping the
                // per-item query.
                FilteredJobs.AddRange(UnassignedJobs);
                return;
            }

            // A job passes when its Name contains the text (String.Contains is case-sensitive) and
            // its DataType, as a number, equals the filter value; for example the FileAndPrint
            // filter (2) keeps only jobs whose DataType converts to 2.
            var results = UnassignedJobs.Where(item => ((string.IsNullOrEmpty(textFilter) || item.Name.Contains(textFilter)) && (SelectedDataType == DataTypeFilters.Any || (int)item.DataType == (sbyte)SelectedDataType)));

            if (results != null)
            {
                FilteredJobs.AddRange(results);
            }
        }

        /// <summary>
        /// Built once in declaration order of the enum, with Any first so it heads the list offered
        /// to the view.
        /// </summary>
        public ObservableCollection<DataTypeFilters> DataTypes
        {
            get
            {
                if (_DataTypes == null)
                {
                    _DataTypes = new ObservableCollection<DataTypeFilters>();

                    _DataTypes.Add(DataTypeFilters.Any);
                    _DataTypes.Add(DataTypeFilters.JpegTiffPngAudio);
                    _DataTypes.Add(DataTypeFilters.CADVideoMedical);
                    _DataTypes.Add(DataTypeFilters.FileAndPrint);
                    _DataTypes.Add(DataTypeFilters.Mixed);
                    _DataTypes.Add(DataTypeFilters.SQLServer);
                    _DataTypes.Add(DataTypeFilters.Oracle);
                    _DataTypes.Add(DataTypeFilters.Exchange);
                    _DataTypes.Add(DataTypeFilters.LotusNotes);
                    _DataTypes.Add(DataTypeFilters.SharePoint);
                    _DataTypes.Add(DataTypeFilters.DB2);
                    _DataTypes.Add(DataTypeFilters.SAP_HANA);
                    _DataTypes.Add(DataTypeFilters.SAP_HANA_logs);
                    _DataTypes.Add(DataTypeFilters.NonDedupe);
                    _DataTypes.Add(DataTypeFilters.DbTransactionLogs);
                    _DataTypes.Add(DataTypeFilters.VirtualMachineImages);
                    _DataTypes.Add(DataTypeFilters.TSMProgressive);
                }

                return _DataTypes;
            }
        }

        /// <summary>
        /// Any change reruns the job search through OnSelectedDataTypeChanged.
        /// </summary>
        public DataTypeFilters SelectedDataType
        {
            get { return _SelectedDataType; }
            set { SetProperty(ref _SelectedDataType, value, OnSelectedDataTypeChanged); }
        }

        void OnSelectedDataTypeChanged()
        {
            // Passing string.Empty makes OnSearchJobs set SearchJobsText to empty, so a type
            // change also drops the current text filter.
            OnSearchJobs(string.Empty);
        }

        /// <summary>
        /// Both zoom commands route into OnZoom, which snaps to the next or previous entry of
        /// ZOOM_LEVELS.
        /// </summary>
        public DelegateCommand ZoomInCommand
        {
            get
            {
                if (_ZoomInCommand == null)
                {
                    _ZoomInCommand = new DelegateCommand(OnZoomIn);
                }

                return _ZoomInCommand;
            }
        }

        public DelegateCommand ZoomOutCommand
        {
            get
            {
                if (_ZoomOutCommand == null)
                {
                    _ZoomOutCommand = new DelegateCommand(OnZoomOut);
                }

                return _ZoomOutCommand;
            }
        }

        /// <summary>
        /// Runs OnSave, which writes the diagram back into the Scenario and then asks the shell to
        /// close the view.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    _SaveCommand = new DelegateCommand(OnSave);
                }

                return _SaveCommand;
            }
        }

        public DelegateCommand DeleteCommand
        {
            get
            {
                if (_DeleteCommand == null)
                {
                    _DeleteCommand = new DelegateCommand(OnDeleteSelection);
                }

                return _DeleteCommand;
            }
        }

        /// <summary>
        /// These InvocationCommand instances get no handler here; this class only invokes them, as
        /// OnSave does with CloseCommand.
        /// </summary>
        public InvocationCommand<object> AutoLayoutCommand
        {
            get
            {
                if (_AutoLayoutCommand == null)
                {
                    _AutoLayoutCommand = new InvocationCommand<object>();
                }

                return _AutoLayoutCommand;
            }
        }

        public InvocationCommand<object> AutoZoomCommand
        {
            get
            {
                if (_AutoZoomCommand == null)
                {
                    _AutoZoomCommand = new InvocationCommand<object>();
                }

                return _AutoZoomCommand;
            }
        }

        public InvocationCommand<object> CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                {
                    _CloseCommand = new InvocationCommand<object>();
                }

                return _CloseCommand;
            }
        }

        /// <summary>
        /// The state passed to this command is expected to be the list of diagram items to delete;
        /// see OnDeleteShape.
        /// </summary>
        public DelegateCommand DeleteShapeCommand
        {
            get
            {
                if (_DeleteShapeCommand == null)
                {
                    _DeleteShapeCommand = new DelegateCommand(OnDeleteShape);
                }

                return _DeleteShapeCommand;
            }
        }

        public event EventHandler IsActiveChanged;

        private bool _isActive;
        /// <summary>
        /// The setter acts only when the value changes, calling OnIsActiveChanged with the old and
        /// new values before raising IsActiveChanged.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value != _isActive)
                {
                    var wasActive = _isActive;
                    _isActive = value;

                    OnIsActiveChanged(wasActive, _isActive);

                    IsActiveChanged(this, EventArgs.Empty);
                }
            }
        }

        protected virtual void OnIsActiveChanged(bool wasActive, bool active)
        {
            // do nothing
        }

        /// <summary>
        /// Always lets navigation continue by calling the callback with true.
        /// </summary>
        public virtual void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback)
        {
            continuationCallback(obj: true);
        }

        /// <summary>
        /// Returning true lets region navigation reuse this instance for any request.
        /// </summary>
        public virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // do nothing
        }

        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            // do nothing
        }

        private INotification _Notification;
        /// <summary>
        /// Set by the interaction request that opens the designer; OnNotificationChanged reads the
        /// scenario out of it.
        /// </summary>
        public INotification Notification
        {
            get { return _Notification; }
            set { SetProperty(ref _Notification, value, OnNotificationChanged); }
        }

        public Action FinishInteraction { get; set; }

        /// <summary>
        /// Only a DesignReplicationNotification carries a scenario; any other notification leaves
        /// Scenario unchanged.
        /// </summary>
        protected virtual void OnNotificationChanged()
        {
            if (Notification is DesignReplicationNotification)
            {
                var notification = (DesignReplicationNotification)Notification;
                Scenario = notification.Scenario;
            }
        }

        public Scenario Scenario
        {
            get { return _Scenario; }
            set { SetProperty(ref _Scenario, value, OnScenarioChanged); }
        }

        /// <summary>
        /// A new Scenario rebuilds the whole diagram through Hydrate.
        /// </summary>
        protected void OnScenarioChanged()
        {
            Hydrate();
        }

        /// <summary>
        /// Rebuilds UnassignedJobs from Scenario.Jobs, keeping each job that no node's Jobs
        /// collection contains, then refreshes FilteredJobs. Requires Scenario to be set.
        /// </summary>
        private void EnumerateUnassignedJobs()
        {
            UnassignedJobs.Clear();

            foreach (var job in Scenario.Jobs)
            {
                // Contains on each node's Jobs decides whether a job counts as assigned; a job
                // held by any one node is left out.
                var mapping = ReplicationNodes.Where(match => match.Jobs.Contains(job)).FirstOrDefault();
                if (mapping == null)
                {
                    UnassignedJobs.Add(job);
                }
            }

            // Refilters so FilteredJobs matches the new list; this also clears the search text.
            OnSearchJobs(string.Empty);
        }

        /// <summary>
        /// Read-only so views always bind to the one instance that EnumerateUnassignedJobs clears
        /// and refills.
        /// </summary>
        public ObservableCollection<BackupJob> UnassignedJobs
        {
            get
            {
                if (_UnassignedJobs == null)
                {
                    _UnassignedJobs = new ObservableCollection<BackupJob>();
                }

                return _UnassignedJobs;
            }
        }

        public BackupJob SelectedJob
        {
            get { return _SelectedJob; }
            set { SetProperty(ref _SelectedJob, value); }
        }

        /// <summary>
        /// Set as a side effect of reading SourceRoutingInfo, to the job named by the selected
        /// routing's source.
        /// </summary>
        public BackupJob RoutingSourceJob
        {
            get { return _RoutingSourceJob; }
            set { SetProperty(ref _RoutingSourceJob, value); }
        }

        /// <summary>
        /// Holds one node per product plus the cloud node; Hydrate clears and refills this same
        /// instance.
        /// </summary>
        public ObservableCollection<ReplicationNode> ReplicationNodes
        {
            get
            {
                if (_ReplicationNodes == null)
                {
                    _ReplicationNodes = new ObservableCollection<ReplicationNode>();
                }
                return _ReplicationNodes;
            }
        }

        public object SelectedItem
        {
            get { return _SelectedItem; }
            set { SetProperty(ref _SelectedItem, value, OnSelectedItemChanged); }
        }

        /// <summary>
        /// SelectedRouting and SelectedNode are views of SelectedItem, so both are announced on
        /// every selection change; the routing info strings are announced only when the new
        /// selection is a routing.
        /// </summary>
        protected virtual void OnSelectedItemChanged()
        {
            RaisePropertyChanged("SelectedRouting");
            RaisePropertyChanged("SelectedNode");

            if (SelectedRouting != null)
            {
                RaisePropertyChanged("SourceRoutingInfo");
                RaisePropertyChanged("TargetRoutingInfo");
            }
        }

        public ReplicationRouting SelectedRouting
        {
            get { return SelectedItem as ReplicationRouting; }
        }

        /// <summary>
        /// Builds "System: &lt;product&gt; - Job: &lt;job&gt;" from the selected routing's JobId.
        /// The job part is added only when the product was found, and reading this also sets
        /// RoutingSourceJob. Empty when no routing is selected.
        /// </summary>
        public string SourceRoutingInfo
        {
            get
            {
                var display = string.Empty;
                if (SelectedRouting != null)
                {
                    var sourceKey = new ConnectionPointKey(SelectedRouting.JobId);
                    // The shape part of the source key is matched against product UnitIds; no
                    // match leaves the text empty.
                    var product = Scenario.Products.Where(model => model.UnitId == sourceKey.ShapeId).FirstOrDefault();
                    if (product != null)
                    {
                        display += "System: " + product.Name;

                        var job = Scenario.Jobs.Where(item => item.Id == sourceKey.ConnectionPointId).FirstOrDefault();
                        if (job != null)
                        {
                            display += " - Job: " + job.Name;
                            RoutingSourceJob = job;
                        }
                    }
                }

                return display;
            }
        }

        /// <summary>
        /// Shows only the target system's name, found by matching the TargetHost key's shape part
        /// to a product UnitId; a route to the cloud node has no product and yields empty text.
        /// </summary>
        public string TargetRoutingInfo
        {
            get
            {
                var display = string.Empty;
                if (SelectedRouting != null)
                {
                    var targetKey = new ConnectionPointKey(SelectedRouting.TargetHost);
                    var product = Scenario.Products.Where(model => model.UnitId == targetKey.ShapeId).FirstOrDefault();
                    if (product != null)
                    {
                        display += "System: " + product.Name;
                    }
                }

                return display;
            }
        }

        public ReplicationNode SelectedNode
        {
            get { return SelectedItem as ReplicationNode; }
        }

        /// <summary>
        /// Working list of routes edited by the diagram; Dehydrate copies it into Scenario.Routings
        /// on save.
        /// </summary>
        public ObservableCollection<ReplicationRouting> Routings
        {
            get
            {
                if (_Routings == null)
                {
                    _Routings = new ObservableCollection<ReplicationRouting>();
                }
                return _Routings;
            }
        }

        /// <summary>
        /// Filled by AnalyzeDiagram, which clears it on each run.
        /// </summary>
        public ObservableCollection<AnalysisEventItem> AnalysisItems
        {
            get
            {
                if (_AnalysisItems == null)
                {
                    _AnalysisItems = new ObservableCollection<AnalysisEventItem>();

                }
                return _AnalysisItems;
            }
        }

        public ObservableCollection<double> MagnificationLevels
        {
            get
            {
                if (_MagnificationLevels == null)
                {
                    _MagnificationLevels = new ObservableCollection<double>(ZOOM_LEVELS);
                }

                return _MagnificationLevels;
            }
        }

        /// <summary>
        /// Changed by the zoom commands; the view may also set it to a value that is not in
        /// ZOOM_LEVELS.
        /// </summary>
        public double Zoom
        {
            get { return _Zoom; }
            set { SetProperty(ref _Zoom, value); }
        }

        private void OnZoomIn(object context)
        {
            OnZoom(zoomIn: true);
        }

        private void OnZoomOut(object context)
        {
            OnZoom(zoomIn: false);
        }

        /// <summary>
        /// Moves Zoom one step through ZOOM_LEVELS and clamps at both ends. For example 1.0 (index
        /// 9) zooms in to 1.5, 0.10 zooming out stays 0.10, and a value not in the table such as
        /// 1.25 is treated as 1.0, so zooming in gives 1.5 and zooming out gives 0.9.
        /// </summary>
        private void OnZoom(bool zoomIn)
        {
            // Exact equality is used, so only values taken from the table are found.
            var index = Array.FindIndex(ZOOM_LEVELS, x => x == this.Zoom);
            if (index < 0 || index > ZOOM_LEVELS.Length - 1)
            {
                index = Array.FindIndex(ZOOM_LEVELS, x => x == 1.0);
            }

            // Reached only if 1.0 were missing from the table; the first level is then used.
            if (index < 0 || index > ZOOM_LEVELS.Length - 1)
            {
                index = 0;
            }

            if (zoomIn)
            {
                index++;
                if (index > ZOOM_LEVELS.Length - 1)
                {
                    index = ZOOM_LEVELS.Length - 1;
                }
            }
            else
            {
                index--;
                if (index < 0)
                {
                    index = 0;
                }
            }

            this.Zoom = ZOOM_LEVELS[index];
        }

        private void OnSave(object context)
        {
            // ValidateDiagram always returns true, so every save goes ahead. The timestamp is set
            // before Dehydrate, and from then on Hydrate keeps the stored labels.
            if (ValidateDiagram())
            {
                Scenario.ReplicationLastEdit = DateTime.UtcNow;

                Dehydrate();
                CloseCommand.Invoke(this); // prompt shell to close self
            }
        }

        private bool ValidateDiagram()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the diagram from Scenario: nodes for each product plus the cloud node, jobs and
        /// replicas from stored routings, the unassigned list, the working Routings and the
        /// analysis. Does nothing while Scenario is null.
        /// </summary>
        private void Hydrate()
        {
            if (Scenario == null)
            {
                return;
            }

            // present the active systems
            ReplicationNodes.Clear();

            // Starting position for products with no stored position; x advances by each node's
            // width plus 10 along a single row.
            var x = 200.0;
            var y = 200.0;

            // Running number used in generated labels, counting only products that get one, from
            // 1.
            var count = 1;

            // Labels are generated only while ReplicationLastEdit is null, so before the first
            // save three products get "<ShortName> #1" to "#3".
            foreach (var product in Scenario.Products)
            {
                var model = new ReplicationNode(product);

                // fallback to number
                if (Scenario.ReplicationLastEdit == null)
                {
                    model.Label = string.Format("{0} #{1}", product.ShortName, count);
                    count++;
                }

                // Zero or negative stored coordinates count as unset. Three unplaced nodes of
                // default width land at x = 200, 450 and 700, all at y = 200.
                model.Left = (product.Left > 0) ? product.Left : x;
                model.Top = (product.Top > 0) ? product.Top : y;

                if (product.Width > 0)
                {
                    model.Width = product.Width;
                }

                if (product.Height > 0)
                {
                    model.Height = product.Height;
                }

                // Width and Height above are copied only when positive, so a zero size in the
                // product leaves the node's own size.
                model.IsExpanded = product.IsExpanded;

                ReplicationNodes.Add(model);

                // Widths of zero fall back to SHAPE_WIDTH, so the next default position still
                // moves right by 250; x advances for every product, placed or not.
                var width = (model.Width > 0) ? model.Width : SHAPE_WIDTH;
                x += ((width) + 10);
            }

            // The cloud store is not a product. It is found everywhere by the fixed id
            // "System_CloudBank", and Dehydrate writes its position back to Scenario.CloudBank
            // instead of to a product.
            var cloudBankSystem = new ReplicationNode()
            {
                Id = "System_CloudBank",
                UnitId = "System_CloudBank",
                Label = UIStrings.CloudBank,
                Name = UIStrings.CloudBank,
                FamilyName = string.Empty,
                Left = Scenario.CloudBank.Left,
                Top = Scenario.CloudBank.Top,
            };
            // Added after all products, so it is the last node in ReplicationNodes.
            ReplicationNodes.Add(cloudBankSystem);

            // Each stored routing puts its source job into the source node and a replica clone
            // into the target node, skipping either step when the node already holds the job.
            foreach (var mapping in Scenario.Routings)
            {
                var sourceKey = new ConnectionPointKey(mapping.JobId);
                var targetKey = new ConnectionPointKey(mapping.TargetHost);

                // Both lookups use the shape part of each key against node UnitIds, so a target of
                // the cloud node is found by its fixed UnitId.
                var sourceShape = ReplicationNodes.Where(match => match.UnitId == sourceKey.ShapeId).FirstOrDefault();
                var targetShape = ReplicationNodes.Where(match => match.UnitId == targetKey.ShapeId).FirstOrDefault();
                var sourceJob = Scenario.Jobs.Where(item => item.Id == sourceKey.ConnectionPointId).FirstOrDefault();

                if (sourceShape == null)
                {
                    System.Console.WriteLine("WARNING: Couldn't find source shape with ID of " + sourceKey.ShapeId);
                }

                if (sourceJob == null)
                {
                    System.Console.WriteLine("WARNING: Couldn't find backup job with ID of " + sourceKey.ConnectionPointId);
                }

                if (targetShape == null)
                {
                    System.Console.WriteLine("WARNING: Couldn't find target shape with ID of " + targetKey.ShapeId);
                }

                // A routing whose source node or job is missing only logs a warning and places
                // nothing; a missing target still lets the source job be placed.
                if (sourceShape != null && sourceJob != null)
                {
                    if (sourceShape.ContainsJob(sourceJob) == false)
                    {
                        // A job keeps an existing UnitId; only a blank one is filled from the node
                        // it is placed in.
                        if (string.IsNullOrEmpty(sourceJob.UnitId))
                        {
                            sourceJob.UnitId = sourceShape.UnitId;
                        }

                        // The copy held by the source node is marked as an original, so load
                        // analysis counts it and the replica count skips it.
                        sourceJob.IsReplicated = false;

                        sourceShape.Jobs.Add(sourceJob);
                    }

                    if (targetShape != null && targetShape.ContainsJob(sourceJob) == false)
                    {
                        // The replica is a clone flagged IsReplicated, so the target holds its own
                        // entry for the job.
                        var replicaJob = sourceJob.Clone();
                        replicaJob.IsReplicated = true;
                        targetShape.Jobs.Add(replicaJob);
                    }
                }
            }

            // jobs that aren't already mapped
            EnumerateUnassignedJobs();

            // Routings is a working copy. Scenario.Routings changes only on save, through
            // Dehydrate.
            Routings.Clear();
            foreach (var replication in Scenario.Routings)
            {
                Routings.Add(replication);
            }

            // Preselects the first unassigned job; with none, SelectedJob keeps its previous
            // value.
            if (UnassignedJobs.Count > 0)
            {
                SelectedJob = UnassignedJobs[0];
            }

            // UpdateReplicationTotals also ends with AnalyzeDiagram, so the analysis is built
            // again once the cloud totals are set.
            AnalyzeDiagram();
            UpdateReplicationTotals();
        }

        /// <summary>
        /// Writes the diagram state back into Scenario: Scenario.Routings is replaced by the
        /// working list, the cloud node's position goes to Scenario.CloudBank, and each other
        /// node's label, layout, expansion, schedule and window go to the product with the same
        /// UnitId.
        /// </summary>
        private void Dehydrate()
        {
            Scenario.Routings.Clear();
            Scenario.Routings.AddRange(Routings);

            foreach (var node in ReplicationNodes)
            {
                // The cloud node has no product, so it is handled here and skipped before the
                // product lookup.
                if (node.Id == "System_CloudBank")
                {
                    Scenario.CloudBank.Left = node.Left;
                    Scenario.CloudBank.Top = node.Top;
                    continue;
                }

                // Nodes without a matching product are only logged, and their changes are not
                // stored.
                var product = Scenario.Products.Where(item => item.UnitId == node.UnitId).FirstOrDefault();
                if (product != null)
                {
                    product.Label = node.Label;
                    product.Left = node.Left;
                    product.Top = node.Top;
                    product.Width = node.Width;
                    product.Height = node.Height;
                    product.IsExpanded = node.IsExpanded;
                    product.Schedule = node.Schedule.Clone();
                    product.ReplicationWindow = node.ReplicationWindow.Clone();
                }
                else
                {
                    System.Console.WriteLine("Unable to dehydrate node with UnitId=" + node.UnitId);
                }
            }
        }

        /// <summary>
        /// Builds the shape for a node: the cloud node gets a plain ShapeVisual, every other node
        /// an expandable shape of SHAPE_WIDTH by SHAPE_HEIGHT. Expects the item to be a
        /// ReplicationNode.
        /// </summary>
        public override DiagramVisual CreateVisualFromItem(object item)
        {
            var model = item as ReplicationNode;

            if (model.Id == "System_CloudBank")
            {
                var shape = new ShapeVisual()
                {
                    Padding = new Thickness(8),
                    Id = model.Id,
                    Flags = DiagramVisualFlags.None
                };

                return shape;
            }
            else
            {
                var shape = new ExpanderShapeVisual()
                {
                    Padding = new Thickness(8),
                    Id = model.Id,
                    Width = SHAPE_WIDTH,
                    Height = SHAPE_HEIGHT,
                    Flags = DiagramVisualFlags.None
                };

                return shape;
            }
            ;
        }

        /// <summary>
        /// After the base prepares the visual, each node shape gets one bidirectional connection
        /// point "O" at (0, 0) with a fixed layout, and each connector may be dragged only by its
        /// start end.
        /// </summary>
        public override void PrepareVisualFromItem(IDiagramVisual visual, object item)
        {
            base.PrepareVisualFromItem(visual, item);

            if (visual is ShapeVisual)
            {
                var shape = (ShapeVisual)visual;

                if (item is ReplicationNode)
                {
                    var overlay = shape.ConnectionPoints;

                    // bi-directional connection
                    overlay.Add(
                        new ConnectionPoint()
                        {
                            Id = "O",
                            Position = new Point(0, 0),
                            Layout = ConnectionPointLayouts.Fixed,
                            Kind = ConnectionPointKinds.BiDirectional
                        });
                }
            }
            else if (visual is Connector)
            {
                var connector = visual as Connector;
                connector.MovableEnds = ConnectorEnds.Start; // only drag enabled
            }
        }

        /// <summary>
        /// Called when a connector needs a data item. If the source id names a job, a replica of it
        /// is added to the target node unless already there; the result is the routing in Routings
        /// with the same source and target ids, or a new one not yet in Routings. Without a source,
        /// returns null.
        /// </summary>
        public override object CreateItemForConnector(IConnector connector)
        {
            if (connector.Source != null)
            {
                var key = new ConnectionPointKey(connector.FullSourceId);
                // Only the connection point part of the source key names the job; it is looked up
                // in Scenario.Jobs.
                var job = Scenario.Jobs.Where(item => item.Id == key.ConnectionPointId).FirstOrDefault();

                if (job != null)
                {
                    var target = new ConnectionPointKey(connector.FullTargetId);
                    var targetShape = ReplicationNodes.Where(item => item.UnitId == target.ShapeId).FirstOrDefault();
                    if (targetShape != null && targetShape.ContainsJob(job) == false)
                    {
                        var replicaJob = job.Clone();
                        replicaJob.IsReplicated = true;
                        targetShape.Jobs.Add(replicaJob);
                    }
                }

                // Routes are matched on both full ids, so the same job to two targets gives two
                // routings.
                var existingMapping = Routings.Where(
                    existing =>
                        existing.JobId == connector.FullSourceId &&
                        existing.TargetHost == connector.FullTargetId).FirstOrDefault();

                if (existingMapping == null)
                {
                    return new ReplicationRouting()
                    {
                        JobId = connector.FullSourceId,
                        TargetHost = connector.FullTargetId
                    };
                }

                return existingMapping;
            }

            return null;
        }

        /// <summary>
        /// When MaximumReplicationHops is above zero, rejects a new link for a job that already has
        /// that many replicas and shows a warning. For example with a limit of 2 and replicas in
        /// two nodes, the count is 2 and the link is refused. A zero limit or an unknown job falls
        /// back to the base check.
        /// </summary>
        public override bool ValidateConnector(IConnector connector)
        {
            if (ReplicationConfiguration.MaximumReplicationHops > 0)
            {
                var key = new ConnectionPointKey(connector.FullSourceId);

                var job = Scenario.Jobs.Where(item => item.Id == key.ConnectionPointId).FirstOrDefault();

                if (job != null)
                {
                    // do a count up total hops and validate
                    var count = GetReplicatedCountOf(job);
                    if (count >= ReplicationConfiguration.MaximumReplicationHops)
                    {
                        MessageBox.Show(string.Format(UIStrings.Warning_MaxBackupJob_Replications, ReplicationConfiguration.MaximumReplicationHops), UIStrings.Warning, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                    return (count < ReplicationConfiguration.MaximumReplicationHops);
                }
            }

            return base.ValidateConnector(connector);
        }

        /// <summary>
        /// Counts replica entries with the job's Id across all nodes, the cloud node included;
        /// originals are not counted.
        /// </summary>
        private uint GetReplicatedCountOf(BackupJob job)
        {
            uint count = 0;
            foreach (var node in ReplicationNodes)
            {
                count += (uint)node.Jobs.Where(item => item.IsReplicated == true && item.Id == job.Id).Count();
            }
            return count;
        }

        /// <summary>
        /// After the base handles the change, makes sure Routings holds a routing for the
        /// connector's source and target ids and gives it the source node's schedule and
        /// replication window, then refreshes the cloud totals.
        /// </summary>
        public override void OnConnectorChanged(IConnector connector)
        {
            base.OnConnectorChanged(connector);

            if (connector.Source != null)
            {
                var existingMapping = Routings.Where(
                    routing =>
                        routing.JobId == connector.FullSourceId &&
                        routing.TargetHost == connector.FullTargetId).FirstOrDefault();

                // A routing is added here, not in CreateItemForConnector, so Routings gains an
                // entry only once a connector is committed.
                if (existingMapping == null)
                {
                    existingMapping = new ReplicationRouting()
                    {
                        JobId = connector.FullSourceId,
                        TargetHost = connector.FullTargetId
                    };

                    Routings.Add(existingMapping);
                }

                if (existingMapping != null)
                {
                    // The source node is found by the shape part of the source id; if none
                    // matches, the routing keeps its current schedule and window.
                    var sourceKey = new ConnectionPointKey(connector.FullSourceId);
                    var sourceShape = ReplicationNodes.Where(item => item.UnitId == sourceKey.ShapeId).FirstOrDefault();
                    if (sourceShape != null)
                    {
                        existingMapping.Schedule = sourceShape.Schedule.Clone();
                        existingMapping.ReplicationWindow = sourceShape.ReplicationWindow.Clone();
                    }
                }
            }

            UpdateReplicationTotals();
        }

        /// <summary>
        /// Removes the routing with the connector's source and target ids; totals are recomputed
        /// only when one was removed.
        /// </summary>
        public override void OnConnectorRemoved(IConnector connector)
        {
            base.OnConnectorRemoved(connector);
            var existingMapping = Routings.Where(
                mapping =>
                    mapping.JobId == connector.FullSourceId &&
                    mapping.TargetHost == connector.FullTargetId).FirstOrDefault();

            if (existingMapping != null)
            {
                Routings.Remove(existingMapping);
                UpdateReplicationTotals();
            }
        }

        /// <summary>
        /// When jobs are deleted from a node, each job is removed from every node and every routing
        /// whose JobId or TargetHost ends with the job's Id is dropped. The list is handled only
        /// when its first item is a BackupJob.
        /// </summary>
        public override void OnDeleteItem(Object parentObject, IList<Object> items)
        {
            if (parentObject != null && parentObject is ReplicationNode)
            {
                if (items != null && items.Count > 0)
                {
                    if (items[0] is BackupJob)
                    {
                        foreach (var job in items)
                        {
                            var item = job as BackupJob;
                            if (item != null)
                            {
                                foreach (var model in ReplicationNodes)
                                {
                                    model.RemoveJob(item);
                                }

                                // Matches are gathered first because Routings cannot be changed
                                // while it is being enumerated.
                                var removals = new System.Collections.Generic.List<ReplicationRouting>();

                                foreach (var mapping in Routings)
                                {
                                    if (mapping.JobId.EndsWith(item.Id) || mapping.TargetHost.EndsWith(item.Id))
                                    {
                                        removals.Add(mapping);
                                    }
                                }

                                foreach (var routing in removals)
                                {
                                    Routings.Remove(routing);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refuses to drop a job when any node already holds an entry with its Id, replicas
        /// included, so each job sits in at most one node through drag and drop; other drops go to
        /// the base check.
        /// </summary>
        public override bool ValidateDrop(Object parentItem, DragOperationState state)
        {
            if (state.Data != null && state.Data is BackupJob)
            {
                var job = (BackupJob)state.Data;
                foreach (var model in ReplicationNodes)
                {
                    var existing = model.Jobs.Where(item => item.Id == job.Id).FirstOrDefault();
                    if (existing != null)
                    {
                        return false;
                    }
                }
            }

            return base.ValidateDrop(parentItem, state);
        }

        /// <summary>
        /// User dropped from a different part of shell, such as Managed or Excluded Systems collection
        /// </summary>
        /// <param name="item"></param>
        public override void OnDropAddItem(Object item, Point location)
        {
            // Sets the dropped node's position to the drop point, then adds it only if no node has
            // the same Id.
            if (item is ReplicationNode)
            {
                var model = (ReplicationNode)item;

                model.Left = location.X;
                model.Top = location.Y;

                // check to see if added already
                var existingNode = ReplicationNodes.Where(existing => existing.Id == model.Id).FirstOrDefault();
                if (existingNode == null)
                {
                    ReplicationNodes.Add(model);
                }

                AnalyzeDiagram();
            }
        }

        /// <summary>
        /// Handle moving of a Job to a target host product node
        /// </summary>
        /// <param name="state"></param>
        public override void OnCompleteDrop(DragOperationState state)
        {
            // The base completes the drop first; afterwards a job with a blank UnitId takes the
            // UnitId of the node it landed on, and the unassigned list and analysis are rebuilt.
            base.OnCompleteDrop(state);

            if ((state.Data is BackupJob))
            {
                var job = (BackupJob)state.Data;

                // handle new replica
                if (String.IsNullOrEmpty(job.UnitId) && state.TargetModel != null && state.TargetModel is ReplicationNode)
                {
                    var node = (ReplicationNode)state.TargetModel;
                    job.UnitId = node.UnitId;
                }

                // cleanup list of unassigned jobs
                EnumerateUnassignedJobs();

                AnalyzeDiagram();
            }
        }

        /// <summary>
        /// Removing a job from the diagram returns it to the unassigned list if no node still holds
        /// it.
        /// </summary>
        public override void OnItemRemoved(object dataItem)
        {
            base.OnItemRemoved(dataItem);

            if (dataItem != null && dataItem is BackupJob)
            {
                EnumerateUnassignedJobs();
            }
        }

        /// <summary>
        /// Sums the sizes of the source jobs of every routing that targets the cloud node and
        /// stores the sum as both its ReplicationBytes and BackupTotalBytes, then reruns the
        /// analysis. For example, routes from jobs of size 100 and 50 give 150.
        /// </summary>
        private void UpdateReplicationTotals()
        {
            double backupTotals = 0;

            // A route counts as going to the cloud when its TargetHost starts with the cloud
            // node's fixed id.
            foreach (var mapping in Routings.Where(mapping => mapping.TargetHost.StartsWith("System_CloudBank")))
            {
                var job = FindSourceJob(mapping);
                if (job != null)
                {
                    backupTotals += job.Size;
                }
            }

            var cloudBankNode = ReplicationNodes.Where(node => node.UnitId == "System_CloudBank").FirstOrDefault();
            if (cloudBankNode != null)
            {
                cloudBankNode.ReplicationBytes = cloudBankNode.BackupTotalBytes = backupTotals;
            }

            AnalyzeDiagram();
        }

        /// <summary>
        /// Resolves a routing's JobId of the form "node.job": the first part is matched to a node
        /// Id and the second to a job Id in that node's Jobs. "A.J1" gives job J1 of node A; an id
        /// with no '.' or an unknown part gives null.
        /// </summary>
        private BackupJob FindSourceJob(ReplicationRouting mapping)
        {
            var job = default(BackupJob);
            // Empty parts are dropped, so "A..J1" still yields A and J1; parts after the second
            // are ignored.
            var parts = mapping.JobId.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length > 1)
            {
                var group = ReplicationNodes.Where(product => product.Id == parts[0]).FirstOrDefault();
                if (group != null)
                {
                    job = group.Jobs.Where(item => item.Id == parts[1]).FirstOrDefault();
                }
            }

            return job;
        }

        private bool CanDeleteSelection(object state)
        {
            return SelectedItem != null && (SelectedItem is ProductModel || SelectedItem is ReplicationRouting);
        }

        private void OnDeleteSelection(object state)
        {
            if (SelectedItem != null && (SelectedItem is ReplicationNode))
            {
            }
            else if (SelectedItem != null && SelectedItem is ReplicationRouting)
            {
            }
        }

        /// <summary>
        /// Deletes the shapes listed in state: a node is removed together with every routing that
        /// starts or ends at it, and a routing is removed from Routings. Any other state does
        /// nothing.
        /// </summary>
        private void OnDeleteShape(object state)
        {
            var items = state as IList<object>;
            if (items != null)
            {
                foreach (var item in items)
                {
                    if (item is ReplicationNode)
                    {
                        var model = item as ReplicationNode;

                        // delete shape/system
                        if (ReplicationNodes.Contains(model))
                        {
                            ReplicationNodes.Remove(model);
                        }

                        // Links are matched on the node id up to its '.' separator. They are copied to a list
                        // before removal, since removing while enumerating the query would throw.
                        var toDelete = Routings.Where(mapping => mapping.JobId.StartsWith(model.Id + ".") || mapping.TargetHost.StartsWith(model.Id + "."));
                        if (toDelete != null)
                        {
                            foreach (var routing in new System.Collections.Generic.List<ReplicationRouting>(toDelete))
                            {
                                Routings.Remove(routing);
                            }
                        }
                    }
                    else if (item is ReplicationRouting)
                    {
                        // Routings are matched with Equals, so a routing equal to the deleted item
                        // is removed even if it is another instance.
                        var toDelete = Routings.Where(mappingItem => mappingItem.Equals(item)).FirstOrDefault();
                        if (toDelete != null)
                        {
                            Routings.Remove(toDelete);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds AnalysisItems with at most two warnings: one counting nodes that hold no jobs,
        /// and one for the first system whose own job total falls outside the load band. Requires
        /// Scenario to be set.
        /// </summary>
        private void AnalyzeDiagram()
        {
            AnalysisItems.Clear();

            // The cloud node is counted here too, so a cloud node with no routed jobs adds to the
            // empty count.
            var emptyCount = ReplicationNodes.Where(node => node.Jobs.Count == 0).Count();
            if (emptyCount > 0)
            {
                AnalysisItems.Add(new AnalysisEventItem(EventKind.Warning, "Replication", UIStrings.ReplicationWarning_SystemsWithoutJobs, emptyCount));
            }

            // This guard skips the check when the scenario has no jobs or there are no systems.
            var systemCount = ReplicationNodes.Count(node => node.UnitId != "System_CloudBank");
            if (Scenario.Jobs.Count > 0 && systemCount > 0)
            {
                // Load balance spreads the total job size evenly across the systems. For
                // example, if jobs total 1000 across 4 systems, the expected load is 250, so any
                // system whose own (non-replica) jobs add up to less than 200 or more than 300 is
                // flagged.
                var expected = Scenario.Jobs.Sum(x => x.Size) / systemCount;
                var lowWatermark = expected - (expected * 0.2);
                var highWatermark = expected + (expected * 0.2);
                foreach (var item in ReplicationNodes)
                {
                    if (item.UnitId == "System_CloudBank")
                    {
                        continue;
                    }

                    // Only original jobs count toward a system's load; replicas placed on it by
                    // routing are left out.
                    var jobTotals = item.Jobs.Where(job => job.IsReplicated == false).Sum(x => x.Size);

                    if (jobTotals < lowWatermark || jobTotals > highWatermark)
                    {
                        AnalysisItems.Add(new AnalysisEventItem(EventKind.Warning, "Replication", UIStrings.ReplicationWarning_PoorWorkloadBalance, emptyCount));
                        // One unbalanced system is enough; the loop stops so the warning appears
                        // once.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Numbers match the job DataType values compared in OnSearchJobs; the sbyte base lets Any
        /// use -1, outside the job range.
        /// </summary>
        public enum DataTypeFilters : sbyte
        {
            Any = -1,
            JpegTiffPngAudio = 0,
            CADVideoMedical = 1,
            FileAndPrint = 2,
            Mixed = 3,
            SQLServer = 4,
            Oracle = 5,
            Exchange = 6,
            LotusNotes = 7,
            SharePoint = 8,
            DB2 = 9,
            SAP_HANA = 10,
            SAP_HANA_logs = 11,
            NonDedupe = 12,
            DbTransactionLogs = 13,
            VirtualMachineImages = 14,
            TSMProgressive = 15,
        }
    }
}
