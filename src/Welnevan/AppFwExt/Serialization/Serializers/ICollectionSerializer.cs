/*
 * Declares how a collection is rebuilt while deserializing: creating it for a concrete type with a
 * capacity, adding items from weak items by index, and producing the final object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Welnevan.AppFwExt.Serialization.Serializers
{
  interface ICollectionSerializer
  {
    System.Collections.ICollection CreateCollection(Type concreteType, int capacity);
    void AddItemInstanceByWeakItem(System.Collections.ICollection pCollection, WeakCollectionItem pWeakItem, int pIdx, DeserializationContext pContext, FieldInfo fieldInfo);
    object EndConstruction(Type concreteType, System.Collections.ICollection collection);
  }
}
