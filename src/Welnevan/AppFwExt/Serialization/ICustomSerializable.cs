/*
 * Lets a type write itself to and read itself from an XmlElement, with context and extra
 * parameters.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
  public interface ICustomSerializable
  {
    void Serialize(SerializationContext pContext, XmlElement pNode, params Object[] pParamters);

    void Deserialize(XmlElement pNode, DeserializationContext pContext, params Object[] pParameters);
  }
}
