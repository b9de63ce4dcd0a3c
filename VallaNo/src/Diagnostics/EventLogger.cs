namespace VallaNo.Diagnostics
{
    using System;
    using System.IO;
    using System.Security.Principal;
    using System.Threading;
    using System.Web;
    using System.Windows;
    using VallaNo.Configuration;

    /// <summary>
    /// De facto central location for publishing events and errors into the VallaNo log.
    /// Unless you have other plans, you should mimick this pattern with your custom loggers,
    /// whether they rely on aspects, extension methods, DI, or other means.
    /// </summary>
    public class EventLogger
    {
        /// <summary>
        /// Matched against the exact runtime type of the outermost exception only, so derived types
        /// and aborts nested as inner exceptions are still logged. ASP.NET raises
        /// ThreadAbortException for Response.End and Response.Redirect, where it is normal control
        /// flow.
        /// </summary>
        private static readonly Type[] IGNORABLE_EXCEPTION_TYPES = new Type[]
        {
            typeof(ThreadAbortException)
        };

        private static readonly string DASHES = new string('-', 80);
        private const string EVENT_LOG = "VallaNo";
        private const string EVENT_LOG_SOURCE = "VallaNo";
        /// <summary>
        /// This is the floor for the log size in kilobytes: 8192 KB is 8 MB.
        /// </summary>
        private const long EVENT_SIZE_KILOBYTES = 8192;

        private static System.Diagnostics.EventLog _eventLog;

        /// <summary>
        /// Gets the underlying <see cref="System.Diagnostics.EventLog"/> object.
        /// </summary>
        /// <value>The event log.</value>
        private static System.Diagnostics.EventLog EventLog
        {
            // Built once on first use and then cached for the life of the AppDomain. Settings read
            // here are not read again, so later changes to name, source or size take effect only
            // after a restart.
            get
            {
                if (_eventLog == null)
                {
                    ErrorSettings errorSection = Settings.Current.Error;
                    string logSource = string.IsNullOrEmpty(errorSection.LogSource) ? EVENT_LOG_SOURCE : errorSection.LogSource;
                    string logName = string.IsNullOrEmpty(errorSection.LogName) ? EVENT_LOG : errorSection.LogName;
                    // The configured size can only raise the maximum, never lower it: 4096 gives
                    // 8192, and 20480 gives 20480.
                    long logSize = errorSection.LogSizeKilobytes > EVENT_SIZE_KILOBYTES ? errorSection.LogSizeKilobytes : EVENT_SIZE_KILOBYTES;

                    // The source must be registered to the chosen log before entries are written
                    // through it.
                    TryCreateEventSource(logName, logSource);

                    _eventLog = new System.Diagnostics.EventLog();
                    _eventLog.Source = logSource;
                    _eventLog.Log = logName;
                    _eventLog.MaximumKilobytes = logSize; // Default to 8mb
                    // When the log reaches MaximumKilobytes, the oldest entries are overwritten
                    // instead of new writes failing.
                    _eventLog.ModifyOverflowPolicy(System.Diagnostics.OverflowAction.OverwriteAsNeeded, 10);
                }
                return _eventLog;
            }
        }

        /// <summary>
        /// Registering a source needs rights to the event log registry. Any failure here is
        /// swallowed, so construction still goes on with the chosen names.
        /// </summary>
        private static void TryCreateEventSource(string logName, string logSource)
        {
            try
            {
                if (!System.Diagnostics.EventLog.SourceExists(logSource))
                {
                    System.Diagnostics.EventLog.CreateEventSource(logSource, logName);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Publish a piece of text without checking the settings.
        /// </summary>
        /// <param name="kind">Event kind.</param>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void PublishQuietly(EventKind kind, string format, params object[] args)
        {
            // Formatting runs inside the try, so a malformed format is swallowed along with any
            // settings or event log failure.
            try
            {
                Publish(kind, string.Format(format, args), null, true, true);
            }
            catch
            {
                // we do nothing!
            }
        }

        /// <summary>
        /// Publish a piece of text without checking the settings.
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="args">Arguments.</param>
        public static void PublishQuietly(string format, params object[] args)
        {
            try
            {
                Publish(EventKind.Information, string.Format(format, args), null, true, true);
            }
            catch
            {
                // we do nothing!
            }
        }

        /// <summary>
        /// Publish a piece of text without checking the settings.
        /// </summary>
        /// <param name="text">Text.</param>
        public static void PublishQuietly(string text)
        {
            PublishQuietly(text, null, true, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="e">Exception.</param>
        public static void PublishQuietly(Exception e)
        {
            PublishQuietly(e, null, true, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        public static void PublishQuietly(Exception e, string userMessage)
        {
            PublishQuietly(e, userMessage, true, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">Format to use on the user message.</param>
        /// <param name="args">Arguments to merge into the user message format.</param>
        public static void PublishQuietly(Exception e, string userMessage, params object[] args)
        {
            PublishQuietly(e, string.Format(userMessage, args), true, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        public static void PublishQuietly(Exception e, bool writeSecurityContext)
        {
            PublishQuietly(e, null, writeSecurityContext, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        public static void PublishQuietly(Exception e, string userMessage, bool writeSecurityContext)
        {
            PublishQuietly(e, userMessage, writeSecurityContext, true);
        }

        /// <summary>
        /// Publish an exception without checking the settings.
        /// </summary>
        /// <param name="kind">Event kind</param>
        /// <param name="e">The exception</param>
        /// <param name="userMessage">The user message</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        /// <param name="writeWebContext">True to include web context info.</param>
        public static void PublishQuietly(EventKind kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            try
            {
                Publish(kind, e, userMessage, writeSecurityContext, writeWebContext);
            }
            catch
            {
                // we do nothing!
            }
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        /// <param name="writeWebContext">True to include web context info.</param>
        public static void PublishQuietly(Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            try
            {
                Publish(e, userMessage, writeSecurityContext, writeWebContext);
            }
            catch
            {
                // we do nothing!
            }
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        public static void Publish(Exception e)
        {
            Publish(e, null, true, true);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        public static void Publish(Exception e, string userMessage)
        {
            Publish(e, userMessage, true, true);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">Format to use on the user message.</param>
        /// <param name="args">Arguments to merge into the user message format.</param>
        public static void Publish(Exception e, string userMessage, params object[] args)
        {
            // The message is formatted before any settings check, so a bad format throws
            // FormatException even when logging is disabled.
            Publish(e, string.Format(userMessage, args), true, true);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        public static void Publish(Exception e, bool writeSecurityContext)
        {
            Publish(e, null, writeSecurityContext, true);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        public static void Publish(Exception e, string userMessage, bool writeSecurityContext)
        {
            Publish(e, userMessage, writeSecurityContext, true);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        /// <param name="writeWebContext">True to include web context info.</param>
        public static void Publish(Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            Publish(EventKind.Error, e, userMessage, writeSecurityContext, writeWebContext);
        }

        /// <summary>
        /// Publish an exception.
        /// </summary>
        /// <param name="kind">Event kind</param>
        /// <param name="e">Exception.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        /// <param name="writeWebContext">True to include web context info.</param>
        public static void Publish(EventKind kind, Exception e, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            // A null exception is ignored without writing anything.
            if (e == null)
                return;

            // Verbosity is compared with EventKind by numeric value, so kinds at or above the
            // configured threshold pass. The string overload applies the same Enabled and
            // Verbosity check again before writing.
            ErrorSettings section = Settings.Current.Error;

            // Publish if the error logging is not disabled and the type of
            // exception is not to be ignored.

            if ((section != null) && section.Enabled && Array.IndexOf(IGNORABLE_EXCEPTION_TYPES, e.GetType()) == -1 && kind >= (EventKind)section.Verbosity)
            {
                StringWriter sw = new StringWriter();

                WriteTitle(sw, "Outer Exception");
                // Exception.ToString covers the type, message, stack trace and inner chain of the
                // outer exception.
                sw.WriteLine(e.ToString());

                // Inner exceptions are numbered from 1, outermost first: e.InnerException is #1
                // and its InnerException is #2.
                int level = 1;

                // This reassigns e while walking the chain; the loop stops at the first null
                // InnerException.
                while ((e = e.InnerException) != null)
                {
                    WriteTitle(sw, string.Format("Inner Exception #{0}", level++));
                    WriteException(sw, e);
                }
                // The assembled text becomes the message for the string overload, which adds the
                // context sections and writes the entry.
                Publish(kind, sw.ToString(), userMessage, writeSecurityContext, writeWebContext);
            }
        }

        /// <summary>
        /// Publish a message and its associated diagnostics information.
        /// </summary>
        /// <param name="kind">Event kind.</param>
        /// <param name="message">Message.</param>
        /// <param name="userMessage">User message.</param>
        /// <param name="writeSecurityContext">True to include security context info.</param>
        /// <param name="writeWebContext">True to include web context info.</param>
        public static void Publish(EventKind kind, string message, string userMessage, bool writeSecurityContext, bool writeWebContext)
        {
            ErrorSettings section = ErrorSettings.Current;

            // With the section null or disabled, or kind below Verbosity, nothing is written and
            // no context is read.
            if (section != null && section.Enabled && kind >= (EventKind)section.Verbosity)
            {
                StringWriter builder = new StringWriter();

                builder.WriteLine(message);

                if (!string.IsNullOrEmpty(userMessage))
                {
                    WriteTitle(builder, "User Message");
                    builder.WriteLine(userMessage);
                }

                if (writeSecurityContext)
                {
                    // Without a principal on the thread, the whole section, title included, is
                    // left out.
                    IPrincipal p = Thread.CurrentPrincipal;
                    if (p != null)
                    {
                        WriteTitle(builder, "Security Context");
                        WriteSecurityContext(builder, p);
                    }
                }

                if (writeWebContext)
                {
                    // Outside an ASP.NET request HttpContext.Current is null, and the web section
                    // is left out.
                    HttpContext context = HttpContext.Current;
                    if (context != null)
                    {
                        WriteTitle(builder, "Web Context");
                        WriteWebContext(builder, context);
                    }
                }

                // The first write creates the cached event log and tries to register its source.
                // Everything built above goes into a single entry.
                EventLog.WriteEntry(builder.ToString(), FromEventLogKind(kind));
            }
        }

        /// <summary>
        /// Convert the event kind to an event log entry type.
        /// </summary>
        /// <param name="kind">Event kind.</param>
        /// <returns>Returns an <see cref="System.Diagnostics.EventLogEntryType"/>.</returns>
        public static System.Diagnostics.EventLogEntryType FromEventLogKind(EventKind kind)
        {
            // Success maps to SuccessAudit. Error and any other value fall through to Error.
            switch (kind)
            {
                case EventKind.Success:
                    return System.Diagnostics.EventLogEntryType.SuccessAudit;

                case EventKind.Information:
                    return System.Diagnostics.EventLogEntryType.Information;

                case EventKind.Warning:
                    return System.Diagnostics.EventLogEntryType.Warning;

                default:
                    return System.Diagnostics.EventLogEntryType.Error;
            }
        }

        private static void WriteTitle(TextWriter writer, string text)
        {
            writer.WriteLine(DASHES);
            writer.WriteLine(text);
            writer.WriteLine(DASHES);
        }

        private static void WriteSecurityContext(TextWriter writer, IPrincipal principal)
        {
            writer.WriteLine("Principal Type: " + principal.GetType());

            writer.WriteLine("Identity Name: " + principal.Identity.Name);

            writer.WriteLine("Principal: " + principal.ToString());
        }

        private static void WriteWebContext(TextWriter writer, HttpContext context)
        {
            // UrlReferrer is null when the request has no Referer header, and the concatenation
            // then writes an empty value.
            writer.WriteLine("URL: " + context.Request.Url);

            writer.WriteLine("Referrer: " + context.Request.UrlReferrer);

            writer.WriteLine("User Agent: " + context.Request.UserAgent);

            writer.WriteLine("User Host Address: " + context.Request.UserHostAddress);
        }

        private static void WriteException(TextWriter writer, Exception e)
        {
            writer.WriteLine("Type: " + e.GetType());
            writer.WriteLine("Message: " + e.Message);
            // Inner exceptions get only their type, message and stack trace, not their full
            // ToString.
            writer.WriteLine("Stack Trace: " + e.StackTrace);
        }
    }
}
