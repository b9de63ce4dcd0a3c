using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Threading;

namespace VallaNo
{
    /// <summary>
    /// Static-only logger that puts the exception chain, a user message and the caller's principal
    /// into one Windows event log entry. Nothing is written while IsEnabled is false.
    /// </summary>
    public sealed class Error
    {
        // static ctor
        static Error()
        {
            // Only the exact types listed here are matched; subclasses are not, because the check
            // compares e.GetType() directly.
            IGNORABLE_EXCEPTION_TYPES = new Type[]
            {
                typeof(ThreadAbortException),
            };

            // This runs after the property initializers, so configured values replace the
            // defaults. If reading fails, the defaults stay and logging stays disabled.
            TryReadConfiguration();
        }

        // priviate & manually enforce singleton
        private Error()
        { }

        private static EventLog _eventLog;

        private const string EVENT_LOG = "VallaNo";
        private const string EVENT_LOG_SOURCE = "Shell";
        private const long EVENT_SIZE_KILOBYTES = 8192;

        private static readonly Type[] IGNORABLE_EXCEPTION_TYPES;
        private static readonly string DASHES = new string('-', 80);

        /// <summary>
        /// Gets or sets whether or not to enable
        /// logging of unhandled exceptions
        /// </summary>
        public static bool IsEnabled { get; set; } = false;

        /// <summary>
        /// Gets or sets log name. If not set, it defaults to EVENT_LOG
        /// </summary>
        public static string LogName { get; set; } = EVENT_LOG;

        /// <summary>
        /// Gets or sets the log source name. If not set, it defaults to EVENT_LOG_SOURCE
        /// </summary>
        public static string LogSource { get; set; } = EVENT_LOG_SOURCE;

        /// <summary>
        /// Gets or sets the maximum allowable log size in KiloBytes
        /// </summary>
        public static long LogSizeKilobytes { get; set; } = EVENT_SIZE_KILOBYTES;

        // tries to read some config values from the configuration, but only if the the
        // environment sub-sytem(s) are online but BEWARE of endless calls!
        private static void TryReadConfiguration()
        {
            try
            {
                // Catching everything keeps the type initializer from throwing; a throw there
                // would make every later use of Error fail with TypeInitializationException.
                var errorSettings = Configuration.ErrorSettings.Current;
                IsEnabled = errorSettings.Enabled;
                // A null or empty name from configuration is replaced by the constant default when
                // the log is first opened.
                LogName = errorSettings.LogName;
                LogSource = errorSettings.LogSource;
                LogSizeKilobytes = errorSettings.LogSizeKilobytes;
            }
            catch (Exception)
            {
            }
        }

        private static EventLog EventLog
        {
            get
            {
                // The log is built once and cached, so changes to LogName, LogSource or
                // LogSizeKilobytes after the first write have no effect.
                if (_eventLog == null)
                {
                    string sourceName = string.IsNullOrEmpty(LogSource) ? EVENT_LOG_SOURCE : LogSource;
                    string logName = string.IsNullOrEmpty(LogName) ? EVENT_LOG : LogName;
                    // The size is raised to at least 8192 KB; e.g. a configured 4096 becomes 8192,
                    // while 16384 is kept.
                    long logSize = LogSizeKilobytes > EVENT_SIZE_KILOBYTES ? LogSizeKilobytes : EVENT_SIZE_KILOBYTES;

                    // setup the source for the first time
                    if (!EventLog.SourceExists(sourceName))
                        EventLog.CreateEventSource(sourceName, logName);

                    // SourceExists and CreateEventSource usually need elevated rights; a failure
                    // there reaches callers of Publish but is swallowed by PublishQuietly.
                    _eventLog = new EventLog();
                    _eventLog.Source = sourceName;
                    _eventLog.Log = logName;
                    _eventLog.MaximumKilobytes = logSize;
                    // Old entries are overwritten when the log is full; the retention value of 10
                    // only applies to the OverwriteOlder policy.
                    _eventLog.ModifyOverflowPolicy(OverflowAction.OverwriteAsNeeded, 10);
                }

                return _eventLog;
            }
        }

        private static EventLogEntryType FromEventKind(EventKind kind)
        {
            // EventKind values without a case fall through and are logged as Information.
            EventLogEntryType elkind = EventLogEntryType.Information;

            switch (kind)
            {
                case EventKind.Success:
                    elkind = EventLogEntryType.SuccessAudit;
                    break;

                case EventKind.Information:
                case EventKind.Diagnostic:
                    elkind = EventLogEntryType.Information;
                    break;

                case EventKind.Warning:
                    elkind = EventLogEntryType.Warning;
                    break;

                case EventKind.Error:
                    elkind = EventLogEntryType.Error;
                    break;
            }

            return elkind;
        }

        // publish quietly format version
        public static void PublishQuietly(EventLogEntryType kind, string format, params object[] args)
        {
            // The text is wrapped in an Exception that is never thrown, so its block shows a type
            // and message with an empty stack trace.
            InternalPublishQuietly(kind, new Exception(string.Format(format, args)), null, true, true);
        }

        // publish quietly (custom event kind) format version
        public static void PublishQuietly(EventKind kind, string format, params object[] args)
        {
            InternalPublishQuietly(FromEventKind(kind), string.Format(format, args), true, true);
        }

        // publish quietly (string version)
        public static void PublishQuietly(string format, params object[] args)
        {
            // string.Format runs before the try in InternalPublishQuietly, so a malformed format
            // still throws to the caller.
            InternalPublishQuietly(EventLogEntryType.Error, new Exception(string.Format(format, args)), null, true, true);
        }

        // publish quietly (string version via new Exception)
        public static void PublishQuietly(string text)
        {
            InternalPublishQuietly(EventLogEntryType.Error, new Exception(text), null, true, true);
        }

        // publish quitely only - version with just exception
        public static void PublishQuietly(Exception e)
        {
            InternalPublishQuietly(EventLogEntryType.Error, e, null, true, true);
        }

        // publish quitely only - version with just exception and user message
        public static void PublishQuietly(Exception e, string userMessage)
        {
            InternalPublishQuietly(EventLogEntryType.Error, e, userMessage, true, true);
        }

        // publish quitely only - version with just exception and user format message
        public static void PublishQuietly(Exception e, string userMessage, params object[] args)
        {
            InternalPublishQuietly(EventLogEntryType.Error, e, string.Format(userMessage, args), true, true);
        }

        // publish quitely only - version with just exception and can pass in some arb args
        public static void PublishQuietly(Exception e, bool writeSecurityContext)
        {
            InternalPublishQuietly(EventLogEntryType.Error, e, null, writeSecurityContext, true);
        }

        // publish quietly only - version with just exception, user message and write security context
        public static void PublishQuietly(Exception e, string userMessage, bool writeSecurityContext)
        {
            InternalPublishQuietly(EventLogEntryType.Error, e, userMessage, writeSecurityContext, true);
        }

        // publish quietly only - version with just exception, user message, write security context and and additional switch to turn off all other flags
        public static void PublishQuietly(EventLogEntryType kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            InternalPublishQuietly(kind, e, userMessage, writeSecurityContext, writeWebContext);
        }

        // internal publish quitely impl
        private static void InternalPublishQuietly(EventLogEntryType kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            // Any failure while building or writing the entry is swallowed, so this never throws
            // into the caller's error path.
            try { InternalPublish(kind, e, userMessage, writeSecurityContext, writeWebContext); }
            catch
            {
                // NO OP
            }
        }

        // publish quietly only - version with just exception, user message, write security context and additional switches to turn off web contexts
        public static void PublishQuietly(Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            // Same swallowing as InternalPublishQuietly, with the entry type fixed at Error.
            try { InternalPublish(EventLogEntryType.Error, e, userMessage, writeSecurityContext, writeWebContext); }
            catch
            {
                // NO OP
            }
        }

        // publish version with just exception
        public static void Publish(Exception e)
        {
            // Publish overloads let failures from opening or writing the log propagate to the
            // caller.
            InternalPublish(EventLogEntryType.Error, e, null, true, true);
        }

        // publish version with just exception and user message
        public static void Publish(Exception e, string userMessage)
        {
            InternalPublish(EventLogEntryType.Error, e, userMessage, true, true);
        }

        // publish version with just exception and user format message
        public static void Publish(Exception e, string userMessage, params object[] args)
        {
            InternalPublish(EventLogEntryType.Error, e, string.Format(userMessage, args), true, true);
        }

        // publish version with just exception and can pass in some arb args
        public static void Publish(Exception e, bool writeSecurityContext)
        {
            InternalPublish(EventLogEntryType.Error, e, null, writeSecurityContext, true);
        }

        // publish version with just exception, user message and write security context
        public static void Publish(Exception e, string userMessage, bool writeSecurityContext)
        {
            InternalPublish(EventLogEntryType.Error, e, userMessage, writeSecurityContext, true);
        }

        // publish version with just exception, user message, write security context and additional switches to turn off web contexts
        public static void Publish(Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            InternalPublish(EventLogEntryType.Error, e, userMessage, writeSecurityContext, writeWebContext);
        }

        // publish version with just exception, user message, write security context and and additional switch to turn off all other flags
        public static void Publish(EventLogEntryType kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            InternalPublish(kind, e, userMessage, writeSecurityContext, writeWebContext);
        }

        // internal publish quitely impl
        private static void InternalPublishQuietly(EventLogEntryType kind, string message, bool writeSecurityContext, bool writeWebContext)
        {
            InternalPublishQuietly(kind, new Exception(message), null, writeSecurityContext, writeWebContext);
        }

        // internal publish impl
        private static void InternalPublish(EventLogEntryType kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            // can't publish nothing
            if (e == null) return;

            // only if enable...
            if (IsEnabled)
            {
                // The whole entry is built in memory first so it is written as a single event.
                StringWriter refToWriter = new StringWriter();

                int innerExceptionsWrote = 0;

                // outer exceptions
                if (e != null && Array.IndexOf(IGNORABLE_EXCEPTION_TYPES, e.GetType()) == -1)
                {
                    // For an ignored exception type, all exception blocks are skipped, including
                    // inner ones, but the message and security context are still written.
                    WriteTitle(refToWriter, "Outer Exception");
                    WriteException(refToWriter, e);

                    // some exceptions hold more than meets the eyes so walk inner exceptions to be safe
                    while ((e = e.InnerException) != null)
                    {
                        // Inner blocks are numbered from 1, going inward; an exception wrapped
                        // twice gives "Inner Exception #1" then "#2".
                        WriteTitle(refToWriter, $"Inner Exception #{++innerExceptionsWrote}");
                        WriteException(refToWriter, e);
                    }
                }

                // message
                if (!string.IsNullOrEmpty(userMessage))
                {
                    WriteTitle(refToWriter, "Message");
                    refToWriter.WriteLine(userMessage);
                }

                // security context
                if (writeSecurityContext)
                {
                    // This is the principal of the thread calling Publish, so entries written from
                    // worker threads show that thread's principal.
                    var principal = Thread.CurrentPrincipal;

                    if (principal != null)
                    {
                        WriteTitle(refToWriter, "Security Context");
                        WriteSecurityContext(refToWriter, principal);
                    }
                }

                EventLog.WriteEntry(refToWriter.ToString(), kind);
            }
        }

        // writes a title
        private static void WriteTitle(TextWriter writer, string text)
        {
            // Each section header is its text between two lines of 80 dashes.
            writer.WriteLine(DASHES);
            writer.WriteLine(text);
            writer.WriteLine(DASHES);
        }

        // writes a security context block
        private static void WriteSecurityContext(TextWriter writer, IPrincipal principal)
        {
            writer.WriteLine("Principal Type: " + principal.GetType()?.ToString());
            // A principal with a null Identity makes this throw; PublishQuietly swallows that,
            // Publish does not.
            writer.WriteLine("Identity Name: " + principal.Identity.Name);
            writer.WriteLine("Principal: " + principal.ToString());
        }

        // writes an exception
        private static void WriteException(TextWriter writer, Exception e)
        {
            writer.WriteLine("Type: " + e.GetType()?.ToString());
            writer.WriteLine("Message: " + e.Message);
            writer.WriteLine("Stack Trace: " + e.StackTrace);
        }

        public static void Trace(string format, params object[] args)
        {
        }
    }
}
