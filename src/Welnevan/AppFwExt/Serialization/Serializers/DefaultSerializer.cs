using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Welnevan.Serialization.Attributes;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Writes every field of a class or struct, except delegates, by its NodeType: a Child as an
    /// attribute or element of its own, a Ref or Orphan as the id of the object written
    /// elsewhere. Null and global objects are written by name; an object met a second time is
    /// written as its id.
    /// </summary>
    public class DefaultSerializer : XmlSerializer
    {
        private static Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            Type type = pObject.GetType();
            XmlElement node;
            IXmlNodeHolder holder;
            if (type.IsValueType)
            {
                node = pContext.Document.CreateElement(pNodeName);
                holder = new XmlElementHolder(node);
            }
            else
            {
                var refHolder = PrepareRefResultHolder(pObject, pContext, pNodeName);
                node = refHolder.Node;
                holder = refHolder;
            }

            var fields = GetFields(type);
            var names = GetMemberNames(fields);
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var info = FieldSerializationInfoAttribute.GetFieldInfoAttribute(field);
                if (info.NodeType == NodeType.Skip)
                    continue;
                var value = field.GetValue(pObject);
                if (pContext.IsSkipped(value))
                    continue;
                WriteMember(pContext, node, names[i], value, field.FieldType, info.NodeType);
            }
            return holder;
        }

        /// <summary>
        /// Fields absent from the node, under their own name and every name that they accept, are
        /// handed to AfterPartialDeserialization, together with the skipped ones.
        /// </summary>
        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var element = (XmlElement)pNode;
            var obj = CreateInstance(pConcreteType);
            StoreResultOnNeed(pNode, pContext, obj);

            var extender = obj as IDeserializationExtender;
            if (extender != null)
                extender.BeforeDeserialization(pContext);

            var missing = new List<MissingFieldInfo>();
            var fields = GetFields(pConcreteType);
            var names = GetMemberNames(fields);
            for (int i = 0; i < fields.Length; i++)
            {
                var field = fields[i];
                var info = FieldSerializationInfoAttribute.GetFieldInfoAttribute(field);
                object value = null;
                Guid? reference = null;
                if (info.NodeType == NodeType.Skip
                    || !new[] { names[i] }.Concat(info.AcceptedNamesArray ?? new string[0])
                        .Any(name => ReadMember(pContext, element, name, field.FieldType, info.NodeType, out value, out reference)))
                {
                    missing.Add(new MissingFieldInfo(obj, field, info.NodeType));
                }
                // A struct is copied into its owner, so a reference to an object read before is
                // set at once rather than on this copy later.
                else if (reference != null && pConcreteType.IsValueType && pContext.TryGetObject(reference.Value, out value))
                    field.SetValue(obj, value);
                else if (reference != null)
                    pContext.StoreReference(field, obj, reference.Value);
                else if (value is WeakCollectionDefinition)
                    pContext.StoreWeakCollection(obj, field, (WeakCollectionDefinition)value);
                else
                    field.SetValue(obj, value);
            }

            if (!pConcreteType.IsValueType)
                pContext.SetMissingFields(obj, missing.ToArray());
            if (extender != null)
                extender.AfterPartialDeserialization(pContext, missing.ToArray());
            return obj;
        }

        public override IEnumerable<Tuple<object, NodeType>> GetAvailableObjects(object obj, NodeType nodeType, SerializationContext ctx)
        {
            if (FieldSerializationInfoAttribute.IsChildlessNodetype(nodeType))
                return NoObjects;
            return GetFields(obj.GetType())
                .Select(f => new Tuple<object, NodeType>(f.GetValue(obj), FieldSerializationInfoAttribute.GetNodeType(f)))
                .Where(t => t.Item2 != NodeType.Skip)
                .ToList();
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        /// <summary>
        /// The instance fields of the type and its base types, delegates left out.
        /// </summary>
        internal static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] fields;
            lock (_fields)
            {
                if (!_fields.TryGetValue(type, out fields))
                {
                    var list = new List<FieldInfo>();
                    for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(f => !IsDelegate(f.FieldType)));
                    fields = list.ToArray();
                    _fields[type] = fields;
                }
            }
            return fields;
        }

        /// <summary>
        /// The member names of fields, derived types first. A field whose name a field of a derived
        /// type already has is named after its declaring type too, so both are written.
        /// </summary>
        private static string[] GetMemberNames(FieldInfo[] fields)
        {
            var used = new HashSet<string>();
            return fields.Select(field =>
            {
                var name = GetMemberName(field, FieldSerializationInfoAttribute.GetFieldInfoAttribute(field));
                return used.Add(name) ? name : XmlConvert.EncodeLocalName(field.DeclaringType.Name + "." + name);
            }).ToArray();
        }

        /// <summary>
        /// The attribute's name, else the property name of a backing field, else the field name.
        /// </summary>
        private static string GetMemberName(FieldInfo field, FieldSerializationInfoAttribute info)
        {
            if (info.Name != null)
                return info.Name;
            if (field.IsDefined(typeof(CompilerGeneratedAttribute), false))
                return FieldSerializationInfoAttribute.GetAutoPropertyName(field);
            return field.Name;
        }

        /// <summary>
        /// Appends value to parent under name, as an attribute or as an element.
        /// </summary>
        internal static void WriteMember(SerializationContext ctx, XmlElement parent, string name, object value, Type declaredType, NodeType nodeType)
        {
            if (ctx.Profile.TrySerializeGlobalObjectInto(parent, value, name, ctx))
                return;

            if ((nodeType & (NodeType.Ref | NodeType.Orphan)) != 0)
            {
                var stub = ctx[value];
                if (stub == null)
                {
                    stub = nodeType == NodeType.Orphan ? OrphanXmlElementHolder.CreateStub(value) : RefXmlElementHolder.CreateStub(value);
                    ctx[value] = stub;
                }
                stub.NotifyReferencedTwice();
                parent.SetAttribute(name, stub.Id.ToString());
                return;
            }

            // An object met first as an orphan is written in the orphan container, and here by id.
            var type = value.GetType();
            var known = type.IsValueType || type == typeof(string) ? null : ctx[value];
            if (known != null && (!known.IsStub || known is OrphanXmlElementHolder))
            {
                known.NotifyReferencedTwice();
                parent.SetAttribute(name, known.Id.ToString());
                return;
            }

            var holder = ctx.Profile.GetSerializer(type, declaredType).Serialize(value, ctx, name, nodeType);
            if (holder.Node is XmlElement && type != declaredType && SpecialNames.GetTypeAttribute(holder.Node) == null)
                AddTypeInfo(ctx, type, holder.Node);
            holder.AddToParent(parent);
        }

        /// <summary>
        /// Reads what WriteMember wrote. False when parent holds nothing under name; an id of an
        /// object written elsewhere comes back as reference.
        /// </summary>
        internal static bool ReadMember(DeserializationContext ctx, XmlElement parent, string name, Type declaredType, NodeType nodeType, out object value, out Guid? reference)
        {
            value = null;
            reference = null;

            var attribute = parent.GetAttributeNode(name);
            if (attribute != null)
            {
                if (ctx.Profile.TryGetGlobalObject(attribute.Value, out value))
                    return true;
                if (!FieldSerializationInfoAttribute.IsChildlessNodetype(nodeType) && !declaredType.IsInterface
                    && ctx.Profile.GetSerializer(declaredType).SerializesToAttribute)
                {
                    value = ctx.Profile.GetSerializer(declaredType).Deserialize(attribute, ctx, declaredType, nodeType);
                    return true;
                }
                reference = new Guid(attribute.Value);
                return true;
            }

            var element = parent[name];
            if (element == null)
                return false;
            var typeAttribute = SpecialNames.GetTypeAttribute(element);
            var type = typeAttribute != null ? ctx.Profile.FindType(typeAttribute.Value) : declaredType;
            value = ctx.Profile.GetSerializer(type, declaredType).Deserialize(element, ctx, type, nodeType);
            return true;
        }

        /// <summary>
        /// Like ReadMember, with a reference resolved at once: it points back at an object read
        /// before.
        /// </summary>
        internal static object ReadResolvedMember(DeserializationContext ctx, XmlElement parent, string name, Type declaredType)
        {
            object value;
            Guid? reference;
            ReadMember(ctx, parent, name, declaredType, NodeType.Child, out value, out reference);
            return reference != null ? ctx.GetObject(reference.Value) : value;
        }

        /// <summary>
        /// A pending reference becomes an item resolved once the whole graph is read.
        /// </summary>
        internal static WeakCollectionItem ReadWeakItem(DeserializationContext ctx, XmlElement parent, string name, Type declaredType, NodeType nodeType)
        {
            object value;
            Guid? reference;
            ReadMember(ctx, parent, name, declaredType, nodeType, out value, out reference);
            return reference != null ? (WeakCollectionItem)new ObjectReference(reference.Value) : new FakeWeakCollectionItem(value);
        }

        /// <summary>
        /// The node type arrives as the first serializer parameter.
        /// </summary>
        internal static NodeType GetNodeType(object[] parameters)
        {
            return parameters != null && parameters.Length > 0 && parameters[0] is NodeType ? (NodeType)parameters[0] : NodeType.Child;
        }
    }
}
