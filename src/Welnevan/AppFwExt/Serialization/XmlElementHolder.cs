/*
 * Wraps an element node so a serializer can append it as a child of a parent node.
 */
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
    public class XmlElementHolder : IXmlNodeHolder
    {
        /// <summary>
        /// Protected so RefXmlElementHolder can set it when a stub gets its element.
        /// </summary>
        protected XmlElement mNode;

        public XmlElementHolder(XmlElement pNode)
        {
            mNode = pNode;
        }

        public XmlNode Node
        {
            get { return mNode; }
        }

        /// <summary>
        /// Virtual so a subclass such as OrphanXmlElementHolder can refuse to be appended.
        /// </summary>
        public virtual void AddToParent(XmlNode pParent)
        {
            pParent.AppendChild(mNode);
        }
    }
}
