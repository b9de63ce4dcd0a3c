/*
 * Holds the application name, which XmlSerializer reads from an attribute.
 */
using System.Xml.Serialization;

namespace VallaNo.Configuration
{
	public class ApplicationSettings
	{
		[XmlAttribute]
		public string Name;
	}
}
