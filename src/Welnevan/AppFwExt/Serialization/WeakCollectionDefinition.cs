/*
 * Records a collection during deserialization when its items may point to objects not yet read,
 * then builds the real collection later. Each recorded item knows how to resolve itself: a fake
 * item holds a value that is already known, an ObjectReference looks up a Guid through the
 * context, and a WeakItemPair groups a dictionary key and value. CreateCollection resolves every
 * item through the assigned ICollectionSerializer, which decides what to do with items that are
 * not found.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welnevan.AppFwExt.Serialization.Serializers;
using System.Reflection;

namespace Welnevan.AppFwExt.Serialization
{
    internal abstract class WeakCollectionItem
    {
        /// <summary>
        /// found tells the caller whether the object could be resolved.
        /// </summary>
        public abstract object GetObject(DeserializationContext context, FieldInfo field, out bool found);
    }

    class FakeWeakCollectionItem : WeakCollectionItem
    {
        private object mValue;

        public FakeWeakCollectionItem(object value)
        {
            mValue = value;
        }

        public override object GetObject(DeserializationContext context, FieldInfo field, out bool found)
        {
            found = true;
            return mValue;
        }
    }

    class ObjectReference : WeakCollectionItem
    {
        private Guid mId;

        public ObjectReference(Guid pId)
        {
            mId = pId;
        }

        public override object GetObject(DeserializationContext context, FieldInfo field, out bool found)
        {
            return context.GetObject(mId, field, out found);
        }
    }

    class WeakItemPair : WeakCollectionItem
    {
        public WeakCollectionItem Item1 { get; private set; }
        public WeakCollectionItem Item2 { get; private set; }
        public WeakItemPair(WeakCollectionItem item1, WeakCollectionItem item2)
            : base()
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Always throws; the two parts of a pair must be resolved separately, as
        /// ObjectDictionarySerializer does.
        /// </summary>
        public override object GetObject(DeserializationContext context, FieldInfo field, out bool found)
        {
            throw new InvalidOperationException("nemhívódhatmeg");
        }
    }

    class WeakCollectionDefinition
    {
        /// <summary>
        /// Can be replaced after construction, so a wrapping serializer can take over how the
        /// collection is built.
        /// </summary>
        internal ICollectionSerializer AssignedSerializer { get; set; }

        private Type mCollectionType;
        private List<WeakCollectionItem> mItems = new List<WeakCollectionItem>();

        public WeakCollectionDefinition(ICollectionSerializer pAssignedSerializer, Type pCollectionType)
        {
            AssignedSerializer = pAssignedSerializer;
            mCollectionType = pCollectionType;
        }

        public void Add(WeakCollectionItem pItem)
        {
            mItems.Add(pItem);
        }

        /// <summary>
        /// The collection is created with the item count as its capacity, and items are added in
        /// order with their index. Resolution happens at this call, so an ObjectReference finds
        /// only objects the context knows by then. EndConstruction may turn the result into the
        /// final object.
        /// </summary>
        public object CreateCollection(DeserializationContext pContext, FieldInfo field)
        {
            ICollection rv = AssignedSerializer.CreateCollection(mCollectionType, mItems.Count);
            for (int i = 0; i < mItems.Count; i++)
            {
                AssignedSerializer.AddItemInstanceByWeakItem(rv, mItems[i], i, pContext, field);
            }
            return AssignedSerializer.EndConstruction(mCollectionType, rv);
        }
    }
}
