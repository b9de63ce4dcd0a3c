using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace VallaNo.Configuration
{
	/// <summary>
	/// Represents root level settings for the application.
	/// </summary>
	public class Settings
	{
		public ApplicationSettings Application;
		public DatabaseSettings Database;
		public EmailSettings Email;
		public CryptographySettings Cryptography;
		public ErrorSettings Error;
		public ShellSettings Shell;

		/// <summary>
		/// Gets the current application settings.
		/// </summary>
		/// <value>The current application settings.</value>
		public static Settings Current
		{
			get
			{
				// The section must be registered as Settings; once loaded it is cached by
				// ConfigurationSettings.
				object settings = ConfigurationSettings.GetConfig("Settings");
				// Without a section, a new Default is built on every read, so changes to it do not
				// persist.
				if (settings == null)
					settings = Default;
				if (!(settings is Settings))
					throw new Exception("VallaNo.Configuration.Settings section declared as invalid type in web.config file.");
				return (Settings)settings;
			}
		}

		public static Settings Default
		{
			get
			{
				// The Error log source here is Shell, while ErrorSettings.Default uses VallaNo.
				return new Settings
				{
					Application = new ApplicationSettings
					{
						Name = "VallaNo"
					},
					Database = new DatabaseSettings(),
					Email = new EmailSettings(),
					Cryptography = new CryptographySettings(),
					Error = new ErrorSettings
					{
						Enabled = false,
						LogName = "VallaNo",
						LogSource = "Shell",
						LogSizeKilobytes = (8 * 1024),
						Verbosity = Diagnostics.EventLoggingVerbosity.Error
					},
					Shell = ShellSettings.Default
				};
			}
		}

	}
}
