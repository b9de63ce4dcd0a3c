/*
 * Stores the performance figures for one model SKU: shelf count, reference and maximum stream
 * counts, a housekeeping rate, and throughput per target emulation. The scalar properties are
 * bindable through SetProperty, while throughput entries live in a lazily created dictionary.
 */
using System;
using System.Collections.Generic;
using VallaNo.Data;
using Newtonsoft.Json;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class PerformanceMetric : Bindable
	{
		private String _ModelSKU;
		private Int32 _ShelfCount;
		private Int32 _ReferenceStreams;
		private Int32 _MaxStreams;
		private Double _HousekeepingRate;
		private Dictionary<TargetEmulation, Double> _Metrics;

		public PerformanceMetric()
		{ }

		/// <summary>
		/// Sets only the scalar figures; the throughput dictionary starts empty.
		/// </summary>
		public PerformanceMetric(String sku, Int32 shelfCount, Int32 referenceStreams,
				Int32 maxStreams, Double housekeepingRate)
		{
			this.ModelSKU = sku;
			this.ShelfCount = shelfCount;
			this.ReferenceStreams = referenceStreams;
			this.MaxStreams = maxStreams;
			this.HousekeepingRate = housekeepingRate;
		}

		public String ModelSKU
		{
			get { return _ModelSKU; }
			set { SetProperty<String>(ref _ModelSKU, value, nameof(ModelSKU)); }
		}

		public Int32 ShelfCount
		{
			get { return _ShelfCount; }
			set { SetProperty<Int32>(ref _ShelfCount, value, nameof(ShelfCount)); }
		}

		public Int32 ReferenceStreams
		{
			get { return _ReferenceStreams; }
			set { SetProperty<Int32>(ref _ReferenceStreams, value, nameof(ReferenceStreams)); }
		}

		public Int32 MaxStreams
		{
			get { return _MaxStreams; }
			set { SetProperty<Int32>(ref _MaxStreams, value, nameof(MaxStreams)); }
		}

		public Double HousekeepingRate
		{
			get { return _HousekeepingRate; }
			set { SetProperty<Double>(ref _HousekeepingRate, value, nameof(HousekeepingRate)); }
		}

		/// <summary>
		/// There is no setter, and the dictionary is created on first read. Callers must add and
		/// change entries on the returned instance, and those edits do not pass through
		/// SetProperty.
		/// </summary>
		public Dictionary<TargetEmulation, Double> ThroughputMetrics
		{
			get
			{
				if (_Metrics == null)
					_Metrics = new Dictionary<TargetEmulation, Double>();

				return _Metrics;
			}
		}
	}
}
