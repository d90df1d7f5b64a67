using System.Collections.Generic;
using System.Linq;
using Welnevan.AppFwExt;
using Welnevan.AppFwExt.Serialization;
using System.IO;
using System.Collections;
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// This interface specifies the serialization of a a document and is referenced by the 
  /// actual managed objects that are being saved and loaded in the database
  /// </summary>
  public interface IDocumentDefinition : IRegistratable
  {
    Library Library { get; }

    /// <summary>
    /// The manager at the document root
    /// </summary>
    IObjectManager RootObjectManager { get; }

    /// <summary>
    /// The complete list of managers. Not sure why this isn't simply obtained from looking at the children
    /// </summary>
    IObjectManager[] Managers { get; }

    /// <summary>
    /// Pairs of containers and file masks that need to be searched in those containers 
    /// </summary>
    string[] SearchPatterns { get; set; }

    /// <summary>
    /// The purpose of this function is to enumerate the files available for pouring. Files could
    /// be available physically in the form of xml lists, or virtually in the form of relational
    /// database queries
    /// </summary>
    IEnumerable<FileInfo> EnumerateFiles(LibraryRoot root);

    /// <summary>
    /// Serializes a root object to a stream
    /// </summary>
    void Serialize(object rootObject, Stream stream, ManagedSerializationContext ctx);

    /// <summary>
    /// Deserializes a document into this definition
    /// </summary>
    object Deserialize(Stream stream, ManagedDeserializationContext ctx);

    /// <summary>
    /// Group documents according to the grouping method defined by the document definition
    /// </summary>
    IEnumerable<DocumentGroup> GroupDocuments(IEnumerable<ManagedDocument> definedDocuments);

    /// <summary>
    /// Priority defines how soon this definition is pouring documents before other library fields
    /// that make use of those documents. The idea is that more crucial documents will be poured
    /// before other documents, which can help performance.
    /// </summary>
    int Priority { get; }

    /// <summary>
    /// doc defaults to null, so a template can be requested without a document.
    /// </summary>
    object GetRootObjectTemplate(LibraryRoot libraryRoot, ManagedDocument doc = null);

    /// <summary>
    /// Takes the library, like IObjectCache.Init and IObjectManager.Init1.
    /// </summary>
    void Init(Library library);
  }
}
