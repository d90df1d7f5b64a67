/*
 * Serializes an ObjectDictionary by reading its private _data dictionary through reflection and
 * passing it to the profile's serializer for Dictionary<string, object>. Reading reverses this and
 * stores the result in the _data field of a new ObjectDictionary. If the dictionary serializer
 * returns a WeakCollectionDefinition instead, this serializer claims it, so the later
 * CreateCollection, AddItemInstanceByWeakItem and EndConstruction calls build an ObjectDictionary.
 * GetAvailableObjects reports the keys and values as Child or Ref, based on the weak flags.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using Welnevan.Serialization.Attributes;
using System.Linq;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
    public class ObjectDictionarySerializer : XmlSerializer, ICollectionSerializer
    {
        /// <summary>
        /// The field is found by the name "_data", public or not, so this string must match the
        /// field in ObjectDictionary.
        /// </summary>
        private static readonly FieldInfo DataField = typeof(ObjectDictionary).GetField("_data", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField);

        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            var dictionarySerializer = pContext.Profile.GetSerializer(typeof(Dictionary<string, object>));
            var data = (Dictionary<string, object>)DataField.GetValue(pObject);
            return dictionarySerializer.Serialize(data, pContext, pNodeName, pParameters);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            var dictionarySerializer = pContext.Profile.GetSerializer(typeof(Dictionary<string, object>));
            var intermediate = dictionarySerializer.Deserialize(pNode, pContext, typeof(Dictionary<string, object>), pParameters);
            // A weak definition means some entries point to objects that are resolved later.
            // Setting AssignedSerializer to this makes them rebuild into an ObjectDictionary
            // rather than a plain Dictionary.
            var weakDefinition = intermediate as WeakCollectionDefinition;
            if (weakDefinition != null)
            {
                weakDefinition.AssignedSerializer = this;
                return weakDefinition;
            }
            var data = (Dictionary<string, object>)intermediate;
            var dict = new ObjectDictionary();
            DataField.SetValue(dict, data);
            return dict;
        }

        /// <summary>
        /// Childless node types report no objects. Keys are listed first, then values. Each group
        /// is Child unless its weak flag is set, in which case it is Ref. For example, WeakValues
        /// alone gives Child keys and Ref values.
        /// </summary>
        public override IEnumerable<Tuple<object, NodeType>> GetAvailableObjects(object obj, NodeType nodeType, SerializationContext ctx)
        {
            if (FieldSerializationInfoAttribute.IsChildlessNodetype(nodeType))
            {
                return NoObjects;
            }
            var dict = (ObjectDictionary)obj;
            var keysChild = (nodeType & NodeType.WeakKeys) == 0;
            var valuesChild = (nodeType & NodeType.WeakValues) == 0;
            var result = PairWithNodeType(dict.Keys, keysChild);
            result = result.Concat(PairWithNodeType(dict.Values, valuesChild));
            return result;
        }

        private static IEnumerable<Tuple<object, NodeType>> PairWithNodeType(IEnumerable<object> objects, bool child)
        {
            var nt = child ? NodeType.Child : NodeType.Ref;
            return objects.Select(o => new Tuple<object, NodeType>(o, nt));
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }

        /// <summary>
        /// The capacity argument is not used.
        /// </summary>
        ICollection ICollectionSerializer.CreateCollection(Type pConcreteType, int pCapacity)
        {
            return new ObjectDictionary();
        }

        /// <summary>
        /// An entry is added only when both the key and the value resolve; otherwise it is dropped
        /// without error. The key must be a string.
        /// </summary>
        void ICollectionSerializer.AddItemInstanceByWeakItem(ICollection pCollection, WeakCollectionItem pWeakItem, int pIdx, DeserializationContext pContext, FieldInfo field)
        {
            var dict = (ObjectDictionary)pCollection;
            var pair = (WeakItemPair)pWeakItem;
            bool keyFound, valueFound;
            var key = (string)pair.Item1.GetObject(pContext, field, out keyFound);
            var val = pair.Item2.GetObject(pContext, field, out valueFound);
            if (keyFound)
            {
                if (valueFound)
                {
                    dict[key] = val;
                }
            }
        }

        /// <summary>
        /// The collection is already an ObjectDictionary, so it is returned unchanged.
        /// </summary>
        object ICollectionSerializer.EndConstruction(Type concreteType, ICollection collection)
        {
            return collection;
        }
    }
}
