/*
 * Reads an NPP export file in chunks of 4096 characters and parses it by plain text scanning
 * rather than with a JSON parser. The text before the first "data": marker is split on commas and
 * colons into an NPPHeader. After the marker, each span ending at '}' is split into an
 * NPPPolicyItem. Results go out through events and Action callbacks: the header first, then each
 * item together with that header. Exceptions thrown by handlers are traced and swallowed, so
 * reading goes on. Text left over after the last complete item is carried into the next chunk, and
 * progress estimates are updated whenever the rounded percentage changes.
 */
using VallaNo.ServiceModel;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    // simple state machine for reading data from NPP exports
    public class NPPExportReader : IDisposable
    {
        // default maximum buffer size for unbuffered read
        public const long MAX_UNBUFFERED_READ_SIZE = 10000000;

        // reader chunk size
        public const int CHUNK_SIZE = 4096;

        // private readonly constants

        // data item name
        private const string DATA_NAME = "\"data\":";

        // supported data stream markers
        static readonly string[] TOKEN_SEPS = new string[] { "," };

        /// <summary>
        /// Only ParseHeader splits on this separator. ParseItem splits at the first colon through
        /// SplitNameValue, so item values that contain colons, such as times, stay whole.
        /// </summary>
        static readonly string[] NAME_VALUE_SEPS = new string[] { ":" };

        // private member variables and backing fields
        private double _PercentComplete;
        /// <summary>
        /// Stays null until the first percentage change of a read and is reset to null when a read
        /// starts.
        /// </summary>
        private DateTime? _EstimatedCompletionTime;
        private TimeSpan _EstimatedDuration = TimeSpan.Zero;
        private TimeSpan _EstimatedRemaining = TimeSpan.Zero;
        /// <summary>
        /// Counts items handed to OnItemParsed during the current read and is reset to 0 when Read
        /// starts.
        /// </summary>
        private long _RawJobCount = 0;

        /// <summary>
        /// Raised before HeaderParsedAction, once per read at most.
        /// </summary>
        public event EventHandler<NPPHeader> HeaderParsed;

        /// <summary>
        /// Raised for each parsed item before ItemParsedAction; an exception from any handler is
        /// traced in OnItemParsed.
        /// </summary>
        public event EventHandler<NPPPolicyItem> ItemParsed;

        public NPPExportReader() { }

        public TimeSpan EstimatedDuration
        {
            get { return _EstimatedDuration; }
            set { _EstimatedDuration = value; }
        }

        public TimeSpan EstimatedRemaining
        {
            get { return _EstimatedRemaining; }
            // Negative values are stored as zero, so a run that is slower than its estimate
            // reports no time remaining instead of a negative span.
            set { _EstimatedRemaining = value > TimeSpan.Zero ? value : TimeSpan.Zero; }
        }

        public DateTime? EstimatedCompletionTime
        {
            get { return _EstimatedCompletionTime; }
            set { _EstimatedCompletionTime = value; }
        }

        /// <summary>
        /// For internal use only - indicates the count of raw retentions found in the input file. Not all these are Jobs as they must be correlated.
        /// </summary>
        public long RawJobCount
        {
            get { return _RawJobCount; }
            set
            {
                if (_RawJobCount != value)
                {
                    _RawJobCount = value;
                }
            }
        }

        #region File IO and Feedback

        /// <summary>
        /// Percent of the file that has been read so far.
        /// </summary>
        public double PercentComplete
        {
            get { return _PercentComplete; }
            set
            {
                // The callback fires only on a real change. Resetting to 0 at the start of a read
                // notifies only if the previous value was not already 0.
                if (_PercentComplete != value)
                {
                    _PercentComplete = value;
                    OnPercentChanged();
                }
            }
        }

        private void OnPercentChanged()
        {
            PercentChangedAction?.Invoke(this);
        }

        public Action<NPPHeader> HeaderParsedAction { get; set; }

        public Action<NPPHeader, NPPPolicyItem> ItemParsedAction { get; set; }

        public Action<NPPExportReader> PercentChangedAction { get; set; }

        #endregion File IO and Feedback

        /// <summary>
        /// Resets the progress state, then loops over chunks: it appends each chunk to the carried
        /// text, parses the header once, and emits every complete item. Any exception, from IO or
        /// from parsing, is caught and returned as a failed ServiceResult, so items emitted before
        /// the failure have already reached the callbacks.
        /// </summary>
        public ServiceResult Read(string sourceFile)
        {
            var result = ServiceResult.Empty;
            try
            {
                NPPHeader header = null;
                var info = new FileInfo(sourceFile);
                PercentComplete = 0;
                EstimatedDuration = TimeSpan.Zero;
                EstimatedCompletionTime = null;
                RawJobCount = 0;
                long totalRead = 0;
                // totalRead counts characters while fileSize counts bytes, so the percentage
                // matches the file position exactly only for single-byte text. An empty file never
                // enters the loop, so this division never sees a zero size.
                long fileSize = new FileInfo(sourceFile).Length;
                double averageDuration = 0;
                DateTime startTime = DateTime.UtcNow;
                DateTime lastTime = DateTime.UtcNow;

                var charBuffer = new char[CHUNK_SIZE];
                var builder = new StringBuilder();
                using (var reader = new StreamReader(sourceFile))
                {
                    while (!reader.EndOfStream)
                    {
                        var read = reader.Read(charBuffer, 0, charBuffer.Length);
                        totalRead += read;

                        // Example: 409,600 characters read of a 1,000,000-byte file gives 40.96,
                        // which rounds to 41. The estimates below are recomputed only when this
                        // whole-number value changes.
                        double percentComplete = Math.Round((double)totalRead / fileSize * 100, 0);
                        if (percentComplete != PercentComplete)
                        {
                            var currDuration = DateTime.UtcNow - lastTime;
                            // A running average that halves the weight of older intervals: a
                            // previous 2 s and a new 4 s give 3 s. Multiplied by 100 percent
                            // steps, 3 s gives an estimated duration of 300 s from the start time.
                            averageDuration = (averageDuration + currDuration.TotalSeconds) / 2;
                            lastTime = DateTime.UtcNow;
                            EstimatedDuration = TimeSpan.FromSeconds(averageDuration * 100);
                            EstimatedCompletionTime = (startTime + EstimatedDuration);
                            // Remaining time is the estimated completion minus now; the property
                            // setter clamps it at zero.
                            EstimatedRemaining = EstimatedCompletionTime != null ? EstimatedCompletionTime.Value - lastTime : TimeSpan.Zero;

                            PercentComplete = percentComplete;
                            Console.WriteLine($"Read {totalRead} of {fileSize} bytes, {PercentComplete} % complete, Estimated Duration: {EstimatedDuration}, Estimated Completion Time: {(EstimatedCompletionTime != null ? EstimatedCompletionTime.Value.ToLocalTime() : null as DateTime?)}");
                        }

                        if (read > 0)
                        {
                            builder.Append(charBuffer, 0, read);
                            // Holds the text left over from earlier chunks plus the new chunk, so
                            // an item cut at a chunk boundary is parsed once its closing brace
                            // arrives.
                            string sourceData = builder.ToString();

                            // The header object is created on the first non-empty chunk, so the
                            // header is parsed and announced at most once per read. The marker
                            // must appear at an index above 0 in that text for the header fields
                            // to be filled.
                            if (header == null)
                            {
                                header = new NPPHeader();
                                var dataIndex = sourceData.IndexOf(DATA_NAME, 0);
                                if (dataIndex > 0)
                                {
                                    // parse all the header stuff
                                    ParseHeader(header, sourceData.Substring(0, dataIndex));
                                    OnHeaderParsed(header);
                                    // Drops everything up to and including the marker, plus the
                                    // opening '[' of the data array, so that the text starts at
                                    // the first item.
                                    sourceData = sourceData.Substring(dataIndex + DATA_NAME.Length).Trim();
                                    if (sourceData.StartsWith("["))
                                        sourceData = sourceData.Substring(1);
                                }
                            }

                            if (header == null)
                                throw new Exception("Unable to parse NPP export file - export data format may have changed or is malformed.");

                            // Each item is taken to end at the next '}', so an item is expected to
                            // be a flat object without nested braces.
                            var itemDataEndIndex = sourceData.IndexOf('}');
                            if (itemDataEndIndex > 0)
                            {
                                while (itemDataEndIndex > 0)
                                {
                                    // The item text runs up to but not including the '}'. Its
                                    // leading '{' is removed just below.
                                    var item = sourceData.Substring(0, itemDataEndIndex).Trim();
                                    // The data array has ended; what follows is the export's closing brace.
                                    if (item.StartsWith("]"))
                                        break;
                                    if (item.StartsWith("{"))
                                        item = item.Substring(1);
                                    if (item.EndsWith("}"))
                                        item = item.Substring(0, item.Length - 1);

                                    var policyItem = new NPPPolicyItem();
                                    ParseItem(policyItem, item);
                                    OnItemParsed(header, policyItem);
                                    // Example: after the first item, `},{"Policy":"B"}` becomes
                                    // `{"Policy":"B"}` once the closing brace and the comma are
                                    // stripped, ready for the next pass of the loop.
                                    sourceData = sourceData.Substring(itemDataEndIndex);
                                    if (sourceData.StartsWith("}"))
                                        sourceData = sourceData.Substring(1).Trim();
                                    if (sourceData.StartsWith(","))
                                        sourceData = sourceData.Substring(1).Trim();

                                    itemDataEndIndex = sourceData.IndexOf('}');
                                }
                                // Only the unconsumed tail is kept. When no '}' was found, the
                                // builder keeps all the text accumulated so far and waits for more
                                // input.
                                builder = new StringBuilder(sourceData);
                            }
                        }
                    }
                }

                result = ServiceResult.Success;
            }
            catch (Exception ex)
            {
                result = ServiceResult.FromException(ex);
            }
            return result;
        }

        /// <summary>
        /// Splits the header text on commas, strips outer braces and quotes, and splits each token
        /// on colons. Only the text between the first and second colon is kept as the value. Names
        /// must be exactly the lower-case words below; any other names are skipped.
        /// </summary>
        private void ParseHeader(NPPHeader header, string data)
        {
            string[] tokens = data.Split(TOKEN_SEPS, StringSplitOptions.None);
            if (tokens != null && tokens.Length > 0)
            {
                for (int i = 0; i < tokens.Length; i++)
                {
                    string token = tokens[i].Trim();
                    if (token.StartsWith("{"))
                        token = token.Substring(1);
                    if (token.EndsWith("}"))
                        token = token.Substring(0, token.Length - 1);

                    if (!string.IsNullOrEmpty(token))
                    {
                        string[] nameValue = token.Split(NAME_VALUE_SEPS, StringSplitOptions.RemoveEmptyEntries);
                        if (nameValue != null && nameValue.Length > 1)
                        {
                            string name = nameValue[0].Replace("\"", string.Empty);
                            string value = nameValue[1].Replace("\"", string.Empty);
                            if (name == "type")
                            {
                                header.Type = value;
                                continue;
                            }
                            if (name == "version")
                            {
                                header.Version = value;
                                continue;
                            }
                            if (name == "source")
                            {
                                header.Source = value;
                                continue;
                            }
                            if (name == "sourceid")
                            {
                                header.SourceId = value;
                                continue;
                            }
                            if (name == "date")
                            {
                                header.Date = value;
                                continue;
                            }
                            // ignore any other unrecognized header values
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Values are matched to properties by their exact names; the byte total uses the invariant
        /// culture, other number fields the current culture, and all throw on bad input, failing the whole read.
        /// </summary>
        private void ParseItem(NPPPolicyItem item, string data)
        {
            // Empty entries are removed, and blank tokens are skipped just below, so doubled or
            // trailing commas are ignored.
            string[] tokens = data.Split(TOKEN_SEPS, StringSplitOptions.RemoveEmptyEntries);
            if (tokens != null && tokens.Length > 0)
            {
                for (int i = 0; i < tokens.Length; i++)
                {
                    string token = tokens[i].Trim();
                    if (string.IsNullOrEmpty(token))
                        continue;

                    // The pair is never null and always has two entries. A token without a usable
                    // colon gives an empty name, which matches no property and is skipped.
                    string[] nameValue = SplitNameValue(token);
                    if (nameValue != null && nameValue.Length > 1)
                    {
                        string name = nameValue[0].Replace("\"", string.Empty);
                        string value = nameValue[1].Replace("\"", string.Empty);

                        // nameof yields the property names, so the keys in the export must match
                        // them exactly, including case, for example "BackupTime".
                        if (name == nameof(item.BackupTime))
                        {
                            item.BackupTime = value;
                            continue;
                        }
                        if (name == nameof(item.Policy))
                        {
                            item.Policy = value;
                            continue;
                        }
                        if (name == nameof(item.TotalRawBytes))
                        {
                            item.TotalRawBytes = double.Parse(value, CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (name == nameof(item.NativeDataType))
                        {
                            item.NativeDataType = value;
                            continue;
                        }
                        if (name == nameof(item.ScheduleType))
                        {
                            item.ScheduleType = value;
                            continue;
                        }
                        if (name == nameof(item.RetentionDays))
                        {
                            item.RetentionDays = int.Parse(value);
                            continue;
                        }

                        // ignore any other unrecognized values!

                    }
                }

            }
        }

        /// <summary>
        /// Splits at the first colon only: `"Policy":"A:B"` gives `"Policy"` and `"A:B"`. A token
        /// without a colon, or one that starts with a colon, gives two empty strings.
        /// </summary>
        private string[] SplitNameValue(string token)
        {
            var result = new string[2];
            if (!string.IsNullOrEmpty(token))
            {
                var index = token.IndexOf(':');
                if (index > 0)
                {
                    result[0] = token.Substring(0, index);
                    result[1] = token.Substring(index + 1);
                }
            }
            if (string.IsNullOrEmpty(result[0]))
                result[0] = string.Empty;
            if (string.IsNullOrEmpty(result[1]))
                result[1] = string.Empty;

            return result;
        }

        private void OnHeaderParsed(NPPHeader header)
        {
            try
            {
                // The event runs before the action. If the event handler throws, the action is
                // skipped and the exception is only traced.
                HeaderParsed?.Invoke(this, header);
                HeaderParsedAction?.Invoke(header);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        private void OnItemParsed(NPPHeader header, NPPPolicyItem item)
        {
            try
            {
                // The count is raised before any handler runs, so items whose handlers throw are
                // still counted.
                RawJobCount++;
                ItemParsed?.Invoke(this, item);
                ItemParsedAction?.Invoke(header, item);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc);
            }
        }

        /// <summary>
        /// The reader holds no resources between calls; Read's using block closes the stream.
        /// </summary>
        public void Dispose()
        {
        }



    }
}
