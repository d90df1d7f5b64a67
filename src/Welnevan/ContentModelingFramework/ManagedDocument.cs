using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// One file of a library root, read and written by its document definition. A document made
    /// by Create is New until it has a file and has been loaded or saved.
    /// </summary>
    public class ManagedDocument
    {
        private List<KeyValuePair<IObjectManager, object>> _objects = new List<KeyValuePair<IObjectManager, object>>();

        public IDocumentDefinition Definition { get; private set; }
        public Library Library { get { return Definition.Library; } }
        public LibraryRoot Root { get; private set; }
        public FileInfo FileInfo { get; private set; }
        public string FileName { get { return FileInfo == null ? null : FileInfo.Name; } }
        public string FullPath { get { return FileInfo == null ? null : FileInfo.FullName; } }
        public DocumentGroup Group { get; internal set; }
        public object RootObject { get; set; }
        public DocumentStatus Status { get; set; }

        internal ManagedDocument()
        {
        }

        /// <summary>
        /// The document is a ManagedDocument of the definition's root object type.
        /// </summary>
        public static ManagedDocument Create(IDocumentDefinition definition)
        {
            var document = (ManagedDocument)CMFUtils.CreateGenericInstance(typeof(ManagedDocument<>), definition.RootObjectManager.ObjectType);
            document.Definition = definition;
            document.Status = DocumentStatus.New;
            return document;
        }

        public void Init(LibraryRoot root, FileInfo fileInfo)
        {
            Root = root;
            FileInfo = fileInfo;
        }

        /// <summary>
        /// Called by the managers for each object read into this document; one with an id is
        /// stored in the library.
        /// </summary>
        public void OnObjectReady(IObjectManager manager, object obj)
        {
            _objects.Add(new KeyValuePair<IObjectManager, object>(manager, obj));

            if (manager.IsObjectManaged && manager.HasId)
            {
                var id = manager.GetObjectId(obj);
                if (id != null)
                    Library.StoreObject(manager.ObjectType, obj, id);
            }
        }

        /// <summary>
        /// Reads the file through the definition. Malformed XML gives InvalidDocumentException,
        /// any other failure DocumentLoadException.
        /// </summary>
        internal void Load()
        {
            try
            {
                using (var stream = FileInfo.OpenRead())
                {
                    var ctx = new ManagedDeserializationContext(Library) { CurrentDocument = this };
                    RootObject = Definition.Deserialize(stream, ctx);
                }
                Status = DocumentStatus.Valid;
            }
            catch (System.Xml.XmlException e)
            {
                throw new InvalidDocumentException(FullPath, e);
            }
            catch (Exception e)
            {
                throw new DocumentLoadException(FullPath, e);
            }
        }

        /// <summary>
        /// Writes RootObject to the file, creating its folder when needed. An image lives outside
        /// the content and its definition writes nothing, so an image file is left as it is.
        /// </summary>
        public void Save()
        {
            if (!(Definition is ImageDocumentDefinition))
            {
                FileInfo.Directory.Create();
                using (var stream = new FileStream(FullPath, FileMode.Create))
                    Definition.Serialize(RootObject, stream, new ManagedSerializationContext(Library));
            }
            FileInfo.Refresh();
            Status = DocumentStatus.Valid;
        }

        /// <summary>
        /// Takes the objects of the old root out of the library and puts the new root and the
        /// managed objects it holds in, the root attached to this document as a load attaches it;
        /// a document the library does not hold yet is added to it.
        /// </summary>
        public void ReplaceRoot(object root)
        {
            foreach (var pair in _objects)
            {
                var manager = pair.Key;
                var id = manager.HasId ? manager.GetObjectId(pair.Value) : null;
                if (id != null && ReferenceEquals(Library.Cache.GetObject(manager.ObjectType, id), pair.Value))
                    Library.Cache.RemoveObject(manager.ObjectType, id);
            }
            _objects.Clear();

            RootObject = root;
            if (root != null)
            {
                Definition.RootObjectManager.OnCreatedInDocument(root, this);
                OnObjectReady(Definition.RootObjectManager, root);
                AddHeldObjects(root, new HashSet<object>(new AppFwExt.ReferenceEqualityComparer<object>()) { root });
            }
            Library.AddDocument(this);
        }

        /// <summary>
        /// Reports the managed objects in obj's managed properties, or among its items, as objects
        /// of this document. One whose id the library holds already belongs to another document
        /// and is left out.
        /// </summary>
        private void AddHeldObjects(object obj, HashSet<object> seen)
        {
            var held = Library.GetManager(obj.GetType()).PropertyData
                .Where(p => !p.PropertyInfo.PropertyType.IsValueType && p.PropertyInfo.PropertyType != typeof(string))
                .Select(p => p.GetMethod.Invoke(obj, null));
            if (obj is IEnumerable)
                held = held.Concat(((IEnumerable)obj).Cast<object>());

            foreach (var child in held.ToList())
            {
                var manager = child == null ? null : Library.GetManager(child.GetType());
                if (manager == null || !manager.IsObjectManaged || !seen.Add(child))
                    continue;
                var id = manager.HasId ? manager.GetObjectId(child) : null;
                if (id != null && Library.Cache.GetObject(manager.ObjectType, id) != null)
                    continue;

                OnObjectReady(manager, child);
                AddHeldObjects(child, seen);
            }
        }

        public override string ToString()
        {
            return FullPath ?? "[new document]";
        }
    }

    public class ManagedDocument<TRoot> : ManagedDocument
    {
        internal ManagedDocument()
        {
        }

        public new TRoot RootObject
        {
            get { return (TRoot)base.RootObject; }
            set { base.RootObject = value; }
        }
    }
}
