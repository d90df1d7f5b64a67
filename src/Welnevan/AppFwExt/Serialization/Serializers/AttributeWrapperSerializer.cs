using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Writes an attribute value held by a field of another declared type: an element with the
    /// value's type, holding the value as its "value" attribute.
    /// </summary>
    public class AttributeWrapperSerializer : XmlSerializer
    {
        private XmlSerializer _inner;

        public AttributeWrapperSerializer(XmlSerializer inner)
        {
            _inner = inner;
        }

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var element = pContext.Document.CreateElement(pNodeName);
            AddTypeInfo(pContext, pObject.GetType(), element);
            _inner.Serialize(pObject, pContext, SpecialNames.Value, pParameters).AddToParent(element);
            return new XmlElementHolder(element);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var valueNode = ((XmlElement)pNode).GetAttributeNode(SpecialNames.Value);
            return _inner.Deserialize(valueNode, pContext, pConcreteType, pParameters);
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }
    }
}
