/*
 * ManagedObjectBase is the root for objects the framework serializes, duplicates and initializes.
 * Its explicit IXmlObject members forward to the internal abstract _Serialize and _Deserialize and
 * to protected virtual hooks, so outside callers reach them only through the interface. Duplicate
 * is a template method: CreateClone makes an uninitialized instance through the context, then
 * CopyDataIntoClone fills it, with overrides calling base to chain. ManagedObject narrows the XML
 * to XElement behind protected abstract Serialize and Deserialize.
 */
using System.Xml.Linq;

namespace Welnevan.ContentModelingFramework
{
    [Managed]
    public abstract class ManagedObjectBase : IXmlObject, IRegistratable, IDuplicatable
    {
        #region Serialization

        /// <summary>
        /// Being internal and abstract, these members keep types outside this assembly from
        /// deriving directly from this class.
        /// </summary>
        internal abstract XObject _Serialize(ManagedSerializationContext ctx, string name, params object[] args);

        internal abstract void _Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args);

        #endregion

        public virtual object Duplicate(DuplicationContext ctx)
        {
            // Creation and filling are separate steps so that each subclass overrides only the
            // copying of its own fields.
            var clone = CreateClone(ctx);
            CopyDataIntoClone(clone, ctx);
            return clone;
        }

        protected virtual void CopyDataIntoClone(object clone, DuplicationContext ctx) { }

        protected virtual object CreateClone(DuplicationContext ctx)
        {
            // Uses the runtime type, so a clone of a subclass instance is of that subclass.
            return ctx.CreateUninitialized(GetType());
        }

        #region IXmlObject implementation

        XObject IXmlObject.Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            return _Serialize(ctx, name, args);
        }

        void IXmlObject.Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            _Deserialize(xml, ctx, args);
        }

        void IXmlObject.Initialize(IObjectManager mgr, params object[] args)
        {
            Initialize(mgr, args);
        }

        void IXmlObject.OnProxyCreated(IObjectManager mgr, object originalObject)
        {
            OnProxyCreated(mgr, originalObject);
        }

        #endregion

        protected virtual void Initialize(IObjectManager mgr, params object[] args)
        { }

        protected virtual void OnProxyCreated(IObjectManager mgr, object originalObject)
        { }
    }

    /// <summary>
    /// Convenient base implementation which should be used by all serializable classes involved in CMF notation
    /// </summary>
    public abstract class ManagedObject : ManagedObjectBase
    {
        protected abstract XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args);
        protected abstract void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args);

        internal override XObject _Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            return Serialize(ctx, name, args);
        }

        internal override void _Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            // The cast throws InvalidCastException when the node is not an element, such as an
            // attribute.
            Deserialize((XElement)xml, ctx, args);
        }
    }
}
