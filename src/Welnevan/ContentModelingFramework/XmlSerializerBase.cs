/*
 * Adapts a typed serializer for T and XML node type TXml to the untyped IXmlSerializer interface.
 * The explicit members cast the object or node and drop the name and extra arguments, so a
 * mismatched type throws InvalidCastException. Type reports T.
 */
using System;
using System.Xml.Linq;

namespace Welnevan.ContentModelingFramework
{
    public abstract class XmlSerializerBase<T, TXml> : IXmlSerializer
        where TXml : XObject
    {
        protected abstract TXml Serialize(T obj, ManagedSerializationContext ctx);
        protected abstract T Deserialize(TXml xml, ManagedDeserializationContext ctx);

        public Type Type { get; private set; }

        public XmlSerializerBase()
        {
            Type = typeof(T);
        }

        XObject IXmlSerializer.Serialize(object obj, ManagedSerializationContext ctx, string name, params object[] args)
        {
            return Serialize((T)obj, ctx);
        }

        object IXmlSerializer.Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            return Deserialize((TXml)xml, ctx);
        }
    }
}
