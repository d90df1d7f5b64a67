/*
 * Collects managed documents under one id and, as an object context, forwards object lookups to
 * its library. Every add sets the document's Group back to this group. Library and Definition are
 * assigned internally after construction, so GetObject needs Library set first.
 */
using System;
using System.Collections.Generic;

namespace Welnevan.ContentModelingFramework
{
    public class DocumentGroup : IObjectContext
    {
        public string Id { get; private set; }
        List<ManagedDocument> _documents = new List<ManagedDocument>();

        public Library Library { get; internal set; }
        public IDocumentDefinition Definition { get; internal set; }

        public IEnumerable<ManagedDocument> Documents { get { return _documents; } }

        public DocumentGroup(string id, params ManagedDocument[] documents)
        {
            this.Id = id;
            AddRange(documents);
        }

        /// <summary>
        /// Fails with a NullReferenceException while Library is still unassigned.
        /// </summary>
        public object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null)
        {
            return Library.GetObject(type, id, parameters, creationContext);
        }

        public void Add(ManagedDocument document)
        {
            _documents.Add(document);
            document.Group = this;
        }

        public void AddRange(IEnumerable<ManagedDocument> documents)
        {
            _documents.AddRange(documents);
            // The sequence is enumerated twice, once to store it and once to set each Group.
            foreach (var doc in documents)
                doc.Group = this;
        }
    }
}
