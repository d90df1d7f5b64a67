using System.Xml;
using System;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class StringSerializer : PrimitiveType2AttributeSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pAdditionalInfos)
        {
            var val = (string)pObject;
            var rv = pContext.Document.CreateAttribute(pNodeName);
            // A string equal to the null marker gets the "/!/!/" prefix so it is not read back as
            // a null reference. Example: "#null" is written as "/!/!/#null". A string that starts
            // with the prefix gets it too, so reading strips only the added one.
            if (val == SpecialNames.NullRef || val.StartsWith("/!/!/"))
            {
                val = string.Format("{0}{1}", "/!/!/", val);
            }
            rv.Value = val;
            return new XmlAttributeHolder(rv);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var val = pNode.Value;
            // The 5 removed characters are exactly the "/!/!/" prefix that writing added.
            if (val.StartsWith("/!/!/"))
            {
                return val.Substring(5, val.Length - 5);
            }
            else
            {
                return val;
            }
        }
    }
}
