/*
 * Models a group of identical drives in a storage array. It turns a requested drive count, a drive
 * model, a RAID level and availability preferences into a validated drive count, capacity figures
 * and an alert, using the parent array's specifications. Changes to the RAID level, HA, preferred
 * availability, model, flash-cache flag or requested count go through Invalidate. Invalidate
 * reruns ValidateDriveCount, asks the parent to update capacity, refreshes every workload and
 * notifies the parent. Specifications and SupportedRaidTypes are cached lazily and reset when the
 * model or flash-cache flag changes, or when Clone receives a new parent array.
 */
using PEM.Data;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;

namespace VallaNo.StoreServ
{
  [Serializable]
  public class StorageDiskGroup : BindableBase, IDataErrorInfo
  {
    #region fields
    /// <summary>
    /// Base step for drive counts. MinDriveIncrement multiplies it by the node pairs, and
    /// ValidateDriveCount uses it when the array specs give no DriveIncrement.
    /// </summary>
    private const int _driveIncrement = 2;
    private StorageArray _parent;
    private bool _isReadOnly;
    private string _name;
    private int _driveCount;
    private int _requestedDriveCount;
    private string _model;
    private bool _ha;
    private string _raid;
    private string _color;
    private DriveSpecifications _specifications;
    private bool _isExpressLayout;
    private bool _isAdaptiveFlashCache;
    private double _SpareCapacity;
    private double _SystemOverHeadCapacity;
    private double _reservedCapacityGiB;
    private bool _isExpanded;
    private List<Raid> _supportedRaidTypes;
    private BindingList<DriveWorkload> _workloads;
    private DriveWorkload _selectedWorkload;
    private DriveWorkload _defaultWorkload;
    private Availability _availability;
    private Availability _preferredAvailability;
    #endregion

    #region properties
    public string Error => null;
    /// <summary>
    /// IDataErrorInfo hook: only DriveCount is validated, and the check runs against the requested
    /// count rather than the stored one.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        if (columnName == nameof(DriveCount))
        {
          return ValidateDrives();
        }
        return null;
      }
    }
    /// <summary>
    /// This property is used to set the Parent of drives in the UI.
    /// It's not intended to be used as a pointer in objects outside the UI.
    /// Use the event handler to add/remove drive classes to specific arrays.
    /// </summary>
    [JsonIgnore]
    public StorageArray Parent
    {
      get { return _parent; }
      // OnParentChanged repoints the workloads at this group. Cached specifications and RAID types
      // are not reset by this setter.
      set
      {
        if (_parent != value)
        {
          _parent = value;
          OnPropertyChanged();
          OnParentChanged();
        }
      }
    }
    [JsonIgnore]
    public bool HasParent => Parent?.Specifications != null;

    private AlertItem _alert = new AlertItem();
    #endregion

    #region constructors
    public StorageDiskGroup() { }
    public StorageDiskGroup(StorageArray parent, string name, int drivecount, DriveSpecifications specs, string raid = null, bool haCage = false, Availability preferredHA = Availability.AUTO) : this(parent, name, drivecount, specs?.Model, raid, haCage, preferredHA)
    { }
    /// <summary>
    /// Fields are assigned directly, so no change handlers fire during construction. Parent is set
    /// first because ValidateDriveCount reads the array specs. SetDefaultWorkload runs last,
    /// leaving exactly one default workload.
    /// </summary>
    public StorageDiskGroup(StorageArray parent, string name, int drivecount, string model, string raid = null, bool haCage = false, Availability preferredHA = Availability.AUTO) : this()
    {
      Parent = parent;

      _name = name;
      _ha = haCage;
      _model = model;
      _raid = raid;
      _requestedDriveCount = drivecount;
      _preferredAvailability = preferredHA;
      _driveCount = ValidateDriveCount(drivecount);

      SetDefaultWorkload();
    }
    #endregion

    #region properties
    public string Type => Specifications?.Type ?? "Unknown";
    public double RaidOverHead => RaidSpecifications?.CapacityOverhead ?? 0;
    public string DisplayName => GetDisplayName();

    [JsonIgnore]
    public DriveSpecifications Specifications
    {
      get
      {
        // Resolves the first parent drive whose Model matches. If there is no parent or no match,
        // the result stays null and the lookup is retried on the next read.
        if (_specifications == null && HasParent)
        {
          _specifications = Parent.Specifications.Drives.Where(x => x.Model == Model).FirstOrDefault();
        }
        return _specifications;
      }
    }

    //Obtains the Max SSDs or Drives from Spec file based on MediaType
    [JsonIgnore]
    public int MaxSupportedDrives => Specifications?.MediaType.ToUpper() == "SSD" ? Parent?.Specifications?.MaxSSD ?? 0 : Parent?.Specifications?.MaxDrives ?? 0;

    [JsonIgnore]
    public bool IsDiskCountAdjusted => _requestedDriveCount != DriveCount;
    [JsonIgnore]
    public Raid RaidSpecifications => QuickSpecs.GetRaidLevel(Raid);
    //Used for controling the available drive field in UI
    [JsonIgnore]
    public IEnumerable<DriveSpecifications> SupportedDrives => Specifications == null ? Parent?.Specifications?.Drives : Parent?.Specifications?.Drives.Where(x => x.MediaType == Specifications.MediaType);
    /// <summary>
    /// Cached because the lookup depends on Parent and IsAdaptiveFlashCache.
    /// OnIsAdaptiveFlashCacheChanged and Clone set the field to null to force a rebuild.
    /// </summary>
    [JsonIgnore]
    public List<Raid> SupportedRaidTypes => _supportedRaidTypes ?? (_supportedRaidTypes = QuickSpecs.GetRaidLevels(Parent, IsAdaptiveFlashCache));
    /// <summary>
    /// For example, 2 node pairs give 2 × 2 = 4, and without specs the result is 2.
    /// </summary>
    [JsonIgnore]
    public int MinDriveIncrement => HasParent ? Parent.NodePairs * _driveIncrement : _driveIncrement;
    [JsonIgnore]
    public bool IsExpanded
    {
      get => _isExpanded;
      set => SetProperty(ref _isExpanded, value);
    }
    [JsonIgnore]
    public bool IsReadOnly
    {
      get => _isReadOnly;
      set => SetProperty(ref _isReadOnly, value);
    }
    public string Name
    {
      get => _name;
      set => SetProperty(ref _name, value);
    }
    public string Model
    {
      get => _model;
      set => SetProperty(ref _model, value, OnDriveModelChanged);
    }
    public int DriveCount
    {
      get => _driveCount;
      // The value is recorded as requested and never stored directly. Invalidate stores whatever
      // ValidateDriveCount returns. When the value equals the current count, nothing is
      // revalidated.
      set
      {
        _requestedDriveCount = value;
        if (_driveCount != value) Invalidate();
      }
    }
    public int RequestedDriveCount
    {
      get => _requestedDriveCount;
      // Routes through the DriveCount setter so a changed request triggers validation.
      set => SetProperty(ref _requestedDriveCount, value, () => DriveCount = value);
    }
    public string Raid
    {
      get => _raid;
      set => SetProperty(ref _raid, value, () => Invalidate());
    }
    public bool HA
    {
      get => _ha;
      set => SetProperty(ref _ha, value, () => Invalidate());
    }
    public bool IsExpressLayout
    {
      get => _isExpressLayout;
      set => SetProperty(ref _isExpressLayout, value);
    }
    public bool IsAdaptiveFlashCache
    {
      get => _isAdaptiveFlashCache;
      set => SetProperty(ref _isAdaptiveFlashCache, value, OnIsAdaptiveFlashCacheChanged);
    }
    [JsonIgnore]
    public AlertItem Alert
    {
      get => _alert;
      set => SetProperty(ref _alert, value);
    }

    #region drive capacity properties
    public double TotalCapacityRawGB => TotalCapacityRawGiB * Capacity.GiBtoGB;
    public double TotalCapacityRawTB => TotalCapacityRawTiB * Capacity.TiBtoTB;
    public double TotalCapacityUseableTB => TotalCapacityUseableTiB * Capacity.TiBtoTB;
    public double TotalCapacityEffectiveTB => TotalCapacityEffectiveTiB * Capacity.TiBtoTB;
    public double SpareCapacityTiB => SpareCapacityGiB / 1024d;
    public double SpareCapacityTB => SpareCapacityTiB * Capacity.TiBtoTB;

    public double TotalCapacityRawGiB
    {
      get
      {
        var total = 0d;
        if (Specifications != null)
        {
          // For example, 8 drives of 1920 GiB give 15360 GiB, which is 15 TiB in the property
          // below.
          total = Specifications.CapacityGiB * DriveCount;
        }
        return total;
      }
    }
    public double TotalCapacityRawTiB
    {
      get
      {
        var total = 0d;
        if (Specifications != null)
        {
          total = (Specifications.CapacityGiB * DriveCount) / 1024d;
        }
        return total;
      }
    }
    public double TotalCapacityUseableTiB
    {
      get
      {
        // A flash-cache group contributes no usable space. Otherwise, spare, system and reserved
        // GiB are removed first, and the rest is divided by the RAID overhead factor. For example,
        // (15 − 1) / 1.25 gives 11.2 TiB. A negative result is clamped to 0.
        if (IsAdaptiveFlashCache) return 0;
        var overHead = (SpareCapacityGiB + SystemOverHeadCapacityGiB + ReservedCapacityGiB) / 1024d;
        var usable = (TotalCapacityRawTiB - overHead) / RaidOverHead;
        return Math.Max(usable, 0);
      }
    }
    public double TotalCapacityEffectiveTiB
    {
      get
      {
        // Only SSD groups gain the parent's reduction ratio, which defaults to 1 with no parent.
        // For example, 11.2 × 2 gives 22.4 TiB.
        double RR = Parent?.ReductionRatio ?? 1;
        return Type?.ToUpper() == "SSD" ? TotalCapacityUseableTiB * RR : TotalCapacityUseableTiB;
      }
    }
    public double RaidOverheadCapacityTiB
    {
      get
      {
        // Whatever raw capacity is neither fixed overhead nor usable counts as RAID overhead.
        // Continuing the example, 15 − 1 − 11.2 gives 2.8 TiB. With flash cache enabled, usable is
        // 0, so the whole remainder lands here.
        var overHead = (SpareCapacityGiB + SystemOverHeadCapacityGiB + ReservedCapacityGiB) / 1024d;
        var overheadCap = TotalCapacityRawTiB - overHead - TotalCapacityUseableTiB;
        return Math.Max(overheadCap, 0);
      }
    }
    public double SystemOverHeadCapacityGiB
    {
      get => _SystemOverHeadCapacity;
      set
      {
        if (_SystemOverHeadCapacity != value)
        {
          _SystemOverHeadCapacity = value;
          OnPropertyChanged(nameof(SystemOverHeadCapacityGiB));
        }
      }
    }
    public double SpareCapacityGiB
    {
      get => _SpareCapacity;
      set
      {
        if (_SpareCapacity != value)
        {
          _SpareCapacity = value;
          // A null name tells listeners that all properties changed, so the derived capacity
          // properties refresh too.
          OnPropertyChanged((string)null);
        }
      }
    }
    public double ReservedCapacityGiB
    {
      get => _reservedCapacityGiB;
      set
      {
        if (_reservedCapacityGiB != value)
        {
          _reservedCapacityGiB = value;
          OnPropertyChanged((string)null);
        }
      }
    }

    #endregion
    public BindingList<DriveWorkload> Workloads
    {
      // Assigns through the setter so the new list gets the ListChanged handler that sets each
      // item's parent and default flag.
      get { return _workloads ?? (Workloads = new BindingList<DriveWorkload>()); }
      set
      {
        if (_workloads != value)
        {
          _workloads = value;
          _workloads.ListChanged += OnWorkloadsListChanged;
          OnPropertyChanged();
        }
      }
    }
    [JsonIgnore]
    public DriveWorkload SelectedWorkload
    {
      get { return _selectedWorkload; }
      set
      {
        if (_selectedWorkload != value)
        {
          _selectedWorkload = value;
          OnPropertyChanged();
        }
      }
    }
    [JsonIgnore]
    public DriveWorkload DefaultWorkload
    {
      get
      {
        // Falls back to the first workload until one is assigned explicitly. GetDefaultWorkload
        // instead reads each item's IsDefaultWorkload flag, so the two can differ.
        if (_defaultWorkload == null)
        {
          return Workloads.FirstOrDefault();
        }
        else
        {
          return _defaultWorkload;
        }
      }
      set
      {
        if (_defaultWorkload != value)
        {
          _defaultWorkload = value;
          OnPropertyChanged();
        }
      }
    }
    [JsonIgnore]
    public bool CanDeleteWorkload => Workloads.Count > 1;
    [JsonIgnore]
    public string Color
    {
      get=> _color;
      set => SetProperty(ref _color, value);
    }
    public Availability Availability
    {
      get => _availability;
      set => SetProperty(ref _availability, value);
    }
    public Availability PreferredAvailability
    {
      get => _preferredAvailability;
      set => SetProperty(ref _preferredAvailability, value, ()=>Invalidate());
    }
    [JsonIgnore]
    public bool IsAutoRaid => Parent?.IsAutoRaid ?? false;
    [JsonIgnore]
    public List<KeyValuePair<string, double>> DataBarCapacities => new List<KeyValuePair<string, double>>()
    {
      new KeyValuePair<string,double>("Spares", SpareCapacityGiB / 1024d),
      new KeyValuePair<string,double>("System", SystemOverHeadCapacityGiB / 1024d),
      new KeyValuePair<string,double>("Overhead", RaidOverheadCapacityTiB),
      new KeyValuePair<string,double>("Usable", TotalCapacityUseableTiB)
    };

    #endregion

    #region methods
    private string ValidateDrives()
    {
      if (MathFx.IsOdd(_requestedDriveCount))
      {
        return "Drives must be added in even increments";
      }
      return null;
    }
    private string GetDisplayName()
    {
      var name = string.Empty;
      
      if (DriveCount > 0)
      {
        var model = Specifications?.Model ?? "unknown";
        // Produces a label such as "12x" followed by the model, with "unknown" when no specs
        // resolve. The label is empty when there are no drives.
        name = $"{DriveCount}x{model}";
      }
      return name;
    }
    private Raid GetOptimalRaidSettings(int drivesPerNodePair, int enclosuresPerNodePair, int nodePairs, bool? HA = null)
    {
      Raid result = null;
      if (SupportedRaidTypes?.Any() ?? false)
      {

        // Only RAID 6 entries with a set size below 16 are considered. "LastOrDefault" below picks
        // by list order, not by size.
        var legalRAIDLevels = SupportedRaidTypes.Where(x => x.Level == 6 && x.SetSize < 16);

        if (HA == null || HA.Value)
        {
          // Node pairs holding 12 or more drives allow a set size of 6; smaller groups need at
          // least 8.
          var minSetSize = drivesPerNodePair >= 12 ? 6 : 8;
          result = legalRAIDLevels.Where(x => x.SetSize >= minSetSize && enclosuresPerNodePair >= x.MinHACage).LastOrDefault();
        }
        
        if (result == null)
        {
          if (Parent?.IsPrimera ?? false)
          {
            result = legalRAIDLevels.Where(x => drivesPerNodePair >= x.SetSize).LastOrDefault();
          }
          else
          {
            // For example, with 24 drives per pair and set sizes 8, 10 and 12 on offer, 24 / 10
            // does not divide evenly, so 12 is taken as the largest size that divides evenly and
            // fits at least twice.
            result = legalRAIDLevels.Where(x => x.SetSize > 6 && drivesPerNodePair / x.SetSize >= 2).Where(x => MathFx.IsDivisible(drivesPerNodePair, x.SetSize)).OrderByDescending(x => x.SetSize).FirstOrDefault();

            if (result == null)
            {
              // A single node pair needs strictly more drives than the set size; multiple pairs
              // accept an equal count.
              result = nodePairs > 1 ? legalRAIDLevels.Where(x => drivesPerNodePair >= x.SetSize).LastOrDefault() : legalRAIDLevels.Where(x => drivesPerNodePair > x.SetSize).LastOrDefault();
            }
          }
        }


        if (result == null)
        {
          // Falls back to the first supported type, of any level, so a result exists whenever the
          // list is non-empty.
          result = SupportedRaidTypes.FirstOrDefault();
        }
      }
      return result;
    }
    private void OnIsAdaptiveFlashCacheChanged()
    {
      //Set Defaults if the SupportedRaidLevels don't support it

      if (IsAdaptiveFlashCache)
      {
        // Flash cache allows only RAID 0 or 1, so any other level becomes RAID 0.
        if (_raid != "Raid 0" && _raid != "Raid 1")
        {
          _raid = "Raid 0";
        }
      }
      else
      {
        if (_raid == "Raid 0" || _raid == "Raid 1")
        {
          // Clearing the RAID level makes ValidateDriveCount pick one automatically, since it
          // takes the auto path when the level is null.
          _raid = null;
        }
      }

      //Once changed the list of  needs to be updated.
      _supportedRaidTypes = null;
      // The list must be dropped before this call because ValidateDriveCount can call
      // GetOptimalRaidSettings, which reads SupportedRaidTypes.
      Invalidate();
    }
    private int ValidateDriveCount(int proposed)
    {
      // Each validation starts from an empty alert, so only conditions found in this pass are
      // shown. Zero drives or an unresolved model returns 0 with no alert.
      Alert.Clear();
      if (proposed == 0 || Specifications == null) return 0;

      var IsBestPractices = HasParent ? Parent.IsBestPractices : true;
      var IsPrimera = Parent?.IsPrimera ?? false;

      var driveIncrement = Parent?.Specifications?.DriveIncrement ?? _driveIncrement;
      var nodePairs = Parent?.NodePairs ?? 1;
      var nodes = Parent?.Nodes ?? 2;
      // For example, NL drives with 2 node pairs need at least 24. Other drive types use the
      // spec's MinDrives, or 8 per node pair when the spec has none.
      var minDrives = Specifications.Type == "NL" ? 12 * nodePairs : (Parent?.Specifications?.MinDrives ?? (8 * nodePairs));

      //If the array is autoraid, it must adjust drive numbers and layout according to user preferences
      //manual RAID doesn't change availability or drive percentages, it just has to follow the rules and give warnings
      if (IsAutoRaid || (_raid == null))
      {
        // This count only feeds the RAID and enclosure choice. The value returned at the end is
        // what Invalidate stores in the field.
        var driveCount = MathFx.Ceiling(Math.Max(proposed, minDrives), nodes);
        _driveCount = driveCount;

        // Uses the LFF enclosure count when the array has LFF enclosures and the drives are LFF;
        // otherwise it uses the SFF count.
        var enclCount = Parent?.EnclosuresLFF > 0 && (Specifications.FormFactor == "LFF") ? Parent?.EnclosuresLFF ?? 0 : Parent?.EnclosuresSFF ?? 0;
        if (enclCount == 0 && Specifications.FormFactor == "LFF")
        {
          var enclSpec = Parent?.Specifications?.Enclosures.Where(x => x.DriveFormFactor == Specifications.FormFactor).FirstOrDefault();
          if (enclSpec != null && enclSpec.DriveBays > 0)
          {
            // Estimates enclosures from bays: for example, 48 drives in 12-bay enclosures gives 4.
            enclCount = driveCount / enclSpec.DriveBays;
          }
        }


        // Per-node-pair figures round up: for example, 10 drives over 4 pairs gives 3.
        var dppNP = (int)Math.Ceiling((double)driveCount / nodePairs);
        var encNP = (int)Math.Ceiling((double)enclCount / nodePairs);
        bool haFlag = ((PreferredAvailability == Availability.AUTO) || (PreferredAvailability == Availability.CAGE)) ? true : false; //If prefereHA is PortOnly, set haFlag to false
        _raid = GetOptimalRaidSettings(dppNP, encNP, nodePairs, haFlag)?.Name;
        // Reports cage-level availability only when the enclosures per pair meet the chosen RAID's
        // MinHACage.
        this.Availability = (encNP >= RaidSpecifications.MinHACage) ? Availability.CAGE : Availability.PORT;
      }

      // A set size of 8 is assumed when no RAID level resolves.
      var setSize = RaidSpecifications?.SetSize ?? 8;

      //Drive Count Validation
      var newDriveCount = HA && IsBestPractices ? MathFx.Ceiling(Math.Max(proposed, minDrives), MathFx.Ceiling(setSize, driveIncrement) * nodePairs) : MathFx.Ceiling(Math.Max(proposed, minDrives), driveIncrement);

      var driveNP = (double)newDriveCount / (double)nodePairs;
      // For example, 48 drives over 2 pairs with a set size of 8 gives 24 / 8 = 3 sets per pair,
      // so IsOdd decides on 3.
      IsExpressLayout = MathFx.IsOdd((int)driveNP / setSize);

      // Later blocks overwrite Title, Description and Solution, so when several conditions hold,
      // the last one checked wins.
      if (proposed != newDriveCount)
      {
        Alert.Title = "Note";
        Alert.Description = $"The requested number of drives ({proposed}) was adjusted to meet the setsize and node pair requirements.";

        // Integer division: for example, 10 drives over 2 pairs checks 5.
        if (MathFx.IsOdd(proposed / nodePairs))
        {
          Alert.Description += $"{Environment.NewLine}Drives must be added in even increments.";
        }

      }


      // When the count is not a multiple of the set size, the solution text offers candidate
      // counts rounded down and up against the set size times the node pairs.
      if (HA || (Availability.Equals(Availability.CAGE)))
      {
        if (!MathFx.IsDivisible(newDriveCount, setSize))
        {
          var div = RaidSpecifications.SetSize* nodePairs;
          var candidateUp = MathFx.Ceiling(newDriveCount, div);
          var candidateDown = MathFx.Floor(newDriveCount, div);

          Alert.Title = $"Imbalanced HA Cage configuration";
          Alert.Description = $"It's a best practice to set the number of drives to a multiple of the setsize ({setSize}).";
          Alert.Solution = $"Try {candidateDown} or {candidateUp} drives for a balanced configuration. ";
        }
      }

      if (!IsPrimera)
      {
        // Skipped for Primera arrays.
        if (newDriveCount == setSize && nodes == 2)
        {
          Alert.Title = "Drive Configuration Warning";
          Alert.Description = "DRARORO recommends that the set size used is smaller than the number of physical drives in a 2N configuration";
          Alert.Solution = "Select a different setsize or add more drives.";
        }

        if (setSize > 12 && Specifications.CapacityGiB > 8000 && Specifications.MediaType != "SSD")
        {
          Alert.Title = "Drive Configuration Warning";
          Alert.Description = "Use of a large set size (14+2) is not recommended as it may affect performance and cause long rebuild times";
          Alert.Solution = "Select a lower Raid setsize.";
        }
      }

      // The count is capped at the array's limit for the drive's media type, which is 0 when no
      // parent spec exists.
      return Math.Min(newDriveCount, MaxSupportedDrives);
    }
    private void OnParentChanged()
    {
      // Setting Parent to null leaves the workloads pointing at this group.
      if (Parent != null)
      {
        foreach (var w in Workloads)
        {
          w.Parent = this;
        }
      }
    }
    private void OnWorkloadsListChanged(object sender, ListChangedEventArgs e)
    {
      // Only additions are handled. A newly added workload becomes the default only when it is the
      // sole item, so with the clones in Clone, the first copy ends up as the default.
      if (e.ListChangedType == ListChangedType.ItemAdded && Workloads != null)
      {
        var child = Workloads[e.NewIndex];

        if (child != null)
        {
          child.Parent = this;

          if (Workloads.Count == 1)
          {
            child.IsDefaultWorkload = true;
          }
          else
          {
            child.IsDefaultWorkload = false;
          }
        }
      }
    }
    private void OnDriveModelChanged()
    {
      //Cleans up alert from prior Drive id that may no longer matter (ex model change)
      _specifications = null;
      Invalidate();

    }
    public StorageDiskGroup Clone(StorageArray parentArray = null)
    {
      // The shallow copy shares the Parent (unless a new array is given) and cached lists with the
      // source; the Alert is copied and the workloads are deep-copied.
      var clone = MemberwiseClone() as StorageDiskGroup;
      clone._alert = new AlertItem { Title = _alert.Title, Description = _alert.Description, Solution = _alert.Solution, AlertLevel = _alert.AlertLevel };
      if (parentArray != null)
      {
        clone._parent = parentArray;
        clone._specifications = null;
        clone._supportedRaidTypes = null;
      }
      // Replacing the list attaches the handler to the clone. Each copy added below is then
      // reparented to the clone rather than the source.
      clone.Workloads = new BindingList<DriveWorkload>();

      foreach (var w in Workloads)
      {
        clone.Workloads.Add(w.Clone());
      }

      return clone;
    }
    public void SetDefaultWorkload()
    {
      // Replaces all workloads with one random-access workload: block size 8192, 70% reads.
      Workloads.Clear();

      Workloads.Add(new DriveWorkload()
      {
        Type = AccessType.ACCESS_RANDOM,
        BlockSize = 8192,
        ReadPercent = 70,
        IsDefaultWorkload = true
      });
    }
    public DriveWorkload GetDefaultWorkload()
    {
      return Workloads.Where(x => x.IsDefaultWorkload).FirstOrDefault();
    }
    public void Invalidate(bool notifyParent = true)
    {
      // Validation runs first so that the parent capacity update and the workload refresh see the
      // new count. Passing false skips the DiskGroups notification to the parent.
      _driveCount = ValidateDriveCount(_requestedDriveCount);
      RaisePropertyChanged(nameof(DriveCount));
      Parent?.UpdateCapacity();
      UpdatePerformance();
      if (notifyParent)
        Parent?.OnChanged(new PropertyChangedEventArgs(nameof(StorageArray.DiskGroups)));
    }
    public void ClearWarning()
    {
      // Accepting the adjusted count as the request makes IsDiskCountAdjusted false. No change
      // notification is raised here.
      _requestedDriveCount = _driveCount;
      Alert.Clear();
    }
    public void UpdatePerformance()
    {
      foreach (var w in Workloads)
      {
        // Each workload recalculates itself after drive count or RAID changes.
        w.Invalidate();
      }
    }
    public override string ToString()
    {
      return DisplayName;
    }
    #endregion
  }
}
