/*
 * Keeps one value of type T per day of the week. WeekSchedule<T> holds seven WeekScheduleDay<T>
 * objects, each a bindable pair of DayOfWeek and value. It exposes them as properties and as a
 * Sunday-first list, and compares two schedules day by day. WeekScheduleDay<T> compares by day and
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Data {
	// ======================================
	// { Day of Week generic collection type
	// ======================================

	[ Serializable ]
	public class WeekSchedule<T> : Bindable, IWeekSchedule
	{
		// =================
		// { Day internals }
		// =================

		private System.Collections.ObjectModel.ObservableCollection<WeekScheduleDay<T>>
			_Days;

		/// <summary>
		/// Each day is created with a default(T) value, so a schedule built with the parameterless
		/// constructor has all seven days present from the start.
		/// </summary>
		private WeekScheduleDay<T>
			_Sunday		= new WeekScheduleDay<T>(DayOfWeek.Sunday),
			_Monday		= new WeekScheduleDay<T>(DayOfWeek.Monday),
			_Tuesday	= new WeekScheduleDay<T>(DayOfWeek.Tuesday),
			_Wednesday	= new WeekScheduleDay<T>(DayOfWeek.Wednesday),
			_Thursday	= new WeekScheduleDay<T>(DayOfWeek.Thursday),
			_Friday		= new WeekScheduleDay<T>(DayOfWeek.Friday),
			_Saturday	= new WeekScheduleDay<T>(DayOfWeek.Saturday);

		public WeekSchedule()
		{

		}

		/// <summary>
		/// Builds new day objects with the source's Day and Value through the property setters,
		/// replacing the defaults made by the field initializers. A reference-type Value is shared,
		/// not cloned.
		/// </summary>
		public WeekSchedule(WeekSchedule<T> source)
		{
			Sunday		= new WeekScheduleDay<T>(source.Sunday.Day,		source.Sunday.Value);
			Saturday	= new WeekScheduleDay<T>(source.Saturday.Day,	source.Saturday.Value);
			Monday		= new WeekScheduleDay<T>(source.Monday.Day,		source.Monday.Value);
			Tuesday		= new WeekScheduleDay<T>(source.Tuesday.Day,	source.Tuesday.Value);
			Wednesday	= new WeekScheduleDay<T>(source.Wednesday.Day,	source.Wednesday.Value);
			Thursday	= new WeekScheduleDay<T>(source.Thursday.Day,	source.Thursday.Value);
			Friday		= new WeekScheduleDay<T>(source.Friday.Day,		source.Friday.Value);
		}

		#region | Properties |

		public WeekScheduleDay<T>		Sunday
		{
			get { return _Sunday; }
			set { SetProperty(ref _Sunday, value); }
		}

		public WeekScheduleDay<T>		Monday
		{
			get { return _Monday; }
			set { SetProperty(ref _Monday, value); }
		}

		public WeekScheduleDay<T>		Tuesday
		{
			get { return _Tuesday; }
			set { SetProperty(ref _Tuesday, value); }
		}

		public WeekScheduleDay<T>		Wednesday
		{
			get { return _Wednesday; }
			set { SetProperty(ref _Wednesday, value); }
		}

		public WeekScheduleDay<T>		Thursday
		{
			get { return _Thursday; }
			set { SetProperty(ref _Thursday, value); }
		}

		public WeekScheduleDay<T>		Friday
		{
			get { return _Friday; }
			set { SetProperty(ref _Friday, value); }
		}

		public WeekScheduleDay<T>		Saturday
		{
			get { return _Saturday; }
			set { SetProperty(ref _Saturday, value); }
		}

		public IList<WeekScheduleDay<T>> Days
		{
			get
			{
				// The list is filled from the day fields on the first read only. Replacing a day
				// through its property afterwards leaves the earlier object in this list.
				if (_Days == null)
				{
					_Days = new System.Collections.ObjectModel.ObservableCollection<WeekScheduleDay<T>>();
					_Days.Add(_Sunday);
					_Days.Add(_Monday);
					_Days.Add(_Tuesday);
					_Days.Add(_Wednesday);
					_Days.Add(_Thursday);
					_Days.Add(_Friday);
					_Days.Add(_Saturday);
				}

				return _Days;
			}
		}

		IList<IWeekScheduleDay> IWeekSchedule.Days
		{
			// Builds a new list on each read, so changes to the returned list do not reach the
			// schedule.
			get { return Days.Cast<IWeekScheduleDay>().ToList(); }
		}

		#endregion

		#region | Methods |
		
		#region | Object overrides |

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Two schedules are equal when each of the seven days is equal by
			// WeekScheduleDay<T>.Equals; any other object falls back to the base comparison.
			if (obj is WeekSchedule<T>)
			{
				var sched = (WeekSchedule<T>)obj;

				return
					sched.Sunday.Equals(Sunday)
					&& sched.Monday.Equals(Monday)
					&& sched.Tuesday.Equals(Tuesday)
					&& sched.Wednesday.Equals(Wednesday)
					&& sched.Thursday.Equals(Thursday)
					&& sched.Friday.Equals(Friday)
					&& sched.Saturday.Equals(Saturday)
					;
			}
			else
				return base.Equals(obj);
		}

		#endregion

		#endregion
	}

	[ Serializable ]
	public class WeekScheduleDay<T> : Bindable, IWeekScheduleDay
	{
		private DayOfWeek
			_Day;

		private T
			_Value;
		
		/// <summary>
		/// The value starts as default(T), such as null for a reference type or 0 for an int.
		/// </summary>
		public WeekScheduleDay(DayOfWeek day)
			: this(day, default(T))
		{

		}

		public WeekScheduleDay(DayOfWeek day, T value)
		{
			Day		= day;
			Value	= value;
		}

		#region | Properties |

		public DayOfWeek		Day
		{
			get { return _Day; }
			set { SetProperty(ref _Day, value); }
		}

		public T				Value
		{
			get { return _Value; }
			set { SetProperty(ref _Value, value); }
		}

		#endregion

		#region | Methods |

		#region | Object overrides |

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is WeekScheduleDay<T>)
			{
				var day = (WeekScheduleDay<T>)obj;

				// The days must match first; values are then compared with object.Equals, so two
				// null values count as equal.
				if (day.Day == Day)
					return object.Equals(day.Value, Value);
				else
					return false;
			}
			else
				return base.Equals(obj);
		}

		public override string ToString()
		{
			// A null value yields an empty string instead of calling Value.ToString().
			if (Value == null)
				return string.Empty;

			return Value.ToString();
		}

		#endregion

		#endregion
	}
}
