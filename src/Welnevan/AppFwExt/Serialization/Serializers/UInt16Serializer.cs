/*
 * Reads a ushort with the invariant culture; writing is inherited.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class UInt16Serializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Negative values or values above the UInt16 range throw OverflowException.
            return UInt16.Parse(pNode.Value, CultureInfo.InvariantCulture);
        }
    }
}
