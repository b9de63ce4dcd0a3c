using System;
using System.Collections.Generic;

namespace VallaNo.ComponentModel
{
	/// <summary>
	/// Static registry of receivers keyed by context. Receivers are held weakly, so registering
	/// does not keep one alive, and a collected one just stops receiving.
	/// </summary>
	public class BroadcastService
	{
		#region RegisterReceiver
		public static void RegisterReceiver(IObjectReceiver receiver)
		{
			RegisterReceiver(BroadcastService.ALL_CONTEXTS, receiver);
		}

		public static void RegisterReceiver(String context, IObjectReceiver receiver)
		{
			// A null or empty context registers for ALL_CONTEXTS.
			if (String.IsNullOrEmpty(context))
				context = BroadcastService.ALL_CONTEXTS;
			if (receiver != null && context != null)
			{
				HashSet<WeakReference<IObjectReceiver>> set = null;

				lock (syncRoot)
				{
					if (!receivers.ContainsKey(context))
					{
						set = new HashSet<WeakReference<IObjectReceiver>>();
						set.Add(new WeakReference<IObjectReceiver>(receiver));
						receivers.Add(context, set);
					}
					else
					{
						// Verify whether the object is already a listener
						set = receivers[context];
						// The duplicate check compares targets by reference; the HashSet alone
						// would not catch it, since each WeakReference is a new object compared by
						// identity.
						foreach (WeakReference<IObjectReceiver> item in set)
						{
							IObjectReceiver target = null;

							if (item.TryGetTarget(out target) && target == receiver)
								return;
						}

						set.Add(new WeakReference<IObjectReceiver>(receiver));
					}
				}
			}
		}
		#endregion

		#region RemoveReceiver
		public static void RemoveReceiver(IObjectReceiver receiver)
		{
			if (receiver != null)
			{
				// Find the object receiver in the weak reference set.
				lock (syncRoot)
				{
					foreach (String key in receivers.Keys)
					{
						HashSet<WeakReference<IObjectReceiver>>
							set = receivers[key];
						RemoveReceiver(receiver, set);
					}
				}
			}
		}

		private static void RemoveReceiver(IObjectReceiver receiver, HashSet<WeakReference<IObjectReceiver>> set)
		{
			// Monitor locks are re-entrant, so taking syncRoot again under the public overload
			// does not block.
			lock (syncRoot)
			{
				// Matches are gathered first because a HashSet cannot be changed while it is
				// enumerated.
				List<WeakReference<IObjectReceiver>> delList = new List<WeakReference<IObjectReceiver>>();
				foreach (WeakReference<IObjectReceiver> item in set)
				{
					IObjectReceiver target = null;
					if (item.TryGetTarget(out target) && target == receiver)
						delList.Add(item);
				}

				foreach (WeakReference<IObjectReceiver> item in delList)
				{
					set.Remove(item);
				}
			}
		}

		public static void RemoveReceiver(String context, IObjectReceiver receiver)
		{
			if (receiver != null && context != null)
			{
				HashSet<WeakReference<IObjectReceiver>> set = null;

				lock (syncRoot)
				{
					if (receivers.ContainsKey(context))
					{
						set = receivers[context];
						RemoveReceiver(receiver, set);
					}
				}
			}
		}
		#endregion

		#region Send

		public static void Send(String context, object data)
		{
			// Receivers of ALL_CONTEXTS get a message only when its context has no entry. With one
			// receiver on "A" and one on ALL_CONTEXTS, Send("A", x) reaches only the first and
			// Send("B", x) only the second. A context whose receivers were all removed keeps an
			// empty set and still blocks the fallback.
			// Take a one time snapshot of the list under the lock (avoids collectionmodifiedexception);
			// the receivers are called after it is released.
			HashSet<WeakReference<IObjectReceiver>> snapshot = null;
			lock (syncRoot)
			{
				if (receivers.ContainsKey(context))
					snapshot = new HashSet<WeakReference<IObjectReceiver>>(receivers[context]);
				else if (receivers.ContainsKey(ALL_CONTEXTS))
					snapshot = new HashSet<WeakReference<IObjectReceiver>>(receivers[ALL_CONTEXTS]);
			}
			if (snapshot != null)
			{
				foreach (WeakReference<IObjectReceiver> addr in snapshot)
				{
					SendTo(addr, context, data);
				}
			}
		}

		/// <summary>
		/// Runs on the sender's thread; a receiver's exception is published and swallowed so the
		/// others still get the message.
		/// </summary>
		static void SendTo(WeakReference<IObjectReceiver> receiver, String context, object data)
		{
			try
			{
				IObjectReceiver target = null;
				if (receiver != null && receiver.TryGetTarget(out target))
					target.OnObjectReceived(context, data);
			}
			catch (Exception e)
			{
				Error.PublishQuietly(e);
			}
		}
		#endregion

		#region ListenerRegistry

		/// <summary>
		/// Holds the all contexts indicator.
		/// </summary>
		public const String ALL_CONTEXTS = "BroadcastService.All";

		/// <summary>
		/// Holds the object receivers, keyed by context.
		/// </summary>
		static Dictionary<String, HashSet<WeakReference<IObjectReceiver>>>
			receivers = new Dictionary<String, HashSet<WeakReference<IObjectReceiver>>>();
		#endregion

		#region Synchronization
		// Object: syncRoot
		static object syncRoot = new object();
		#endregion
	}

	public class BroadcastMoniker<T>
	{
		#region Constructors
		public BroadcastMoniker(T value)
		{
			this.Value = value;
		}
		#endregion
		#region Static Methods
		public static BroadcastMoniker<T> FromValue(T value)
		{
			return new BroadcastMoniker<T>(value);
		}
		#endregion
		#region Public Properties
		public T Value { get; set; }
		#endregion
	}

	/// <summary>
	/// Defines an attribute to declare that a property should be sent to all viewmodels as a broadcast when the 
	/// value changes.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BroadcastVolatileAttribute : Attribute
	{
		#region Construction & Destruction

		/// <summary>
		/// Initializes a new instance of the <see cref="BroadcastVolatileAttribute" /> class.
		/// </summary>
		public BroadcastVolatileAttribute()
			: this("BroadcastService.All")
		{ }

		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the context name for the event (default is <see cref="BroadcastService.ALL_CONTEXTS"/>).
		/// </summary>
		/// <value>The context name for the event.</value>
		public String Context { get; set;} = "BroadcastService.All";

		#endregion
        #region Constructors
        /// <summary>
        /// The parameterless overload passes a literal equal to ALL_CONTEXTS; it and the property
        /// initializer must change with that constant.
        /// </summary>
        public BroadcastVolatileAttribute(String context)
		{
			Context = context;
		}
        #endregion

    }
}
