/*
 * Hands the element to an ICustomSerializable object. On write, the object fills the id-carrying
 * element from PrepareRefResultHolder. On read, it is created from pConcreteType and then reads
 * its own element.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Lets an ICustomSerializable object write and read its own element.
    /// </summary>
    public class CustomSerializer : XmlSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var holder = PrepareRefResultHolder(pObject, pContext, pNodeName);
            ((ICustomSerializable)pObject).Serialize(pContext, holder.Node, pParameters);
            return holder;
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var obj = (ICustomSerializable)CreateInstance(pConcreteType);
            // The object is stored before it reads its content, the same order DefaultSerializer
            // and DictionarySerializer keep.
            StoreResultOnNeed(pNode, pContext, obj);
            obj.Deserialize((XmlElement)pNode, pContext, pParameters);
            return obj;
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }
    }
}
