/*
 * ObjectManager<T> fixes the managed type to T. ObjectManagerX adds a typed XML serializer: the
 * untyped IXmlSerializer calls cast to T and TXml and forward to abstract methods. Deserialized
 * objects are wrapped in a proxy when needed and then announced to the current document.
 */
using System.Xml.Linq;
using Welnevan.ContentModelingFramework.Implementation;
using Castle.DynamicProxy;

namespace Welnevan.ContentModelingFramework
{
    public class ObjectManager<T> : ObjectManager
    {
        public ObjectManager()
            : base(typeof(T))
        {}
    }


    public abstract class ObjectManagerX<T, TXml> : ObjectManager<T>, IXmlSerializer
        where TXml : XObject
    {
        public ObjectManagerX()
        {
            // Serialization exists because the base constructor passes isObjectSerializable as
            // true.
            Serialization.CurrentXmlSerializer = this;
        }

        #region IXmlSerializer Members

        XObject IXmlSerializer.Serialize(object obj, ManagedSerializationContext ctx, string name, params object[] args)
        {
            return Serialize((T)obj, ctx, name, args);
        }

        protected abstract TXml Serialize(T obj, ManagedSerializationContext ctx, string name, params object[] args);

        object IXmlSerializer.Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            object obj = Deserialize((TXml)xml, ctx, args);

            if (!CMFUtils.IsProxy(obj))
            {
                // A plain object from the subclass is wrapped in a proxy bound to ctx. This needs
                // ProxyGenerator, which Init2 creates only for managed types.
                obj = ProxyGenerator.CreateProxy(ctx, this, obj);
            }

            // The document is notified directly through OnObjectReady, without an
            // OnCreatedInDocument call.
            if (ctx.CurrentDocument != null)
                ctx.CurrentDocument.OnObjectReady(this, obj);

            return obj;
        }

        protected abstract T Deserialize(TXml xml, ManagedDeserializationContext ctx, params object[] args);

        #endregion
    }

}
