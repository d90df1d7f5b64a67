/*
 * Reads a short with the invariant culture, so the result does not depend on the machine's
 * culture.
 */
using System;
using System.Xml;
using System.Globalization;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class Int16Serializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // A value outside the Int16 range throws OverflowException.
            return Int16.Parse(pNode.Value, CultureInfo.InvariantCulture);
        }
    }
}
