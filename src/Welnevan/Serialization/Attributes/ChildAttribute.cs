/*
 * Marks a field or property as a child node, the base NodeType, with an optional default name.
 */
using Welnevan.ContentModelingFramework;

namespace Welnevan.Serialization.Attributes
{
    public class ChildAttribute : FieldSerializationInfoAttribute
    {
        public ChildAttribute() : base() { }

        public ChildAttribute(string DefaultName)
            : base(DefaultName)
        { }
    }
}
