/*
 * A bindable pair of start time and duration, both assigned through the base class's SetProperty.
 */
using System;

namespace VallaNo.Data
{
	public class TimeWindow : Bindable
	{
		private TimeSpan
			_StartTime,
			_Duration;

		public TimeWindow()
		{

		}

		public TimeSpan	StartTime
		{
			get { return _StartTime; }
			set { SetProperty(ref _StartTime, value); }
		}

		public TimeSpan	Duration
		{
			get { return _Duration; }
			set { SetProperty(ref _Duration, value); }
		}
	}
}
