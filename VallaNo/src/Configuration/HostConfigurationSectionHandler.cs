using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Web;
using VallaNo.Reflection;

namespace VallaNo.Configuration
{
	/// <summary>
	/// Works like EnvironmentConfigurationSectionHandler, but selects the element whose Hosts
	/// attribute lists this computer or the current web request's host.
	/// </summary>
	public sealed class HostConfigurationSectionHandler : IConfigurationSectionHandler
	{
		// Constant: TYPE_ATTRIBUTE
		private const string TYPE_ATTRIBUTE = "Type";
		// Constant: TYPE_ATTRIBUTE_LOWER
		private const string TYPE_ATTRIBUTE_LOWER = "type";
		// Constant: HOSTS_ATTRIBUTE
		private const string HOSTS_ATTRIBUTE = "Hosts";
		// Constant: HOSTS_ATTRIBUTE_LOWER
		private const string HOSTS_ATTRIBUTE_LOWER = "hosts";
		// Constant: LOOPBACK
		private const String LOOPBACK = "127.0.0.1";

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required.")]
		public object Create(Object parent, Object context, XmlNode section)
		{
			// parse the configuration type
			System.Type type = GetType(section);
			// As with environments, the last matching element of each kind wins.
			Object defaultObject = null;
			Object filteredObject = null;
			// parse all the sections
			foreach (XmlNode node in section.ChildNodes)
			{
				// if it is not an element, ignore it
				if (!(node is XmlElement))
					continue;
				// get the host filter
				String hostFilter = GetHostFilter(node);
				// if there is no host attribute, consider it the default
				if (hostFilter == null)
				{
					// parse the node into an object
					defaultObject = GetObject(node, type);
				}
				else if (MatchesLocalHost(hostFilter))
				{
					// parse the node into an object
					filteredObject = GetObject(node, type);
				}
			}
			// overlay the specific environment onto the defaults
			try
			{
				object result = Aggregator.Default.Combine(parent, defaultObject, type);
				return Aggregator.Default.Combine(result, filteredObject, type);
			}
			catch (Exception ex)
			{
				throw new ConfigurationErrorsException("Cannot aggregate objects.", ex);
			}
		}

		/// <summary>
		/// Determines whether the configuration host filter matches this computer
		/// </summary>
		/// <param name="hostFilter"></param>
		/// <returns></returns>
		private bool MatchesLocalHost(String hostFilter)
		{
			// Names are not trimmed: "a, b" yields " b", which does not match b.
			var hostNames = hostFilter.Split(',');

			// Machine name matching ignores case and works outside web requests too.
			if (hostNames.Where(name => String.Compare(name, Environment.MachineName, true) == 0).Count() > 0)
				return true;

			// The section result is cached by ConfigurationSettings, so the host of the request
			// that first loads it decides the match for later requests.
			if (HttpContext.Current != null)
			{
				Uri requestUri = HttpContext.Current.Request.Url;
				String hostName = String.Compare(requestUri.Host, LOOPBACK, true) == 0 ? "localhost" : requestUri.Host;
				return hostNames.Where(name => String.Compare(name, hostName, true) == 0).Count() > 0;
			}

			return false;
		}

		/// <summary>
		/// Dehydrates an <see cref="XmlNode"/> into a an object of the specified type.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="type">The type.</param>
		/// <returns>An object instance, or null is the object could not be deserialized.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required.")]
		private object GetObject(XmlNode node, System.Type type)
		{
			XmlSerializer serializer;
			try
			{
				serializer = new XmlSerializer(type);
			}
			catch (Exception ex)
			{
				throw new ConfigurationErrorsException(String.Format("Error creating XML serializer for type '{0}'.", type), ex);
			}
			XmlNodeReader reader = new XmlNodeReader(node);
			try
			{
				return serializer.Deserialize(reader);
			}
			catch (Exception ex)
			{
				throw new ConfigurationErrorsException(String.Format("Error deserializing node into type '{0}'.", type), ex);
			}
		}

		/// <summary>
		/// Gets the host filter of an enode, or null if there is no hosts attribute.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The list of hosts, or null.</returns>
		private String GetHostFilter(XmlNode node)
		{
			// No Hosts attribute marks the default element; an empty value splits to one empty
			// name and matches no host.
			XmlAttribute hostsAttribute = node.GetAttribute(HOSTS_ATTRIBUTE, true);
			// return the value if there is no attribute
			if (hostsAttribute != null)
				return hostsAttribute.Value;
			return null;
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns></returns>
		private System.Type GetType(XmlNode node)
		{
			// Same rules as the environment handler: a missing or empty Type is an error, and the
			// name must resolve through Type.GetType.
			XmlAttribute typeAttribute = node.GetAttribute(TYPE_ATTRIBUTE, true);
			if ((typeAttribute == null) || (typeAttribute.Value == String.Empty))
			{
				throw new ConfigurationErrorsException("Must specify type of object in configuration.");
			}
			System.Type type = System.Type.GetType(typeAttribute.Value);
			if (type == null)
			{
				throw new ConfigurationErrorsException(String.Format("Cannot locate type '{0}'.", typeAttribute.Value));
			}
			return type;
		}
	}
}
