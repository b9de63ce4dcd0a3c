/*
 * Drives a three-step wizard for building a backup sizing scenario: listing and editing backup
 * jobs, picking a configuration, then confirming. OnNotificationChanged loads the scenario from
 * whichever notification opened the wizard. For imported jobs, it also builds per-data-type
 * filters that rebuild Scenario.Jobs from Scenario.ImportJobs. Job editing runs through
 * SelectedJob and SelectedJobView and the New/Edit/Commit/Cancel commands, with _LockUpdates and
 * _DataTypeManuallySet deciding when default change rates are copied onto the job. Retention
 * scheme editing goes out as a broadcast and returns through OnObjectReceived while
 * IsSchemeEditorActive keeps this object registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using Prism.Commands;
using Prism.Interactivity.InteractionRequest;

using VallaNo.ComponentModel;
using VallaNo.Data;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.Windows.Controls;
using VallaNo.Windows.Data;

using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.Views;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
  public class ScenarioCommonViewModel : ConfigurationViewModel
, IObjectReceiver
  {

    #region Constructors ( 1 )
    #region Public Constructors ( 1 )

    /// <summary>
    /// Starts the wizard at the first of three steps with the job list shown; the view field is set
    /// directly, so the SelectedJobView setter's side effects do not run here.
    /// </summary>
    public ScenarioCommonViewModel(IMessageBoxService messageBoxService)
      : base(messageBoxService)
    {
      Title = String.Empty;
      StepCount = 3;
      StepIndex = 0;
      _SelectedJobView = JOB_LIST;
    }

    #endregion // Public Constructors ( 1 )
    #endregion // Constructors ( 1 )

    #region Attributes ( 8 )
    #region Private Attributes ( 8 )

    /// <summary>
    /// Both display lists are built lazily on first read and then reused for the life of the view
    /// model.
    /// </summary>
    private EnumCollection<BackupApplications> _BackupApplications;
    private EnumCollection<RetentionUnits> _RetentionIntervals;

    private ObservableCollection<DataRetentionScheme> _Schemes;
    
    private BackupDataTypes _SuggestedDataType = BackupDataTypes.File;     // Assume this the common data type

    private BackupJob _SelectedJob;
    private BackupDataItem _PrototypeBackupItem = new BackupDataItem( BackupDataTypes.File, 0 );

    /// <summary>
    /// While false, text typed into an editor TextBox can replace the suggested data type; it
    /// becomes true when the user sets SuggestedDataType or when an existing job is opened for
    /// editing.
    /// </summary>
    private bool _DataTypeManuallySet;
    #endregion // Private Attributes ( 8 )
    #endregion // Attributes ( 8 )    

    #region Events ( 1 )
    #region Public Events ( 1 )

    /// <summary>
    /// Raised by the view to open a job edit dialog; it is created at construction, so bindings
    /// never see null.
    /// </summary>
    public InteractionRequest<BackupJobEditNotification> EditBackupJobRequest { get; set; } = new InteractionRequest<BackupJobEditNotification>();

    #endregion // Public Events ( 1 )
    #endregion // Events ( 1 )

    #region Methods ( 1 )
    #region Protected Methods ( 1 )

    /// <summary>
    /// Resets the wizard to step 0 with the job list shown and the scheme editor closed, then picks
    /// the job source by notification type. Advanced and the remaining scenario notification show
    /// Scenario.Jobs with filters off; import shows Scenario.ImportJobs with filters on.
    /// EnableJobFilters must be set before SynchronizeDataTypeFilters, which does nothing when
    /// filters are off. Any other notification type leaves Scenario and FilteredJobs as they were.
    /// </summary>
    protected override void OnNotificationChanged()
    {
      StepIndex = 0;
      SelectedJobView = JOB_LIST;
      IsSchemeEditorActive = false;

      if (Notification is CreateAdvancedScenarioNotification)
      {
        CreateAdvancedScenarioNotification notify = (CreateAdvancedScenarioNotification) Notification;
        Scenario = notify.Scenario;
        FilteredJobs = new ObservableCollection<BackupJob>( Scenario.Jobs );

        EnableJobFilters = false;
      }
      else if ( Notification is ImportJobsNotification)
      {
        ImportJobsNotification notify = (ImportJobsNotification) Notification;
        Scenario = notify.Scenario;
        FilteredJobs = new ObservableCollection<BackupJob>( Scenario.ImportJobs );
        EnableJobFilters = true;
      }
      else if ( Notification is CreateSimplivityScenarioNotification) {
        CreateSimplivityScenarioNotification notify = (CreateSimplivityScenarioNotification) Notification;
        Scenario = notify.Scenario;
        FilteredJobs = new ObservableCollection<BackupJob>( Scenario.Jobs );
        EnableJobFilters = false;
      }

      SynchronizeDataTypeFilters();

      // A scenario whose input model was never chosen defaults to Target so later steps have a
      // defined model.
      if (Scenario != null && Scenario.InputModel == InputModels.Unknown )
      {
        Scenario.InputModel = InputModels.Target;
      }

      RaisePropertyChanged("SummaryText");

      // Refreshes the job search with no search text after the job source has been swapped.
      OnSearchJobs(null);
      base.OnNotificationChanged();
    }

    #endregion // Protected Methods ( 1 )
    #endregion // Methods ( 1 )

    #region Properties ( 15 )
    #region Public Properties ( 15 )

    /// <summary>
    /// The value lives in the shared AmbientState singleton, so a change here affects every reader
    /// of that setting; a change notification is raised only when the value actually differs.
    /// </summary>
    public NumBase NumericBase
    {
      get { return AmbientState.Instance.SizingNumericBase; }
      set
      {
        if (value != AmbientState.Instance.SizingNumericBase)
        {
          AmbientState.Instance.SizingNumericBase = value;
          RaisePropertyChanged( "NumericBase" );
        }
      }
    }

    /// <summary>
    /// Fixed list pairing each backup application value with its display name, in the order shown,
    /// for selection controls.
    /// </summary>
    public EnumCollection<BackupApplications> BackupApplications
    {
      get
      {
        if( _BackupApplications == null )
        {
          _BackupApplications = new EnumCollection<BackupApplications>();
          _BackupApplications.Clear();
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.BackupExec, BackupApplicationNames.BackupExec ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.CommVault, BackupApplicationNames.CommVault ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.DataProtector, BackupApplicationNames.DataProtector ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.NetBackup, BackupApplicationNames.NetBackup ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.Networker, BackupApplicationNames.Networker ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.Other, BackupApplicationNames.Other ) );
          _BackupApplications.Add( new EnumItem<BackupApplications>( VallaNo.StoreOnce.Data.BackupApplications.Veeam, BackupApplicationNames.Veeam ) );
        }

        return _BackupApplications;
      }
    }

    /// <summary>
    /// Retention unit choices from days through years, paired with localized display strings.
    /// </summary>
    public EnumCollection<RetentionUnits> RetentionIntervals
    {
      get
      {
        if( _RetentionIntervals == null ) {
          _RetentionIntervals = new EnumCollection<RetentionUnits>();
          _RetentionIntervals.Clear();
          _RetentionIntervals.Add( new EnumItem<RetentionUnits>( RetentionUnits.Days, UIStrings.Days ) );
          _RetentionIntervals.Add( new EnumItem<RetentionUnits>( RetentionUnits.Weeks, UIStrings.Weeks ) );
          _RetentionIntervals.Add( new EnumItem<RetentionUnits>( RetentionUnits.Months, UIStrings.Months ) );
          _RetentionIntervals.Add( new EnumItem<RetentionUnits>( RetentionUnits.Years, UIStrings.Years ) );
        }

        return _RetentionIntervals;
      }
    }

    /// <summary>
    /// Collection of available retention schedules.
    /// </summary>
    public ObservableCollection<DataRetentionScheme> Schemes
    {
      // Loaded once from the repository's default schedules. On that first load only, a selected
      // job that has no schedule gets the first default, or stays null if the repository returned
      // none.
      get {
        if( _Schemes == null )
        {
          _Schemes = new ObservableCollection<DataRetentionScheme>();
          _Schemes.AddRange( DataRepository.Instance.GetDefaultSchedules() );

          // Set an initial retention scheme - must have at least one.
          if( SelectedJob != null && SelectedJob.BackupSchedule == null )
          {
            SelectedJob.BackupSchedule = Schemes.Count > 0 ? Schemes[0] : null;
          }
        }

        return _Schemes;
      }
    }

    /// <summary>
    /// Projected total backup size of the scenario with all jobs.
    /// </summary>
    public double ProjectedSize
    {
      // Adds the selected job's compressed size only while that job is not yet in Scenario.Jobs,
      // so an unsaved new job is counted without double counting a stored one. Growth is then
      // compounded SizeForYears minus 1 times. For example, a TotalSize of 10, AnnualGrowth 0.2
      // and SizeForYears 3 gives 10 → 12 → 14.4. A SizeForYears of 1 or less applies no growth.
      get
      {
        double size = Scenario.TotalSize;

        if (SelectedJob != null && !Scenario.Jobs.Contains(SelectedJob))
        {
          size += SelectedJob.FullCompressedSize;
        }

        for( int year = 1; year < Scenario.SizeForYears; year ++ )
        {
          size += ( size * Scenario.AnnualGrowth );
        }

        return size;
      }
    }

    /// <summary>
    /// Projected total backup size of the current job.
    /// </summary>
    public double ProjectedJobSize
    {
      // Returns 0 when no job is selected, so bindings can read it at any time.
      get {
        if( SelectedJob == null )
        {
          return 0;
        }

        return SelectedJob.FullCompressedSize;
      }
    }

    /// <summary>
    /// The current backup job being edited.
    /// </summary>
    public BackupJob SelectedJob
    {
      get
      {
        return _SelectedJob;
      }
      // Detaches from the outgoing job before switching: removes the change handler and clears its
      // Scenario link. It then reattaches to the current job. Only the selected job is therefore
      // linked to the scenario and observed. Because detach and reattach also run when the same
      // job is assigned again, the handler is never subscribed twice.
      set
      {
        if (_SelectedJob != null)
        {
          _SelectedJob.PropertyChanged -= OnJobPropertyChanged;
          _SelectedJob.Scenario = null;
        }

        if( _SelectedJob != value )
        {
          _SelectedJob = value;
          // Only a real change runs OnSelectedJobChanged, but the property change and
          // EditSchemeCommand refresh happen on every assignment.
          OnSelectedJobChanged();
        }

        RaisePropertyChanged("SelectedJob");

        if (_SelectedJob != null)
        {
          _SelectedJob.Scenario = this.Scenario;
          _SelectedJob.PropertyChanged += OnJobPropertyChanged;
        }

        EditSchemeCommand.RaiseCanExecuteChanged();        
      }
    }
    
    private bool _IsSchemeEditorActive = false;
    /// <summary>
    /// Keeps this object registered for the "EndBackupSchemeEdit" broadcast only while a scheme
    /// edit is in progress. Setting it to false, which OnObjectReceived does, unregisters it again.
    /// </summary>
    public bool IsSchemeEditorActive
    {
      get { return _IsSchemeEditorActive; }
      set 
      {
        if( value != _IsSchemeEditorActive )
        {
          this.SetProperty( ref _IsSchemeEditorActive, value );

          if( _IsSchemeEditorActive ) {
            BroadcastService.RegisterReceiver( "EndBackupSchemeEdit", this );
          }
          else {
            BroadcastService.RemoveReceiver( "EndBackupSchemeEdit", this );
          }
        }
      }
    }

    /// <summary>
    /// When the editor view is already showing, the suggestion follows the newly selected job's
    /// data type. In every case, the edit and remove commands re-evaluate, since both depend on
    /// SelectedJob.
    /// </summary>
    private void OnSelectedJobChanged()
    {
      if( SelectedJob != null )
      {
        if( SelectedJobView == JOB_EDITOR )
        {
          _SuggestedDataType = SelectedJob.DataType;
        }
      }

      EditJobCommand.RaiseCanExecuteChanged();
      RemoveJobCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Suggested data type.
    /// </summary>
    public BackupDataTypes SuggestedDataType
    {
      // Setting this marks the type as chosen by the user, which stops typed text from overriding
      // it. It also copies that type's default compression and change rates onto SelectedJob.
      get {
        return _SuggestedDataType;
      }
      set {
        this.SetProperty( ref _SuggestedDataType, value, nameof(SuggestedDataType) );
        _DataTypeManuallySet = true;

        LookupDataChangeRates();
      }
    }

    /// <summary>
    /// Any property change on the selected job refreshes ProjectedJobSize, because the compressed
    /// size can depend on several job fields.
    /// </summary>
    private void OnJobPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      if( e.PropertyName == "DataType" )
      {
        var job = (BackupJob) sender;
      }

      RaisePropertyChanged("ProjectedJobSize");
    }

    /// <summary>
    /// Looks up the DataModel entry for SuggestedDataType and overwrites the selected job's
    /// compression ratios and daily-to-annual change rates with its defaults. This is skipped while
    /// _LockUpdates is set or when the type has no entry.
    /// </summary>
    private void LookupDataChangeRates()
    {
      if( !_LockUpdates )
      {
        BackupDataType dataType = DataModel.Current.BackupDataTypes.Where( item => item.DataType == SuggestedDataType ).FirstOrDefault();

        if( dataType != null )
        {
          SelectedJob.InitialCompressionRatio = dataType.InitialCompressionRatio;
          SelectedJob.CompressionRatio = dataType.CompressionRatio;
          SelectedJob.DailyChangeRate = dataType.DailyChange;
          SelectedJob.WeeklyChangeRate =dataType.WeeklyChange;
          SelectedJob.MonthlyChangeRate = dataType.MonthlyChange;
          SelectedJob.AnnualChangeRate = dataType.YearlyChange;
        }
      }
    }

    /// <summary>
    /// Intercepts characters typed into TextBox controls to enable renegotiation of the vaule with filtering.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="property"></param>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    public override void OnPropertyBindingChanged( FrameworkElement source, string property, object oldValue, object newValue )
    {
      // Only TextBox Text changes made in the job editor, before the user has picked a type, can
      // change the suggestion. The text needs at least three characters; "db" is ignored, while
      // "dat" picks the first DataTypes entry whose name contains it, ignoring case. The match
      // sets the backing field directly, so _DataTypeManuallySet stays false and later typing can
      // still refine the choice, then the matching default rates are copied onto the job.
      base.OnPropertyBindingChanged( source, property, oldValue, newValue );

      if( source is TextBox && property == "Text" )
      {
        // Look for data types that contain the provided text
        if( newValue == null ) {
          return;
        }

        if( SelectedJobView == JOB_EDITOR )
        {
          string text = newValue.ToString();

          if (!_DataTypeManuallySet)
          {
            if (!String.IsNullOrEmpty(text) && text.Length > 2)
            {
              var items = DataTypes.Where(item => item.Name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
              if (items != null)
              {
                var dataType = items.FirstOrDefault();
                if (dataType != null)
                {
                  _SuggestedDataType = dataType.Value;
                  RaisePropertyChanged("SuggestedDataType");

                  LookupDataChangeRates();
                }
              }
            }
          }
        }
      }
    }
    
    /// <summary>
    /// View indices used by SelectedJobView; the setter clamps any value into this 0 to 2 range.
    /// </summary>
    private const int JOB_LIST   = 0;
    private const int JOB_EDITOR = 1;
    private const int CALCULATION_DETAIL = 2;

    private int _SelectedJobView = JOB_LIST;
    /// <summary>
    /// A requested value outside the range is clamped, so 5 becomes CALCULATION_DETAIL and -1
    /// becomes JOB_LIST. Returning to the list refreshes the summary text. Every view other than
    /// the list disables wizard navigation, so steps cannot change mid-edit.
    /// </summary>
    public int SelectedJobView
    {
      get { return _SelectedJobView; }
      set
      {
        if( value != _SelectedJobView ) {
          this.SetProperty( ref _SelectedJobView, Math.Max( JOB_LIST, Math.Min( CALCULATION_DETAIL, value ) ) );

          if( _SelectedJobView == JOB_LIST ) {
            RaisePropertyChanged( "SummaryText" );
          }

          NavigationDisabled = _SelectedJobView != JOB_LIST;
        }
      }
    }

    /// <summary>
    /// Recreated as an empty File item if it was ever cleared, so the getter never returns null.
    /// </summary>
    public BackupDataItem PrototypeBackupItem
    {
      get {
        if( _PrototypeBackupItem == null ) {
          _PrototypeBackupItem = new BackupDataItem( BackupDataTypes.File, 0 );
        }

        return _PrototypeBackupItem;
      }
    }

    private BackupDataItem _SelectedBackupItem;
    public BackupDataItem SelectedBackupItem
    {
      get { return _SelectedBackupItem; }
      set {
        this.SetProperty( ref _SelectedBackupItem, value );
      }
    }

    private string _EditorErrorContent = String.Empty;
    public string EditorErrorContent
    {
      get {
        return _EditorErrorContent;
      }
      set {
        // Null is stored as an empty string so bound error displays always receive text.
        this.SetProperty( ref _EditorErrorContent, String.IsNullOrEmpty( value ) ? String.Empty : value );
      }
    }

    private bool _EnableJobFilters;
    public bool EnableJobFilters
    {
      get { return _EnableJobFilters; }
      set
      {
        this.SetProperty( ref _EnableJobFilters, value );
      }
    }

    private ObservableCollection<BackupDataTypeFilter> _DataTypeFilters;

    /// <summary>
    /// Created empty on first read so callers can clear and fill it without a null check.
    /// </summary>
    public ObservableCollection<BackupDataTypeFilter> DataTypeFilters
    {
      get
      {
        if( _DataTypeFilters == null )
        {
          _DataTypeFilters = new ObservableCollection<BackupDataTypeFilter>();
        }

        return _DataTypeFilters;
      }
      set
      {
        this.SetProperty( ref _DataTypeFilters, value );
      }
    }

    /// <summary>
    /// Rebuilds the filter list from the imported jobs, only when filters are enabled. The first
    /// entry has a null data type, stands for all types, and carries the full import count; each
    /// distinct type follows with its own count. For example, three imports of types A, A and B
    /// give the entries all (3), A (2) and B (1). Scenario.Jobs is then rebuilt to match the
    /// checked filters.
    /// </summary>
    protected virtual void SynchronizeDataTypeFilters()
    {
      try {
        if( Scenario != null && EnableJobFilters == true ) 
        {
          DataTypeFilters.Clear();
          DataTypeFilters.Add( new BackupDataTypeFilter( null, true, true, (uint) Scenario.ImportJobs.Count ) );

          Dictionary<BackupDataTypes, BackupDataTypeFilter> itemMap = new Dictionary<BackupDataTypes, BackupDataTypeFilter>();
          foreach( var job in Scenario.ImportJobs )
          {
            if( !itemMap.ContainsKey( job.DataType ) ) {
              itemMap.Add( job.DataType, new BackupDataTypeFilter( job.DataType, false, false, 1 ) );
            }
            else
            {
              itemMap[job.DataType].Count ++;
            }
          }

          DataTypeFilters.AddRange( itemMap.Values );

          AutoSelectAllDataTypes();
          OnTypeFilterChanged(null);
        }
      }
      catch( Exception ex )
      {
        this.OnException( ex );  
      }
    }

    /// <summary>
    /// If no filter is checked, checks the null-type "all" entry so the list never ends up with
    /// nothing selected.
    /// </summary>
    protected virtual void AutoSelectAllDataTypes()
    {
      try
      {
        if( DataTypeFilters.Count > 0 && EnableJobFilters == true )
        {
          var selected = DataTypeFilters.Where( item => item.IsChecked == true );
          if( selected.Count() == 0 )
          {
            var firstItem = DataTypeFilters.Where( item => item.DataType == null ).FirstOrDefault();
            if( firstItem != null ) {
              firstItem.IsChecked = true;
            }
          }
        }
      }
      catch( Exception ex )
      {
        OnException( ex );
      }
    }

    DelegateCommand<object> _TypeFilterCheckedCommand;
    public DelegateCommand<object> TypeFilterCheckedCommand
    {
      get {
        if( _TypeFilterCheckedCommand == null )
        {
          _TypeFilterCheckedCommand = new DelegateCommand<object>( OnTypeFilterChanged );
        }

        return _TypeFilterCheckedCommand;
      }
    }

    /// <summary>
    /// Replaces Scenario.Jobs with the imported jobs whose data type is checked. When only the
    /// "all" entry is checked, the selected set is empty and every import is kept. It does nothing
    /// when there are no imports, and the job search is refreshed afterwards.
    /// </summary>
    private void OnTypeFilterChanged(object sender)
    {
      try
      {
        if( Scenario != null && Scenario.ImportJobs.Count > 0 )
        {
          Scenario.Jobs.Clear();

          var selectedTypes = GetSelectedTypeFilters();
          IEnumerable<BackupJob> jobs = null;
          if( selectedTypes.Count == 0 )
          {
            jobs = Scenario.ImportJobs;
          }
          else
          {
            jobs = Scenario.ImportJobs.Where( item => selectedTypes.Contains( item.DataType ) );
          }

          if( jobs != null )
          {
            Scenario.Jobs.AddRange( jobs );
          }

          OnSearchJobs(string.Empty);
        }
      }
      catch (Exception ex )
      {
        this.OnException( ex );
      }
    }

    /// <summary>
    /// Collects the checked data types into a set; the "all" entry has no type and is skipped, so a
    /// result of zero means no type restriction.
    /// </summary>
    private HashSet<BackupDataTypes> GetSelectedTypeFilters()
    {
      var list = new HashSet<BackupDataTypes>();

      var items = DataTypeFilters.Where( filter => filter.IsChecked == true );
      foreach( var item in items )
      {
        if( item.DataType != null )
        {
          if( !list.Contains( item.DataType.Value ) )
          {
            list.Add( item.DataType.Value );
          }
        }
      }

      return list;
    }

    #endregion // Public Properties ( 15 )
    #endregion // Properties ( 15 )

    #region Command Implementations ( 5 )

    private DelegateCommand _NewJobCommand;
    public DelegateCommand NewJobCommand
    {
      get
      {
        if( _NewJobCommand == null )
        {
          _NewJobCommand = new DelegateCommand( OnNewBackupJob );
        }

        return _NewJobCommand;
      }
    }

    private DelegateCommand _EditJobCommand;
    public DelegateCommand EditJobCommand
    {
      get
      {
        if( _EditJobCommand == null )
        {
          _EditJobCommand = new DelegateCommand( OnEditBackupJob, CanEditBackupJob );
        }

        return _EditJobCommand;
      }
    }

    private DelegateCommand _RemoveJobCommand;
    public DelegateCommand RemoveJobCommand
    {
      get
      {
        if( _RemoveJobCommand == null )
        {
          _RemoveJobCommand = new DelegateCommand( OnRemoveBackupJob, CanEditBackupJob );
        }

        return _RemoveJobCommand;
      }
    }

    private DelegateCommand _CancelJobEditCommand;
    public DelegateCommand CancelJobEditCommand
    {
      get
      {
        if( _CancelJobEditCommand == null )
        {
          _CancelJobEditCommand = new DelegateCommand( OnCancelJobEdit );
        }

        return _CancelJobEditCommand;
      }
    }

    private DelegateCommand _CommitJobEditCommand;
    public DelegateCommand CommitJobEditCommand
    {
      get
      {
        if( _CommitJobEditCommand == null )
        {
          _CommitJobEditCommand = new DelegateCommand( OnCommitJobEdit );
        }

        return _CommitJobEditCommand;
      }
    }

    private DelegateCommand _EditSchemeCommand;
    public DelegateCommand EditSchemeCommand
    {
      get
      {
        if( _EditSchemeCommand == null )
        {
          _EditSchemeCommand = new DelegateCommand( OnEditScheme, CanEditScheme );
        }

        return _EditSchemeCommand;
      }
    }

    #endregion // Command Implementations ( 5 )
        
    #region Command Handlers ( 10 )

    private bool _LockUpdates = false;

    /// <summary>
    /// Clears both flags so the new job's change rates come from the suggested type and typed text
    /// can still suggest a type. The job is selected before the editor view opens. After the
    /// lookup, its schedule is replaced by a matching entry from Schemes, and RaiseValueChanged
    /// lets listeners recompute.
    /// </summary>
    private void OnNewBackupJob()
    {
      _LockUpdates = false;
      _DataTypeManuallySet = false;

      this.EditorErrorContent = string.Empty;
      SelectedJob = InitializeNewJob();
      SelectedJobView = JOB_EDITOR;

      LookupDataChangeRates();

      EnsureRetentionScheme();

      SelectedJob.RaiseValueChanged();
    }

    /// <summary>
    /// Override point for the defaults of a new job; the base version gives a File job of size 0
    /// with a built-in incremental schedule.
    /// </summary>
    protected virtual BackupJob InitializeNewJob()
    {
      return new BackupJob() {
        Name = UIStrings.DefaultJobName,
        Size = 0,
        DataType = BackupDataTypes.File,
        BackupSchedule = DataRetentionScheme.AsIncremental( 28, true, false, false, 0, 0, 0 )
      };
    }

    /// <summary>
    /// Makes the job's schedule an instance taken from Schemes: an equal entry is reused, and
    /// otherwise the first scheme is used, so selection controls bound to Schemes can show it. It
    /// does nothing when no job is selected or the list is empty.
    /// </summary>
    private void EnsureRetentionScheme()
    {
      if( SelectedJob != null && Schemes.Count > 0 )
      {
        DataRetentionScheme existingScheme = Schemes.Where( item => item.Equals( SelectedJob.BackupSchedule ) ).FirstOrDefault();
        if( existingScheme == null )
        {
          SelectedJob.BackupSchedule = Schemes[0];
        }

        SelectedJob.BackupSchedule = existingScheme ?? Schemes[0];
      }
    }

    /// <summary>
    /// Shared by the edit and remove commands: both need a job selected and at least one job in the
    /// scenario.
    /// </summary>
    private bool CanEditBackupJob()
    {
      return Scenario.Jobs.Any() && SelectedJob != null;
    }

    /// <summary>
    /// Marks the type as already chosen so typing does not override the job's own type. While the
    /// editor view opens and the suggestion is set from the job, _LockUpdates makes
    /// LookupDataChangeRates a no-op, so the job's stored rates are not replaced by defaults if the
    /// SuggestedDataType setter runs during these notifications. The finally block guarantees the
    /// lock is released.
    /// </summary>
    private void OnEditBackupJob()
    {
      try {
        if( SelectedJob != null ) {
          DumpJobs( "OnEditBackupJob" );

          _DataTypeManuallySet = true;

          _LockUpdates = true;

          this.EditorErrorContent = string.Empty;
          SelectedJobView = JOB_EDITOR;

          _SuggestedDataType = SelectedJob.DataType;
          RaisePropertyChanged( "SuggestedDataType" );

          _LockUpdates = false;

          EnsureRetentionScheme();



          Scenario.RaiseChanged();
        }
      }
      catch( Exception ex ) {
        OnException( ex );      }
      finally {
        _LockUpdates = false;
      }
    }

    /// <summary>
    /// Removes the job only after the user answers Yes and only if it is in Scenario.Jobs; the
    /// first remaining job, or null, becomes the selection. NextCommand is refreshed because moving
    /// past step 0 needs at least one job.
    /// </summary>
    private void OnRemoveBackupJob()
    {
      if( SelectedJob != null && MessageBoxService != null )
      {
        var result = MessageBoxService.Show( UIStrings.ConfirmRemove, UIStrings.ConfirmJobRemove, MessageBoxButtons.YesNo, MessageBoxImage.Exclamation );
        if( result == InteractionResult.Yes && Scenario != null && Scenario.Jobs.Contains( SelectedJob ) )
        {
          Scenario.Jobs.Remove( SelectedJob );

          SelectedJob = Scenario.Jobs.Count > 0 ? Scenario.Jobs[0] : null;

          RaisePropertyChanged( "SummaryText" );
        }
      }

      NextCommand.RaiseCanExecuteChanged();
    }

    private void OnCancelJobEdit()
    {
      SelectedJobView = JOB_LIST;
    }

    /// <summary>
    /// Copies the suggested type onto the job before validating, so validation sees the final type.
    /// On success, it stores the computed dedupe ratio, adds a job that is not yet listed, and
    /// returns to the list.
    /// </summary>
    private void OnCommitJobEdit()
    {
      if( SelectedJob != null )
      {
        _LockUpdates = true;

        SelectedJob.DataType = SuggestedDataType;
        if( ValidateJob() )
        {
          SelectedJob.DedupeRatio = CapacityCalculations.CalculateDedupeRatio( SelectedJob ).Ratio;
          
          // A new job is added as a clone, and the clone becomes the selection so it is the stored
          // copy from then on. A job that is already in the list is updated in place.
          if (!Scenario.Jobs.Contains(SelectedJob))
          {
            // Replacing the selection with the clone also detaches the handler and scenario link
            // from the original editing instance.
            var clone = SelectedJob.Clone();
            Scenario.Jobs.Add(clone);
            SelectedJob = clone;
          }

          SelectedJobView = JOB_LIST;
          _LockUpdates = false;

          OnSearchJobs(null);
        }

        NextCommand.RaiseCanExecuteChanged();
      }
    }

    private bool CanEditScheme()
    {
      return SelectedJob != null && SelectedJob.BackupSchedule != null;
    }

    /// <summary>
    /// Broadcasts the job's application, target and schedule to the scheme editor, then turns on
    /// IsSchemeEditorActive so the "EndBackupSchemeEdit" reply reaches OnObjectReceived.
    /// </summary>
    private void OnEditScheme()
    {
      if( SelectedJob != null && SelectedJob.BackupSchedule != null )
      {
        DataRetentionSchemeEdict edict = new DataRetentionSchemeEdict( SelectedJob.Application, SelectedJob.BackupTarget, SelectedJob.BackupSchedule );
        BroadcastService.Send( "EditBackupScheme", edict );

        IsSchemeEditorActive = true;
      }
    }

    private void DumpJobs( string stage )
    {
    }

    /// <summary>
    /// Clears any earlier message first; a failure reported by the job's own Validate is shown in
    /// EditorErrorContent.
    /// </summary>
    private bool ValidateJob()
    {
      EditorErrorContent = string.Empty;

      if( SelectedJob == null )
      {
        return AsError( UIStrings.Error_NoActiveBackupJob );
      }

      string error = string.Empty;
      if( SelectedJob.Validate( ref error ) == false ) 
      {
        EditorErrorContent = error;
        return false;
      }
      
      return true;
    }

    /// <summary>
    /// On the job step, moving forward requires at least one job; other steps use the base rule.
    /// </summary>
    protected override bool CanMoveNext()
    {
      if( StepIndex == 0 ) {
        return Scenario.Jobs.Any();
      }

      return base.CanMoveNext();
    }

    /// <summary>
    /// Requires a chosen configuration. Scenario.Products is replaced with that configuration's
    /// products, and the scenario counts as configured only if at least one product was copied. The
    /// notification then receives the result of Scenario.Clone() rather than the working object.
    /// </summary>
    protected override bool OnConfirm()
    {
      SetError( string.Empty );

      if( SelectedConfiguration == null )
      {
        return AsError( UIStrings.ERROR_Configuration_Required );
      }

      IScenarioModel notify = Notification as IScenarioModel;
      if( notify != null )
      {
        Scenario.Products.Clear();
        foreach( var pm in SelectedConfiguration.Products ) {
          Scenario.Products.Add( pm );
        }

        Scenario.IsConfigured = Scenario.Products.Count > 0;
        notify.Scenario = (Scenario)Scenario.Clone();
      }

      return base.OnConfirm();
    }

    protected override void OnStepChanged()
    {
      base.OnStepChanged();

      // Entering step 1 builds the configuration choices from the jobs collected on step 0.
      if( StepIndex == 1 )
      {
        GenerateConfigurations();
      }
    }
    #endregion // Command Handlers ( 10 )

    #region IObjectReceiver Members

    /// <summary>
    /// Handles the scheme editor's reply, which closes the editor and unregisters this receiver. A
    /// scheme not already in Schemes, compared with Equals, is inserted at the front. The job is
    /// then given the received instance itself, even when an equal scheme was already listed.
    /// </summary>
    public void OnObjectReceived( string context, object data )
    {
      if( context == "EndBackupSchemeEdit" )
      {
        IsSchemeEditorActive = false;

        DataRetentionScheme scheme = (DataRetentionScheme) data;
        if( scheme != null )
        {
          DataRetentionScheme existingScheme = Schemes.Where( item => item.Equals( scheme ) ).FirstOrDefault();
          if( existingScheme == null )
          {
            Schemes.Insert( 0, scheme );
          }

          SelectedJob.BackupSchedule = scheme;
        }
      }
    }

    private DelegateCommand _ShowCalculationDetailCommand;

    /// <summary>
    /// GetShowCalculationDetailCommand command.
    /// </summary>
    public DelegateCommand ShowCalculationDetailCommand
    {
      get
      {
        if( _ShowCalculationDetailCommand == null )
          _ShowCalculationDetailCommand = new DelegateCommand( OnShowCalculationDetail );

        return _ShowCalculationDetailCommand;
      }
    }

    private DelegateCommand _CloseCalculationDetailCommand;

    /// <summary>
    /// Get closeCalculation detail command.
    /// </summary>
    public DelegateCommand CloseCalculationDetailCommand
    {
      get
      {
        if( _CloseCalculationDetailCommand == null )
          _CloseCalculationDetailCommand = new DelegateCommand( OnCloseCalculationDetail );

        return _CloseCalculationDetailCommand;
      }
    }

    /// <summary>
    /// Enables expanded calculation details..
    /// </summary>
    private void OnShowCalculationDetail()
    {
      // Showing details also disables wizard navigation, because the view is no longer the job
      // list.
      SelectedJobView = CALCULATION_DETAIL;
    }

    /// <summary>
    /// Handle CloseCalculationDetail command.
    /// </summary>
    private void OnCloseCalculationDetail()
    {
      // Returning to the list re-enables navigation and refreshes the summary text through the
      // SelectedJobView setter.
      SelectedJobView = JOB_LIST;
    }
    #endregion
  }
}
