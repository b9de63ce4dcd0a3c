using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Models;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class CacheSummaryViewModel : ViewModelBase
	{
		private readonly NimbleRepository _repository = null;

        private NimbleViewModel _viewModel = null;

        private IEnumerable<KeyValuePair<string, double>> _capacityValues = null;

        private double maxPossibleCacheSize = 0;
		private double _cachesize;
        private double cacheSize = 0;

        private bool _cacheMaxedOut = false;

        private int flashToDiskRatio = 0;
        private int chartMax = 0;

        private double cdc = 0;
        private double maxDedup = 0;

        private bool showDedupableCapacityGauge = false;
        
        #region Constructors

        public CacheSummaryViewModel()
        {
        }

        public CacheSummaryViewModel(NimbleViewModel viewmodel,
									 NimbleRepository repository,
									 IContainerExtension containerExtension,
									 IEventAggregator eventAggregator,
									 ILoggerFacade logger)
									: base(containerExtension, eventAggregator, logger)
		{
            _repository = repository;
            _viewModel = viewmodel;

            // register for changes that may affect the titles
            EventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnStorageArrayConfigChanged);
			EventAggregator.GetEvent<SelectedArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
        }

        #endregion

        #region Properties

        public NimbleViewModel NimbleViewModel
        {
            get { return _viewModel; }
            set { SetProperty(ref _viewModel, value); }
        }

        public IEnumerable<KeyValuePair<string, double>> CapacityValues
        {
            get { return _capacityValues; }
            set { SetProperty(ref _capacityValues, value); }
        }

        /// <summary>
        /// The biggest hybrid cache possible, limited by the controller's maximum cache.
        /// </summary>
        public double MaxPossibleCacheSize
        {
            get { return maxPossibleCacheSize; }
            // MaxCacheChartScale is derived from this value, so its change is raised here.
            set { SetProperty(ref maxPossibleCacheSize, value); RaisePropertyChanged(nameof(MaxCacheChartScale)); }
        }

        /// <summary>
        /// The hybrid cache modeled. Cache Size is set to the min(Cache Size, Max Possible Cache Size).
        /// </summary>
		public double CacheSize
		{
			get { return _cachesize; }
			set { SetProperty(ref _cachesize, value); }
		}

        /// <summary>
        /// The actual calcualted cache size
        /// </summary>
        public double TotalCacheSize
        {
            get { return cacheSize; }
            set { SetProperty(ref cacheSize, value); }
        }

        /// <summary>
        /// If true the cache size exceeds the max possible.
        /// </summary>
        public bool CacheMaxedOut
		{
			get { return _cacheMaxedOut; }
			set { SetProperty(ref _cacheMaxedOut, value); }
		}

		/// <summary>
		/// Flash to Disk raio expressed as a percentage of usable space.
		/// </summary>
		public int FlashToDiskRatio
		{
			get { return flashToDiskRatio; }
			set { SetProperty(ref flashToDiskRatio, value); }
		}

		/// <summary>
		/// Chart Maximum value calculated by roundUp(Flash to Disk Ratio, 20)
		/// </summary>
		public int ChartMax
		{
			get { return chartMax; }
			// ChartScale is derived from ChartMax and needs its own notification.
			set { SetProperty(ref chartMax, value); RaisePropertyChanged(nameof(ChartScale)); }
		}

		/// <summary>
		/// Current Deduplicatable Capacity
		/// </summary>
		public double CDC
		{
			get { return cdc; }
			set { SetProperty(ref cdc, value); RaisePropertyChanged(nameof(MaxDedupChartScale)); }
		}

		/// <summary>
		/// Max possible deduplicatable capacity
		/// </summary>
		public double MaxDedup
		{
			get { return maxDedup; }
			set { SetProperty(ref maxDedup, value); }
		}

		/// <summary>
		/// True if there is a dedupable capacity limit and it is below the controller's max capacity
		/// </summary>
		public bool ShowDedupableCapacityGauge
		{
			get { return showDedupableCapacityGauge; }
			set { SetProperty(ref showDedupableCapacityGauge, value); }
		}


		public double MaxDedupChartScale
		{
			get
			{
				return MaxDedup / 2;
			}
		}

		public double MaxCacheChartScale
		{
			get
			{
				return MaxPossibleCacheSize / 2;
			}
		}

		public double ChartScale
		{
			get
			{
				// The 2d divisor forces floating-point division, so a ChartMax of 1 gives 0.5
				// rather than 0.
				return ChartMax / 2d;
			}
		}

		#endregion

		private void OnStorageArrayConfigChanged(ConfigurationChangedEventArg e)
        {
			// Only drive pack or cache pack changes alter these figures; other component changes
			// are ignored.
			if(e.Component == NimbleComponent.DrivePack || e.Component == NimbleComponent.CachePack)
            {
				OnStorageArrayChanged(e.StorageArray);
            }
        }

		private void OnStorageArrayChanged(StorageArray storageArray)
        {
			var timer = Stopwatch.StartNew();

			// A null or non-hybrid array returns early and leaves the previous figures on screen;
			// nothing is reset.
			if(storageArray != null && storageArray.IsHybrid)
			{
				// Capped at 100 before the cast. The cast truncates, so a ratio of 37.9 becomes
				// 37.
				FlashToDiskRatio = (int)Math.Min(storageArray.FlashToDiskRatio, 100.0);

				// Clamped to 1..100 so the chart maximum is never 0. Because of this, ChartScale
				// never drops to 0 either.
				ChartMax = Math.Max(1, Math.Min(MathFunctions.Ceiling(FlashToDiskRatio, 20), 100));

                // Usable capacity is rounded with Ceiling to a step of 10 and then limited by the
                // controller's dedup maximum.
                MaxDedup = Math.Min(storageArray.Controller.MaxDedupCapacityTB, MathFunctions.Ceiling(storageArray.UsableTB, 10));

                // Division by 1000 converts GB to TB, so 2500 becomes 2.5. Arrays that cannot
                // dedup show 0.
                CDC = storageArray.CanDedup == true ? storageArray.CDC / 1000 : 0;  // Stored as GB but NimblOS uses TB

                // The gauge shows only when the controller's dedup limit is below its overall
                // capacity.
                ShowDedupableCapacityGauge = MaxDedup > 0
                                        && storageArray.Controller.MaxDedupCapacityTB < storageArray.Controller.MaxCapacityTB;

				// Reset before summing, because the property still holds the previous array's
				// total. Each += raises a property change, so the chart scale follows the running
				// sum.
				MaxPossibleCacheSize = 0;
				foreach(var enclosure in storageArray.Enclosures)
				{
					// Only enclosures holding at least one HDD contribute cache capacity. The
					// chosen drive serves only as that presence check.
					var drive = enclosure.Drives.Where(x => x.ComponentType.StartsWith("HDD")).OrderByDescending(x => x.CacheGB).FirstOrDefault();
					if(drive != null)
                    {
						var cacheMax = _repository
							.GetCache(storageArray.Controller.Name, enclosure.Name, enclosure.DrivePack.SKU)
							.OrderByDescending(x => x.CacheGB)
							.FirstOrDefault();

						// An enclosure with no matching cache entry adds 0 rather than failing.
						MaxPossibleCacheSize += cacheMax?.RawTB ?? 0;
                    }
				}
				// The per-enclosure total can exceed what the controller supports, so it is capped
				// at the controller's maximum cache.
				MaxPossibleCacheSize = Math.Min(MaxPossibleCacheSize, storageArray.Controller.MaxCacheTB);

				// Cache Size beyond MaxPossibleCacheSize will not display correctly. 
				CacheMaxedOut = storageArray.CacheTB > MaxPossibleCacheSize;
                // Clipping keeps the gauge value inside its scale. For example, 12 TB of cache
                // against an 8 TB maximum shows 8.
                CacheSize = Math.Min(storageArray.CacheTB, MaxPossibleCacheSize);

                _logger.Debug($"RefreshCacheSummary took {timer.Elapsed}");
			}
		}
	}
}
