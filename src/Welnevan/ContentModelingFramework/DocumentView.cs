/*
 * Edits a managed document on private copies of its root object. Init takes two duplicates: a
 * restore point, and an editable root duplicated through the view's own cache. Save copies the
 * edited root back into the document and, when it also writes to disk, refreshes the restore
 * point. Restore rebuilds the edited root from the restore point and undoes a library replacement
 * made since then. Views come from Create, which builds DocumentView<TRoot> for the definition's
 * root type. Views from CreateNew must go through SaveAs first, which gives the document its root
 * and file before saving.
 */
using System;
using System.IO;

namespace Welnevan.ContentModelingFramework
{
    public class DocumentView : ObjectContainer
    {
        /// <summary>
        /// Restore point; it moves forward only when Save also writes to the filesystem.
        /// </summary>
        private object _originalRootObject;
        /// <summary>
        /// Set by each Save, so Restore knows the document's root was replaced and must be put back
        /// to a copy of the restore point.
        /// </summary>
        private bool _savedToLibrary = false;
        /// <summary>
        /// Library root chosen for a new document, kept only until the first SaveAs initializes the
        /// document with it.
        /// </summary>
        private LibraryRoot _newDocRoot;

        /// <summary>
        /// Document that is behind this view
        /// </summary>
        public ManagedDocument Document { get; private set; }

        /// <summary>
        /// Edited RootObject
        /// </summary>
        public object EditedRootObject { get; private set; }
        
        /// <summary>
        /// Object container of this DocumentView
        /// It has the same role as the Library for ManagedDocuments
        /// </summary>
        private IObjectCache Cache
        {
            // The BasicObjectCache passed to the base constructor, reached through
            // ParentContainer; it is null if the parent is not an IObjectCache.
            get { return this.ParentContainer as IObjectCache; }
        }

        public bool IsNewDocument { get; private set; }


        /// <summary>
        /// Internal, so outside code obtains views only through the static Create methods.
        /// </summary>
        internal DocumentView() 
            : base(null, new BasicObjectCache()) { }


        

        private void Init(ManagedDocument document)
        {
            Document = document;
            this.Library = document.Library;

            // Separate duplicates keep edits to EditedRootObject away from both the restore point
            // and the document's root.
            _originalRootObject = DuplicateManagedObject(Document.RootObject);
            // Only the edited copy goes through the view cache, so the objects it references are
            // resolved within this view.
            EditedRootObject = DuplicateManagedObject(Document.RootObject, true);
        }

        public static DocumentView Create(ManagedDocument document)
        {
            var rootObjType = document.Definition.RootObjectManager.ObjectType;
            // The generic subclass is built by reflection so that the typed accessors of
            // DocumentView<TRoot> can cast the root.
            var view = (DocumentView)CMFUtils.CreateGenericInstance(typeof(DocumentView<>), rootObjType);

            view.Init(document);

            return view;
        }

        public static DocumentView CreateNew(LibraryRoot root, IDocumentDefinition definition)
        {
            var doc = ManagedDocument.Create(definition);


            doc.RootObject = definition.GetRootObjectTemplate(root, doc);

            var view = Create(doc);
            // Set after Create, so Init runs as for any document; the flag then blocks Save until
            // SaveAs has given the document a file.
            view.IsNewDocument = true;

            view._newDocRoot = root;

            return view;
        }


        public static DocumentView<TRoot> Create<TRoot>(ManagedDocument<TRoot> document)
        {
            // The cast succeeds only when TRoot matches the definition's root object type, because
            // Create builds DocumentView<> of that type.
            return (DocumentView<TRoot>)Create((ManagedDocument)document);
        }


        /// <summary>
        /// With useCache, a ManagedDuplicationContext works against the view cache; otherwise a
        /// plain DuplicationContext bound to Library is used.
        /// </summary>
        private object DuplicateManagedObject(object obj, bool useCache = false)
        {
            DuplicationContext ctx;
            if (useCache)
                ctx = new ManagedDuplicationContext(Library, Cache);
            else
                ctx = new DuplicationContext(Library);

            return ctx.Duplicate(obj);
        }

        public void Save(bool saveToFilesystem = true)
        {
            if (IsNewDocument)
                throw new InvalidOperationException("DocumentView.Save() can't be called on new unsaved documents! Use .SaveAs() instead!");
            
            _savedToLibrary = true;

            // The document receives a fresh duplicate, so later edits to EditedRootObject do not
            // reach the library until the next Save.
            var savedRoot = DuplicateManagedObject(EditedRootObject);

            Document.ReplaceRoot(savedRoot);



            if (saveToFilesystem)
            {
                Document.Save();
                // The restore point is another copy rather than savedRoot itself, because
                // savedRoot now belongs to the document.
                _originalRootObject = DuplicateManagedObject(savedRoot);
            }

        }

        public void SaveAs(LibraryRoot root, string relativePath)
        {
            FileInfo fileInfo = root.GetSubfile(relativePath);
            SaveAs(fileInfo);
        }

        public void SaveAs(string relativePath)
        {
            // A new document has no Root of its own yet, so the root remembered by CreateNew is
            // used instead.
            LibraryRoot root = IsNewDocument ? _newDocRoot : Document.Root;

            if (root == null)
                throw new NullReferenceException(":(");

            SaveAs(root, relativePath);
        }

        public void SaveAs(FileInfo fileInfo)
        {
            if (IsNewDocument)
            {
                // A new document must not yet have a file or a status other than New before it is
                // initialised here.
                if (Document.FileInfo != null || Document.Status != DocumentStatus.New)
                    throw new CMFException("DocumentView: Inconsistent state!");

                // Init must come before IsNewDocument is cleared and Save is called, because Save
                // throws while the flag is still set.
                Document.Init(_newDocRoot, fileInfo);
                IsNewDocument = false;

                Save();
                // Cleared only after Save returns, so if Save throws the stored root is kept.
                _newDocRoot = null;
            }
            else
            {
                var root = Document.Root;

                // For an existing document the view switches to a fresh ManagedDocument of the
                // same definition and root, bound to the new file; the previous document object is
                // left as it was.
                Document = ManagedDocument.Create(Document.Definition);
                Document.Init(root, fileInfo);

                Save();
            }
        }

        public void Restore()
        {
            // Only cached objects are cleared; they are not disposed.
            Cache.Clear(disposeContent: false);
            // The cache is cleared first so that the rebuilt edited root does not pick up objects
            // cached during the discarded edits.
            EditedRootObject = DuplicateManagedObject(_originalRootObject, useCache: true);

            // The library root is put back only if a Save has replaced it since the last Restore.
            if (_savedToLibrary)
            {
                var root = DuplicateManagedObject(_originalRootObject);
                Document.ReplaceRoot(root);
                _savedToLibrary = false;
            }
        }

        protected override void ObjectIdChanged(IObjectManager manager, object obj, string prevId)
        {
            // Re-keys the object in the view cache under its new id.
            CMFUtils.ChangeIdOfManagedObject(Cache, manager, obj, prevId);
        }
    }

    public class DocumentView<TRoot> : DocumentView
    {
        /// <summary>
        /// These typed accessors only cast the base values; the cast holds because views are built
        /// for the definition's root type.
        /// </summary>
        public new TRoot EditedRootObject { get { return (TRoot)base.EditedRootObject; } }

        internal DocumentView() { }

        public new ManagedDocument<TRoot> Document { get { return (ManagedDocument<TRoot>)base.Document; } }

        public static DocumentView<TRoot> Create(ManagedDocument<TRoot> document)
        {
            return DocumentView.Create<TRoot>(document);
        }
    }
}
