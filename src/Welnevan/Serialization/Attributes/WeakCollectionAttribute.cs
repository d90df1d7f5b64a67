/*
 * Field or property attribute whose node type comes from a WeaknessMode, Weak by default;
 * IgnoreMissing sets the flag that IgnoreMissingObject reads.
 */
using System;
using Welnevan.ContentModelingFramework;

namespace Welnevan.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class WeakCollectionAttribute : FieldSerializationInfoAttribute
    {
        private NodeType _nodeType;

        public override NodeType NodeType { get { return _nodeType; } }

        public bool IgnoreMissing
        {
            get { return _ignoreMissing; }
            set { _ignoreMissing = value; }
        }

        public WeakCollectionAttribute(WeaknessMode mode = WeaknessMode.Weak)
        {
            // The cast keeps the underlying number, so each mode maps to the NodeType member with
            // the same value.
            _nodeType = (NodeType)mode;
        }

        public WeakCollectionAttribute(string name, WeaknessMode mode = WeaknessMode.Weak)
            : base(name)
        {
            _nodeType = (NodeType)mode;
        }
    }
}
