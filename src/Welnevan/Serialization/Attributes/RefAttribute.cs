/*
 * Sealed field or property attribute with node type Ref; IgnoreMissing sets the inherited flag
 * that IgnoreMissingObject reads and caches per field.
 */
using Welnevan.ContentModelingFramework;

namespace Welnevan.Serialization.Attributes
{
    public sealed class RefAttribute : FieldSerializationInfoAttribute
    {
        public override NodeType NodeType { get { return NodeType.Ref; } }

        public bool IgnoreMissing
        {
            get { return _ignoreMissing; }
            set { _ignoreMissing = value; }
        }

        public RefAttribute() {}
        public RefAttribute(string DefaultName) : base(DefaultName) { }
    }
}
