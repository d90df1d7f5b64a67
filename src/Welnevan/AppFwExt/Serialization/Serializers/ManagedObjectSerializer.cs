/*
 * Bridges objects that implement IXmlObject into this serializer. When writing, the object's own
 * XML output is copied into the holder node and typed with the unproxied type. When reading, an
 * instance of the unproxied type is created and reads its own element.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Welnevan.ContentModelingFramework;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// A CMF object writes and reads its own XML; its element is typed with the managed type,
    /// not the proxy type, and it comes back as a plain object of that type.
    /// </summary>
    public class ManagedObjectSerializer : XmlSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var holder = PrepareRefResultHolder(pObject, pContext, pNodeName);
            var xml = ((IXmlObject)pObject).Serialize(new ManagedSerializationContext(), pNodeName, pParameters);

            var buffer = new XmlDocument();
            // The XML text is parsed into a separate XmlDocument and then imported, because nodes
            // must belong to the target document before they can be moved into it.
            buffer.LoadXml(xml.ToString());
            var written = (XmlElement)pContext.Document.ImportNode(buffer.DocumentElement, true);
            // Removing an attribute or a child from written shrinks it, so each loop runs until
            // written is empty and moves every node exactly once.
            while (written.Attributes.Count > 0)
                holder.Node.Attributes.Append(written.Attributes.Remove(written.Attributes[0]));
            while (written.FirstChild != null)
                holder.Node.AppendChild(written.FirstChild);

            AddTypeInfo(pContext, CMFUtils.Unproxy(pObject.GetType()), holder.Node);
            return holder;
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var obj = (IXmlObject)CreateInstance(CMFUtils.Unproxy(pConcreteType));
            // The object is stored before its content is read, so it is already registered while
            // Deserialize is still filling it.
            StoreResultOnNeed(pNode, pContext, obj);
            obj.Deserialize(XElement.Load(new XmlNodeReader(pNode)), new ManagedDeserializationContext(null), pParameters);
            return obj;
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }
    }
}
