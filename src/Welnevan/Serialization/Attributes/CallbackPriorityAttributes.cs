/*
 * Two class attributes assign an integer priority to a type, one for deserialization callbacks and
 * one for serialization callbacks, using identical lookup code. GetPriority reads the attribute
 * once per type, including one inherited from a base class, and caches the value in a static
 * dictionary; a type without the attribute gets 0.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;

namespace Welnevan.Serialization.Attributes
{
    /// <summary>
    /// Attribute that defines the order of callback calls during deserialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DeserializationCallbackPriorityAttribute : Attribute
    {
        public int Value { get; private set; }

        public DeserializationCallbackPriorityAttribute(int value)
        {
            Value = value;
        }

        /// <summary>
        /// Per-type cache that is never cleared; it also stores 0 for types lacking the attribute,
        /// so reflection runs only once per type.
        /// </summary>
        private static Dictionary<Type, int> _priorities = new Dictionary<Type, int>();

        public static int GetPriority(object obj)
        {
            return GetPriority(obj.GetType());
        }

        public static int GetPriority(Type type)
        {
            int priority;
            if (!_priorities.TryGetValue(type, out priority))
            {
                // Inherit is true, so a class B : A, with A marked
                // [DeserializationCallbackPriority(5)], also gets 5 unless B has its own
                // attribute.
                var attrs = type.GetCustomAttributes(typeof(DeserializationCallbackPriorityAttribute), true);
                // AllowMultiple defaults to false, so there is at most one attribute to take.
                var priorityAttribute = attrs.FirstOrDefault() as DeserializationCallbackPriorityAttribute;

                priority = priorityAttribute != null ? priorityAttribute.Value : 0;
                _priorities[type] = priority;
            }
            return priority;
        }
    }

    /// <summary>
    /// Attribute that defines the order of callback calls during serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SerializationCallbackPriorityAttribute : Attribute
    {
        public int Value { get; private set; }

        public SerializationCallbackPriorityAttribute(int value)
        {
            Value = value;
        }

        /// <summary>
        /// Kept separate from the deserialization cache, so the two priorities of a type are looked
        /// up independently.
        /// </summary>
        private static Dictionary<Type, int> _priorities = new Dictionary<Type, int>();

        public static int GetPriority(object obj)
        {
            return GetPriority(obj.GetType());
        }

        public static int GetPriority(Type type)
        {
            int priority;
            if (!_priorities.TryGetValue(type, out priority))
            {
                var attrs = type.GetCustomAttributes(typeof(SerializationCallbackPriorityAttribute), true);
                var priorityAttribute = attrs.FirstOrDefault() as SerializationCallbackPriorityAttribute;

                priority = priorityAttribute != null ? priorityAttribute.Value : 0;
                _priorities[type] = priority;
            }
            return priority;
        }
    }
}
