/*
 * Turns five default drive workloads into gauge bars for the selected storage array. Array
 * selected, changed and performance-changed events from the event aggregator all lead to
 * UpdateGauges. UpdateGauges picks one disk group, asks the PEM service for metrics for each
 * workload, and replaces ChartData and Disclaimer. The block-size menus set BlockSize on every
 * random or every sequential workload, store the value in application settings and refresh the
 * gauges. Workloads is built lazily from those settings, and each menu reads it the first time it
 * is built; in design mode fixed sample figures are loaded instead.
 */
using VallaNo.Dialogs;
using VallaNo.Extensions;
using VallaNo.Infrastructure;
using VallaNo.Services;
using VallaNo.Services.Data;
using VallaNo.StoreServ;
using VallaNo.Modules.StoreServ.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using PEM.Data;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;

namespace VallaNo.Modules.StoreServ.ViewModels
{
	public class PerformanceGaugesViewModel : ViewModelBase
	{
		private readonly ILocalizerService _localizerService;
		private DelegateCommand<object> _SetBlockSizeCommand;
		private DelegateCommand<object> _SetBlockSizeSeqCommand;
		private StorageArray _selectedArray;
		private List<MenuItem> _blockSizesRandom;
		private List<MenuItem> _blockSizesSeq;
		private ObservableCollection<PerformanceSummary> chartData;
		private BindingList<DriveWorkload> _workloads;
		private string _disclaimer;
		/// <summary>
		/// BackFillColor paints the grey part of every bar. The purple, cyan and orange brushes are
		/// used only by the sample data, because live bars take their colour from each workload's
		/// Color string.
		/// </summary>
		private SolidColorBrush BackFillColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"));
		private SolidColorBrush ColorPurple = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff614767"));
        private SolidColorBrush ColorCyan = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2ad2c9"));
		private SolidColorBrush ColorOrange = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffff8d6d"));

        /// <summary>
        /// Created on first access; both block-size commands share the same can-execute check.
        /// </summary>
        public DelegateCommand<object> SetBlockSizeCommand
        {
            get
            {
                if (_SetBlockSizeCommand == null)
                {
                    _SetBlockSizeCommand = new DelegateCommand<object>(OnSetBlockSizeCommandExecute, CanSetBlockSizeCommandExecute);
                }
                return _SetBlockSizeCommand;
            }
        }
        public DelegateCommand<object> SetBlockSizeSeqCommand
        {
            get
            {
                if (_SetBlockSizeSeqCommand == null)
                {
                    _SetBlockSizeSeqCommand = new DelegateCommand<object>(OnSetBlockSizeSequentialCommandExecute, CanSetBlockSizeCommandExecute);
                }
                return _SetBlockSizeSeqCommand;
            }
        }

        /// <summary>
        /// The Workloads getter rebuilds the default list whenever the field is null, so this
        /// returns false only when an empty list has been assigned.
        /// </summary>
        private bool CanSetBlockSizeCommandExecute(object arg)
        {
            return Workloads != null && Workloads.Any();
        }

        private void OnSetBlockSizeSequentialCommandExecute(object arg)
        {
            // The parameter is unboxed, so anything other than a boxed int throws
            // InvalidCastException.
            int blocksize = (int)arg;
            Workloads.Where(x => x.Type == AccessType.ACCESS_SEQUENTIAL).ToList().ForEach(x => x.BlockSize = blocksize);
            // Works like a radio group: an item is checked only if its CommandParameter is a boxed
            // int equal to the new size, because Equals on a boxed int does not match other
            // numeric types.
            BlockSizesSeq.ForEach(x => x.IsChecked = x.CommandParameter.Equals(blocksize));
            // Stored in settings so that a later lazy build of Workloads starts from this size.
            Properties.Settings.Default.DefaultBlockSizeSequential = blocksize;
            UpdateGauges();
        }

        private void OnSetBlockSizeCommandExecute(object arg)
        {
            int blocksize = (int)arg;
            Workloads.Where(x => x.Type == AccessType.ACCESS_RANDOM).ToList().ForEach(x => x.BlockSize = blocksize);
            BlockSizesRandom.ForEach(x => x.IsChecked = x.CommandParameter.Equals(blocksize));
            Properties.Settings.Default.DefaultBlockSizeRandom = blocksize;
            UpdateGauges();
        }

        public PerformanceGaugesViewModel()
		{
			// Used by the designer; outside design mode nothing is resolved or subscribed, so no
			// event ever refreshes this instance.
			if ( IsInDesignMode ) { LoadSampleData(); }
		}

		public PerformanceGaugesViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService) : base(unityContainer, eventAggregator, logger)
		{
			DialogService = dialogService;
			// The localizer is used only by GetDisclaimer.
			_localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);

			// Both change events go to a handler that keeps SelectedArray and only recomputes.
			eventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
            eventAggregator.GetEvent<StorageArrayPerformanceChangedEvent>().Subscribe(OnStorageArrayChanged);
            eventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);
		}

		public StorageArray SelectedArray
		{
			get => _selectedArray;
			set => SetProperty(ref _selectedArray, value);
		}

        public List<MenuItem> BlockSizesRandom
        {
            get
            {
                if (_blockSizesRandom == null)
                {
                    // The initially checked item follows the first random workload's BlockSize,
                    // falling back to 8192 when it is null; for example, a saved size of 16384
                    // checks the 16384 entry.
                    var blocksize = Workloads.Where(x => x.Type == AccessType.ACCESS_RANDOM).FirstOrDefault().BlockSize ?? 8192;

                    _blockSizesRandom = VallaNo.Services.PEM.GetSupportedBlockSizes(AccessType.ACCESS_RANDOM).Select(x => new MenuItem { Text = x.Key, Command = SetBlockSizeCommand, CommandParameter = x.Value, IsChecked = x.Value.Equals(blocksize) }).ToList();
                }

                return _blockSizesRandom;
            }
        }

        public List<MenuItem> BlockSizesSeq
        {
            get
            {
                if (_blockSizesSeq == null)
                {
                    // Same rule for sequential workloads, with 262144 as the fallback.
                    var blocksize = Workloads.Where(x => x.Type == AccessType.ACCESS_SEQUENTIAL).FirstOrDefault().BlockSize ?? 262144;

                    _blockSizesSeq = VallaNo.Services.PEM.GetSupportedBlockSizes(AccessType.ACCESS_SEQUENTIAL).Select(x => new MenuItem { Text=x.Key, Command = SetBlockSizeSeqCommand, CommandParameter = x.Value, IsChecked = x.Value.Equals(blocksize)}).ToList();
                }

                return _blockSizesSeq;
            }
        }

        public ObservableCollection<PerformanceSummary> ChartData
		{
			get => chartData;
			set
			{
				SetProperty(ref chartData, value);
				// HasPerformanceData is derived from ChartData, so it is re-announced whenever the
				// collection is replaced.
				RaisePropertyChanged(nameof(HasPerformanceData));
			}
		}

		public bool HasPerformanceData => ChartData != null && ChartData.Any();

		public BindingList<DriveWorkload> Workloads
		{
			get
			{
				if (_workloads == null)
				{
					// Random workloads take the saved random size and sequential ones the saved
					// sequential size. List order is bar order, and the first entry is the one
					// GetDisclaimer uses.
					int blocksizeRandom = Properties.Settings.Default.DefaultBlockSizeRandom;
					int blocksizeSequential = Properties.Settings.Default.DefaultBlockSizeSequential;

					_workloads = new BindingList<DriveWorkload>()
					{
						new DriveWorkload() { Type = AccessType.ACCESS_RANDOM, BlockSize = blocksizeRandom, ReadPercent = 70, IsDefaultWorkload=true, Color="#ff614767" },
						new DriveWorkload() { Type = AccessType.ACCESS_RANDOM, BlockSize = blocksizeRandom, ReadPercent = 100, Color = "#ff2ad2c9" },
						new DriveWorkload() { Type = AccessType.ACCESS_RANDOM, BlockSize = blocksizeRandom, ReadPercent = 0, Color = "#ffff8d6d" },
						new DriveWorkload() { Type = AccessType.ACCESS_SEQUENTIAL, BlockSize = blocksizeSequential, ReadPercent = 100, Color = "#ff2ad2c9" },
						new DriveWorkload() { Type = AccessType.ACCESS_SEQUENTIAL, BlockSize = blocksizeSequential, ReadPercent = 0, Color = "#ffff8d6d" }
					};
				}

				return _workloads;
			}
			set => SetProperty(ref _workloads, value);
		}

		public string Disclaimer
		{
			get => _disclaimer;
			set => SetProperty(ref _disclaimer, value);
		}

		private void LoadSampleData()
		{
			// Fixed designer figures; no service is called.
			Disclaimer = "These performance figures assume Thin Provisioned volumes and 4 x 16GB FC";

			long iopsMax = 300000;
			double bpsMax = 7.3;

            string m_sLabelRandom = "16K RANDOM";
            string m_sLabelSeq = "256K SEQ.";

			long blockIOPs = 150000;
			ChartData = new ObservableCollection<PerformanceSummary>();
			ChartData.Add(new PerformanceSummary()
			{
				Label = m_sLabelRandom,
				FormatedValue = $"{blockIOPs / 1000}K IOPS",
				Unit = "MIXED",
				Values = new ObservableCollection<PerformanceItem>()
				{
					new PerformanceItem(){ Value = 150000, Fill = ColorPurple },
					new PerformanceItem(){ Value = iopsMax, Fill = BackFillColor }
				}
			});

			blockIOPs = 280000;
			ChartData.Add(new PerformanceSummary()
			{
				Label = m_sLabelRandom,
				FormatedValue = $"{blockIOPs / 1000}K IOPS",
				Unit = "READ",
				Values = new ObservableCollection<PerformanceItem>()
				{
					new PerformanceItem(){ Value = 340000, Fill = ColorCyan },
					new PerformanceItem(){ Value = iopsMax, Fill = BackFillColor }
				}
			});

			blockIOPs = 100000;
			ChartData.Add(new PerformanceSummary()
			{
				Label = m_sLabelRandom,
				FormatedValue = $"{blockIOPs / 1000}K IOPS",
				Unit = "WRITE",
				Values = new ObservableCollection<PerformanceItem>()
				{
					new PerformanceItem(){ Value = 100000, Fill = ColorOrange },
					new PerformanceItem(){ Value = iopsMax, Fill = BackFillColor }
				}
			});

			ChartData.Add(new PerformanceSummary()
			{
				Label = m_sLabelSeq,
				FormatedValue = $"{6.9:N1} GB/s",
				Unit = "READ",
				Values = new ObservableCollection<PerformanceItem>()
				{
					new PerformanceItem(){ Value = 6.9, Fill = ColorCyan },
					new PerformanceItem(){ Value = bpsMax, Fill = BackFillColor }
				}
			});

			ChartData.Add(new PerformanceSummary()
			{
				Label = m_sLabelSeq,
				FormatedValue = $"{5.2:N1} GB/s",
				Unit = "WRITE",
				Values = new ObservableCollection<PerformanceItem>()
				{
					new PerformanceItem(){ Value = 5.2, Fill = ColorOrange },
					new PerformanceItem(){ Value = bpsMax, Fill = BackFillColor }
				}
			});
		}

		#region EVENTS

		private void OnSelectedStorageArrayChanged(StorageArray storageArray)
		{
			// SelectedArray is set before refreshing because UpdateGauges and GetDisclaimer read
			// it.
			SelectedArray = storageArray;
			UpdateGauges();
		}

		private void OnStorageArrayChanged(StorageArray storageArray)
		{
			UpdateGauges();
		}

		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Searches in three tiers: non-flash-cache SSD groups, then 10K or 15K groups, then any
		/// non-flash-cache group, each tier needing at least one drive. Within a tier the group
		/// with the most drives wins, and among equal counts the earlier group in the list, since
		/// OrderByDescending is stable. For example, SSD groups of 8 and 16 drives give the
		/// 16-drive group. The result is null when no array is selected or no group qualifies.
		/// </summary>
		private StorageDiskGroup GetFastestDiskGroup()
		{
			StorageDiskGroup fastestDg = null;

			if (SelectedArray != null)
			{
				fastestDg = SelectedArray.DiskGroups.Where(x => x.Type == "SSD" && !x.IsAdaptiveFlashCache && x.DriveCount > 0).OrderByDescending(x => x.DriveCount).FirstOrDefault();

				if (fastestDg == null)
				{
					fastestDg = SelectedArray.DiskGroups.Where(x => (x.Type == "10K" || x.Type == "15K") && x.DriveCount > 0).OrderByDescending(x => x.DriveCount).FirstOrDefault();
				}

				if (fastestDg == null)
				{
					fastestDg = SelectedArray.DiskGroups.Where(x => !x.IsAdaptiveFlashCache && x.DriveCount > 0).OrderByDescending(x => x.DriveCount).FirstOrDefault();
				}
			}
			
			return fastestDg;
		}

		/// <summary>
		/// Writes the result into workload.Metrics. When no array is selected or the disk group is
		/// null or has no Specifications, it writes an empty DataPEM instead.
		/// </summary>
		private void UpdatePerformanceData(DriveWorkload workload, StorageDiskGroup diskGroup)
		{
			if ( SelectedArray != null)
			{
				if ( diskGroup?.Specifications != null )
				{
					// Defaults apply when values are missing: RAID level 6, 2 nodes and 0 ports.
					int raidLevel = workload.RaidSpecifications?.Level ?? 6;
					string diskType = diskGroup.Type;
					int nodes = SelectedArray?.Nodes ?? 2;
					string model = SelectedArray?.Model;
					int ports = SelectedArray.NetworkConfig.PortCountPEM ?? 0;

					// The volume type comes from the disk group's default workload, or is
					// VOLUME_CPVV; GetDisclaimer later displays this value.
					workload.VolType = diskGroup.Workloads.FirstOrDefault(x => x.IsDefaultWorkload)?.VolType ?? VolumeType.VOLUME_CPVV;

					PortType portType;
					// A port type string that does not parse falls back to PORT_FC16.
					if ( !Enum.TryParse(SelectedArray.NetworkConfig.PortTypePEM, out portType) ) { portType = PortType.PORT_FC16; }

					VallaNo.Services.PEM.Config cfg = VallaNo.Services.PEM.NewConfig(model, nodes, raidLevel, diskType, diskGroup.DriveCount, workload.VolType, portType, ports);

					// A null BlockSize is sent as 0 and a null ReadPercent as 100, meaning all
					// reads.
					VallaNo.Services.PEM.Workload wrkl = new VallaNo.Services.PEM.Workload()
					{
						accessMode = workload.Type,
						protocol = workload.Protocol,
						blockSize = workload.BlockSize ?? 0,
						readPct = workload.ReadPercent ?? 100,
						dramPct = SelectedArray.CacheHitPercent
					};

					workload.Metrics = VallaNo.Services.PEM.GetPerformanceMetrics(cfg, wrkl);
					return;
				}
			}

			workload.Metrics = new DataPEM();
		}

		/// <summary>
		/// UpdateGauges is called with every external event that indicates the PerformanceGauges need to be refreshed. 
		/// </summary>
		private void UpdateGauges()
		{
			// Bars are collected in a new collection and assigned once at the end, so bindings see
			// a single replacement.
			ObservableCollection<PerformanceSummary> chartData = new ObservableCollection<PerformanceSummary>();

            StorageDiskGroup diskGroup = GetFastestDiskGroup();

            // Every workload's metrics are computed before any bar is built, and all of them use
            // the same disk group.
            foreach ( var workload in Workloads)
            {
                UpdatePerformanceData(workload, diskGroup);
            }
            
            foreach ( var workload in Workloads)
			{
				SolidColorBrush barColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(workload.Color));

				// The bar's full length is the larger of throttled and unthrottled IOPS. For
				// example, 120000 IOPS with 150000 unthrottled gives a coloured 120000 segment and
				// a grey 30000 segment, shown as "120K IOPS".
				double vmax = Math.Max(workload.Metrics.IOPS, workload.Metrics.UnthrottledIOPS);

				// A workload whose IOPS is zero or negative gets no bar, sequential ones included.
				if ( workload.Metrics.IOPS <= 0) { continue; }

				// ReadPercent 0 gives WRITE and 100 gives READ; any other value, including null,
				// gives MIXED.
				string workType = (workload.ReadPercent == 0) ? "WRITE" : ((workload.ReadPercent == 100) ? "READ" : "MIXED");

                if (workload.Type == AccessType.ACCESS_RANDOM)
                {
                    chartData.Add(new PerformanceSummary()
                    {
                        Label = $"{(workload.BlockSize / 1024)}K RANDOM",
                        FormatedValue = $"{workload.Metrics.IOPS / 1000:N0}K IOPS",
                        Unit = workType,
                        IsPortLimited = workload.Metrics.IsPortLimited,
                        Values = new ObservableCollection<PerformanceItem>()
					    {
						    new PerformanceItem(){ Value = workload.Metrics.IOPS, Fill = barColor },
						    new PerformanceItem(){ Value = Math.Max(0, vmax - workload.Metrics.IOPS), Fill = BackFillColor }
					    }
                    });
                }
                else if (workload.Type == AccessType.ACCESS_SEQUENTIAL)
                {
                    // Sequential bars use bytes per second with the same split into a coloured
                    // part and a grey remainder.
                    double bpsMax = Math.Max(workload.Metrics.BPS, workload.Metrics.UnthrottledBPS);

                    chartData.Add(new PerformanceSummary()
                    {
                        Label = $"{(workload.BlockSize / 1024)}K SEQ.",
                        FormatedValue = workload.Metrics.FormatedThroughput ?? "",
                        Unit = workType,
                        IsPortLimited = workload.Metrics.IsPortLimited,
                        Values = new ObservableCollection<PerformanceItem>()
					    {
						    new PerformanceItem(){ Value = workload.Metrics.BPS, Fill = barColor },
						    new PerformanceItem(){ Value = Math.Max(0, bpsMax - workload.Metrics.BPS), Fill = BackFillColor }
					    }
                    });
				}
			}
			
			ChartData = chartData;

			// Updated after ChartData, because the default workload's VolType was just set by
			// UpdatePerformanceData.
			Disclaimer = GetDisclaimer();
		}

		private string GetDisclaimer()
		{
			string disclaimer = string.Empty;

			try
			{
				// Returns an empty string when there is no selected array or no workload is marked
				// default. Otherwise the localized format string receives the display name of the
				// default workload's volume type, and a period is appended.
				DriveWorkload defaultWorkload = Workloads.FirstOrDefault(x => x.IsDefaultWorkload);

				if ( defaultWorkload != null && SelectedArray != null )
				{
					disclaimer = string.Format(_localizerService.GetLocalizedValue<string>("Performance_Disclaimer1"), defaultWorkload.VolType.GetDisplayName()) + ".";
				}
			}
			catch (Exception)
			{
				throw;
			}

			return disclaimer;
		}

		#endregion
	}
}
