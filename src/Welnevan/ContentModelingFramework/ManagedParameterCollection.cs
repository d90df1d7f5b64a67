/*
 * Parameter collections with lookup by name. The indexer scans items in order and returns the
 * first whose Name matches exactly, case-sensitively, or null if none does. HasParameter is that
 * same lookup tested against null. The generic version does the same for a GenericParameter
 * subtype.
 */
using System.Linq;

namespace Welnevan.ContentModelingFramework
{
    [Managed]
    public class ManagedParameterCollection : ManagedCollection<GenericParameter>
    {
        public GenericParameter this[string name]
        {
            get
            {
                foreach (var e in this)
                {
                    if (e.Name == name)
                        return e;
                }
                // Returns null when no parameter matches; with duplicate names the earliest one
                // wins.
                return null;
            }
        }

        public bool HasParameter(string name)
        {
            return this[name] != null;
        }
    }

    [Managed]
    public class ManagedParameterCollection<T> : ManagedCollection<T>
        where T : GenericParameter
    {
        public T this[string name]
        {
            get
            {
                return this.FirstOrDefault((e) => e.Name == name);
            }
        }

        public bool HasParameter(string name)
        {
            return this[name] != null;
        }

    }
}
