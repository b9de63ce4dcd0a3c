/*
 * Holds a retention plan for copies of a data set. The plan has a list of numbered days, each with
 * an event type and weekly, monthly or annual keep flags, plus a model, interval-limit bit flags
 * and four retention intervals. Static factories build common plans, and Set, Append, ResizeTo and
 * FillDays edit the day list. ToString, TotalFullCount and EmitWarnings derive summaries and
 * checks from the plan. Changing Model rewrites the event types of existing days, so the order of
 * assigning Model and Days matters when copying. Changes inside a retention interval are re-raised
 * as a change of the property holding it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VallaNo.Data
{
	[Serializable]
	public class DataRetentionScheme : Bindable
	{
		private string _Id;
		private ObservableCollection<DataRetentionDay> _Days;
		private DataRetentionIntervalFlags _IntervalFlags;
		private DataRetentionSchemeModels _Model;
		/// <summary>
		/// Each interval starts at zero of its own unit, and these instances exist before either
		/// constructor body runs.
		/// </summary>
		private RetentionInterval _DailyRetention = new RetentionInterval(RetentionUnits.Day, 0);
		private RetentionInterval _WeeklyRetention = new RetentionInterval(RetentionUnits.Week, 0);
		private RetentionInterval _MonthlyRetention = new RetentionInterval(RetentionUnits.Month, 0);
		private RetentionInterval _YearlyRetention = new RetentionInterval(RetentionUnits.Year, 0);
		
		/// <summary>
		/// Subscribes to the four default intervals; once an interval is replaced, the property
		/// setters take over subscribing and unsubscribing.
		/// </summary>
		public DataRetentionScheme()
		{
			if (_DailyRetention != null)
				_DailyRetention.PropertyChanged += OnRetentionIntervalChanged;
			if (_WeeklyRetention != null)
				_WeeklyRetention.PropertyChanged += OnRetentionIntervalChanged;
			if (_MonthlyRetention != null)
				_MonthlyRetention.PropertyChanged += OnRetentionIntervalChanged;
			if (_YearlyRetention != null)
				_YearlyRetention.PropertyChanged += OnRetentionIntervalChanged;
		}

		/// <summary>
		/// Each interval and day is copied rather than shared. Model is assigned while Days is
		/// still empty, so OnModelChanged rewrites nothing and the copied days keep their source
		/// event types. This constructor does not chain to the parameterless one, so with a null
		/// source the default intervals carry no handlers.
		/// </summary>
		public DataRetentionScheme(DataRetentionScheme source)
		{
			if (source != null)
			{
				this.Id = source.Id;
				this.IntervalFlags = source.IntervalFlags;
				this.DailyRetention = new RetentionInterval(source.DailyRetention);
				this.WeeklyRetention = new RetentionInterval(source.WeeklyRetention);
				this.MonthlyRetention = new RetentionInterval(source.MonthlyRetention);
				this.YearlyRetention = new RetentionInterval(source.YearlyRetention);
				this.Model = source.Model;
				foreach (var day in source.Days)
					Days.Add(new DataRetentionDay(day));
			}
		}

		/// <summary>
		/// Model is assigned before the target's days are cleared, so OnModelChanged first rewrites
		/// the target's old days, which are then discarded and replaced by copies.
		/// </summary>
		public void ApplyTo(DataRetentionScheme target)
		{
			if (target != null)
			{
				target.Id = this.Id;
				target.IntervalFlags = this.IntervalFlags;
				target.DailyRetention = new RetentionInterval(this.DailyRetention);
				target.WeeklyRetention = new RetentionInterval(this.WeeklyRetention);
				target.MonthlyRetention = new RetentionInterval(this.MonthlyRetention);
				target.YearlyRetention = new RetentionInterval(this.YearlyRetention);
				target.IsUserDefined = this.IsUserDefined;
				target.Model = this.Model;

				target.Days.Clear();
				foreach (var day in Days)
					target.Days.Add(new DataRetentionDay(day));
			}
		}

		public string Id
		{
			get { return _Id; }
			set { SetProperty(ref _Id, value, "Id"); }
		}

		/// <summary>
		/// The getter never returns null; assigning null just leads to a fresh empty collection on
		/// the next read.
		/// </summary>
		public ObservableCollection<DataRetentionDay> Days
		{
			get
			{
				// Lazy allocation
				if (_Days == null)
					_Days = new ObservableCollection<DataRetentionDay>();
				return _Days;
			}

			set { SetProperty(ref _Days, value, "Days"); }
		}

		public DataRetentionIntervalFlags IntervalFlags
		{
			get { return _IntervalFlags; }
			set { SetProperty(ref _IntervalFlags, value, "IntervalFlags"); }
		}

		public DataRetentionSchemeModels Model
		{
			get { return _Model; }
			set
			{
				// OnModelChanged is handed to SetProperty so the day list is converted to the new
				// model.
				SetProperty(ref _Model, value, OnModelChanged, "Model");
			}
		}

		public RetentionInterval DailyRetention
		{
			get { return _DailyRetention; }
			// The old interval is detached before replacement, so edits to a discarded instance no
			// longer raise DailyRetention on this scheme.
			set
			{
				// Unbinds the property changed event
				if (_DailyRetention != null)
					_DailyRetention.PropertyChanged -= OnRetentionIntervalChanged;

				SetProperty(ref _DailyRetention, value, "DailyRetention");

				// Rebinds property changed event
				if (_DailyRetention != null)
					_DailyRetention.PropertyChanged += OnRetentionIntervalChanged;
			}
		}

		public RetentionInterval WeeklyRetention
		{
			get { return _WeeklyRetention; }
			set
			{
				// Unbinds the property changed event
				if (_WeeklyRetention != null)
					_WeeklyRetention.PropertyChanged -= OnRetentionIntervalChanged;

				SetProperty(ref _WeeklyRetention, value, "WeeklyRetention");
				RaiseDisplayNameChanged();

				// Rebinds property changed event
				if (_WeeklyRetention != null)
					_WeeklyRetention.PropertyChanged += OnRetentionIntervalChanged;
			}
		}

		public RetentionInterval MonthlyRetention
		{
			get { return _MonthlyRetention; }
			set
			{
				// Unbinds the property changed event
				if (_MonthlyRetention != null)
					_MonthlyRetention.PropertyChanged -= OnRetentionIntervalChanged;

				SetProperty(ref _MonthlyRetention, value, "MonthlyRetention");
				RaiseDisplayNameChanged();

				// Rebinds property changed event
				if (_MonthlyRetention != null)
					_MonthlyRetention.PropertyChanged += OnRetentionIntervalChanged;
			}
		}

		public RetentionInterval YearlyRetention
		{
			get { return _YearlyRetention; }
			set
			{
				// Unbinds the property changed event
				if (_YearlyRetention != null)
					_YearlyRetention.PropertyChanged -= OnRetentionIntervalChanged;

				SetProperty(ref _YearlyRetention, value, "YearlyRetention");
				RaiseDisplayNameChanged();


				// Rebinds property changed event
				if (_YearlyRetention != null)
					_YearlyRetention.PropertyChanged += OnRetentionIntervalChanged;
			}
		}

		/// <summary>
		/// Re-raises a change inside an interval as a change of whichever property currently holds
		/// that instance; a sender matching none of the four is ignored.
		/// </summary>
		private void OnRetentionIntervalChanged(object sender, PropertyChangedEventArgs e)
		{
			// Determine which interval has fired the re-bound event
			if (sender == _DailyRetention)
				RaisePropertyChanged("DailyRetention");
			else if (sender == _WeeklyRetention)
				RaisePropertyChanged("WeeklyRetention");
			else if (sender == _MonthlyRetention)
				RaisePropertyChanged("MonthlyRetention");
			else if (sender == _YearlyRetention)
				RaisePropertyChanged("YearlyRetention");
		}

		private bool _IsUserDefined;
		public bool IsUserDefined
		{
			get { return _IsUserDefined; }
			set { SetProperty(ref _IsUserDefined, value, "IsUserDefined"); }
		}

		/// <summary>
		/// Converts existing days to the new model. Under Differential, incremental days become
		/// differential, and under Incremental the reverse. A synthetic day becomes Full when its
		/// Day number is a multiple of 7, otherwise it takes the model's partial type. For example,
		/// switching to Differential turns synthetic day 14 into Full and synthetic day 3 into
		/// Differential. Under Synthetic, every day with an event becomes Synthetic. None days stay
		/// None under every model.
		/// </summary>
		private void OnModelChanged()
		{
			for (int i = 0; i < Days.Count; i++)
			{
				DataRetentionDay item = Days[i];

				if (Model == DataRetentionSchemeModels.Differential)
				{
					if (item.EventType == DataRetentionEventTypes.Incremental)
						item.EventType = DataRetentionEventTypes.Differential;
					if (item.EventType == DataRetentionEventTypes.Synthetic)
						item.EventType = (item.Day % 7 == 0) ? DataRetentionEventTypes.Full : DataRetentionEventTypes.Differential;
				}
				else if (Model == DataRetentionSchemeModels.Incremental)
				{
					if (item.EventType == DataRetentionEventTypes.Differential)
						item.EventType = DataRetentionEventTypes.Incremental;
					if (item.EventType == DataRetentionEventTypes.Synthetic)
						item.EventType = (item.Day % 7 == 0) ? DataRetentionEventTypes.Full : DataRetentionEventTypes.Incremental;
				}
				else if (Model == DataRetentionSchemeModels.Synthetic)
				{
					if (item.EventType != DataRetentionEventTypes.None)
						item.EventType = DataRetentionEventTypes.Synthetic;
				}
			}

			RaiseDisplayNameChanged();
		}

		public bool HasInterval(DataRetentionIntervalFlags which)
		{
			// True only when every bit of which is set, so a multi-bit mask needs all of them and
			// an empty mask is always true.
			return (IntervalFlags & which) == which;
		}

		public void EnableInterval(DataRetentionIntervalFlags which, bool enable)
		{
			if (enable)
				EnableInterval(which);
			else
				DisableInterval(which);
		}

		public void EnableInterval(DataRetentionIntervalFlags which)
		{
			IntervalFlags |= which;
			RaiseDisplayNameChanged();
		}

		public void DisableInterval(DataRetentionIntervalFlags which)
		{
			// Clears only the bits in which and keeps the rest: with weekly and monthly limits
			// set, disabling weekly leaves monthly.
			IntervalFlags = (DataRetentionIntervalFlags)(short)((ushort)IntervalFlags & ~(ushort)which);
			RaiseDisplayNameChanged();
		}

		/// <summary>
		/// Computed from ToString; the setter discards any value, and JsonIgnore keeps this text
		/// out of serialized JSON.
		/// </summary>
		[JsonIgnore]
		public string DisplayName
		{
			get { return ToString(); }
			set { }
		}

		private void RaiseDisplayNameChanged()
		{
			RaisePropertyChanged("DisplayName");
		}

		/// <summary>
		/// Equality - compares the internal collection of days, the interval flags and the weekly, monthly and yearly retention intervals
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is DataRetentionScheme)
			{
				// Days are matched by membership through Contains, so DataRetentionDay's own
				// equality decides. Equal counts plus two-way containment accept lists in a
				// different order, and also lists whose repeated entries differ. Id, Model,
				// DailyRetention and IsUserDefined take no part.
				DataRetentionScheme other = obj as DataRetentionScheme;

				// Compare list sizes, and then every element in other.Days with this.Days
				if (other.Days.Count != Days.Count)
					return false;

				// Any day on the other object not in local means a mismatch
				if (other.Days.Where(item => !Days.Contains(item)).Count() > 0)
					return false;

				// Any day on the local object not in other means a mismatch
				if (Days.Where(item => !other.Days.Contains(item)).Count() > 0)
					return false;

				// Compare anything else of note
				return (other.IntervalFlags == IntervalFlags) &&
					   (other.WeeklyRetention.Equals(WeeklyRetention)) &&
					   (other.MonthlyRetention.Equals(MonthlyRetention)) &&
					   (other.YearlyRetention.Equals(YearlyRetention));
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Hash Code
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}


		/// <summary>
		/// Report the scheme in a human-readable format
		/// </summary>
		public override string ToString()
		{
			// Example: AsIncremental(14, true, false, false, 2) gives "14 Days", then "Fulls +
			// Incrementals" from the 12 incremental days. Days 0 and 7 carry Weekly with a value
			// of 2, which adds "Weekly Fulls for " plus the interval's text. Incrementals win the
			// label when both partial types are present.
			List<string> parts = new List<string>();
			parts.Add(string.Format("{0} Days", Days.Count));

			// With no event on any day, no Fulls label is added.
			if (Days.Where(day => day.EventType != DataRetentionEventTypes.None).Count() > 0)
			{
				if (Model == DataRetentionSchemeModels.Synthetic)
				{
					parts.Add("Synthetic");
				}
				else
				{
					int incrementalDays = DailyCountByEvent(DataRetentionEventTypes.Incremental);
					int differentialDays = DailyCountByEvent(DataRetentionEventTypes.Differential);

					if (incrementalDays > 0 || differentialDays > 0)
					{
						string other = incrementalDays > 0 ? " + Incrementals" : " + Differentials";
						parts.Add("Fulls" + other);
					}
					else
					{
						parts.Add("Fulls");
					}
				}
			}

			if (Model != DataRetentionSchemeModels.Synthetic)
			{
				int weeklyDays = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Weekly)).Count();
				int monthlyDays = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Monthly)).Count();
				int annualDays = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Annual)).Count();

				if (weeklyDays > 0)
				{
					if (WeeklyRetention.Value == 0)
						parts.Add("Weekly Fulls");
					else
						parts.Add("Weekly Fulls for " + WeeklyRetention.ToString(RetentionUnits.Week));
				}

				if (monthlyDays > 0)
				{
					if (MonthlyRetention.Value == 0)
						parts.Add("Monthly Fulls");
					else
						parts.Add("Monthly Fulls for " + MonthlyRetention.ToString(RetentionUnits.Month));
				}


				if (annualDays > 0)
				{
					if (YearlyRetention.Value == 0)
						parts.Add("Yearly Fulls");
					else
						parts.Add("Yearly Fulls for " + YearlyRetention.ToString(RetentionUnits.Year));
				}
			}
			return string.Join(", ", parts);
		}


		/// <summary>
		/// Sets a specific day to have a distinct configuration
		/// </summary>
		public void Set(int dayIndex, DataRetentionEventTypes eventType, DataRetentionDayFlags flags)
		{
			// Looks a day up by its Day value, not its position. A missing day is appended at the
			// end, so the list is not kept in Day order. Set replaces the flags, while Append ORs
			// them in.
			var day = Days.Where(item => item.Day == dayIndex).FirstOrDefault();
			if (day == null)
			{
				day = new DataRetentionDay(dayIndex, eventType, flags);
				Days.Add(day);
			}
			else
			{
				day.EventType = eventType;
				day.Flags = flags;
			}
		}


		/// <summary>
		/// Sets flags on the target day
		/// </summary>
		public void SetFlags(int dayIndex, DataRetentionDayFlags flags)
		{
			// An unknown dayIndex is ignored.
			var day = Days.Where(item => item.Day == dayIndex).FirstOrDefault();
			if (day != null)
				day.Flags |= flags;
		}


		/// <summary>
		/// If the day exists, updates it. Otherwise, adds a new day
		/// </summary>
		public void Append(int dayIndex, DataRetentionEventTypes eventType, DataRetentionDayFlags flags)
		{
			// An existing Weekly day appended with Monthly ends up with both flags, while its
			// event type is overwritten.
			var day = Days.Where(item => item.Day == dayIndex).FirstOrDefault();
			if (day == null)
			{
				day = new DataRetentionDay(dayIndex, eventType, flags);
				Days.Add(day);
			}
			else
			{
				day.EventType = eventType;
				day.Flags |= flags;
			}
		}


		/// <summary>
		/// Only appends or removes enough days to match the target
		/// </summary>
		public void ResizeTo(uint days)
		{
			// Trims from the end, so the survivors are the first days by position. New days take
			// the current count as their Day number, which assumes existing days are numbered
			// 0..n-1.
			if (Days.Count != days)
			{
				// Remove any days outside the scope of the collection
				while (Days.Count > days)
					Days.RemoveAt(Days.Count - 1);

				// Add any days needed to fulfill the scope of the collection
				while (Days.Count < days)
				{
					// New days are numbered by the current count.
					int nextIndex = Days.Count;
					var day = new DataRetentionDay(nextIndex, DataRetentionEventTypes.None);
					Days.Add(day);

					// If this canidate day exists in the weekly cycle, mimic it
					int weeklyIndex = nextIndex % 7;
					// Copies from the day at position nextIndex % 7, so the first week acts as a
					// template. Growing from 7 to 10 days gives days 7, 8 and 9 the event types
					// and flags of days 0, 1 and 2. Below 7 days, a new day copies itself and
					// stays None.
					if (weeklyIndex >= 0 && weeklyIndex != Days.Count)
					{
						day.EventType = Days[weeklyIndex].EventType;
						day.Flags = Days[weeklyIndex].Flags;
					}
				}
			}
		}

		public void FillDays(int count, DataRetentionEventTypes eventType, DataRetentionDayFlags flags)
		{
			// Discards all existing days; a count of zero or less leaves the list empty.
			Days.Clear();
			for (int i = 0; i < count; i++)
			{
				Days.Add(new DataRetentionDay(i, eventType, flags));
			}
		}



		/// <summary>
		/// Counts days by event type
		/// </summary>
		private int DailyCountByEvent(DataRetentionEventTypes eventType)
		{
			return Days.Where(item => (item.EventType == eventType)).Count();
		}


		/// <summary>
		/// Applies a 'weekly' configuration
		/// </summary>
		public static DataRetentionScheme AsWeekly(int cycleDayLength)
		{
			// Adds only days 0, 7, 14 and so on, so Day numbers don't match positions. For
			// example, 15 gives three entries: days 0, 7 and 14. Model stays at its default, and
			// one week of weekly retention is set.
			var scheme = new DataRetentionScheme();

			for (int i = 0; i < cycleDayLength; i++)
			{
				if (i % 7 == 0)
				{
					var day = new DataRetentionDay(i, DataRetentionEventTypes.Full, DataRetentionDayFlags.Weekly);
					scheme.Days.Add(day);
				}
			}

			scheme.EnableInterval(DataRetentionIntervalFlags.WeeklyLimit);
			scheme.WeeklyRetention = new RetentionInterval(RetentionUnits.Week, 1);
			scheme.MonthlyRetention = new RetentionInterval(RetentionUnits.Month, 0);
			scheme.YearlyRetention = new RetentionInterval(RetentionUnits.Year, 0);

			return scheme;
		}


		public static DataRetentionScheme AsIncremental(int cycleDayLength, bool enableWeekly, bool enableMonthly, bool enableYearly, int retainWeekly = 0, int retainMonthly = 0, int retainYearly = 0)
		{
			var scheme = new DataRetentionScheme();
			scheme.Model = DataRetentionSchemeModels.Incremental;

			for (int i = 0; i < cycleDayLength; i++)
			{
				var day = new DataRetentionDay(i, DataRetentionEventTypes.None, DataRetentionDayFlags.None);
				scheme.Days.Add(day);

				// Every seventh day from day 0 is a full with the requested keep flags, and the
				// rest are incrementals. Model was set while Days was empty, so nothing was
				// rewritten.
				if (i % 7 == 0)
				{
					day.EventType = DataRetentionEventTypes.Full;
					if (enableWeekly)
						day.Flags |= DataRetentionDayFlags.Weekly;
					if (enableMonthly)
						day.Flags |= DataRetentionDayFlags.Monthly;
					if (enableYearly)
						day.Flags |= DataRetentionDayFlags.Annual;
				}
				else
				{
					day.EventType = DataRetentionEventTypes.Incremental;
				}
			}


			// A limit is enabled when its flag is requested or its retention is positive;
			// otherwise it is left unchanged.
			if (enableWeekly || retainWeekly > 0)
				scheme.EnableInterval(DataRetentionIntervalFlags.WeeklyLimit);
			if (enableMonthly || retainMonthly > 0)
				scheme.EnableInterval(DataRetentionIntervalFlags.MonthlyLimit);
			if (enableYearly || retainYearly > 0)
				scheme.EnableInterval(DataRetentionIntervalFlags.YearlyLimit);

			scheme.WeeklyRetention = new RetentionInterval(RetentionUnits.Week, retainWeekly);
			scheme.MonthlyRetention = new RetentionInterval(RetentionUnits.Month, retainMonthly);
			scheme.YearlyRetention = new RetentionInterval(RetentionUnits.Year, retainYearly);

			return scheme;
		}


		public static DataRetentionScheme AsFullsMinimal(int cycleDayLength, int weeklyRetention = 0, int monthlyRetention = 0, int annualRetention = 0)
		{
			var scheme = new DataRetentionScheme();
			scheme.Model = DataRetentionSchemeModels.Incremental;

			for (int i = 0; i < cycleDayLength; i++)
			{
				// Only every seventh day is a full, the rest have no event, yet the keep flags go
				// onto every day whose retention is positive.
				DataRetentionEventTypes eventType = (i % 7 == 0) ? DataRetentionEventTypes.Full : DataRetentionEventTypes.None;
				DataRetentionDayFlags flags = DataRetentionDayFlags.None;

				if (weeklyRetention > 0)
					flags |= DataRetentionDayFlags.Weekly;
				if (monthlyRetention > 0)
					flags |= DataRetentionDayFlags.Monthly;
				if (annualRetention > 0)
					flags |= DataRetentionDayFlags.Annual;

				var day = new DataRetentionDay(i, eventType, flags);
				scheme.Days.Add(day);
			}



			scheme.EnableInterval(DataRetentionIntervalFlags.WeeklyLimit, weeklyRetention > 0);
			scheme.EnableInterval(DataRetentionIntervalFlags.MonthlyLimit, monthlyRetention > 0);
			scheme.EnableInterval(DataRetentionIntervalFlags.YearlyLimit, annualRetention > 0);

			scheme.WeeklyRetention = new RetentionInterval(RetentionUnits.Week, weeklyRetention);
			scheme.MonthlyRetention = new RetentionInterval(RetentionUnits.Month, monthlyRetention);
			scheme.YearlyRetention = new RetentionInterval(RetentionUnits.Year, annualRetention);


			return scheme;
		}


		public static DataRetentionScheme AsFulls(int cycleDayLength)
		{
			var scheme = new DataRetentionScheme();
			scheme.Model = DataRetentionSchemeModels.Incremental;

			for (int i = 0; i < cycleDayLength; i++)
			{
				// Every day is a full without keep flags, all limits are cleared and all
				// retentions are zero.
				var day = new DataRetentionDay(i, DataRetentionEventTypes.Full, DataRetentionDayFlags.None);
				scheme.Days.Add(day);
			}
			scheme.EnableInterval(DataRetentionIntervalFlags.WeeklyLimit, false);
			scheme.EnableInterval(DataRetentionIntervalFlags.MonthlyLimit, false);
			scheme.EnableInterval(DataRetentionIntervalFlags.YearlyLimit, false);
			scheme.WeeklyRetention = new RetentionInterval(RetentionUnits.Week, 0);
			scheme.MonthlyRetention = new RetentionInterval(RetentionUnits.Month, 0);
			scheme.YearlyRetention = new RetentionInterval(RetentionUnits.Year, 0);

			return scheme;
		}


		public int DailyFullCount
		{
			get { return Days.Where(item => (item.EventType == DataRetentionEventTypes.Full)).Count(); }
		}


		/// <summary>
		/// Rough estimate of how many full copies of a data set will be retained using this scheme.
		/// </summary>
		public int TotalFullCount
		{
			get
			{
				// Built up cumulatively. It starts from the days counted by HasAnyFull. Then, for
				// each of weekly, monthly and yearly, any retention value beyond the number of
				// days carrying that flag is added. If HasAnyFull counts 2 days, both flagged
				// Weekly, weekly retention 4 gives 2 + (4 − 2) = 4. A monthly retention of 3 with
				// no Monthly days then makes 7.
				int dailyFulls = Days.Where(item => item.HasAnyFull).Count();

				int weeklyCount = Days.Where(item => item.HasFlag(DataRetentionDayFlags.Weekly)).Count();
				int weeklyFulls = dailyFulls + Math.Max(WeeklyRetention.Value - weeklyCount, 0);

				int monthlyCount = Days.Where(item => item.HasFlag(DataRetentionDayFlags.Monthly)).Count();
				int monthlyFulls = weeklyFulls + Math.Max(MonthlyRetention.Value - monthlyCount, 0);
				
				int annualCount = Days.Where(item => item.HasFlag(DataRetentionDayFlags.Annual)).Count();
				int yearlyFulls = monthlyFulls + Math.Max(YearlyRetention.Value - annualCount, 0);

				return yearlyFulls;
			}
		}




		/// <summary>
		/// Rough estimate of how many incremental/differential copies of a data set will be retained using this scheme.
		/// </summary>
		public int TotalIncrementalCount
		{
			get { return Days.Where(day => (day.EventType == DataRetentionEventTypes.Incremental || day.EventType == DataRetentionEventTypes.Differential)).Count(); }
		}


		public void AutoSetIntervalFlags()
		{
			// DailyLimit follows whether any day has an event, and the other limits follow the
			// Weekly, Monthly and Annual day flags.
			int dayCount = Days.Where(day => (day.EventType != DataRetentionEventTypes.None)).Count();
			int weeklyCount = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Weekly)).Count();
			int monthlyCount = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Monthly)).Count();
			int yearlyCount = Days.Where(day => day.HasFlag(DataRetentionDayFlags.Annual)).Count();

			EnableInterval(DataRetentionIntervalFlags.DailyLimit, dayCount > 0);
			EnableInterval(DataRetentionIntervalFlags.WeeklyLimit, weeklyCount > 0);
			EnableInterval(DataRetentionIntervalFlags.MonthlyLimit, monthlyCount > 0);
			EnableInterval(DataRetentionIntervalFlags.YearlyLimit, yearlyCount > 0);

			RaiseDisplayNameChanged();
		}


		public void EmitWarnings(IList<string> list)
		{
			if (list != null)
			{
				// Earlier content is cleared. Only the Incremental model is checked. The first day
				// with an event, in list order rather than Day order, must be a full, and every
				// day with keep flags must be a full. The no-warnings message is added when
				// nothing was found, so a non-null list never comes back empty.
				list.Clear();

				if (Model == DataRetentionSchemeModels.Incremental)
				{
					var item = Days.Where(day => day.EventType != DataRetentionEventTypes.None).FirstOrDefault();
					if (item != null)
					{
						if (item.EventType != DataRetentionEventTypes.Full)
							list.Add(LanguageResources.DataRetentionScheme_Incremental_FirstEventNotFull);
					}

					if (Days.Where(day => (day.EventType != DataRetentionEventTypes.Full) && (day.Flags != DataRetentionDayFlags.None)).Count() > 0)
					{
						list.Add(LanguageResources.DataRetentionScheme_Incremental_FullAlignment);
					}

				}

				if (list.Count == 0)
					list.Add(LanguageResources.DataRetentionScheme_NoWarnings);

			}
		}


		public DataRetentionScheme Clone()
		{
			// The initializer assigns Days before Model, so OnModelChanged runs on an empty list
			// and the days copied below keep their event types.
			var clone = new DataRetentionScheme()
			{
				Days = new ObservableCollection<DataRetentionDay>(),
				Id = Id,
				IntervalFlags = IntervalFlags,
				Model = Model,
				DailyRetention = new RetentionInterval(DailyRetention),
				MonthlyRetention = new RetentionInterval(MonthlyRetention),
				WeeklyRetention = new RetentionInterval(WeeklyRetention),
				YearlyRetention = new RetentionInterval(YearlyRetention)
			};

			for (int i = 0; i < Days.Count; i++)
			{
				clone.Days.Add(new DataRetentionDay(Days[i]));
			}

			return clone;
		}
	}
}
