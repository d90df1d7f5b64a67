/*
 * Declares class attributes that pair a type with version constraints and an optional old type
 * name; UseLegacyDeserializerAttribute adds a deserializer type and may appear several times on
 * one class.
 */
using System;
using System.Linq;

namespace Welnevan.Serialization.Attributes
{
    public abstract class LegacyDeserializerAttributeBase : Attribute
    {
        public string OldTypeName { get; set; }
        public string[] VersionConstraints { get; private set; }

        public LegacyDeserializerAttributeBase(params string[] versionConstraints)
        {
            // An empty constraint list throws while the attribute is constructed, which happens
            // when the attributes are read.
            if (!versionConstraints.Any())
                throw new Exception("LegacyDeserializerAttributeBase: at least one version constraint is required!");

            VersionConstraints = versionConstraints;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class UseLegacyDeserializerAttribute : LegacyDeserializerAttributeBase
    {
        public Type DeserializerType { get; private set; }

        public UseLegacyDeserializerAttribute(Type deserializerType, params string[] versionConstraints)
            : base(versionConstraints)
        {
            DeserializerType = deserializerType;
        }
    }
}
