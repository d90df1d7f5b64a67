/*
 * Treats two values as equal only when they are the same instance, hashing by identity and
 * ignoring any Equals or GetHashCode overrides.
 */
namespace Welnevan.AppFwExt
{
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
    {
        public bool Equals(T x, T y)
        {
            return object.ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            return RuntimeHelpers.GetHashCode(obj);
        }
    }
}
