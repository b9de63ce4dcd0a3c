using System;
using System.Threading;

namespace VallaNo.Threading
{
	/// <summary>Holds the monitor of an object until disposed: <c>using (Lock()) { ... }</c>.</summary>
	public sealed class Guard : IDisposable
	{
		private object context;

		public Guard(object context)
		{
			Monitor.Enter(context);
			this.context = context;
		}

		public void Dispose()
		{
			object held = Interlocked.Exchange(ref context, null);
			if (held != null) Monitor.Exit(held);
		}
	}
}
