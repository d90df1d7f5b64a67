using System;
using System.Collections.Generic;
using System.Linq;
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// The store of managed objects read from the documents under one or more roots. Register
    /// the managed types and document definitions, then Load; objects are found by type and id.
    /// </summary>
    public class Library : IObjectContainer, IObjectContext, ISingletonContainer
    {
        private List<LibraryRoot> _roots;
        private Dictionary<Type, IObjectManager> _managers = new Dictionary<Type, IObjectManager>();
        private Dictionary<Type, IDefinitionManager> _productManagers = new Dictionary<Type, IDefinitionManager>();
        private Dictionary<Type, Type> _staticProxyTypes = new Dictionary<Type, Type>();
        private List<IDocumentDefinition> _definitions = new List<IDocumentDefinition>();
        private List<ManagedDocument> _documents = new List<ManagedDocument>();

        public IEnumerable<LibraryRoot> Roots { get { return _roots; } }
        public IEnumerable<ManagedDocument> Documents { get { return _documents; } }
        public IObjectCache Cache { get; private set; }

        Library IObjectContainer.Library { get { return this; } }
        IObjectContainer IObjectContainer.ParentContainer { get { return null; } }

        public Library(params LibraryRoot[] roots)
        {
            _roots = roots.ToList();
            Cache = new BasicObjectCache();
            Cache.Init(this);
        }

        #region Registration

        /// <summary>
        /// Takes manager types, static proxy types and managed object types; a managed type gets
        /// a DefinitionManager, an XmlObjectManager or an ObjectManager. A type registered
        /// again is skipped.
        /// </summary>
        public void Register(params Type[] types)
        {
            foreach (var type in types)
            {
                if (typeof(IObjectManager).IsAssignableFrom(type))
                    Register((IRegistratable)Activator.CreateInstance(type));
                else if (typeof(IStaticProxy).IsAssignableFrom(type))
                    _staticProxyTypes[type.BaseType] = type;
                else if (!_managers.ContainsKey(type))
                    Register(CreateManager(type));
            }
        }

        public void Register<T>()
        {
            Register(typeof(T));
        }

        public void Register(IRegistratable obj)
        {
            var manager = obj as IObjectManager;
            var definition = obj as IDocumentDefinition;

            if (manager != null)
            {
                if (_managers.ContainsKey(manager.ObjectType))
                    return;

                _managers[manager.ObjectType] = manager;
                manager.Init1(this);
                manager.Init2();

                var definitionManager = manager as IDefinitionManager;
                if (definitionManager != null && definitionManager.ProductObjectManager != null)
                    _productManagers[definitionManager.ProductObjectManager.ObjectType] = definitionManager;
            }
            else if (definition != null)
            {
                definition.Init(this);
                _definitions.Add(definition);
            }
            else
            {
                throw new CMFException(String.Format("Library.Register(): {0} can't be registered!", obj));
            }
        }

        private static IObjectManager CreateManager(Type type)
        {
            if (typeof(IManagedDefinitionObject).IsAssignableFrom(type))
                return new DefinitionManager(type);
            if (typeof(IXmlObject).IsAssignableFrom(type))
                return new XmlObjectManager(type);
            return new ObjectManager(type);
        }

        /// <summary>
        /// Null when the type, or the type behind a proxy, has no manager.
        /// </summary>
        public IObjectManager GetManager(Type type)
        {
            IObjectManager manager;
            _managers.TryGetValue(CMFUtils.Unproxy(type), out manager);
            return manager;
        }

        public IObjectManager GetManager<T>()
        {
            return GetManager(typeof(T));
        }

        public Type GetStaticProxyType(IObjectManager manager)
        {
            Type type;
            _staticProxyTypes.TryGetValue(manager.ObjectType, out type);
            return type;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Reads every document of every definition under every root, the definitions with the
        /// highest priority first. A definition's priority is raised by a [HighPriority] on its
        /// root type.
        /// </summary>
        public void Load()
        {
            foreach (var definition in _definitions.OrderByDescending(GetPriority).ToList())
            {
                var documents = new List<ManagedDocument>();
                foreach (var root in _roots)
                {
                    foreach (var file in definition.EnumerateFiles(root))
                    {
                        if (_documents.Any(d => d.FullPath == file.FullName))
                            continue;

                        var document = ManagedDocument.Create(definition);
                        document.Init(root, file);
                        _documents.Add(document);
                        documents.Add(document);
                        document.Load();
                    }
                }

                var groups = definition.GroupDocuments(documents);
                if (groups != null)
                {
                    foreach (var group in groups)
                    {
                        group.Library = this;
                        group.Definition = definition;
                    }
                }
            }
        }

        private static int GetPriority(IDocumentDefinition definition)
        {
            var attribute = (HighPriorityAttribute)definition.RootObjectManager.ObjectType
                .GetCustomAttributes(typeof(HighPriorityAttribute), true).FirstOrDefault();
            return attribute == null ? definition.Priority : System.Math.Max(definition.Priority, attribute.Priority);
        }

        internal void AddDocument(ManagedDocument document)
        {
            if (!_documents.Contains(document))
                _documents.Add(document);
        }

        #endregion

        #region Objects

        /// <summary>
        /// Finds a stored object. For a product type the product is built by its definition from
        /// the parameters; a cacheable product is built once per id and parameters and handed
        /// out as a copy. Null when nothing is found.
        /// </summary>
        public object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null)
        {
            IDefinitionManager definitionManager;
            bool isProduct = _productManagers.TryGetValue(type, out definitionManager);

            var obj = Cache.GetObject(type, id, parameters, creationContext);
            if (obj != null || !isProduct)
                return isProduct ? DuplicationContext.DuplicateSingle(obj, creationContext) : obj;

            // A static definition manager is its own definition.
            object definition = null;
            if (CMFUtils.GetBoundType(definitionManager.GetType(), typeof(StaticDefinitionManager<,>)) == null)
            {
                definition = GetObject(definitionManager.ObjectType, id, null, creationContext);
                if (definition == null)
                    return null;
            }

            var realParameters = parameters == null
                ? definitionManager.CreateEmptyParameterObject(definition)
                : definitionManager.TryCreateRealParameterObject(definition, parameters, creationContext) ?? parameters;

            var product = definitionManager.CreateProductObject(definition, realParameters, creationContext);
            if (product == null || !definitionManager.IsProductCacheable(definition, realParameters, creationContext))
                return product;

            Cache.StoreObject(type, product, id, parameters);
            return DuplicationContext.DuplicateSingle(product, creationContext);
        }

        public T GetObject<T>(string id, object parameters = null, ICreationContext creationContext = null)
        {
            return (T)GetObject(typeof(T), id, parameters, creationContext);
        }

        public void StoreObject(Type type, object obj, string id, object parameters = null)
        {
            Cache.StoreObject(type, obj, id, parameters);
        }

        /// <summary>
        /// A container for objects that are not to be stored in the library: it keeps them in a
        /// cache of its own.
        /// </summary>
        public IObjectContainer CreateTemporalContainer()
        {
            return new ObjectContainer(this, new BasicObjectCache());
        }

        void IObjectContainer.ObjectIdChanged(IObjectManager manager, object obj, string prevId)
        {
            CMFUtils.ChangeIdOfManagedObject(Cache, manager, obj, prevId);
        }

        public object GetSingleton(Type type)
        {
            return Cache.GetSingleton(type);
        }

        public void SetSingleton(Type type, object obj)
        {
            Cache.SetSingleton(type, obj);
        }

        #endregion
    }
}
