using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

using VallaNo.Diagnostics;

namespace VallaNo.Configuration
{
	/// <summary>
	/// Provides programmatic access to the default configuration file for the current application.
	/// </summary>
	public sealed class ConfigurationSettings
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConfigurationSettings"/> class.
		/// Private constructor to prevent instantiation.
		/// </summary>
		private ConfigurationSettings()
		{}

		/// <summary>
		/// Initializes static data.
		/// </summary>
		static ConfigurationSettings()
		{
			_sectionMap = new Hashtable();
		}

		/// <summary>
		/// Retrieves the specified configuration element from the configuration file.
		/// </summary>
		/// <param name="sectionName">Name of the section.</param>
		/// <returns>The configuration object.</returns>
		public static object GetConfig(string sectionName)
		{
			object config = null;
			// Both overloads share this lock, so the lookup and the insert cannot interleave
			// between threads.
			lock( _sectionMap )
			{
				// see if we have an entry in the section map
				config = _sectionMap[sectionName];
				if( config == null )
				{
					// get the configuration information by the
					// <configSections> tag.
					config = ConfigurationManager.GetSection(sectionName);
					// A missing section is not cached and is looked up again on every call.
					if( config != null && _sectionMap.Contains(sectionName) == false )
						_sectionMap.Add(sectionName, config);
				}
			}
			// return the configuration data.
			return config;
		}
		/// <summary>
		/// Retrieves the specified configuration element from the configuration file.
		/// </summary>
		/// <param name="sectionName">Name of the section.</param>
		/// <returns>The configuration object.</returns>
		public static T GetConfig<T>(string sectionName)
			where T : class
		{
			T config = null;
			lock( _sectionMap )
			{
				// see if we have an entry in the section map
				config = _sectionMap[sectionName]  as T;
				if( config == null )
				{
					// get the configuration information by the
					// <configSections> tag.
					config = ConfigurationManager.GetSection(sectionName) as T;
					// Unlike the overload above, the key is added even when the result is null.
					// Once a key exists neither overload replaces its entry, so a null entry means
					// a ConfigurationManager lookup on every later call.
					if( _sectionMap.Contains(sectionName) == false )
						_sectionMap.Add(sectionName, config);
				}
			}
			// return the configuration data.
			return config;
		}
		#region Private Fields

		static readonly IDictionary _sectionMap;
		#endregion
	}
}
