/*
 * Reads an enum attribute value with Enum.Parse into the concrete enum type that was requested;
 * writing is inherited.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Enumerációk szerializálásához
    /// </summary>
    sealed class EnumSerializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Accepts member names or numeric strings and matches names with case.
            return Enum.Parse(pConcreteType, pNode.Value);
        }
    }
}
