/*
 * Converts collections to and from XML. Each item becomes a SpecialNames.Element element, and
 * DefaultSerializer writes or reads its value. The collection itself is built again by reflection.
 * When the node type carries the Weak flag, items are handled as references: serializing writes
 * them as Ref members, and deserializing returns a WeakCollectionDefinition instead of a
 * collection. The ICollectionSerializer members turn such a definition into the real object:
 * CreateCollection hands out a List<object> buffer, AddItemInstanceByWeakItem fills it, and
 * EndConstruction passes it to Build. ArraySerializer swaps in the element type and an array
 * build, and HashSetSerializer reuses everything unchanged.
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
    /// Writes the items of a collection as "item" elements, each holding its value. In a weak
    /// collection the items are references, and the collection is rebuilt after the load.
    /// </summary>
    public class ListSerializer : XmlSerializer, ICollectionSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var holder = PrepareRefResultHolder(pObject, pContext, pNodeName);
            // The item type comes from the declared collection type, not from each item, so every
            // item is written against the same expected type.
            var itemType = GetItemType(pObject.GetType());
            var itemNodeType = GetItemNodeType(DefaultSerializer.GetNodeType(pParameters));

            // An empty collection leaves the holder node with no children, and that reads back as
            // an empty collection.
            foreach (var item in (IEnumerable)pObject)
            {
                var itemElement = pContext.Document.CreateElement(SpecialNames.Element);
                DefaultSerializer.WriteMember(pContext, itemElement, SpecialNames.Value, item, itemType, itemNodeType);
                holder.Node.AppendChild(itemElement);
            }
            return holder;
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var itemType = GetItemType(pConcreteType);
            var itemNodeType = GetItemNodeType(DefaultSerializer.GetNodeType(pParameters));
            // Only direct child elements with the item name count; other children and text nodes
            // are ignored.
            var itemElements = pNode.ChildNodes.OfType<XmlElement>().Where(e => e.Name == SpecialNames.Element);

            // In the weak case the return value is the definition, not the collection; the
            // collection itself only comes out of EndConstruction once the weak items are
            // resolved.
            if (itemNodeType == NodeType.Ref)
            {
                var definition = new WeakCollectionDefinition(this, pConcreteType);
                foreach (var itemElement in itemElements)
                    definition.Add(DefaultSerializer.ReadWeakItem(pContext, itemElement, SpecialNames.Value, itemType, itemNodeType));
                return definition;
            }

            var items = itemElements.Select(e => DefaultSerializer.ReadResolvedMember(pContext, e, SpecialNames.Value, itemType)).ToList();
            var result = Build(pConcreteType, items);
            // Storing follows Build, so what is stored is the finished collection, never a partly
            // filled one.
            StoreResultOnNeed(pNode, pContext, result);
            return result;
        }

        public override IEnumerable<Tuple<object, NodeType>> GetAvailableObjects(object obj, NodeType nodeType, SerializationContext ctx)
        {
            // A childless node type writes no item elements, so it reports no item objects either.
            if (FieldSerializationInfoAttribute.IsChildlessNodetype(nodeType))
                return NoObjects;
            var itemNodeType = GetItemNodeType(nodeType);
            // ToList takes a snapshot of the items as they are at the time of the call.
            return ((IEnumerable)obj).Cast<object>().Select(o => new Tuple<object, NodeType>(o, itemNodeType)).ToList();
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        private static NodeType GetItemNodeType(NodeType collectionNodeType)
        {
            // Example: a collection node type with the Weak bit set gives Ref for its items, and
            // any value without that bit gives Child.
            return (collectionNodeType & NodeType.Weak) != 0 ? NodeType.Ref : NodeType.Child;
        }

        protected virtual Type GetItemType(Type collectionType)
        {
            // The type itself is tried before its interfaces, so a type that is IEnumerable<T>
            // itself also qualifies. List<int> yields int, while a non-generic ArrayList matches
            // nothing and yields object. If a type has several IEnumerable<> interfaces, the first
            // one GetInterfaces returns wins.
            var enumerable = new[] { collectionType }.Concat(collectionType.GetInterfaces())
                .FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerable != null ? enumerable.GetGenericArguments()[0] : typeof(object);
        }

        /// <summary>
        /// A new collection of the type, filled through ICollection&lt;T&gt;.Add.
        /// </summary>
        protected virtual object Build(Type collectionType, IList<object> items)
        {
            var collection = CreateInstance(collectionType);
            // Add is taken from ICollection<item type>, so the collection type must implement that
            // interface for its own item type; an item of a wrong type makes Invoke throw.
            var add = typeof(ICollection<>).MakeGenericType(GetItemType(collectionType)).GetMethod("Add");
            foreach (var item in items)
                add.Invoke(collection, new[] { item });
            return collection;
        }

        ICollection ICollectionSerializer.CreateCollection(Type concreteType, int capacity)
        {
            // Capacity only presizes the buffer; concreteType is not needed yet, because the real
            // type is built later in EndConstruction.
            return new List<object>(capacity);
        }

        /// <summary>
        /// An item whose object is missing and ignored is left out.
        /// </summary>
        void ICollectionSerializer.AddItemInstanceByWeakItem(ICollection pCollection, WeakCollectionItem pWeakItem, int pIdx, DeserializationContext pContext, FieldInfo fieldInfo)
        {
            bool found;
            // When found is false the item is dropped, so the rebuilt collection can hold fewer
            // items than were written.
            var item = pWeakItem.GetObject(pContext, fieldInfo, out found);
            if (found)
                ((List<object>)pCollection).Add(item);
        }

        object ICollectionSerializer.EndConstruction(Type concreteType, ICollection collection)
        {
            // The cast relies on the collection having come from CreateCollection.
            return Build(concreteType, (List<object>)collection);
        }
    }

    public class ArraySerializer : ListSerializer
    {
        protected override Type GetItemType(Type collectionType)
        {
            // For example, int[] gives int; arrays skip the IEnumerable<> search.
            return collectionType.GetElementType();
        }

        protected override object Build(Type collectionType, IList<object> items)
        {
            // An array has a fixed size, so Add through ICollection<T> throws
            // NotSupportedException; instead the array is sized to the item count and filled by
            // index.
            var array = Array.CreateInstance(collectionType.GetElementType(), items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(items[i], i);
            return array;
        }
    }

    /// <summary>
    /// A HashSet is no IList; it is written and read like one.
    /// </summary>
    public class HashSetSerializer : ListSerializer
    {
    }
}
