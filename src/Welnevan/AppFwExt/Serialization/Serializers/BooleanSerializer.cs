/*
 * Writes a bool as a lowercase "true" or "false" attribute value and reads it back with
 * Convert.ToBoolean.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class BooleanSerializer : PrimitiveType2AttributeSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pAdditionalInfos)
        {
            var rv = pContext.Document.CreateAttribute(pNodeName);
            rv.Value = ((bool)pObject) ? "true" : "false";
            return new XmlAttributeHolder(rv);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Reading ignores case, so "True" is also accepted.
            return Convert.ToBoolean(pNode.Value);
        }
    }
}
