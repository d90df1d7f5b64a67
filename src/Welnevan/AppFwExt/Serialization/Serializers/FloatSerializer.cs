/*
 * Reads the attribute value through the base class's F method; writing is inherited from the base
 * class.
 */
using System;
using System.Xml;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    sealed class FloatSerializer : PrimitiveType2AttributeSerializer
    {
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            return F(pNode.Value);
        }
    }
}
