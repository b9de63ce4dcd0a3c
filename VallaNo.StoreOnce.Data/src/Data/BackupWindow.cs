using VallaNo.Data;
using Newtonsoft.Json;
using System;

namespace VallaNo.StoreOnce.Data
{
	/// <summary>
	/// Represents both a start and end time when a node is actively recieving replication jobs
	/// </summary>
	[Serializable]
	public class BackupWindow : Bindable
	{
		/// <summary>
		/// Both parts are stored as TimeSpans; the window is a start time of day plus a length.
		/// </summary>
		private TimeSpan _StartTime;
		private TimeSpan _Duration;

		/// <summary>
		/// Basic default constructor
		/// </summary>
		public BackupWindow() : this(TimeSpan.Zero, TimeSpan.Zero) { }

		/// <summary>
		/// Constructor specifying just a duration: start time is assumed to be 00:00:00 (12 AM)
		/// </summary>
		/// <param name="duration">TimeSpan representing the maximum available replication window</param>
		public BackupWindow(TimeSpan duration) : this(TimeSpan.FromSeconds(0), duration) { }

		/// <summary>
		/// Constructor that allows setting both the start time and duration
		/// </summary>
		/// <param name="startTime">TimeSpan representing the earliest start time for backup jobs to be transmitted or written to the target host</param>
		/// <param name="duration">TimeSpan representing the maximum available window for backup jobs to be transmitted or written to the target host</param>
		public BackupWindow(TimeSpan startTime, TimeSpan duration) { this._StartTime = startTime; this._Duration = duration; }

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">BackupWindow to copy from</param>
		public BackupWindow(BackupWindow other) : this(other.StartTime, other.Duration) { }

		/// <summary>
		/// Creates a new deep copy of this object
		/// </summary>
		public BackupWindow Clone() { return new BackupWindow(this); }

		/// <summary>
		/// Empty backup window (12 AM - 12 AM)
		/// </summary>
		public static BackupWindow Empty { get { return new BackupWindow(TimeSpan.Zero, TimeSpan.Zero); } }

		/// <summary>
		/// Default Backup Window (12 AM - 12 AM)
		/// </summary>
		public static BackupWindow Default { get { return new BackupWindow(TimeSpan.Zero, TimeSpan.Zero); } }

		/// <summary>
		/// Gets or sets the earliest start time for backup jobs to be transmitted or written to the target host
		/// </summary>
		[JsonProperty]
		public TimeSpan StartTime { get { return _StartTime; } set { SetProperty(ref _StartTime, value); } }

		/// <summary>
		/// Gets or sets the maximum available window for backup jobs to be transmitted or written to the target host
		/// </summary>
		[JsonProperty]
		public TimeSpan Duration { get { return _Duration; } set { SetProperty(ref _Duration, value); } }

		/// <summary>
		/// Calculated the latest (and noncyclical) end time for backup jobs to be transmitted or written to the target host
		/// </summary>
		[JsonIgnore]
		public TimeSpan EndTime { get { return this.StartTime + this.Duration; } }

		/// <summary>
		/// Calculated end time as a time of day (wrapped around 24 hours)
		/// </summary>
		public TimeSpan CyclicalEndTime { get { return TimeSpan.FromHours(((this.StartTime + this.Duration).TotalHours % 24)); } }

		/// <summary>
		/// Check if the given time of day, <paramref name="time"/>, is within the cyclical window range
		/// </summary>
		public bool Contains(TimeSpan time)
		{
			// Every value is reduced to hours within a day, so times beyond 24 hours are wrapped
			// first.
			double checkTime = time.TotalHours % 24;
			double fromTime = this.StartTime.TotalHours % 24;
			double toTime = this.EndTime.TotalHours % 24;

			// If the window they specify reaches or crosses the cyclical barrier
			if(this.EndTime.TotalHours >= 24)
				return (checkTime >= fromTime && checkTime <= 24 || checkTime >= 0 && checkTime <= toTime);
			else
				return (checkTime >= fromTime && checkTime <= toTime); // Evaluate within a simple range
		}

		/// <summary>
		/// Check the start time and duration
		/// </summary>
		/// <param name="obj">BackupWindow to check equality with</param>
		public override bool Equals(object obj)
		{
			if (obj is BackupWindow)
			{
				BackupWindow window = (BackupWindow)obj;
				return window.StartTime == this.StartTime && window.Duration == this.Duration;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code of the BackupWindow object
		/// </summary>
		public override int GetHashCode()
		{
			// Equality is by start and duration, but the hash is by reference, so equal windows
			// can hash differently.
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns the start time and duration of the BackupWindow object
		/// </summary>
		public override string ToString()
		{
			return string.Format("Start: {0}, Duration: {1}", this.StartTime, this.Duration);
		}

		/// <summary>
		/// Compare BackupWindow Equality
		/// </summary>
		public static bool operator ==(BackupWindow val1, BackupWindow val2)
		{
			// If both are null, return true
			if (Object.Equals(val1, null) && Object.Equals(val2, null))
				return true;
			// Otherwise if either is null, return false
			else if (Object.Equals(val1, null) || Object.Equals(val2, null))
				return false;
			else
				return val1.StartTime == val2.StartTime && val1.Duration == val2.Duration;
		}

		/// <summary>
		/// Compare BackupWindow Inequality
		/// </summary>
		public static bool operator !=(BackupWindow val1, BackupWindow val2)
		{
			return !(val1 == val2);
		}
	}
}
