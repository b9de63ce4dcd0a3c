/*
 * Defines two parallel event records, ProcessEvent and ServiceEvent. Each holds a kind, a message,
 * exception text and a local timestamp, and each has an EventArgs wrapper for raising it. Factory
 * methods such as AsError and AsWarning only fix the kind. Component raises ServiceEventArgs on
 * its ServerEvent; the two families share no code, so a change to one does not reach the other.
 */
using System;

namespace VallaNo.ServiceModel {
    [Serializable]
    public class ProcessEvent {
        public ProcessEvent(EventKind kind, string format, params object[] args) {
            Kind = kind;
            // Format is skipped when there are no args, so a message with literal braces passes
            // through unchanged, as in ServiceEvent.
            Message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            this.ExceptionTrace = string.Empty;
            // DateTime.Now records local time, and ToString prints only the short time pattern, so
            // the date is not shown.
            this.EventStamp = DateTime.Now;
        }

        /// <summary>
        /// Exception events keep the short message in Message and the full ToString text, including
        /// the stack trace, in ExceptionTrace.
        /// </summary>
        public ProcessEvent(Exception ex) {
            Kind = EventKind.Error;
            Message = ex.Message;
            ExceptionTrace = ex.ToString();
            this.EventStamp = DateTime.Now;
        }

        /// <summary>
        /// Kind and the other properties are settable, so an event can be changed after creation,
        /// as the kind-and-exception ServiceEventArgs constructor does.
        /// </summary>
        public EventKind Kind {
            get; set;
        }

        public string Message {
            get; set;
        }

        public string ExceptionTrace {
            get; set;
        }

        public DateTime EventStamp {
            get; set;
        }

        public static ProcessEvent AsError(Exception ex) {
            return new ProcessEvent(ex);
        }

        public static ProcessEvent AsError(string format, params object[] args) {
            return new ProcessEvent(EventKind.Error, format, args);
        }

        public static ProcessEvent AsWarning(string format, params object[] args) {
            return new ProcessEvent(EventKind.Warning, format, args);
        }

        public static ProcessEvent AsInformation(string format, params object[] args) {
            return new ProcessEvent(EventKind.Information, format, args);
        }

        public static ProcessEvent AsSuccess(string format, params object[] args) {
            return new ProcessEvent(EventKind.Success, format, args);
        }

        /// <summary>
        /// The trace is appended only when non-empty, so text events print three fields and
        /// exception events print four: time, Kind, message, then Error and the trace.
        /// </summary>
        public override string ToString() {
            if (string.IsNullOrEmpty(ExceptionTrace)) return string.Format("{0:t}, Kind: {1}, {2}", this.EventStamp, this.Kind, Message);
            else return string.Format("{0:t}, Kind: {1}, {2}, Error: {3}", this.EventStamp, this.Kind, Message, ExceptionTrace);
        }
    }

    /// <summary>
    /// Not marked Serializable, unlike the event it wraps.
    /// </summary>
    public class ProcessEventArgs : EventArgs {
        public ProcessEventArgs(ProcessEvent item) {
            Event = item;
        }

        public ProcessEventArgs(EventKind kind, string format, params object[] args) {
            Event = new ProcessEvent(kind, format, args);
        }

        /// <summary>
        /// There is no kind-and-exception overload here, so a ProcessEvent built from an exception
        /// is Kind Error unless Kind is set afterwards.
        /// </summary>
        public ProcessEventArgs(Exception ex) {
            Event = new ProcessEvent(ex);
        }

        /// <summary>
        /// The event being associated with the event args
        /// </summary>
        public ProcessEvent Event { get; set; }

        public static ProcessEventArgs AsError(string format, params object[] args) {
            return new ProcessEventArgs(new ProcessEvent(EventKind.Error, format, args));
        }

        public static ProcessEventArgs AsWarning(string format, params object[] args) {
            return new ProcessEventArgs(new ProcessEvent(EventKind.Warning, format, args));
        }

        public static ProcessEventArgs AsInformation(string format, params object[] args) {
            return new ProcessEventArgs(new ProcessEvent(EventKind.Information, format, args));
        }

        public static ProcessEventArgs AsSuccess(string format, params object[] args) {
            return new ProcessEventArgs(new ProcessEvent(EventKind.Success, format, args));
        }
    }

    [Serializable]
    public class ServiceEvent {
        public ServiceEvent(EventKind kind, string format, params object[] args) {
            Kind = kind;
            Message = (args == null || args.Length == 0) ? format : string.Format(format, args);
            this.ExceptionTrace = string.Empty;
            this.EventStamp = DateTime.Now;
        }

        /// <summary>
        /// ToString relies on a non-empty ExceptionTrace to tell an exception event from a plain
        /// one.
        /// </summary>
        public ServiceEvent(Exception ex) {
            Kind = EventKind.Error;
            Message = ex.Message;
            ExceptionTrace = ex.ToString();
            this.EventStamp = DateTime.Now;
        }

        public EventKind Kind {
            get; set;
        }

        public string Message {
            get; set;
        }

        public string ExceptionTrace {
            get; set;
        }

        public DateTime EventStamp {
            get; set;
        }

        /// <summary>
        /// Both AsError overloads give Kind Error; the exception overload also fills
        /// ExceptionTrace, while the format overload leaves it empty.
        /// </summary>
        public static ServiceEvent AsError(Exception ex) {
            return new ServiceEvent(ex);
        }

        public static ServiceEvent AsError(string format, params object[] args) {
            return new ServiceEvent(EventKind.Error, format, args);
        }

        public static ServiceEvent AsWarning(string format, params object[] args) {
            return new ServiceEvent(EventKind.Warning, format, args);
        }

        public static ServiceEvent AsInformation(string format, params object[] args) {
            return new ServiceEvent(EventKind.Information, format, args);
        }

        public static ServiceEvent AsSuccess(string format, params object[] args) {
            return new ServiceEvent(EventKind.Success, format, args);
        }

        public override string ToString() {
            if (string.IsNullOrEmpty(ExceptionTrace)) return string.Format("{0:t}, Kind: {1}, {2}", this.EventStamp, this.Kind, Message);
            else return string.Format("{0:t}, Kind: {1}, {2}, Error: {3}", this.EventStamp, this.Kind, Message, ExceptionTrace);
        }
    }

    public class ServiceEventArgs : EventArgs {
        public ServiceEventArgs(ServiceEvent item) {
            Event = item;
        }

        public ServiceEventArgs(EventKind kind, string format, params object[] args) {
            Event = new ServiceEvent(kind, format, args);
        }

        /// <summary>
        /// The ServiceEvent constructor sets Kind to Error, which is then overwritten. An exception
        /// can thus be reported as a warning or as information while keeping its trace.
        /// </summary>
        public ServiceEventArgs(EventKind kind, Exception ex) {
            Event = new ServiceEvent(ex);
            Event.Kind = kind;
        }

        public ServiceEventArgs(Exception ex) {
            Event = new ServiceEvent(ex);
        }

        /// <summary>
        /// The event being associated with the event args
        /// </summary>
        public ServiceEvent Event { get; set; }

        /// <summary>
        /// These factories build the event first and then wrap it, the same as the kind-and-format
        /// constructor.
        /// </summary>
        public static ServiceEventArgs AsError(string format, params object[] args) {
            return new ServiceEventArgs(new ServiceEvent(EventKind.Error, format, args));
        }

        public static ServiceEventArgs AsWarning(string format, params object[] args) {
            return new ServiceEventArgs(new ServiceEvent(EventKind.Warning, format, args));
        }

        public static ServiceEventArgs AsInformation(string format, params object[] args) {
            return new ServiceEventArgs(new ServiceEvent(EventKind.Information, format, args));
        }

        public static ServiceEventArgs AsSuccess(string format, params object[] args) {
            return new ServiceEventArgs(new ServiceEvent(EventKind.Success, format, args));
        }
    }
}
