/*
 * Describes one object type to a library and creates, identifies and attaches its instances.
 * ObjectManager is set up in two phases: Init1 binds the library and builds the TypeStalker, and
 * Init2 finishes the stalker and, for managed types, creates the proxy generator. Most members
 * then delegate to the stalker. XmlObjectManager lets objects serialize themselves through
 * IXmlObject. DefinitionManager forwards the product and parameter steps to the definition object.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using Welnevan.ContentModelingFramework.Implementation;
using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Utils;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// the default implementation of a CMF OM is to deserialize all <i>ContentReferences</i> from a document. 
    /// An <i>ObjectManager</i> can use a static proxy for reference modelling. The proxy is referenced
    /// by the key property.
    /// </summary>
    public class ObjectManager : IObjectManagerInternal
    {
        /// <summary>
        /// Counts completed init phases: 0 before Init1, 1 after it, 2 after Init2. Each phase runs
        /// only at its own level, so repeated calls do nothing and an Init2 call before Init1 is
        /// ignored.
        /// </summary>
        private int initLevel;

        #region Properties

        /// <summary>
        /// Null until Init1, so every member that delegates to it throws NullReferenceException
        /// before then.
        /// </summary>
        internal TypeStalker Stalker
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by Init2 and only for managed types; otherwise null.
        /// </summary>
        internal CMFProxyGenerator ProxyGenerator
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the managed object type modelled by this manager
        /// </summary>
        public Type ObjectType
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the library this type belongs to.
        /// </summary>
        public Library Library
        {
            get;
            private set;
        }

        public virtual bool IsObjectManaged
        {
            get { return this.Stalker.IsTypeManaged; }
        }

        public virtual bool HasId
        {
            get 
            {
                return this.Stalker.IdPropertyData != null;
            }
        }

        public virtual PropertyData IdPropertyData
        {
            get { return Stalker.IdPropertyData; }
        }

        public IEnumerable<PropertyData> PropertyData
        {
            get { return Stalker.ManagedProperties; }
        }

        public PropertyData GetPropertyData(string propertyName)
        {
            return Stalker.GetPropertyData(propertyName);
        }

        public virtual bool EnableStaticProxy
        {
            get { return Stalker.EnableStaticProxy; }
        }

        /// <summary>
        /// Null when the constructor gets isObjectSerializable false. Subclasses that assign a
        /// serializer depend on it being true.
        /// </summary>
        public SerializationManager Serialization
        {
            get;
            private set;
        }

        #endregion

        #region Constructor Methods

        public ObjectManager(Type objectType, bool isObjectSerializable = true)
        {
            this.ObjectType = objectType;

            if (isObjectSerializable)
            {
                Serialization = new SerializationManager(this);
            }
        }

        #endregion

        public virtual bool IsObjectDuplicatable
        {
            get { return this.Stalker.IsTypeDuplicatable; }
        }

        /// <summary>
        /// gets object id from a managed object which was created with this object manager
        /// </summary>
        /// <param name="obj">managed object to read id property from</param>
        /// <returns>the object's id or null if this object type does not have an id property</returns>
        public virtual string GetObjectId(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            return Stalker.GetObjectId(obj);
        }

        public virtual object CreateUninitialized(IObjectContainer container)
        {
            if (!this.IsObjectManaged)
                throw new CMFException("ObjectManager.CreateUninitialized(): object must be managed!", null);

            // Activator.CreateInstance(Type) needs a public parameterless constructor. The plain
            // instance is wrapped, and only the proxy bound to the given container is returned.
            object originalObject = Activator.CreateInstance(ObjectType);
            object proxy = ProxyGenerator.CreateProxy(container, this, originalObject);

            // Runs after the proxy exists. XmlObjectManager uses this hook to pass the original
            // object to the IXmlObject proxy.
            OnProxyCreated(proxy, originalObject);

            return proxy;
        }

        protected virtual void OnProxyCreated(object proxy, object originalObject)
        {}

        /// <summary>
        /// allows Managers to bootstrap objects
        /// </summary>
        public virtual void InitializeObject(object obj, params object[] args)
        {}

        public override string ToString()
        {
            return String.Format("[{0} Manager]", this.ObjectType.Name);
        }

        public override int GetHashCode()
        {
            // Equality and hash both use the runtime manager type and ObjectType. Two plain
            // ObjectManagers for one type are therefore interchangeable as keys, but an
            // ObjectManager<T> and a plain ObjectManager for T are not.
            return HashCodeUtil.Hash(GetType(), ObjectType);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            ObjectManager other = (ObjectManager)obj;
            return this.ObjectType == other.ObjectType;
        }


        #region IObjectManager members

        void IObjectManager.Init1(Library library)
        {
            if (this.initLevel == 0)
            {
                // The library is assigned before the TypeStalker is built from this manager, so it
                // is already set when the stalker is created.
                this.Library = library;

                Stalker = new TypeStalker(this);

                ++initLevel;
            }
        }

        void IObjectManager.Init2()
        {
            if (this.initLevel == 1)
            {
                Stalker.Init2();

                if (this.Stalker.IsTypeManaged)
                {
                    // CreateUninitialized and ObjectManagerX.Deserialize depend on this generator,
                    // so unmanaged types cannot produce proxies.
                    this.ProxyGenerator = new CMFProxyGenerator(this.Stalker);
                }

                ++initLevel;
            }
        }

        /// <summary>
        /// checks managed property constraints and attaches the object to the document which
        /// created it.
        /// </summary>
        void IObjectManager.OnCreatedInDocument(object obj, ManagedDocument document)
        {
            Stalker.OnAttachedToDocument(obj, document);
        }

        /// <summary>
        /// stores a managed object into this document.
        /// </summary>
        void IObjectManager.StoreIntoDocument(object obj, ManagedDocument document)
        {
            //!!!! do not call this method when the object is to be moved into different document
            if (document != null)
            {
                // A null document is skipped without error.
                document.OnObjectReady(this, obj);
            }
        }

        void IObjectManagerInternal.ProcessInvocation(IInvocation invocation, IManagedObjectInterceptor interceptor)
        {
            Stalker.ProcessInvocation(invocation, interceptor);
        }

        #endregion
    }

    /// <summary>
    /// A manager whose objects serialize themselves. It installs itself as the XML serializer and
    /// casts every object it handles to IXmlObject, which throws InvalidCastException for any other
    /// type.
    /// </summary>
    public class XmlObjectManager : ObjectManager, IXmlSerializer
    {
        public XmlObjectManager(System.Type objectType)
            : base(objectType, true)
        {
            // Serialization exists here because the base constructor receives isObjectSerializable
            // as true.
            Serialization.CurrentXmlSerializer = this;
        }

        #region IXmlSerializer Members

        XObject IXmlSerializer.Serialize(object obj, ManagedSerializationContext ctx, string name, params object[] args)
        {
            IXmlObject xmlObject = (IXmlObject)obj;
            return xmlObject.Serialize(ctx, name, args);
        }

        object IXmlSerializer.Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            var objManager = this as IObjectManager;
            // The deserialization context doubles as the container that the new proxy is bound to.
            IXmlObject xmlObject = (IXmlObject)objManager.CreateUninitialized(ctx);
            // The object is attached to the document before its content is read, and it is handed
            // to the document only after Deserialize has filled it.
            objManager.OnCreatedInDocument(xmlObject, ctx.CurrentDocument);
            xmlObject.Deserialize(xml, ctx, args);
            objManager.StoreIntoDocument(xmlObject, ctx.CurrentDocument);

            return xmlObject;
        }

        #endregion

        public override void InitializeObject(object obj, params object[] args)
        {
            IXmlObject xmlObject = (IXmlObject)obj;
            xmlObject.Initialize(this, args);
        }

        protected override void OnProxyCreated(object proxy, object originalObject)
        {
            IXmlObject xmlObject = (IXmlObject)proxy;
            xmlObject.OnProxyCreated(this, originalObject);
        }
    }


    /// <summary>
    /// A manager for definition types that also holds managers for the product and parameter types.
    /// Each IDefinitionManager call casts the definition to IManagedDefinitionObject and forwards
    /// to it. The calls that create parameter objects also pass the definition's id.
    /// </summary>
    public class DefinitionManager : XmlObjectManager, IDefinitionManager
    {
        /// <summary>
        /// These open generic bases are used to recognise the two shapes a definition type can
        /// have.
        /// </summary>
        private static readonly Type ParametricProductDefinitionType = typeof(ManagedDefinition<,>);
        private static readonly Type OnlyProductDefinitionType = typeof(ManagedDefinition<>);
        
        public IObjectManager ProductObjectManager
        {
            get;
            private set;
        }

        public IObjectManager ParameterObjectManager
        {
            get;
            private set;
        }

        public DefinitionManager(Type definitionType, IObjectManager productObjectManager, IObjectManager parameterObjectManager = null)
            : base(definitionType)
        {
            this.ProductObjectManager = productObjectManager;
            this.ParameterObjectManager = parameterObjectManager;
        }

        private DefinitionManager(Type definitionType, Type productObjectType, Type parameterObjectType)
            : this(definitionType,
                new ObjectManager(productObjectType),
                (productObjectType == null) ? null : new ObjectManager(parameterObjectType)
            )
        {}

        /// <summary>
        /// Example: for a class deriving from ManagedDefinition&lt;P, R&gt;, the product type is R
        /// and the parameter type is P. For a class deriving from ManagedDefinition&lt;R&gt;, they
        /// are R and DefinitionId.
        /// </summary>
        public DefinitionManager(Type definitionType)
            : this(definitionType, GetProductType(definitionType), GetParameterType(definitionType))
        {}


        object IDefinitionManager.CreateEmptyParameterObject(object definition)
        {
            IManagedDefinitionObject def = (IManagedDefinitionObject)definition;

            // The id is read from the definition's id property, and it is null when the definition
            // type has no id property.
            string objId = GetObjectId(definition);
            return def.CreateEmptyParameterObject(objId);
        }

        object IDefinitionManager.TryCreateRealParameterObject(object definition, object maybeProxyParameters, ICreationContext creationContext)
        {
            IManagedDefinitionObject def = (IManagedDefinitionObject)definition;

            string objId = GetObjectId(definition);
            return def.TryCreateRealParameterObject(objId, maybeProxyParameters, creationContext);
        }

        object IDefinitionManager.CreateProductObject(object definition, object parameters, ICreationContext creationContext)
        {
            IManagedDefinitionObject def = (IManagedDefinitionObject)definition;
            // Building a product needs no id, so none is looked up.
            return def.CreateProductObject(parameters, creationContext);
        }
        
        bool IDefinitionManager.IsProductCacheable(object definition, object parameters, ICreationContext creationContext)
        {
            IManagedDefinitionObject def = (IManagedDefinitionObject)definition;
            return def.IsProductCacheable(parameters, creationContext);
        }

        /// <summary>
        /// The two-argument base is tried first, and a type matching neither base throws
        /// NotImplementedException. The selectors receive the closed base type, whose generic
        /// arguments hold the types.
        /// </summary>
        private static Type GetDefinitionTypeArgument(Type definitionType, Func<Type, Type> resultOnParametricProduct, Func<Type, Type> resultOnStaticProduct)
        {
            Type boundType = CMFUtils.GetBoundType(definitionType, ParametricProductDefinitionType);

            if (boundType == null)
            {
                boundType = CMFUtils.GetBoundType(definitionType, OnlyProductDefinitionType);
                if (boundType == null)
                    throw new NotImplementedException();
                return resultOnStaticProduct(boundType);
            }
            else
            {
                return resultOnParametricProduct(boundType);
            }
        }

        internal static Type GetProductType(Type definitionType)
        {
            // The product is the second argument of ManagedDefinition<,> and the only argument of
            // ManagedDefinition<>.
            return GetDefinitionTypeArgument(definitionType, t => t.GetGenericArguments()[1], t => t.GetGenericArguments()[0]);
        }

        internal static Type GetParameterType(Type definitionType)
        {
            return GetDefinitionTypeArgument(definitionType, t => t.GetGenericArguments()[0], t => typeof(DefinitionId));
        }
    }
}
