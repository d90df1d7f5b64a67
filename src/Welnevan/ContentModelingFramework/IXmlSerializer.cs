/*
 * Converts objects to and from LINQ to XML nodes, using managed serialization contexts and extra
 * arguments.
 */
using System;
using System.Xml.Linq;


namespace Welnevan.ContentModelingFramework
{
  public interface IXmlSerializer
  {
    XObject Serialize(object obj, ManagedSerializationContext ctx, string name, params Object[] args);
    Object Deserialize(XObject node, ManagedDeserializationContext ctx, params Object[] args);
  }

}
