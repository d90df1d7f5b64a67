/*
 * Turns a value into a single attribute named after the node, with its text formatted in the
 * invariant culture.
 */
using System;
using System.Globalization;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Writes a value as one attribute, formatted in the invariant culture; floating point
    /// values round-trip.
    /// </summary>
    public abstract class PrimitiveType2AttributeSerializer : XmlSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var rv = pContext.Document.CreateAttribute(pNodeName);
            var formattable = pObject as IFormattable;
            // Double and float use "R", and other IFormattable values pass a null format, which is
            // the general one. So 1.5 is written as 1.5 in every culture, never as 1,5. A value
            // that is not IFormattable falls back to ToString.
            rv.Value = formattable != null
                ? formattable.ToString(pObject is double || pObject is float ? "R" : null, CultureInfo.InvariantCulture)
                : pObject.ToString();
            return new XmlAttributeHolder(rv);
        }

        public override bool SerializesToAttribute
        {
            get { return true; }
        }
    }
}
