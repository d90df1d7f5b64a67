using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// The container that objects read from a document are created in; it looks objects up in
    /// and stores them into the library.
    /// </summary>
    public class ManagedDeserializationContext : IObjectContainer
    {
        public Library Library { get; private set; }

        public ManagedDocument CurrentDocument { get; set; }

        public IObjectContainer ParentContainer
        {
            get { return Library; }
        }

        public ManagedDeserializationContext(Library library)
        {
            Library = library;
        }

        /// <summary>
        /// Reads the element through the manager's XML serializer, then lets the manager
        /// initialize the object.
        /// </summary>
        public object Deserialize(IObjectManager manager, XElement element, params object[] args)
        {
            var obj = manager.Serialization.CurrentXmlSerializer.Deserialize(element, this, args);
            manager.InitializeObject(obj, args);
            return obj;
        }

        /// <summary>
        /// Reads every element as a T, through T's manager, or as a plain T when the library has
        /// none.
        /// </summary>
        public IEnumerable<T> DeserializeAll<T>(IEnumerable<XElement> elements, params object[] args)
        {
            var manager = Library == null ? null : Library.GetManager<T>();
            return elements.Select(e => manager != null ? (T)Deserialize(manager, e, args) : DeserializePlain<T>(e, args)).ToList();
        }

        private T DeserializePlain<T>(XElement element, object[] args)
        {
            var obj = (IXmlObject)Activator.CreateInstance(typeof(T), true);
            obj.Deserialize(element, this, args);
            return (T)obj;
        }

        public T GetObject<T>(string id, object parameters = null)
        {
            return (T)GetObject(typeof(T), id, parameters);
        }

        public object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null)
        {
            return Library == null ? null : Library.GetObject(type, id, parameters, creationContext);
        }

        public void StoreObject(Type type, object obj, string id, object parameters = null)
        {
            Library.StoreObject(type, obj, id, parameters);
        }

        public void ObjectIdChanged(IObjectManager manager, object obj, string prevId)
        {
            if (Library != null)
                ((IObjectContainer)Library).ObjectIdChanged(manager, obj, prevId);
        }

        public object GetSingleton(Type type)
        {
            return Library.GetSingleton(type);
        }

        public void SetSingleton(Type type, object obj)
        {
            Library.SetSingleton(type, obj);
        }
    }
}
