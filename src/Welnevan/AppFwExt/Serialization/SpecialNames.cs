/*
 * Holds the names and helpers that serializers share: the serialization namespace and prefix,
 * fixed element and value names, the null marker, and the id and type attributes in that
 * namespace.
 */
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
    public static class SpecialNames
    {
        public const string NamespaceUri = "http://www.vendor.example/serialization";
        public const string Prefix = "s";
        public const string DataFileNameInZip = "data.xml";
        public const string Value = "value";
        public const string Element = "item";
        public const string Key = "key";
        /// <summary>
        /// Marker text for a null reference; StringSerializer adds a prefix to real strings equal
        /// to it so they are not read back as null.
        /// </summary>
        public const string NullRef = "#null";
        public const string TypeAttrString = Prefix + ":type";
        /// <summary>
        /// Creates the id attribute with the "s" prefix, so it is written as s:id.
        /// </summary>
        public static XmlAttribute CreateIdAttribute(XmlDocument doc)
        {
            return doc.CreateAttribute(Prefix, "id", NamespaceUri);
        }

        /// <summary>
        /// Looks the attribute up by local name and namespace, so the prefix used in the file does
        /// not matter.
        /// </summary>
        public static XmlAttribute GetIdAttribute(XmlNode node)
        {
            return node.Attributes["id", NamespaceUri];
        }

        public static XmlAttribute CreateTypeAttribute(XmlDocument doc)
        {
            // Unlike the id attribute, this is created without a prefix.
            return doc.CreateAttribute("type", NamespaceUri);
        }

        public static XmlAttribute GetTypeAttribute(XmlNode node)
        {
            return node.Attributes["type", NamespaceUri];
        }
        /// <summary>
        /// Maps the "s" prefix to the namespace for XPath queries.
        /// </summary>
        public static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
        {
            var nsMgr = new XmlNamespaceManager(doc.NameTable);
            nsMgr.AddNamespace(Prefix, NamespaceUri);
            return nsMgr;
        }
    }
}
