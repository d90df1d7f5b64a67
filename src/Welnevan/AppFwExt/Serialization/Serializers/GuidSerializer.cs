/*
 * Reads a Guid from the attribute text; writing is inherited.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class GuidSerializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Text that is not in a Guid format throws FormatException.
            return new Guid(pNode.Value);
        }
    }
}
