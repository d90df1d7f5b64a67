/*
 * Reads a long with the invariant culture, so the result does not depend on the machine's culture.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class Int64Serializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // A value outside the Int64 range throws OverflowException.
            return Int64.Parse(pNode.Value, CultureInfo.InvariantCulture);
        }
    }
}
