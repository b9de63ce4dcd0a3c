using System;

namespace VallaNo
{
    /// <summary>
    /// Encapsulates arguments to an eventhandler with a strong context
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Holds the context passed to the event handler, and stored w/in the EventArgs
        /// </summary>
        public readonly T Context;

        /// <summary>
        /// Context cannot be reassigned after construction; the contents of a reference-type
        /// context can still change.
        /// </summary>
        public EventArgs(T context)
        {
            Context = context;
        }
    }
}
