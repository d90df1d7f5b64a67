/*
 * Copies object graphs so that each original is duplicated at most once per context. Every
 * Duplicate overload first looks the original up in a shared store and returns the recorded clone;
 * otherwise it builds a clone and records it. The generic overload hands IDuplicatable objects
 * this context, so their nested members reuse the same store, and returns all other objects and
 * value types unchanged. The collection overloads copy arrays, lists and dictionaries entry by
 * entry through the generic overload. All store access runs under one monitor, which nested calls
 * on the same thread re-enter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Welnevan.ContentModelingFramework
{
    /// <summary>
    /// targeted to speed up the duplication process massively by avoiding nested duplication operations
    /// </summary>
    public class DuplicationContext : ObjectContainer
    {
        public ICreationContext CreationContext
        {
            get;
            private set;
        }

        /// <summary>
        /// Maps each original to its clone and lives as long as the context. Keys are compared by
        /// the supplied comparer rather than by the keys' own Equals.
        /// </summary>
        private Dictionary<object, object> _store
            = new Dictionary<object, object>(new AppFwExt.ReferenceEqualityComparer<object>());

        /// <summary>
        /// Guards _store. Monitor locks are re-entrant, so an IDuplicatable that calls back into
        /// this context while Duplicate holds the lock does not deadlock.
        /// </summary>
        private object _monitor = new object();

        public DuplicationContext(Library library = null, IObjectContainer parentContainer = null, ICreationContext creationContext = null)
            : base(library, parentContainer)
        {
            this.CreationContext = creationContext;
        }

        public virtual T Duplicate<T>(T obj)
        {
            // For a value-type T the null test is false and the ValueType test is true, so a
            // struct is only copied by assignment.
            if (obj == null || obj is ValueType)
                return obj;

            object clone;
            lock (_monitor)
            {
                if (!_store.TryGetValue(obj, out clone))
                {
                    IDuplicatable duplicatable = obj as IDuplicatable;
                    // An object that does not implement IDuplicatable maps to itself, so the clone
                    // graph shares it with the original. The mapping is still stored.
                    clone = (duplicatable == null) ? (object)obj : duplicatable.Duplicate(this);
                    // The clone is stored only after IDuplicatable.Duplicate returns. An
                    // implementation can register itself earlier through StoreClone so that later
                    // lookups of this original resolve during its own copy; this line then
                    // overwrites that entry with the returned object.
                    _store[obj] = clone;
                }
            }
            return (T)clone;
        }

        public static T DuplicateSingle<T>(T obj, ICreationContext creationContext = null)
        {
            // Each call uses a fresh context built with a null library, so separate calls never
            // share clones.
            return new DuplicationContext(creationContext: creationContext).Duplicate<T>(obj);
        }

        public T[] Duplicate<T>(T[] array)
        {
            if (array == null)
                return null;

            object value;
            lock (_monitor)
            {
                if (_store.TryGetValue(array, out value))
                {
                    return (T[])value;
                }
                else
                {
                    T[] newArray = new T[array.Length];
                    for (int i = 0; i < array.Length; i++)
                    {
                        // Elements go through the generic overload. An element that is itself an
                        // array, list or dictionary is therefore shared rather than copied, unless
                        // it implements IDuplicatable.
                        newArray[i] = this.Duplicate(array[i]);
                    }
                    _store[array] = newArray;
                    return newArray;
                }
            }
        }

        public List<T> Duplicate<T>(List<T> list)
        {
            if (list == null)
                return null;

            object value;
            lock (_monitor)
            {
                if (_store.TryGetValue(list, out value))
                {
                    return (List<T>)value;
                }
                else
                {
                    // The capacity is preset to the source count, and elements are copied in index
                    // order under the same sharing rule as arrays.
                    List<T> newList = new List<T>(list.Count);
                    for (int i = 0; i < list.Count; i++)
                    {
                        newList.Add(this.Duplicate(list[i]));
                    }
                    _store[list] = newList;
                    return newList;
                }
            }
        }

        public IList<T> Duplicate<T>(IList<T> list)
        {
            List<T> concreteList = list as List<T>;
            if (concreteList != null)
            {
                return Duplicate(concreteList);
            }
            T[] array = list as T[];
            if (array != null)
            {
                return Duplicate(array);
            }
            // Any IList<T> other than List<T> or T[] goes through the object overload. That
            // overload returns the list itself unless it implements IDuplicatable.
            return (IList<T>)Duplicate((object)list);
        }

        public Dictionary<TKey, TValue> Duplicate<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                return null;

            object value;
            lock (_monitor)
            {
                if (_store.TryGetValue(dictionary, out value))
                {
                    return (Dictionary<TKey, TValue>)value;
                }
                else
                {
                    // The copy keeps the source comparer and duplicates keys as well. Because the
                    // indexer is used, two keys whose clones compare equal collapse into one entry
                    // instead of throwing.
                    Dictionary<TKey, TValue> newDictionary = new Dictionary<TKey, TValue>(dictionary.Count, dictionary.Comparer);
                    foreach (var pair in dictionary)
                    {
                        var key = this.Duplicate(pair.Key);
                        var val = this.Duplicate(pair.Value);
                        newDictionary[key] = val;
                    }
                    _store[dictionary] = newDictionary;
                    return newDictionary;
                }
            }
        }

        public SortedDictionary<TKey, TValue> Duplicate<TKey, TValue>(SortedDictionary<TKey, TValue> dictionary)
        {
            if (dictionary == null)
                return null;

            object value;
            lock (_monitor)
            {
                if (_store.TryGetValue(dictionary, out value))
                {
                    return (SortedDictionary<TKey, TValue>)value;
                }
                else
                {
                    SortedDictionary<TKey, TValue> newDictionary = new SortedDictionary<TKey, TValue>(dictionary.Comparer);
                    foreach (var pair in dictionary)
                    {
                        var key = this.Duplicate(pair.Key);
                        var val = this.Duplicate(pair.Value);
                        newDictionary[key] = val;
                    }
                    _store[dictionary] = newDictionary;
                    return newDictionary;
                }
            }
        }

        public IDictionary<TKey, TValue> Duplicate<TKey, TValue>(IDictionary<TKey, TValue> dictionary)
        {
            var concreteDictionary = dictionary as Dictionary<TKey, TValue>;
            if (concreteDictionary != null)
            {
                return Duplicate(concreteDictionary);
            }
            var sortedDictionary = dictionary as SortedDictionary<TKey, TValue>;
            if (sortedDictionary != null)
            {
                return Duplicate(sortedDictionary);
            }
            return (IDictionary<TKey, TValue>)Duplicate((object)dictionary);
        }

        /// <summary>
        /// A new, empty object for a clone of type, which may be a proxy type. A managed type
        /// with a manager in the library gets a proxy bound to this context; any other type is
        /// built by its parameterless constructor.
        /// </summary>
        public virtual object CreateUninitialized(Type type)
        {
            type = CMFUtils.Unproxy(type);
            var manager = Library == null ? null : Library.GetManager(type);
            if (manager != null && manager.IsObjectManaged)
                return manager.CreateUninitialized(this);
            // The true argument also allows a non-public parameterless constructor.
            return Activator.CreateInstance(type, true);
        }

        public virtual void StoreClone(object original, object clone)
        {
            lock (_monitor)
            {
                // A later Duplicate call for this original returns the given clone, and any
                // existing entry is overwritten.
                _store[original] = clone;
            }
        }
    }
}
