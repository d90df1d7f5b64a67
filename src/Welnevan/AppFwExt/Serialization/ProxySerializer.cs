/*
 * Serializes an object by first converting it to a proxy, then passing the proxy to the profile's
 * serializer for the proxy's type. Deserialization reads a TProxy and converts it back. Subclasses
 * supply both conversions; the base versions return null.
 */
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
    public abstract class ProxySerializer<TProxy> : XmlSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, System.Type pConcreteType, params object[] pParameters)
        {
            var serializer = pContext.Profile.GetSerializer(typeof(TProxy));
            var proxy = serializer.Deserialize(pNode, pContext, typeof(TProxy), pParameters);
            return ProxyToObject(proxy, pContext);
        }

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var proxy = ObjectToProxy(pObject, pContext);
            // Uses the proxy's runtime type, so a subtype of TProxy is written by its own
            // serializer. Reading always asks for TProxy.
            var ser = pContext.Profile.GetSerializer(proxy.GetType());
            return ser.Serialize(proxy, pContext, pNodeName, pParameters);
        }

        /// <summary>
        /// A proxy is always written as an element, never as an attribute.
        /// </summary>
        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        public virtual object ObjectToProxy(object obj, SerializationContext context)
        {
            return null;
        }

        public virtual object ProxyToObject(object obj, DeserializationContext context)
        {
            return null;
        }
    }
}
