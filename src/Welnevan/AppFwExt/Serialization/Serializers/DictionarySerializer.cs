/*
 * Turns an IDictionary into a referenceable element with one item element per entry; keys and
 * values are written through DefaultSerializer.WriteMember. On read, a plain node type fills a new
 * dictionary at once. A weak one returns a WeakCollectionDefinition of key and value items,
 * finished later through the ICollectionSerializer members once references can be resolved.
 * SortedDictionarySerializer reuses all of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Welnevan.Serialization.Attributes;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    /// <summary>
    /// Writes each entry as an "item" element holding its key and value. WeakKeys and WeakValues
    /// make that side a reference, and the dictionary is then rebuilt after the load.
    /// </summary>
    public class DictionarySerializer : XmlSerializer, ICollectionSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var holder = PrepareRefResultHolder(pObject, pContext, pNodeName);
            var types = GetKeyValueTypes(pObject.GetType());
            // The node type of the field holding the dictionary arrives as the first parameter; it
            // is Child if absent.
            var nodeType = DefaultSerializer.GetNodeType(pParameters);

            foreach (DictionaryEntry entry in (IDictionary)pObject)
            {
                var itemElement = pContext.Document.CreateElement(SpecialNames.Element);
                // Key and value types come from the IDictionary<,> interface, so WriteMember adds
                // type info to an element whose runtime type differs from them.
                DefaultSerializer.WriteMember(pContext, itemElement, SpecialNames.Key, entry.Key, types[0], SideNodeType(nodeType, NodeType.WeakKeys));
                DefaultSerializer.WriteMember(pContext, itemElement, SpecialNames.Value, entry.Value, types[1], SideNodeType(nodeType, NodeType.WeakValues));
                holder.Node.AppendChild(itemElement);
            }
            return holder;
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var types = GetKeyValueTypes(pConcreteType);
            var nodeType = DefaultSerializer.GetNodeType(pParameters);
            var itemElements = pNode.ChildNodes.OfType<XmlElement>().Where(e => e.Name == SpecialNames.Element);

            // In the weak path no dictionary is created here; DefaultSerializer.DeserializeImpl
            // passes the returned definition to StoreWeakCollection.
            if ((nodeType & NodeType.Weak) != 0)
            {
                var definition = new WeakCollectionDefinition(this, pConcreteType);
                foreach (var e in itemElements)
                    definition.Add(new WeakItemPair(
                        DefaultSerializer.ReadWeakItem(pContext, e, SpecialNames.Key, types[0], SideNodeType(nodeType, NodeType.WeakKeys)),
                        DefaultSerializer.ReadWeakItem(pContext, e, SpecialNames.Value, types[1], SideNodeType(nodeType, NodeType.WeakValues))));
                return definition;
            }

            var dictionary = (IDictionary)CreateInstance(pConcreteType);
            StoreResultOnNeed(pNode, pContext, dictionary);
            foreach (var e in itemElements)
            {
                var key = DefaultSerializer.ReadResolvedMember(pContext, e, SpecialNames.Key, types[0]);
                // References are resolved at once with ReadResolvedMember. A repeated key keeps
                // the value of its last item element.
                dictionary[key] = DefaultSerializer.ReadResolvedMember(pContext, e, SpecialNames.Value, types[1]);
            }
            return dictionary;
        }

        /// <summary>
        /// Lists every key and value with the node type its side is written with; a childless node
        /// type yields none.
        /// </summary>
        public override IEnumerable<Tuple<object, NodeType>> GetAvailableObjects(object obj, NodeType nodeType, SerializationContext ctx)
        {
            if (FieldSerializationInfoAttribute.IsChildlessNodetype(nodeType))
                return NoObjects;
            var result = new List<Tuple<object, NodeType>>();
            foreach (DictionaryEntry entry in (IDictionary)obj)
            {
                result.Add(new Tuple<object, NodeType>(entry.Key, SideNodeType(nodeType, NodeType.WeakKeys)));
                result.Add(new Tuple<object, NodeType>(entry.Value, SideNodeType(nodeType, NodeType.WeakValues)));
            }
            return result;
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        /// <summary>
        /// Example: a dictionary marked WeakKeys gives Ref for keys and Child for values.
        /// </summary>
        private static NodeType SideNodeType(NodeType dictionaryNodeType, NodeType weakFlag)
        {
            return (dictionaryNodeType & weakFlag) != 0 ? NodeType.Ref : NodeType.Child;
        }

        private static Type[] GetKeyValueTypes(Type dictionaryType)
        {
            // The type itself is checked before its interfaces. Dictionary<string, int> gives
            // string and int, and a non-generic Hashtable gives object and object.
            var dictionary = new[] { dictionaryType }.Concat(dictionaryType.GetInterfaces())
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary != null ? dictionary.GetGenericArguments() : new[] { typeof(object), typeof(object) };
        }

        ICollection ICollectionSerializer.CreateCollection(Type concreteType, int capacity)
        {
            // capacity is not used here.
            return (ICollection)CreateInstance(concreteType);
        }

        /// <summary>
        /// An entry with a missing and ignored key or value is left out.
        /// </summary>
        void ICollectionSerializer.AddItemInstanceByWeakItem(ICollection pCollection, WeakCollectionItem pWeakItem, int pIdx, DeserializationContext pContext, FieldInfo fieldInfo)
        {
            var pair = (WeakItemPair)pWeakItem;
            bool keyFound, valueFound;
            var key = pair.Item1.GetObject(pContext, fieldInfo, out keyFound);
            var value = pair.Item2.GetObject(pContext, fieldInfo, out valueFound);
            // An entry is added only when both key and value were found, so an unresolved side
            // drops the whole entry.
            if (keyFound && valueFound)
                ((IDictionary)pCollection)[key] = value;
        }

        object ICollectionSerializer.EndConstruction(Type concreteType, ICollection collection)
        {
            // The collection filled by AddItemInstanceByWeakItem is already the result; nothing
            // remains to build.
            return collection;
        }
    }

    /// <summary>
    /// A SortedDictionary is written and read like any dictionary; it keeps the default comparer.
    /// </summary>
    public class SortedDictionarySerializer : DictionarySerializer
    {
    }
}
