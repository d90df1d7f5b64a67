using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// Defines how a cmdoc file is structured and handled.
    /// </summary>
    /// <remarks>DocumentDefinition-derived types should always be registered in the CMF.</remarks>
    public abstract class DocumentDefinition : IDocumentDefinition, IRegistratable
    {
        /// <summary>
        /// Gets the library.
        /// </summary>
        public Library Library { get; private set; }
        /// <summary>
        /// Gets an <see cref="IObjectManager"/> for the root <see cref="object"/> of the documents.
        /// </summary>
        public IObjectManager RootObjectManager { get; protected set; }
        /// <summary>
        /// Gets an <see cref="IObjectManager"/> for each <see cref="object"/> inside the cmdoc file that are not children of another object inside the cmdoc file (for example ManagedImages).
        /// </summary>
        public IObjectManager[] Managers { get; protected set; }
        /// <summary>
        /// Gets search patterns that are used to find the documents in the file system.
        /// </summary>
        public string[] SearchPatterns { get; set; }
        /// <summary>
        /// Gets the priority of the <see cref="DocumentDefinition"/>. Gets mostly handled by the <see cref="Library"/>.
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// No entry is ever added in this class, so unless a subclass adds some every call builds a
        /// new template.
        /// </summary>
        private Dictionary<LibraryRoot, object> _rootTemplates = new Dictionary<LibraryRoot, object>();

        public Func<DocumentDefinition, LibraryRoot, object> RootObjectTemplateFunc { get; set;}

        public object GetRootObjectTemplate(LibraryRoot libraryRoot, ManagedDocument doc = null)
        {
            object result;
            if (!_rootTemplates.TryGetValue(libraryRoot, out result))
                result = CreateRootObjectTemplate(libraryRoot, doc);

            return result;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="DocumentDefinition"/> class.
        /// </summary>
        /// <param name="rootManager"></param>
        /// <param name="managers"></param>
        /// <param name="searchPatterns"></param>
        public DocumentDefinition(IObjectManager rootManager, IEnumerable<IObjectManager> managers, IEnumerable<string> searchPatterns)
        {
            // The lowest priority is the default until a caller sets it.
            Priority = int.MinValue;
            RootObjectManager = rootManager;
            SearchPatterns = searchPatterns.ToArray();
            Managers = managers.ToArray();

        }

        /// <summary>
        /// Creates a new instance of the <see cref="DocumentDefinition"/> class.
        /// </summary>
        /// <param name="rootManager"></param>
        /// <param name="managers"></param>
        /// <param name="searchPatterns"></param>
        public DocumentDefinition(IObjectManager rootManager, IEnumerable<IObjectManager> managers, params string[] searchPatterns)
            : this(rootManager, managers, (IEnumerable<string>)searchPatterns) { }


        public DocumentDefinition(IObjectManager rootManager, IEnumerable<IObjectManager> managers)
        {
            Priority = int.MinValue;
            RootObjectManager = rootManager;
            SearchPatterns = new string [0];
            Managers = managers.ToArray();
        }

        /// <summary>
        /// Serializes the root <see cref="object"/> of the document to a <see cref="System.IO.Stream"/>.
        /// </summary>
        /// <param name="rootObject"></param>
        /// <param name="stream"></param>
        /// <param name="ctx"></param>
        public abstract void Serialize(object rootObject, Stream stream, ManagedSerializationContext ctx);

        /// <summary>
        /// Deserializes the root object of the document from a <see cref="System.IO.Stream"/>.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public abstract object Deserialize(Stream stream, ManagedDeserializationContext ctx);

        /// <summary>
        /// Enumerates all the files in a <see cref="LibraryRoot"/> with the specified searchpatterns.
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public virtual IEnumerable<FileInfo> EnumerateFiles(LibraryRoot root)
        {
            List<FileInfo> retVal = new List<FileInfo>();

            foreach (var pattern in SearchPatterns)
            {
                // Only checks the pattern's directory; patterns in subfolders are enumerated from
                // the root folder only.
                if(Directory.Exists(Path.GetDirectoryName(Path.Combine(root.Directory.FullName, pattern))))
                {
                    retVal.AddRange(root.Directory.EnumerateFiles(pattern));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Groups an <see cref="IEnumerable{T}"/> of <see cref="ManagedDocument"/> into the specific <see cref="DocumentGroup"/>s.
        /// </summary>
        /// <param name="definedDocuments"></param>
        public virtual IEnumerable<DocumentGroup> GroupDocuments(IEnumerable<ManagedDocument> definedDocuments)
        {
            return null;
        }

        protected virtual object CreateRootObjectTemplate(LibraryRoot root, ManagedDocument doc = null)
        {
            if (RootObjectTemplateFunc == null)
                return CreateDefaultRootObject();
            else
                return RootObjectTemplateFunc.Invoke(this, root);
        }

        public object CreateDefaultRootObject()
        {
            // The default root is built in a temporary container, so it is not registered in the
            // library.
            var ctx = this.Library.CreateTemporalContainer();

            var rootObj = RootObjectManager.CreateUninitialized(ctx);
            CMFUtils.FillWithDefaults(RootObjectManager, ctx, rootObj, true, false);
            return rootObj;
        }

        public object LoadTemplateFromAssemblyResource(Assembly assembly, string resourceId, ManagedDocument doc)
        {
            // Assumes the resource exists; otherwise the stream is null.
            using (var stream = assembly.GetManifestResourceStream(resourceId))
            {
                var ctx = new ManagedDeserializationContext(Library);
                ctx.CurrentDocument = doc;

                return Deserialize(stream, ctx);
            }
        }

        /// <summary>
        /// Called by the library at registration; Library is null until then.
        /// </summary>
        void IDocumentDefinition.Init(Library library)
        {
            this.Library = library;
        }
    }
}
