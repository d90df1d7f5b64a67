/*
 * Wraps an attribute node so a serializer can add it to a parent element's attributes.
 */
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
    public class XmlAttributeHolder : IXmlNodeHolder
    {
        private XmlAttribute mNode;

        public XmlAttributeHolder(XmlAttribute pNode)
        {
            mNode = pNode;
        }

        public XmlNode Node
        {
            get { return mNode; }
        }

        public void AddToParent(XmlNode pParent)
        {
            // Appending replaces any existing attribute on the parent that has the same name.
            pParent.Attributes.Append(mNode);
        }
    }
}
