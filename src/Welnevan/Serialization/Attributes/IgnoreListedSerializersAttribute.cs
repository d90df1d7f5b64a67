using System;

namespace Welnevan.Serialization.Attributes
{
    /// <summary>
    /// The type list is stored here; no accessor exposes it.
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
