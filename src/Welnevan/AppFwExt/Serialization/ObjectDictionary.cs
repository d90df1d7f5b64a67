/*
 * Wraps a Dictionary<string, object> as a non-generic ICollection whose values are looked up by
 * name.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Welnevan.AppFwExt.Serialization
{
    /// <summary>
    /// A bag of values by name. It enumerates its KeyValuePair&lt;string, object&gt; entries.
    /// </summary>
    public class ObjectDictionary : ICollection
    {
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>
        /// A missing key reads as null.
        /// </summary>
        public object this[string key]
        {
            get
            {
                // TryGetValue leaves value null when the key is absent, so no exception is thrown;
                // the setter adds or overwrites.
                object value;
                _data.TryGetValue(key, out value);
                return value;
            }
            set { _data[key] = value; }
        }

        public ICollection<string> Keys { get { return _data.Keys; } }

        public ICollection<object> Values { get { return _data.Values; } }

        public int Count { get { return _data.Count; } }

        public object SyncRoot { get { return ((ICollection)_data).SyncRoot; } }

        /// <summary>
        /// Reports false; SyncRoot is the wrapped dictionary's own, so locking it guards that
        /// dictionary.
        /// </summary>
        public bool IsSynchronized { get { return false; } }

        public void CopyTo(Array array, int index)
        {
            ((ICollection)_data).CopyTo(array, index);
        }

        /// <summary>
        /// Items come out as boxed KeyValuePair&lt;string, object&gt;, in the wrapped dictionary's
        /// order.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _data.GetEnumerator();
        }
    }
}
