using System;

namespace Welnevan.Serialization.Attributes
{
    /// <summary>
    /// The type list is stored here and the shown code exposes no accessor for it.
    /// </summary>
    public class IgnoreListedSerializersAttribute : Attribute
    {
        private Type[] mIgnorableSerializers;

        public IgnoreListedSerializersAttribute(Type[] pIgnorableSerializers)
        {
            mIgnorableSerializers = pIgnorableSerializers;
        }
    }
}
