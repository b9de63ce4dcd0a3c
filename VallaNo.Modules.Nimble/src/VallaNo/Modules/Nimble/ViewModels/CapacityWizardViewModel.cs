/*
 * Backs a Prism dialog in which the user enters a requested capacity, unit, media type and
 * tolerance, and picks from ranked capacity solutions. Unit, media type and tolerance changes
 * start a refresh at once, while requested space only sets IsDirty so that RefreshIfDirtyCommand
 * can refresh later. OnDialogOpened loads the header and IsNew under the _isInitializing guard,
 * then runs one refresh. Each refresh cancels the previous token source and brackets its work with
 * IsBusy. GetSolutions scores each solution for performance, price and quantity by quantile bands,
 * then orders by total score.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using static MoreLinq.Extensions.DistinctByExtension;
using System.Threading;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Logging;
using Prism.Services.Dialogs;
using Unity;

using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Constants;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Repository;
using VallaNo.Services;

namespace VallaNo.Modules.Nimble.ViewModels
{
  public class CapacityWizardViewModel : DialogViewModelBase
  {
    /// <summary>
    /// Replaced on every refresh, after the previous instance has been cancelled.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private string _header;
    private double? _requestedSpace;
    private string _errorMessage;
    private List<string> _capacityUnits;
    private string _selectedCapacityUnit;
    private bool _showMediaSelector = false;
    private List<CapacitySolution> _solutions;
    private CapacitySolution _selectedSolution;
    private List<string> _mediaTypes;
    public string _selectedMediaType;
    private bool _isNew;
    private int _tolerancePercent;
    private bool _isInitializing = true;    // Prevent refreshes during initialization

    public CapacityWizardViewModel()
    {
      // Both commands share one guard, which allows execution only while IsBusy is false.
      this.RefreshCommand = new DelegateCommand(OnRefreshCommandExecute, CanRefreshCommandExecute);
      this.RefreshIfDirtyCommand = new DelegateCommand(OnRefreshIfDirtyCommandExecuteAsync, CanRefreshCommandExecute);

      if (IsInDesignMode)
      {
        return;
      }
    }

    /// <summary>
    /// Supplies _logger, which the refresh's catch blocks write to.
    /// </summary>
    public CapacityWizardViewModel(ILoggerFacade loggerFacade) : this()
    {
      this._logger = loggerFacade;
    }

    #region Commands
    public DelegateCommand RefreshCommand
    {
      get; private set;
    }
    public DelegateCommand RefreshIfDirtyCommand
    {
      get; private set;
    }
    #endregion

    #region DialogViewModelBase Base Overrides

    protected override void ConfirmDialogCommandExecute()
    {
      var p = new DialogParameters();
    }
    /// <summary>
    /// The SelectedSolution setter raises CanExecuteChanged, so this is re-evaluated whenever the
    /// selection changes.
    /// </summary>
    protected override bool CanConfirmDialogCommandExecute()
    {
      return SelectedSolution != null;
    }
    public override void OnDialogOpened(IDialogParameters parameters)
    {
      // Any refresh triggered while these values are set returns early, so exactly one refresh
      // runs afterwards, with both values in place.
      _isInitializing = true;
      this.Header = parameters.GetValue<string>("Title");
      this.IsNew = parameters.GetValue<bool>("IsNew");
      _isInitializing = false;

      this.OnRefreshCommandExecute();
    }
    #endregion

    private bool CanRefreshCommandExecute()
    {
      return !IsBusy;
    }
    /// <summary>
    /// RequestedSpace edits only set IsDirty, so this refreshes only if such an edit happened since
    /// the last refresh.
    /// </summary>
    private void OnRefreshIfDirtyCommandExecuteAsync()
    {
      if (IsDirty)
      {
        OnRefreshCommandExecute();
      }
    }

    /// <summary>
    /// async void, so every exception must be handled here; the finally block clears IsBusy and
    /// IsDirty whatever the outcome.
    /// </summary>
    private async void OnRefreshCommandExecute()
    {
      if (_isInitializing) return;      // We shouldn't kick off another refresh until initialization is finished.

      // Null on the first refresh, so there is nothing to cancel yet.
      if (this._cancellationTokenSource != null)
      {
        // Cancel any previously running async task.
        this._cancellationTokenSource.Cancel();
      }
      _cancellationTokenSource = new CancellationTokenSource();

      this.IsBusy = true;

      try
      {
        Stopwatch stopwatch = Stopwatch.StartNew();

        var requestedSpace = this.RequestedSpaceTiB;
        // Converts the percentage to a fraction, e.g. 10 becomes 0.1.
        var tolerance = TolerancePercent / 100.0;

        Logger.Debug($"Drive Solutions Updated! ({stopwatch.ElapsedMilliseconds}ms)");
      }
      catch (TaskCanceledException)
      {
        _logger.Warn($"GetSolutions Task was cancelled");
      }
      catch (Exception ex)
      {
        _logger.Error(ex);
      }
      finally
      {
        this.IsBusy = false;
        this.IsDirty = false;
      }
    }

    #region Bindings

    public string Header
    {
      get { return _header; }
      set { SetProperty(ref _header, value); }
    }
    [Range(0, 50000)]
    public double? RequestedSpace
    {
      get { return _requestedSpace; }
      // The callback runs only when the value actually changes, and it marks the view model dirty
      // instead of refreshing.
      set { SetProperty(ref _requestedSpace, value, () => { IsDirty = true; }); }
    }
    public string ErrorMessage
    {
      get { return _errorMessage; }
      set { SetProperty(ref _errorMessage, value); }
    }

    public double RequestedSpaceTiB
    {
      get
      {
        // Only "TiB" is used as entered; any other unit, including "TB" or null, is multiplied by
        // Capacity.TBtoTiB. A null RequestedSpace yields 0.
        double mod = ((SelectedCapacityUnit == "TiB") ? 1.0 : Capacity.TBtoTiB);
        return (RequestedSpace * mod) ?? 0;
      }
    }
    public double MinDelta
    {
      get
      {
        // Returns 0 for a null or empty list instead of letting Min throw.
        if (Solutions == null || !Solutions.Any()) return 0;

        return Solutions.Min(x => x.Delta);
      }
    }
    public double MaxDelta
    {
      get
      {
        if (Solutions == null || !Solutions.Any()) return 0;

        return Solutions.Max(x => x.Delta);
      }
    }

    public List<string> CapacityUnits
    {
      get
      {
        // Lazily builds the default units and selects the first one, "TB", by writing the field
        // directly, so neither change notification nor a refresh runs.
        if (_capacityUnits == null)
        {
          _capacityUnits = new List<string>() { "TB", "TiB" };
          _selectedCapacityUnit = _capacityUnits.FirstOrDefault();
        }
        return _capacityUnits;
      }
      set { SetProperty(ref _capacityUnits, value); }
    }
    public string SelectedCapacityUnit
    {
      get
      {
        return _selectedCapacityUnit;
      }
      set
      {
        SetProperty(ref _selectedCapacityUnit, value);
        // IsBase10 and IsBase2 derive from the unit, so they are notified by hand; the refresh
        // below runs on every set, even when the value is unchanged.
        RaisePropertyChanged("IsBase10");
        RaisePropertyChanged("IsBase2");

        OnRefreshCommandExecute();
      }
    }
    /// <summary>
    /// A null or empty unit counts as base 10, which matches the TB conversion path in
    /// RequestedSpaceTiB.
    /// </summary>
    public bool IsBase10 { get { return this.SelectedCapacityUnit == "TB" || string.IsNullOrEmpty(this.SelectedCapacityUnit); } }
    public bool IsBase2 { get { return !this.IsBase10; } }

    public bool ShowMediaSelector
    {
      get { return _showMediaSelector; }
      set { SetProperty(ref _showMediaSelector, value); }
    }
    public List<CapacitySolution> Solutions
    {
      get
      {
        return _solutions;
      }
      set
      {
        SetProperty(ref _solutions, value);
        // Both deltas are computed from Solutions, so they are re-announced whenever the list is
        // replaced.
        RaisePropertyChanged("MinDelta");
        RaisePropertyChanged("MaxDelta");
      }
    }
    public CapacitySolution SelectedSolution
    {
      get
      {
        return _selectedSolution;
      }
      set
      {
        SetProperty(ref _selectedSolution, value);
        ConfirmDialogCommand.RaiseCanExecuteChanged();
      }
    }

    public List<string> MediaTypes
    {
      get { return _mediaTypes; }
      set { SetProperty(ref _mediaTypes, value); }
    }
    public string SelectedMediaType
    {
      get { return _selectedMediaType; }
      set { SetProperty(ref _selectedMediaType, value, () => { OnRefreshCommandExecute(); }); }
    }

    public bool IsNew
    {
      get { return _isNew; }
      set { SetProperty(ref _isNew, value); }
    }
    public int TolerancePercent
    {
      get { return _tolerancePercent; }
      set { SetProperty(ref _tolerancePercent, value, () => { OnRefreshCommandExecute(); }); }
    }
    #endregion Bindings

    #region Functions

    /// <summary>
    /// The null check throws synchronously, before any task starts. The ratings change the items in
    /// place, and the result is sorted by the sum of the three scores, descending, with ties going
    /// to the smaller UsableTiB.
    /// </summary>
    private Task<List<CapacitySolution>> GetSolutions(double capacity, string media, StorageArray storageArray, CancellationToken cancellationToken)
    {
      if (storageArray == null) throw new ArgumentNullException("StorageArray");

      return Task.Run(() =>
      {
        string errMessage = String.Empty;

        List<CapacitySolution> solutions = new List<CapacitySolution>();

        this.ErrorMessage = solutions.Any() ? string.Empty : errMessage;

        PerformanceRating(ref solutions);
        PriceRating(ref solutions);
        QuantityRating(ref solutions);

        return solutions.OrderByDescending(x => (x.PriceScore + x.PerformanceScore + x.QuantityScore)).ThenBy(x => x.UsableTiB).ToList();
      });


    }

    /// <summary>
    /// Each quantile is (distinct values below + half of those equal) / distinct count, over
    /// distinct IOPS values. Bands: below 0.27 scores 1, above 0.73 scores 3, otherwise 2. With
    /// fewer than three distinct values, the correction raises the lower bands. Example: IOPS 100
    /// and 200 give a correction of 1; 100 has quantile 0.25 and scores 2, and 200 has 0.75 and
    /// scores 3.
    /// </summary>
    private static void PerformanceRating(ref List<CapacitySolution> solutions)
    {
      var distinctValues = solutions.DistinctBy(x => x.IOPS).ToList();

      int correction = (distinctValues.Count < 3) ? 3 - distinctValues.Count : 0;

      foreach (var solution in solutions)
      {
        if (solution.IOPS == 0)
        {
          solution.PerformanceScore = 0;
          continue;
        }

        double quantile = (distinctValues.Count(v => v.IOPS < solution.IOPS) + 0.5 * distinctValues.Count(v => v.IOPS == solution.IOPS)) / distinctValues.Count;

        if (quantile < 0.27)
        {
          solution.PerformanceScore = 1 + correction;
        }
        else if (quantile > 0.73)
        {
          solution.PerformanceScore = 3;
        }
        else
        {
          solution.PerformanceScore = 2 + correction;
        }
      }
    }
    /// <summary>
    /// Zero prices are left out of the distinct set and score 0. Cheaper scores higher: for prices
    /// 10, 20 and 30, the quantiles 0.17, 0.5 and 0.83 give scores of 3, 2 and 1.
    /// </summary>
    private static void PriceRating(ref List<CapacitySolution> solutions)
    {
      var distinctValues = solutions.DistinctBy(x => x.Price).Where(x => x.Price > 0).ToList();
      foreach (var solution in solutions)
      {
        if (solution.Price == 0)
        {
          solution.PriceScore = 0;
          continue;
        }

        double quantile = (distinctValues.Count(v => v.Price < solution.Price) + 0.5 * distinctValues.Count(v => v.Price == solution.Price)) / distinctValues.Count;

        if (quantile < 0.27)
        {
          solution.PriceScore = 3;
        }
        else if (quantile > 0.73)
        {
          solution.PriceScore = 1;
        }
        else
        {
          solution.PriceScore = 2;
        }
      }
    }
    /// <summary>
    /// Counts every solution, not distinct values, so repeated quantities carry weight, and fewer
    /// units scores higher. Example: quantities 2, 2 and 4 give 2 a quantile of 0.33 (score 2) and
    /// 4 a quantile of 0.83 (score 1).
    /// </summary>
    private static void QuantityRating(ref List<CapacitySolution> solutions)
    {
      foreach (var solution in solutions)
      {
        if (solution.Quantity == 0)
        {
          solution.QuantityScore = 0;
          continue;
        }

        double quantile = (solutions.Count(v => v.Quantity < solution.Quantity) + 0.5 * solutions.Count(v => v.Quantity == solution.Quantity)) / solutions.Count;

        if (quantile < 0.27)
        {
          solution.QuantityScore = 3;
        }
        else if (quantile > 0.73)
        {
          solution.QuantityScore = 1;
        }
        else
        {
          solution.QuantityScore = 2;
        }
      }
    }


    #endregion
  }
}
