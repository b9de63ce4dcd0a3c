/*
 * Looks up an XML attribute by name, optionally retrying with the name lowercased.
 */
using System.Xml;

namespace VallaNo
{
    public static class XmlNodeExtensions
    {
        public static XmlAttribute GetAttribute(this XmlNode node, string name)
        {
            return GetAttribute(node, name, false);
        }

        public static XmlAttribute GetAttribute(this XmlNode node, string name, bool ignoreCase)
        {
            XmlAttribute attribute = node.Attributes[name];

            // Only the all-lowercase form is retried, so "ID" can find "id" but "id" never finds
            // "Id".
            if (attribute == null && ignoreCase)
                attribute = node.Attributes[name.ToLower()];

            return attribute;
        }
    }
}
