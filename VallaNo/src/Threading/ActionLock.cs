using System;

namespace VallaNo.Threading
{
	/// <summary>
	/// Marks a stretch of code as running so that change handlers it triggers can skip their own
	/// updates (<see cref="IsLocked"/>). A nested call leaves the lock as the outer call set it.
	/// </summary>
	public class ActionLock
	{
		public ActionLock() : this(false) { }

		public ActionLock(bool isLocked)
		{
			IsLocked = isLocked;
		}

		public bool IsLocked { get; private set; }

		public void LockOn(Action action)
		{
			bool wasLocked = IsLocked;
			IsLocked = true;
			try { action(); }
			finally { IsLocked = wasLocked; }
		}
	}
}
