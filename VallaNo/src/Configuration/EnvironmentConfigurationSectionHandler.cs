using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;

using VallaNo.Reflection;

namespace VallaNo.Configuration
{
	/// <summary>
	/// This class is an <see cref="IConfigurationSectionHandler"/> that understanding the notion of
	/// environments, and can apply specific settings based on the current environment.
	/// </summary>
	public sealed class EnvironmentConfigurationSectionHandler : IConfigurationSectionHandler
	{
		// type attribute
		private const string TYPE_ATTRIBUTE = "type";
		// current environment attribute
		private const string CURRENT_ENVIRONMENT_ATTRIBUTE = "currentEnvironment";
		// environment attribute
		private const string ENVIRONMENT_ATTRIBUTE = "environment";
		// environment variable
		private const string ENVIRONMENT_VARIABLE = "NET_ENV";

		/// <summary>
		/// Creates the specified configuration section, configured for the given environment.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="context">The context.</param>
		/// <param name="section">The section.</param>
		/// <returns>An object implementing the section.</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Required.")]
		public object Create(Object parent, Object context, XmlNode section)
		{
			// parse the configuration type
			System.Type type = GetType(section);
			// the current environment
			String currentEnvironment = GetCurrentEnvironment(section);
			// Only the last match of each kind is kept: a later default element, or a later one
			// for the current environment, replaces an earlier one.
			Object defaultObject = null;
			Object environmentObject = null;
			// parse all the sections
			foreach (XmlNode node in section.ChildNodes)
			{
				// if it is not an element, ignore it
				if (!(node is XmlElement))
					continue;
				// get the environment
				String environment = GetEnvironment(node);
				// if there is no environment attribute, consider it the default
				if (environment == null)
				{
					// parse the node into an object
					defaultObject = GetObject(node, type);
				}
				else if (environment == currentEnvironment)
				{
					// parse the node into an object
					environmentObject = GetObject(node, type);
				}
				// ignore nodes that do not pertain to the current environment
			}
			// overlay the specific environment onto the defaults
			try
			{
				// Combined in the order parent, default, environment; how later values overlay
				// earlier ones is decided by Aggregator.
				object result = Aggregator.Default.Combine(parent, defaultObject, type);
				return Aggregator.Default.Combine(result, environmentObject, type);
			}
			catch (Exception ex)
			{
				// Any failure while combining is wrapped so the configuration system reports it as
				// a section error.
				throw new ConfigurationErrorsException("Cannot aggregate objects.", ex);
			}
		}
		/// <summary>
		/// Gets the current environment name.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The environment name, or null if not defined.</returns>
		private String GetCurrentEnvironment(XmlNode node)
		{
			// A currentEnvironment attribute on the section overrides the environment variable.
			// With neither, the result is null and only elements without an environment attribute
			// are used.
			XmlAttribute currentEnvironmentAttribute = node.Attributes[CURRENT_ENVIRONMENT_ATTRIBUTE];
			if (currentEnvironmentAttribute != null)
				return currentEnvironmentAttribute.Value;
			return Environment.GetEnvironmentVariable(ENVIRONMENT_VARIABLE);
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
			// The reader starts at the element itself, so the element name must be the root name
			// XmlSerializer expects for the type.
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
		/// Gets the environment of an enode, or null if there is no environment attribute.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns>The environment names, or null.</returns>
		private String GetEnvironment(XmlNode node)
		{
			// An empty environment attribute returns an empty string, not null, so that element is
			// never taken as the default.
			XmlAttribute environmentAttribute = node.Attributes[ENVIRONMENT_ATTRIBUTE];
			// return the value if there is no attribute
			if (environmentAttribute == null)
				return null;
			// return the value
			return environmentAttribute.Value;
		}

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <returns></returns>
		private System.Type GetType(XmlNode node)
		{
			XmlAttribute typeAttribute = node.Attributes[TYPE_ATTRIBUTE];
			if ((typeAttribute == null) || (typeAttribute.Value == String.Empty))
			{
				throw new ConfigurationErrorsException("Must specify type of object in configuration.");
			}
			// Without an assembly name, Type.GetType searches only the executing assembly and
			// mscorlib; types elsewhere need an assembly-qualified name.
			System.Type type = System.Type.GetType(typeAttribute.Value);
			if (type == null)
			{
				throw new ConfigurationErrorsException(String.Format("Cannot locate type '{0}'.", typeAttribute.Value));
			}
			return type;
		}
	}
}
