/*
 * Reads a ulong with the invariant culture; writing is inherited.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class UInt64Serializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Negative values or values above the UInt64 range throw OverflowException.
            return UInt64.Parse(pNode.Value, CultureInfo.InvariantCulture);
        }
    }
}
