/*
 * Keeps resources in one list in insertion order and finds them by position or by Name with a
 * linear scan. Add allows duplicates, a name lookup returns the first match, and a missing name
 * gives default(T), which is null for reference types.
 */
using System.Collections.Generic;

namespace Welnevan.AppFwExt.MaterialManager
{
    public class ResourceGroup<T> : IEnumerable<T> where T : IResource
    {
        List<T> mResources = new List<T>();

        string mName;

        public T this[int i]
        {
            get { return mResources[i]; }
        }

        public T this[string name]
        {
            get
            {
                foreach (T item in mResources)
                    if (item.Name == name)
                        return item;
                
                return default(T);
            }
        }

        public string Name
        {
            get { return mName; }
        }

        public int Count
        {
            get { return mResources.Count; }
        }

        /// <summary>
        /// Returns the internal list itself, so changes made through it change the group.
        /// </summary>
        public List<T> AllResources
        {
            get { return mResources; }
        }

        public ResourceGroup() { }

        public ResourceGroup(string pName)
        {
            mName = pName;
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return mResources.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return mResources.GetEnumerator();
        }

        public void Add(T pResource)
        {
            mResources.Add(pResource);
        }

        public void Remove(T pResource)
        {
            // The name check runs first, but List.Remove then removes by object equality, so
            // passing an object that is not in the list but shares a name removes nothing.
            if (ContainsResource(pResource.Name))
                mResources.Remove(pResource);
        }

        public bool ContainsResource(string pName)
        {
            foreach (T item in mResources)
                if (item.Name == pName)
                    return true;

            return false;
        }
    }
}
