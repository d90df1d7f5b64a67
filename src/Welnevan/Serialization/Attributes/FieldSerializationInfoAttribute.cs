/*
 * Base for attributes that tell the serializer how a field or auto-property is stored: its
 * NodeType, a default name and accepted names. GetFieldInfoAttribute resolves a field's attribute,
 * reading it from the matching auto-property when the field is a compiler-generated backing field,
 * and falls back to a shared default. IgnoreMissingObject caches a per-field flag that only
 * subclasses can set.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Welnevan.Serialization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public abstract class FieldSerializationInfoAttribute : Attribute
    {
        internal const BindingFlags
            AllMemberFields = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField,
            AllMemberProperties = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty;

        public virtual NodeType NodeType { get { return NodeType.Child; } }

        private string mName;
        public string Name
        {
            get { return mName; }
        }

        private string[] mAcceptedNames;
        public string AcceptNames
        {
            // The getter returns a fixed text, not the names; read AcceptedNamesArray instead,
            // which is null until the setter runs.
            get { return "Don't ask stupid questions!"; }
            set
            {
                //disassemble set value
                mAcceptedNames = value.Split(',');
                for (int i = 0; i < mAcceptedNames.Length; i++)
                    mAcceptedNames[i] = mAcceptedNames[i].Replace(" ", "");
            }
        }
        public string[] AcceptedNamesArray { get { return mAcceptedNames; } }

        public FieldSerializationInfoAttribute()
        { }
        public FieldSerializationInfoAttribute(string DefaultName)
        { mName = DefaultName; }

        /// <summary>
        /// A concrete subclass is needed because the base is abstract; it keeps NodeType Child and
        /// has no name.
        /// </summary>
        private class DefaultFieldSerializationInfoAttribute : FieldSerializationInfoAttribute
        {
        }

        private static FieldSerializationInfoAttribute _default = new DefaultFieldSerializationInfoAttribute();
        public static FieldSerializationInfoAttribute Default
        {
            get { return _default; }
        }

        public static FieldSerializationInfoAttribute GetFieldInfoAttribute(FieldInfo field)
        {
            // NonSerialized takes precedence over any serialization attribute on the same member
            // and yields a fresh SkipAttribute.
            var customAttributes = GetAttributes(field, typeof(NonSerializedAttribute));
            if (customAttributes.Length > 0)
                return new SkipAttribute();
            customAttributes = GetAttributes(field, typeof(FieldSerializationInfoAttribute));
            if (customAttributes.Length > 0)
                return (FieldSerializationInfoAttribute)customAttributes[0];
            else
                return Default;
        }

        public static NodeType GetNodeType(FieldInfo field)
        {
            return GetFieldInfoAttribute(field).NodeType;
        }

        private static object[] GetAttributes(FieldInfo field, Type attributeType)
        {
            MemberInfo mi = field;
            // For a compiler-generated backing field, attributes are read instead from the
            // auto-property of the same name in the declaring type; if none matches, the field's
            // own attributes are used.
            if (field.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0)
            {
                PropertyInfo correspondingAutoProperty =
                    field.DeclaringType
                    .GetProperties(AllMemberProperties)
                    .FirstOrDefault(p => p.Name == GetAutoPropertyName(field));
                if (correspondingAutoProperty != null)
                    mi = correspondingAutoProperty;
            }
            return mi.GetCustomAttributes(attributeType, true);
        }

        public static string GetAutoPropertyName(FieldInfo f)
        {
            // Example: "<Speed>k__BackingField" has '<' at 0 and '>' at 6, so beginIndex is 1 and
            // endIndex is 5, giving "Speed".
            int beginIndex = f.Name.IndexOf('<') + 1;
            int endIndex = f.Name.IndexOf('>') - 1;
            return f.Name.Substring(beginIndex, endIndex - beginIndex + 1);
        }

        public static bool IsChildlessNodetype(NodeType nodeType)
        {
            // True when nodeType shares any bit with the Childless flag.
            return ((nodeType & NodeType.Childless) != 0);
        }

        private static Dictionary<FieldInfo, bool> _ignoreMissingCache = new Dictionary<FieldInfo, bool>();

        protected bool _ignoreMissing = false;

        internal static bool IgnoreMissingObject(FieldInfo field)
        {
            bool result;
            if (!_ignoreMissingCache.TryGetValue(field, out result))
            {
                var attr = field.GetCustomAttributes(typeof(FieldSerializationInfoAttribute), true).FirstOrDefault() as FieldSerializationInfoAttribute;
                // Unlike GetFieldInfoAttribute, this reads only the field's own attributes without
                // the auto-property redirect; a missing attribute gives false.
                result = attr != null && attr._ignoreMissing;
                _ignoreMissingCache[field] = result;
            }
            return result;
        }
    }
}
