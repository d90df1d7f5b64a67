using System;
using System.Collections.Generic;
using System.IO;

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
        /// Writes RootObject to the file, creating its folder when needed.
        /// </summary>
        public void Save()
        {
            FileInfo.Directory.Create();
            using (var stream = new FileStream(FullPath, FileMode.Create))
                Definition.Serialize(RootObject, stream, new ManagedSerializationContext(Library));
            FileInfo.Refresh();
            Status = DocumentStatus.Valid;
        }

        /// <summary>
        /// Takes the objects of the old root out of the library and puts the new root in; a
        /// document the library does not hold yet is added to it.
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
                OnObjectReady(Definition.RootObjectManager, root);
            Library.AddDocument(this);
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
