/*
 * Projects storage capacity needs over a number of years from a requested capacity, growth rate
 * and snapshot settings, and compares the result with the current array capacity. Every input
 * setter runs OnPropertyChanged, which refreshes VerticalAxisMaximum and then announces that all
 * properties changed. The derived totals and projection lists are recomputed on each read.
 */
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Modules.Nimble.Models
{
    [Serializable]
	public class CapacityRequirements : BindableBase
	{
		/// <summary>
		/// Defaults: 10% annual growth, 14 retained snapshot days, 1% daily change and 3 years.
		/// </summary>
		public CapacityRequirements()
		{
			annualGrowthRate = 10 / 100.0;
			snapshotRetentionDays = 14;
			dailyChangeRate = 1 / 100.0;
			years = 3;
		}
        private double currentArrayCapacity;
		public double CurrentArrayCapacity
		{
			get { return currentArrayCapacity; }
			set { SetProperty(ref currentArrayCapacity, value, OnPropertyChanged); }
		}

        private double requestedCapacity;
		public double RequestedCapacity
		{
			get { return requestedCapacity; }
			set { SetProperty(ref requestedCapacity, value, OnPropertyChanged); }
		}


        private double annualGrowthRate;
		public double AnnualGrowthRate
		{
			get { return annualGrowthRate; }
			set { SetProperty(ref annualGrowthRate, value, OnPropertyChanged); }
		}

        private int snapshotRetentionDays;
		public int SnapshotRetentionDays
		{
			get { return snapshotRetentionDays; }
			set { SetProperty(ref snapshotRetentionDays, value, OnPropertyChanged); }
		}

        private int years;
		public int Years
		{
			get { return years; }
			set { SetProperty(ref years, value, OnPropertyChanged); }
		}

        /// <summary>
        /// Set once at construction to January 1 of the current year; it is the first date in every
        /// projection.
        /// </summary>
        DateTime startDate = new DateTime(DateTime.Now.Year, 1, 1);

        private double dailyChangeRate;
		public double DailyChangeRate
		{
			get { return dailyChangeRate; }
			set { SetProperty(ref dailyChangeRate, value, OnPropertyChanged); }
		}

        private double verticalAxisMaximum;
        [JsonIgnore]
		public double VerticalAxisMaximum
		{
			get { return verticalAxisMaximum; }
			set { SetProperty(ref verticalAxisMaximum, value); }
		}

		[JsonIgnore]
		public double PrimaryCapacity
		{
			get
			{
				// Compound growth: 100 requested at 10% over 3 years gives 100 * 1.1^3 = 133.1.
				return RequestedCapacity * Math.Pow(1 + AnnualGrowthRate, (double)Years);
			}
		}

		[JsonIgnore]
		public double TotalProtectionCapacity
		{
			get
			{
				return PrimaryCapacity * DailyChangeRate * SnapshotRetentionDays;
			}
		}

		[JsonIgnore]
		public double ProtectionCapacity
		{
			get
			{
				// Uses the requested capacity, not the grown one; 100 * 0.01 * 14 = 14.
				return RequestedCapacity * DailyChangeRate * SnapshotRetentionDays;
			}
		}

		[JsonIgnore]
		public double ArrayCapacityRequired
		{
			get
			{
				// With the defaults and 100 requested this gives 133.1 + 14 = 147.1.
				return (PrimaryCapacity + ProtectionCapacity);
			}
		}

		[JsonIgnore]
		public double Delta
		{
			get
			{
				// Positive when the current array exceeds the requirement, negative when it falls
				// short.
				return CurrentArrayCapacity - ArrayCapacityRequired;
			}
		}

        [JsonIgnore]
		public List<YearlyCapacity> CapacityProjection
		{
			get
			{
				return GetProjection(RequestedCapacity, AnnualGrowthRate, Years);
			}
		}

        [JsonIgnore]
		public List<YearlyCapacity> SnapshotProjection
		{
			get
			{				
				return GetProjection(RequestedCapacity + ProtectionCapacity, AnnualGrowthRate, Years);
			}
		}

		[JsonIgnore]
		public List<YearlyCapacity> CurrentEffectiveCapacity
		{
			get
			{				
				return new List<YearlyCapacity>()
				{
					new YearlyCapacity()
					{
						Value = CurrentArrayCapacity,
						Date = startDate
					},
					new YearlyCapacity()
					{
						Value = CurrentArrayCapacity,
						Date = startDate.AddYears(Years)
					}
				};
			}
		}

		/// <summary>
		/// Returns projectedYears + 1 dated points. Year k holds the input grown k times, with
		/// growth skipped at k = 0, and a closing point repeats the last value. For example, 100 at
		/// 10% over 3 years gives 100, 110, 121, 121. Zero or negative years yield a single point
		/// holding the input.
		/// </summary>
		private List<YearlyCapacity> GetProjection(double projectedCapacity, double CAGR, int projectedYears)
		{
			List<YearlyCapacity> capacities = new List<YearlyCapacity>();

			for (var k = 0; k < projectedYears; k++)
			{
				if (k > 0)
				{
					projectedCapacity = projectedCapacity + (CAGR * projectedCapacity);
				}

				capacities.Add(new YearlyCapacity()
				{
					Value = Math.Round(projectedCapacity, 1),
					Date = startDate.AddYears(k)
				});
			}

			capacities.Add(new YearlyCapacity()
			{
				Value = Math.Round(projectedCapacity, 1),
				Date = startDate.AddYears(projectedYears)
			});

			return capacities;
		}


		private void OnCurrentArrayCapacityChanged()
		{
			// Takes 10% headroom above the current array or the snapshot projection's peak,
			// whichever is higher; the projection always has at least one point, so Max has values
			// to compare.
			VerticalAxisMaximum = Math.Max(CurrentArrayCapacity * 1.1, SnapshotProjection.Max    (x => x.Value));
		}

		private void OnPropertyChanged()
		{
			OnCurrentArrayCapacityChanged();
			// An empty property name tells bindings that every property changed, which covers the
			// computed ones.
			RaisePropertyChanged(string.Empty);
		}


		public CapacityRequirements Clone()
		{
			// Shallow copy; value fields, including startDate, are copied.
			return ((CapacityRequirements)MemberwiseClone());
		}
	}

    [Serializable]
	public class YearlyCapacity
	{
		public DateTime Date { get; set; }
		public double Value { get; set; }
	}
}
