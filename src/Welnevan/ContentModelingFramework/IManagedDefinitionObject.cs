using System;

namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// This object is responsible for serializing and deserializing an object.
  /// For example, the Libraries are defined by a Library.xml file. That file should implement
  /// this interface. This interface is called when the file is being defined, when a new one is
  /// being created or when a new reference is needed to it 
  /// </summary>
  public interface IManagedDefinitionObject : IXmlObject, IRegistratable, IDuplicatable
  {
    /// <summary>
    /// Specifies whether the product object or objects are cacheable for each id + parameter object set.
    /// </summary>
    bool IsProductCacheable(Object parameters, ICreationContext creationContext );

    /// <summary>
    /// Creates an empty parameter object based on the id
    /// </summary>
    object CreateEmptyParameterObject(string id);

    /// <summary>
    /// Tries to create an actual parameter object based on the maybeParameterObject, which is
    /// a virtual parameter object returned by the asynchronous dataset loaded. That proxy parameter object
    /// can be analyzed and a real parameter object can be created. It can also be returned as is if there are
    /// resource reasons for that.
    /// </summary>
    object TryCreateRealParameterObject(string id, Object maybeParameters, ICreationContext creationContext);

    /// <summary>
    /// Create the product object or objects itself
    /// </summary>
    object CreateProductObject(Object parameters, ICreationContext creationContext);
  }
}
