using System;
using VallaNo.Diagnostics;
using System.Xml.Serialization;

namespace VallaNo.Configuration
{
	public class ErrorSettings
	{
		/// <summary>
		/// Provides a default for the settings.
		/// </summary>
		public readonly static ErrorSettings Default;
		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorSettings"/> class.
		/// </summary>
		static ErrorSettings()
		{
			// Returned when the Settings section has no Error element or cannot be read; changing
			// its fields changes that fallback for every caller.
			Default = new ErrorSettings
			{
				LogName = "VallaNo",
				LogSource = "VallaNo",
				LogSizeKilobytes = 8 * 1024,
				Enabled = false,
				Verbosity = EventLoggingVerbosity.Error
			};
		}
		/// <summary>
		/// Indicates whether event logging is enabled.
		/// </summary>
		[XmlAttribute]
		public Boolean Enabled;
		/// <summary>
		/// The log source.
		/// </summary>
		[XmlAttribute]
		public String LogSource;
		/// <summary>
		/// The log name.
		/// </summary>
		[XmlAttribute]
		public String LogName;
		/// <summary>
		/// The log size kilobytes.
		/// </summary>
		[XmlAttribute]
		public Int64 LogSizeKilobytes;
		/// <summary>
		/// The verbosity to emit.
		/// </summary>
		[XmlAttribute]
		public EventLoggingVerbosity Verbosity = EventLoggingVerbosity.Error;
		/// <summary>
		/// Initializes a new instance of the <see cref="ErrorSettings"/> class.
		/// </summary>
		public ErrorSettings()
		{
			// Set in the constructor so XmlSerializer keeps these values for attributes the XML
			// leaves out.
			LogName = "VallaNo";
			LogSource = "VallaNo";
			// 8 * 1024 kilobytes is 8 MB.
			LogSizeKilobytes = (8 * 1024);
			Enabled = false;
			Verbosity = EventLoggingVerbosity.Error;
		}
		/// <summary>
		/// Gets the current.
		/// </summary>
		/// <value>The current.</value>
		public static ErrorSettings Current
		{
			get
			{
				ErrorSettings settings = null;
				try
				{
					// Any failure reading configuration is traced and swallowed, so error
					// reporting still gets settings.
					settings = Settings.Current.Error;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.ToString());
				}
				// if we found the settings, return them
				if (settings != null)
					return settings;
				// otherwise, return a default object instance
				return Default;
			}
		}
	}
}
