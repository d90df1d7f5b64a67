/*
 * Field or property attribute whose node type is Orphan; an optional name becomes the default
 * name.
 */
using Welnevan.ContentModelingFramework;

namespace Welnevan.Serialization.Attributes
{
    public class OrphanAttribute : FieldSerializationInfoAttribute
    {
        public override NodeType NodeType { get { return NodeType.Orphan; } }

        public OrphanAttribute() : base() { }
        public OrphanAttribute(string name) : base(name) { }
    }
}
