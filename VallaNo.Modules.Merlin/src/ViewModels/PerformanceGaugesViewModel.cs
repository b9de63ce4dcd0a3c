/*
 * Turns a selected storage array into a set of performance gauges: five default drive workloads
 * (three random, two sequential) are each run through the PEM estimator against the array's
 * fastest disk group, and each result becomes a two-segment gauge of achieved value plus remaining
 * headroom. Array change, performance change and selection events from the event aggregator all
 * end in UpdateGauges, which rebuilds ChartData and the disclaimer in one pass. Block-size menu
 * commands rewrite the block size of every workload of one access type, store it as the new
 * default in settings and then recompute. In design mode the parameterless constructor fills the
 * chart with fixed sample values instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

using Prism.Commands;
using Prism.Ioc;
using Prism.Events;
using Prism.Logging;

using PEMData = PEM.Data;

using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Services;
using VallaNo.StoreServ;

using VallaNo.Modules.StoreServ;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.Modules.Merlin.Properties;


namespace VallaNo.Modules.Merlin.ViewModels
{
  /******************************************************************************/
  public class PerformanceGaugesViewModel : ViewModelBase
  {
    /// <summary>
    /// Resolved by name from the container in the injecting constructor and used only to look up
    /// disclaimer text; the design-time constructor leaves it unset.
    /// </summary>
    readonly ILocalizerService _localizerService;


    #region public DelegateCommand

    /// <summary>
    /// Created on first read so the random block-size menu items and the view share one command
    /// instance.
    /// </summary>
    DelegateCommand<object> _SetBlockSizeCommand;
    public DelegateCommand<object> SetBlockSizeCommand
    {
      get
      {
        if (_SetBlockSizeCommand == null)
          _SetBlockSizeCommand = new DelegateCommand<object>(
            OnSetBlockSizeCommandExecute,
            CanSetBlockSizeCommandExecute
          );
        return _SetBlockSizeCommand;
      }
    }

    DelegateCommand<object> _SetBlockSizeSeqCommand;
    public DelegateCommand<object> SetBlockSizeSeqCommand
    {
      get
      {
        if (_SetBlockSizeSeqCommand == null)
          _SetBlockSizeSeqCommand = new DelegateCommand<object>(
            OnSetBlockSizeSequentialCommandExecute,
            CanSetBlockSizeCommandExecute
          );
        return _SetBlockSizeSeqCommand;
      }
    }

    /// <summary>
    /// Shared by both block-size commands: they are disabled until at least one workload exists.
    /// </summary>
    bool CanSetBlockSizeCommandExecute(object arg)
    {
      return Workloads != null && Workloads.Any();
    }

    void OnSetBlockSizeSequentialCommandExecute(object arg)
    {
      // The parameter is unboxed straight to int, so the menu item's CommandParameter must hold a
      // boxed int.
      int blocksize = (int)arg;

      // Only sequential workloads change; random workloads keep their own block size.
      Workloads.Where(x => x.Type == PEMData.AccessType.ACCESS_SEQUENTIAL)
        .ToList()
        .ForEach(x => {
          x.BlockSize = blocksize;
        });

      // Moves the check mark so exactly the menu items whose value equals the chosen size stay
      // checked.
      BlockSizesSeq.ForEach(x => {
        x.IsChecked = x.CommandParameter.Equals(blocksize);
      });

      // Stored so that workloads created later start from this size.
      Settings.Default.DefaultBlockSizeSequential = blocksize;
      // Gauges are recomputed because block size is an input to the PEM workload.
      UpdateGauges();
    }

    void OnSetBlockSizeCommandExecute(object arg)
    {
      int blocksize = (int)arg;

      // Mirror of the sequential handler, limited to random workloads.
      Workloads.Where(x => x.Type == PEMData.AccessType.ACCESS_RANDOM)
        .ToList()
        .ForEach(x => {
          x.BlockSize = blocksize;
        });

      BlockSizesRandom.ForEach(x => {
        x.IsChecked = x.CommandParameter.Equals(blocksize);
      });

      // Stored so that workloads created later start from this size.
      Settings.Default.DefaultBlockSizeRandom = blocksize;
      UpdateGauges();
    }


    #endregion public DelegateCommand


    /// <summary>
    /// Read by nearly every calculation; a null selection makes UpdatePerformanceData reset all
    /// metrics.
    /// </summary>
    StorageArray _selectedArray;
    public StorageArray SelectedArray
    {
      get { return _selectedArray; }
      set { SetProperty(ref _selectedArray, value); }
    }


    #region public Properties

    List<MenuItem> _blockSizesRandom;
    public List<MenuItem> BlockSizesRandom
    {
      get
      {
        if (_blockSizesRandom == null)
        {
          // The initial check mark follows the first random workload; when that workload's
          // BlockSize is null, 8192 is used to pick the checked item.
          int blocksize = Workloads.Where(x => x.Type == PEMData.AccessType.ACCESS_RANDOM)
            .FirstOrDefault()
            .BlockSize
            ?? 8192;

          // One menu item per supported size; each item's value becomes the command parameter, and
          // its key becomes the label.
          _blockSizesRandom = VallaNo.Services.PEM.GetSupportedBlockSizes(PEMData.AccessType.ACCESS_RANDOM)
            .Select(x => {
              return new MenuItem {
                Text = x.Key,
                Command = SetBlockSizeCommand,
                CommandParameter = x.Value,
                IsChecked = x.Value.Equals(blocksize)
              };
            })
            .ToList();
        }

        return _blockSizesRandom;
      }
    }

    List<MenuItem> _blockSizesSeq;
    public List<MenuItem> BlockSizesSeq
    {
      get
      {
        if (_blockSizesSeq == null)
        {
          // Same as the random menu, with 262144 used when the first sequential workload has no
          // block size.
          int blocksize = Workloads.Where(x => x.Type == PEMData.AccessType.ACCESS_SEQUENTIAL)
            .FirstOrDefault()
            .BlockSize
            ?? 262144;

          _blockSizesSeq = VallaNo.Services.PEM.GetSupportedBlockSizes(PEMData.AccessType.ACCESS_SEQUENTIAL)
            .Select(x => {
              return new MenuItem {
                Text = x.Key,
                Command = SetBlockSizeSeqCommand,
                CommandParameter = x.Value,
                IsChecked = x.Value.Equals(blocksize)
              };
            })
            .ToList();
        }

        return _blockSizesSeq;
      }
    }


    ObservableCollection<PerformanceSummary> chartData;
    public ObservableCollection<PerformanceSummary> ChartData
    {
      get { return chartData; }
      set
      {
        SetProperty(ref chartData, value);
        // HasPerformanceData is derived from ChartData and has no setter of its own, so its change
        // must be raised here or bindings to it would go stale.
        RaisePropertyChanged(nameof(HasPerformanceData));
      }
    }

    public bool HasPerformanceData
    {
      get { return ChartData != null && ChartData.Any(); }
    }


    #region private Property Fields

    /// <summary>
    /// Background segment colour for the unused part of each gauge; the other three hex values
    /// match the Color strings given to the default workloads.
    /// </summary>
    readonly SolidColorBrush BackFillColor = new SolidColorBrush(
      (Color)ColorConverter.ConvertFromString("#FFD6D4D4")
    );
    readonly SolidColorBrush ColorPurple = new SolidColorBrush(
      (Color)ColorConverter.ConvertFromString("#ff614767")
    );
    readonly SolidColorBrush ColorCyan = new SolidColorBrush(
      (Color)ColorConverter.ConvertFromString("#ff2ad2c9")
    );
    readonly SolidColorBrush ColorOrange = new SolidColorBrush(
      (Color)ColorConverter.ConvertFromString("#ffff8d6d")
    );

    #endregion private Property Fields

    /// <summary>
    /// Design-time constructor: sample data is loaded only when IsInDesignMode is true, otherwise
    /// the instance stays empty.
    /// </summary>
    public PerformanceGaugesViewModel()
    {
     if (IsInDesignMode)
      {
        LoadSampleData();
      }
    }

    BindingList<DriveWorkload> _workloads;
    public BindingList<DriveWorkload> Workloads
    {
      get
      {
        // Built lazily, so block sizes come from settings at first access and the data-reduction
        // flag from whatever array is selected then; with no array it is true.
        if(_workloads == null)
        {
          var _defaultBlockSizeRandom = Settings.Default.DefaultBlockSizeRandom;
          var _defaultBlockSizeSeq = Settings.Default.DefaultBlockSizeSequential;
          var _defaultRedux = SelectedArray?.IsPrimera ?? true;   // this is an educated guess

          // Three random workloads at 70, 100 and 0 percent reads, then sequential read-only and
          // write-only; only the first is marked default, and GetDisclaimer keys on it.
          _workloads = new BindingList<DriveWorkload>()
          {
            new DriveWorkload {
              Type = PEMData.AccessType.ACCESS_RANDOM,
              BlockSize = _defaultBlockSizeRandom,
              ReadPercent = 70,
              IsDefaultWorkload = true,
              Color = "#ff614767",
              UseDataReduction =  _defaultRedux
            },
            new DriveWorkload {
              Type = PEMData.AccessType.ACCESS_RANDOM,
              BlockSize = _defaultBlockSizeRandom,
              ReadPercent = 100,
              Color = "#ff2ad2c9"
            },
            new DriveWorkload {
              Type = PEMData.AccessType.ACCESS_RANDOM,
              BlockSize = _defaultBlockSizeRandom,
              ReadPercent = 0 ,
              Color = "#ffff8d6d"
            },
            new DriveWorkload {
              Type = PEMData.AccessType.ACCESS_SEQUENTIAL,
              BlockSize = _defaultBlockSizeSeq,
              ReadPercent = 100,
              Color = "#ff2ad2c9"
            },
            new DriveWorkload {
              Type = PEMData.AccessType.ACCESS_SEQUENTIAL,
              BlockSize = _defaultBlockSizeSeq,
              ReadPercent = 0 ,
              Color = "#ffff8d6d"
            }
          };
        }

        return _workloads;
      }
      // Replacing the list does not reset the cached block-size menus, which were built from the
      // earlier list.
      set { SetProperty(ref _workloads, value ); }
    }


    string _disclaimer;
    public string Disclaimer
    {
      get { return _disclaimer; }
      set { SetProperty(ref _disclaimer, value); }
    }


    #endregion public Properties


    #region public Constructors

    public PerformanceGaugesViewModel(
      IContainerExtension unityContainer,
      IEventAggregator eventAggregator,
      ILoggerFacade logger,
      IDialogService dialogService
    ) : base(unityContainer, eventAggregator, logger)
    {
      // DialogService is stored even though no method here uses it.
      DialogService = dialogService;

      _localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);

      // Array changes and performance changes share one handler that only recomputes, without
      // changing the selection.
      eventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
      eventAggregator.GetEvent<StorageArrayPerformanceChangedEvent>().Subscribe(OnStorageArrayChanged);
      // Selection is the only event that replaces SelectedArray.
      eventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);
    }

    #endregion public Constructors


    #region private Methods

    /// <summary>
    /// Fixed numbers for the designer only; each gauge pairs a coloured value segment with a grey
    /// padding segment.
    /// </summary>
    void LoadSampleData()
    {

      Disclaimer = "These performance figures assume Thin Provisioned volumes and 4 x 16GB FC";

      // Padding acts as the grey remainder for every IOPS gauge, so 150000 against 300000 fills
      // one third of the ring.
      var padding       = 300000L;
      var maxThroughput = 7.3;

      // Sample data
      string  Label;
      long    iops;

      // Integer division formats the text, e.g. 150000 / 1000 gives "150K IOPS".
      Label = "16K RANDOM";
      iops  = 150000;

      ChartData  =  new ObservableCollection<PerformanceSummary>
      {
        new PerformanceSummary
        {
          Label  =  Label,
          FormatedValue  =  string.Format("{0}K IOPS", iops / 1000),
          Unit  =  "MIXED",
          Values = new ObservableCollection<PerformanceItem>
          {
            new PerformanceItem {
              Value  =  150000,
              Fill   =  ColorPurple,
            },
            new PerformanceItem {
              Value  =  padding,
              Fill   =  BackFillColor
            }
          }
        }
      };

      iops  =  280000;
      ChartData.Add(
        new PerformanceSummary
        {
          Label  =  Label,
          FormatedValue  =  string.Format("{0}K IOPS", iops / 1000),
          Unit  =  "READ",
          Values = new ObservableCollection<PerformanceItem>
          {
            new PerformanceItem {
              Value  =  340000,
              Fill   =  ColorCyan
            },
            new PerformanceItem {
              Value  =  padding,
              Fill   =  BackFillColor
            }
          }
        }
      );

      iops  =  100000;
      ChartData.Add(
        new PerformanceSummary
        {
          Label  =  Label,
          FormatedValue  =  string.Format("{0}K IOPS", iops / 1000),
          Unit  =  "WRITE",
          Values = new ObservableCollection<PerformanceItem>
          {
            new PerformanceItem {
              Value  =  100000,
              Fill   =  ColorOrange
            },
            new PerformanceItem {
              Value  =  padding,
              Fill   =  BackFillColor
            }
          }
        }
      );

      // Throughput uses "{0:N1}", so 6.9 is shown as "6.9 GB/s", with maxThroughput as the
      // background segment.
      var   tput = 6.9;

      ChartData.Add(
        new PerformanceSummary
        {
          Label  =  "256K SEQ.",
          FormatedValue  =  string.Format("{0:N1} GB/s", tput),
          Unit  =  "READ",
          Values = new ObservableCollection<PerformanceItem>
          {
            new PerformanceItem {
              Value  =  tput,
              Fill   =  ColorCyan
            },
            new PerformanceItem {
              Value  =  maxThroughput,
              Fill   =  BackFillColor
            }
          }
        }
      );


      tput = 5.2;
      ChartData.Add(
        new PerformanceSummary
        {
          Label  =  "256K SEQ.",
          FormatedValue  =  string.Format("{0:N1} GB/s", tput),
          Unit  =  "WRITE",
          Values = new ObservableCollection<PerformanceItem>
          {
            new PerformanceItem {
              Value  =  tput,
              Fill   =  ColorOrange
            },
            new PerformanceItem {
              Value  =  maxThroughput,
              Fill   =  BackFillColor
            }
          }
        }
      );

    }


    void OnSelectedStorageArrayChanged(StorageArray storageArray)
    {
      // SelectedArray must be set before UpdateGauges, which reads it for disk groups, nodes,
      // model and network settings.
      SelectedArray = storageArray;
      UpdateGauges();
    }

    void OnStorageArrayChanged(StorageArray storageArray)
    {
      UpdateGauges();
    }


    /// <summary>
    /// Picks one disk group in three tiers; within each tier the group with the most drives wins,
    /// and on a tie the first in DiskGroups order is chosen. For example, SSD groups with 8 and 16
    /// drives give the 16-drive group; with no SSDs, a 10K group of 24 beats a 15K group of 12.
    /// Groups with no drives are never chosen, and the result is null when no array is selected or
    /// no group qualifies.
    /// </summary>
    StorageDiskGroup GetFastestDiskGroup()
    {
      StorageDiskGroup result = null;

      if (SelectedArray != null)
      {
        // first get the largest SSD group
        result = SelectedArray.DiskGroups
          .Where(x => x.Type == "SSD"  && !x.IsAdaptiveFlashCache && x.DriveCount > 0)
          .OrderByDescending(x => x.DriveCount)
          .FirstOrDefault();

        // second get the largest 10K or 15K group
        if(result == null)
        {
          result = SelectedArray.DiskGroups
            .Where(x => (x.Type == "10K" || x.Type == "15K") && x.DriveCount > 0)
            .OrderByDescending(x => x.DriveCount)
            .FirstOrDefault();
        }

        // third get the largest non-adaptive flash cache group
        if (result == null)
        {
          // Last resort: any non-cache group with drives, whatever its type.
          result = SelectedArray.DiskGroups
            .Where(x => !x.IsAdaptiveFlashCache && x.DriveCount > 0)
            .OrderByDescending(x => x.DriveCount)
            .FirstOrDefault();
        }
      }

      return result;
    }

    /// <summary>
    /// Fills workload.Metrics from the PEM estimator, or with a new empty DataPEM when there is no
    /// array or the disk group has no specifications.
    /// </summary>
    void UpdatePerformanceData(
        DriveWorkload workload,
        StorageDiskGroup diskgroup
    )
    {
      if ((SelectedArray != null))
      {
        if (diskgroup?.Specifications != null)
        {
          // RAID level falls back to 6 and node count to 2 when the workload or array leaves them
          // unset.
          int  Level       =  workload.RaidSpecifications?.Level ?? 6;
          string  DiskType =  diskgroup.Type;
          int  Nodes       =  SelectedArray?.Nodes ?? 2;
          string  Model    =  SelectedArray?.Model;

          // A missing PEM port count becomes 0 and is passed to NewConfig as-is.
          int  portsPEM  =  SelectedArray.NetworkConfig.PortCountPEM ?? 0;

          // Overwrites the workload's data-reduction flag from the disk group's first workload,
          // defaulting to true; GetDisclaimer later reads this value from the default workload.
          workload.UseDataReduction =  diskgroup.Workloads.FirstOrDefault()?.UseDataReduction ?? true;
          // Data reduction selects TDVV volumes, otherwise TPVV; a null flag counts as false here.
          workload.VolType          =  workload.UseDataReduction.GetValueOrDefault()
            ? PEMData.VolumeType.VOLUME_TDVV
            : PEMData.VolumeType.VOLUME_TPVV;

          // The port type string must match a PortType member name exactly; otherwise FC16 is
          // assumed.
          if (!System.Enum.TryParse(SelectedArray.NetworkConfig.PortTypePEM, out PEMData.PortType portType))
          {
            portType = PEMData.PortType.PORT_FC16;
          }

          // Equivalent of PemConfig
          var pemConfig  =  VallaNo.Services.PEM.NewConfig(Model, Nodes, Level, DiskType,
                              diskgroup.DriveCount, workload.VolType, portType,
                              portsPEM);

          // Equivalent of PemWork
          var  pemWorkload  =  new VallaNo.Services.PEM.Workload
          {
            accessMode  =  workload.Type,
            protocol    =  workload.Protocol,
            blockSize   =  workload.BlockSize ?? 0,
            readPct     =  workload.ReadPercent ?? 100,
            dramPct     =  SelectedArray.CacheHitPercent
          };

          workload.Metrics = VallaNo.Services.PEM.GetPerformanceMetrics(pemConfig, pemWorkload);
        }
        else
        {
          workload.Metrics = new Services.Data.DataPEM();
        }
      }
      else
      {
        workload.Metrics = new Services.Data.DataPEM();
      }
    }
    /// <summary>
    /// Builds the complete gauge list in a new collection and assigns it once, so the view sees one
    /// replacement rather than many item changes.
    /// </summary>
    void UpdateGauges()
    {
      var results  =  new ObservableCollection<PerformanceSummary>();

      // One disk group is chosen for all workloads, so every gauge describes the same hardware.
      var diskgroup  =  GetFastestDiskGroup();
      foreach (var workload in Workloads)
      {
        UpdatePerformanceData(workload, diskgroup);

        // Each workload's Color string is parsed into its value-segment brush.
        var fill          =  new SolidColorBrush((Color)ColorConverter.ConvertFromString(workload.Color));
        // The gauge's full scale is the larger of throttled and unthrottled IOPS; e.g. IOPS 150000
        // and unthrottled 200000 leave a 50000 background, a three-quarters-filled gauge.
        double readLimit  =  Math.Max(workload.Metrics.IOPS, workload.Metrics.UnthrottledIOPS);

        // Workloads whose IOPS is not above zero are left off the chart entirely, including
        // sequential ones.
        if (workload.Metrics.IOPS > 0)
        {
          // Exactly 0 percent reads is WRITE, exactly 100 is READ, anything else is MIXED.
          var workType  =  workload.ReadPercent == 0 ? "WRITE" : (workload.ReadPercent == 100 ? "READ" : "MIXED");

          if (workload.Type ==  PEMData.AccessType.ACCESS_RANDOM)
          {
            // Labels divide by 1024 with integer arithmetic, so 8192 gives "8K RANDOM", and IOPS
            // 153400 is shown as "153K IOPS".
            results.Add(new PerformanceSummary
            {
              Label           =  $"{(workload.BlockSize / 1024)}K RANDOM",
              FormatedValue   =  $"{workload.Metrics.IOPS/1000:N0}K IOPS",
              Unit            =  workType,
              IsPortLimited   =  workload.Metrics.IsPortLimited,
              Values          =  new ObservableCollection<PerformanceItem>
              {
                new PerformanceItem
                {
                  Value =  workload.Metrics.IOPS,
                  Fill  =  fill
                },
                new PerformanceItem
                {
                  Value =  Math.Max(0, readLimit - workload.Metrics.IOPS),
                  Fill  =  BackFillColor
                }
              }
            });
          }
          else if (workload.Type ==  PEMData.AccessType.ACCESS_SEQUENTIAL)
          {
            // Sequential gauges use bytes per second, with the same throttled/unthrottled maximum
            // as the scale.
            double readLimitB  =  Math.Max(workload.Metrics.BPS, workload.Metrics.UnthrottledBPS);

            results.Add(new PerformanceSummary
            {
              Label           =  $"{(workload.BlockSize / 1024)}K SEQ.",
              FormatedValue   =  workload.Metrics.FormatedThroughput ?? "",
              Unit            =  workType,
              IsPortLimited   =  workload.Metrics.IsPortLimited,
              Values          =  new ObservableCollection<PerformanceItem>
              {
                new PerformanceItem
                {
                  Value =  workload.Metrics.BPS,
                  Fill  =  fill
                },
                new PerformanceItem
                {
                  Value =  Math.Max(0, readLimitB - workload.Metrics.BPS),
                  Fill  =  BackFillColor
                }
              }
            });
          }
        }
      }
      // The setter also raises HasPerformanceData, so an empty result hides the gauges.
      ChartData = results;
      // Read after the loop so the disclaimer reflects the data-reduction flags set in
      // UpdatePerformanceData.
      Disclaimer  =  GetDisclaimer( );
    }

    /// <summary>
    /// Returns the localized data-reduction text when the default workload's flag is true, the
    /// thin-provisioned text when it is false or null, and an empty string when no workload is
    /// marked default.
    /// </summary>
    string GetDisclaimer()
    {
      var retVal = String.Empty;
      try
      {
        var workloadConfig = Workloads.FirstOrDefault(x=>x.IsDefaultWorkload);
        if (workloadConfig != null)
        {
          if (workloadConfig.UseDataReduction == true)
          {
            retVal = _localizerService.GetLocalizedValue<string>("Performance_Disclaimer_Primera");
          }
          else
          {
            retVal = _localizerService.GetLocalizedValue<string>("Performance_Disclaimer_Primera_Thin");
          }
        }
      }
      catch (Exception)
      {
        // Exceptions from the localizer reach the caller of UpdateGauges unchanged.
        throw;
      }

      return retVal;
    }


    #endregion private Methods
  }
}
