using System;

namespace VallaNo.Threading
{
	/// <summary>
	/// Runs an action at most once per interval: a call within the interval of the last run is
	/// dropped.
	/// </summary>
	public class IntervalLock
	{
		private readonly TimeSpan interval;
		private DateTime lastRun = DateTime.MinValue;
		private readonly object sync = new object();

		public IntervalLock(TimeSpan interval)
		{
			this.interval = interval;
		}

		/// <summary>Returns whether the action ran.</summary>
		public bool Constrain(Action action)
		{
			lock (sync)
			{
				DateTime now = DateTime.UtcNow;
				if (now - lastRun < interval) return false;
				lastRun = now;
			}
			action();
			return true;
		}
	}
}
