using System;
using System.Collections.Generic;

namespace VallaNo
{
    // Weak-type Event handler implementation
    // -------------------------------------
    // This implementation eliminates some relatively common issues with loosely coupled versions using the .NET Framework
    // event syntax. For instance:
    // 1) The generic weak-ref implementation avoids the common problem with _forgetting_ to unregister an event handler once a view
    //    is destroyed but has a long-lived managed resource that is required to do so
    // 2) Does not require the use of a Form base class (i.e. itself a poor design, creates a circular dependency)
    // 3) It implements a pattern that is harder to create mistakes with
    // 4) It eliminates the need to have a shared library interface to decouple function and narrows the size of the object model
    // 
    // Issues to consider
    // 1) Performance is an issue if this is used throughout an entire OM - layer appropriately to retain performance in areas
    //    where it is needed
    //------------------------------------------------------------------------------------------------------------------------
    public class WeakEventHandler<T> where T : System.EventArgs
    {
        public WeakEventHandler()
        { }

        //fields
        private Dictionary<object, WeakReference<Action<object, T>>> subscribers = new Dictionary<object, WeakReference<Action<object, T>>>();

        /// <summary>
        /// Suscribes a callback as an eventhandler, counterpart implementation is
        /// public event EventHandler&lt;WeakEventHandler.EventArgs&lt;string&gt;&gt; SomeEvent;
        /// </summary>
        public void Add(Action<object, T> callback)
        {
            // Keyed by the delegate itself, so adding an equal delegate (same target and method) a
            // second time is ignored.
            if (subscribers.ContainsKey(callback) == false)
                subscribers.Add(callback, new WeakReference<Action<object, T>>(callback));
        }

        public void Remove(Action<object, T> callback)
        {
            // Removal uses delegate equality, so a new delegate built from the same target and
            // method removes the original.
            if (subscribers.ContainsKey(callback))
                subscribers.Remove(callback);
        }

        /// <summary>
        /// Events are expected to be carried back through a known delegate to be handled against a weak reference object. In
        /// the old school way, this method is equivalent to 'someEventReference(sender, args);' which would cause maintenance
        /// issues when refactoring code or need to pass events via notification. This allows us to keep the delegate reference
        /// weakly referenced so we can defensively ensure edge case coding problems do not come back to destabilize the application
        /// </summary>
        public void Invoke(object sender, T args)
        {
            // An exception from a callback stops the loop and reaches the caller, so later
            // callbacks do not run. A callback that calls Add or Remove during the loop makes the
            // enumeration throw InvalidOperationException.
            foreach (object key in subscribers.Keys)
            {
                // Callbacks run in dictionary enumeration order, which is not guaranteed to match
                // subscription order.
                var ref_callback = subscribers[key];
                Action<object, T> callback = null;

                // naturally handles garbage collection
                if (ref_callback.TryGetTarget(out callback))
                    Invoke(callback, sender, args);
            }
        }

        /// <summary>
        /// Identical to ::Invoke except if one TrySomething fails, the remaining passes will not be halted. Also the return value indicates whether or
        /// not all given callbacks has been fired
        /// </summary>
        public bool TryInvoke(object sender, T args)
        {
            // Stays true unless a callback throws; an empty subscriber list returns true.
            bool returnValue = true;

            foreach (object key in subscribers.Keys)
            {
                var ref_callback = subscribers[key];
                Action<object, T> callback = null;

                if (ref_callback.TryGetTarget(out callback))
                {
                    // The loop keeps going after a failure, so every remaining callback still
                    // runs.
                    if (TryInvoke(callback, sender, args) == false)
                        returnValue = false; // something went wrong
                }
            }

            return returnValue;
        }

        // Internal Impl
        private bool TryInvoke(Action<object, T> callback, object sender, T args)
        {
            bool returnValue = true;

            try { Invoke(callback, sender, args); }
            catch (Exception e)
            {
                returnValue = false;
                // The exception is logged through Error without throwing and is reported to the
                // caller as false.
                Error.PublishQuietly(e);
            }

            return returnValue;
        }

        /// <summary>
        /// Performs a well-defined invokation of an event. An alternative to old school implementations is naturally handling garbage collection
        /// and therefore there is no more "if (SomeCallback != null) SomeCallback(sender, args);" - this method handles those cases
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Invoke(Action<object, T> callback, object sender, T args)
        {
            // A null callback is ignored rather than throwing.
            if (callback != null)
                callback.Invoke(sender, args);
        }
    }
}
