/*
 * Models a weekly replication schedule as seven per-day entries, each holding a day and an enabled
 * flag. Every day property creates a disabled entry on first read, so callers can read any day
 * without null checks. The copy constructor builds a new entry for each day, so Clone returns a
 * schedule whose day objects are separate from the source's. ToString reports which days are
 * enabled.
 */
using VallaNo.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
    [Serializable]
    public class ReplicationSchedule : Bindable
    {
        public ReplicationSchedule() { }

        /// <summary>
        /// Reads the source through its getters, so any day the source never created arrives here
        /// as a new disabled entry; a null source throws NullReferenceException on the first read.
        /// </summary>
        public ReplicationSchedule(ReplicationSchedule source)
        {
            Sunday = new ReplicationScheduleDay(source.Sunday);
            Monday = new ReplicationScheduleDay(source.Monday);
            Tuesday = new ReplicationScheduleDay(source.Tuesday);
            Wednesday = new ReplicationScheduleDay(source.Wednesday);
            Thursday = new ReplicationScheduleDay(source.Thursday);
            Friday = new ReplicationScheduleDay(source.Friday);
            Saturday = new ReplicationScheduleDay(source.Saturday);
        }

        public ReplicationSchedule Clone()
        {
            return new ReplicationSchedule(this);
        }

        private ReplicationScheduleDay _Sunday;
        public ReplicationScheduleDay Sunday
        {
            // The null-coalescing assignment makes this getter never return null: if the field is
            // null, it is filled with a disabled Sunday entry, which is then kept.
            get { return _Sunday ?? (_Sunday = new ReplicationScheduleDay(DayOfWeek.Sunday, false)); }
            set { SetProperty(ref _Sunday, value); }
        }

        private ReplicationScheduleDay _Monday;
        public ReplicationScheduleDay Monday
        {
            get { return _Monday ?? (_Monday = new ReplicationScheduleDay(DayOfWeek.Monday, false)); }
            set { SetProperty(ref _Monday, value); }
        }

        private ReplicationScheduleDay _Tuesday;
        public ReplicationScheduleDay Tuesday
        {
            get { return _Tuesday ?? (_Tuesday = new ReplicationScheduleDay(DayOfWeek.Tuesday, false)); }
            set { SetProperty(ref _Tuesday, value); }
        }

        private ReplicationScheduleDay _Wednesday;
        public ReplicationScheduleDay Wednesday
        {
            get { return _Wednesday ?? (_Wednesday = new ReplicationScheduleDay(DayOfWeek.Wednesday, false)); }
            set { SetProperty(ref _Wednesday, value); }
        }

        private ReplicationScheduleDay _Thursday;
        public ReplicationScheduleDay Thursday
        {
            get { return _Thursday ?? (_Thursday = new ReplicationScheduleDay(DayOfWeek.Thursday, false)); }
            set { SetProperty(ref _Thursday, value); }
        }

        private ReplicationScheduleDay _Friday;
        public ReplicationScheduleDay Friday
        {
            get { return _Friday ?? (_Friday = new ReplicationScheduleDay(DayOfWeek.Friday, false)); }
            set { SetProperty(ref _Friday, value); }
        }

        private ReplicationScheduleDay _Saturday;
        public ReplicationScheduleDay Saturday
        {
            get { return _Saturday ?? (_Saturday = new ReplicationScheduleDay(DayOfWeek.Saturday, false)); }
            set { SetProperty(ref _Saturday, value); }
        }

        /// <summary>
        /// Builds a new instance on every access, so changing the returned schedule does not affect
        /// later reads of Empty.
        /// </summary>
        public static ReplicationSchedule Empty { get { return new ReplicationSchedule(); } }

        public override string ToString()
        {
            // Days are checked from Sunday to Saturday, so output keeps that order whatever order
            // they were enabled in.
            var enabled = new List<DayOfWeek>();
            if (this.Sunday.Enabled == true) { enabled.Add(DayOfWeek.Sunday); }
            if (this.Monday.Enabled == true) { enabled.Add(DayOfWeek.Monday); }
            if (this.Tuesday.Enabled == true) { enabled.Add(DayOfWeek.Tuesday); }
            if (this.Wednesday.Enabled == true) { enabled.Add(DayOfWeek.Wednesday); }
            if (this.Thursday.Enabled == true) { enabled.Add(DayOfWeek.Thursday); }
            if (this.Friday.Enabled == true) { enabled.Add(DayOfWeek.Friday); }
            if (this.Saturday.Enabled == true) { enabled.Add(DayOfWeek.Saturday); }

            if (enabled.Count == 0)
            {
                // For example, a schedule with no enabled days gives "(None)", while one with only
                // Monday and Friday enabled gives "Monday,Friday", because string.Join writes each
                // DayOfWeek by its enum name.
                return "(None)";
            }
            else
            {
                return string.Join(",", enabled);
            }
        }
    }

    public class ReplicationScheduleDay : Bindable
    {
        /// <summary>
        /// Leaves Day at the enum default, Sunday, and Enabled false.
        /// </summary>
        public ReplicationScheduleDay() { }

        /// <summary>
        /// Copies both values into a new object, so later changes to either entry do not reach the
        /// other; a null argument throws NullReferenceException.
        /// </summary>
        public ReplicationScheduleDay(ReplicationScheduleDay other)
            : this(other.Day, other.Enabled) { }

        public ReplicationScheduleDay(DayOfWeek day) : this(day, false) { }

        public ReplicationScheduleDay(DayOfWeek day, bool enabled)
        {
            // Writes the backing fields directly instead of going through the property setters, so
            // construction does not call SetProperty.
            _Day = day;
            _Enabled = enabled;
        }

        private DayOfWeek _Day;
        public DayOfWeek Day
        {
            get { return _Day; }
            set { SetProperty(ref _Day, value); }
        }

        private bool _Enabled;
        public bool Enabled
        {
            get { return _Enabled; }
            set { SetProperty(ref _Enabled, value); }
        }
    }
}
