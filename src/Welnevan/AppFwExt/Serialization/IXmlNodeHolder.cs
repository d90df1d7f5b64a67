/*
 * Exposes a wrapped XmlNode and a way to attach it under a parent.
 */
using System.Xml;

namespace Welnevan.AppFwExt.Serialization
{
  public interface IXmlNodeHolder
  {
    XmlNode Node { get; }

    void AddToParent(XmlNode pParent);
  }
}
