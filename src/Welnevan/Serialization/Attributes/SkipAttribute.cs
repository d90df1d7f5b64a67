/*
 * Attribute with node type Skip; GetFieldInfoAttribute also returns a new one for any member
 * marked NonSerialized.
 */
using System;
using Welnevan.ContentModelingFramework;

namespace Welnevan.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class SkipAttribute : FieldSerializationInfoAttribute
    {
        public override NodeType NodeType { get { return NodeType.Skip; } }
    }
}
