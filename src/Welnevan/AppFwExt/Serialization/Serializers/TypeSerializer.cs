/*
 * Writes a Type as an attribute holding its simplified name, and resolves that name back to a Type
 * when reading.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    class TypeSerializer : XmlSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var data = (Type)pObject;
            var rv = pContext.Document.CreateAttribute(pNodeName);
            rv.Value = SimplyfiedTypeName(data);
            return new XmlAttributeHolder(rv);
        }
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // With true, a type name that cannot be resolved throws
            // SerializationTypeLoadingException.
            return SerializationProfile.GetTypeBySimplifiedName(pNode.Value, true);
        }

        /// <summary>
        /// A type is always written as an attribute.
        /// </summary>
        public override bool SerializesToAttribute
        {
            get { return true; }
        }

    }
}
