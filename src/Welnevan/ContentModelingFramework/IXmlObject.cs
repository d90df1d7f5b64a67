using System;
using System.Xml.Linq;


namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// Serialize returns an XObject, so the result may be an attribute as well as an element.
  /// </summary>
  public interface IXmlObject : IRegistratable, IDuplicatable
  {
    /// <summary>
    /// The name is for the root element
    /// </summary>
    XObject Serialize(ManagedSerializationContext ctx, string name, params object[] args);

    /// <summary>
    /// This could also act as an initializer
    /// </summary>
    void Deserialize(XObject xml, ManagedDeserializationContext ctx, params Object[] args);

    /// <summary>
    /// Receives the manager and the object the proxy was created for.
    /// </summary>
    void OnProxyCreated(IObjectManager mgr, Object originalObject);

    void Initialize(IObjectManager mgr, params Object[] args);
  }
}
