namespace VallaNo.Data
{
    using System;

    /// <summary>
    /// Represents a single day's retention strategy rule.
    /// </summary>
    [Serializable]
    public class DataRetentionDay : Bindable 
    {
        private DataRetentionEventTypes _EventType;
        private DataRetentionDayFlags _Flags;
        private int _Day;

        /// <summary>
        /// Default constructor for <see cref="DataRetentionDay"/>.
        /// </summary>
        public DataRetentionDay() : this(0, DataRetentionEventTypes.None) { }

        /// <summary>
        /// Constructor for <see cref="DataRetentionDay"/>.
        /// </summary>
        /// <param name="day">Day.</param>
        /// <param name="eventType">Event type.</param>
        public DataRetentionDay(int day, DataRetentionEventTypes eventType) : this(day, eventType, DataRetentionDayFlags.None) { }

        /// <summary>
        /// Constructor for <see cref="DataRetentionDay"/>.
        /// </summary>
        /// <param name="day">Day.</param>
        /// <param name="eventType">Event type.</param>
        /// <param name="flags">Flags.</param>
        public DataRetentionDay(int day, DataRetentionEventTypes eventType, DataRetentionDayFlags flags)
        {
            // Assigning through the properties raises PropertyChanged, but a new object has no
            // subscribers yet. The default constructor leaves Day at 0 and EventType and Flags at
            // None.
            Day = day;
            EventType = eventType;
            Flags = flags;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="source">Source to copy.</param>
        public DataRetentionDay(DataRetentionDay source) : this(source.Day, source.EventType, source.Flags) { }

        /// <summary>
        /// Gets/sets the type of event that should result from this day.
        /// </summary>
        public DataRetentionEventTypes EventType { get { return _EventType; } set { SetProperty(ref _EventType, value); } }

        /// <summary>
        /// Gets/sets any flags that also apply to the scheduling of this day (weekly, monthly, etc.).
        /// </summary>
        public DataRetentionDayFlags Flags { get { return _Flags; } set { SetProperty(ref _Flags, value); } }

        /// <summary>
        /// Gets/sets the day to which the semantics of this class apply.
        /// </summary>
        public int Day { get { return _Day; } set { SetProperty(ref _Day, value); } }

        /// <summary>
        /// Gets value indicating whether a full backup is required on this day.
        /// </summary>
        public bool HasAnyFull { get { return EventType == DataRetentionEventTypes.Full || HasFlag(DataRetentionDayFlags.Weekly) || HasFlag(DataRetentionDayFlags.Monthly) || HasFlag(DataRetentionDayFlags.Annual); } }

        /// <summary>
        /// Returns value indicating whether this object has the flag specified.
        /// </summary>
        /// <param name="which">Which flag to check.</param>
        /// <returns>Returns a boolean.</returns>
        public bool HasFlag(DataRetentionDayFlags which)
        {
            // Every bit of which must be set, so a combined mask needs all of its flags, and None
            // always returns true.
            return (Flags & which) == which;
        }

        /// <summary>
        /// Sets the flag on this object.
        /// </summary>
        /// <param name="which">Which flag to set.</param>
        /// <param name="add">Whether to set it on or off.</param>
        public void SetFlag(DataRetentionDayFlags which, bool add)
        {
            if (add)
                SetFlag(which);
            else
                RemoveFlag(which);
        }

        /// <summary>
        /// Sets the flag on this object.
        /// </summary>
        /// <param name="which">Which flag to set.</param>
        public void SetFlag(DataRetentionDayFlags which)
        {
            // This goes through the Flags setter, so PropertyChanged is raised only when the value
            // actually changes. Setting a flag that is already set does nothing.
            Flags |= which;
        }

        /// <summary>
        /// Removes the flag from this object.
        /// </summary>
        /// <param name="which">Which flag to change</param>
        public void RemoveFlag(DataRetentionDayFlags which)
        {
            // Only the bits in which are cleared; all other flags are kept.
            Flags = Flags & ~which;
        }

        /// <summary>
        /// Returns the hash code for this object.
        /// </summary>
        /// <returns>Returns the hash code for this object.</returns>
        public override int GetHashCode()
        {
            unchecked { return (Day * 397) ^ EventType.GetHashCode(); }
        }

        /// <summary>
        /// Returns boolean indicating whether this object is equal to the object passed in.
        /// </summary>
        /// <param name="obj">Object to check for equality.</param>
        /// <returns>Returns a boolean.</returns>
        public override bool Equals(object obj)
        {
            if (obj is DataRetentionDay)
            {
                DataRetentionDay other = (DataRetentionDay)obj;

                // Equality uses Day and EventType only, so two days that differ only in Flags
                // compare equal.
                return other.Day == Day && other.EventType == EventType;
            }
            // For anything that is not a DataRetentionDay, including null, this is a reference
            // comparison and returns false.
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns the string for this object.
        /// </summary>
        /// <returns>Returns a string.</returns>
        public override string ToString()
        {
            // Example: Day:3 Event:Full Flags:Weekly.
            return string.Format("Day:{0} Event:{1} Flags:{2}", Day, EventType, Flags);
        }
    }
}
