/*
 * ListProxy implements IList<TObject> over an internal list of proxy values. Each item is
 * converted by the abstract Object2Proxy on the way in and by Proxy2Object on the way out. Lookups
 * such as IndexOf, Contains and Remove therefore compare proxies rather than the objects
 * themselves. ManagedCollection is the identity case, where proxy and object are the same. It adds
 * XML serialization of its items through the serialization contexts and duplicates each item when
 * cloned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;

namespace Welnevan.ContentModelingFramework
{
    public abstract class ListProxy<TObject, TProxy>
        : ManagedObjectBase, IList<TObject>
        where TObject : class
    {
        /// <summary>
        /// Internal so that ManagedCollection can add items directly, without conversion or checks.
        /// </summary>
        internal List<TProxy> _data = new List<TProxy>();

        public ListProxy() { }

        public ListProxy(IEnumerable<TObject> elements)
        {
            // Runs Object2Proxy from the base constructor, before a derived constructor body has
            // assigned that class's own fields.
            _data.AddRange(elements.Select((obj) => Object2Proxy(obj)));
        }

        #region Proxy conversion

        protected abstract TProxy Object2Proxy(TObject obj);
        protected abstract TObject Proxy2Object(TProxy proxy);
        #endregion

        public virtual void AddRange(IEnumerable<TObject> elements)
        {
            foreach (var e in elements)
            {
                // The check converts each element a second time; only the next conversion supplies
                // the stored value.
                CheckObject(e);
                var proxy = Object2Proxy(e);
                _data.Add(proxy);
            }
        }


		/// <summary>
		/// Stops in the debugger when a non-null object converts to a null proxy; unlike CheckProxy
		/// it has no Conditional attribute, so it runs in every build.
		/// </summary>
		private void CheckObject(TObject obj)
        {
            if (obj != null)
            {
                var proxy = Object2Proxy(obj);
                if (proxy == null)
                {
					Debugger.Break();
                    var proxyx = Object2Proxy(obj);
                }
            }
        }

        #region IList<TObject> Members

        public virtual int IndexOf(TObject item)
        {
            // Matching uses the proxies' equality, so two objects that map to equal proxies are
            // treated as the same item.
            return _data.IndexOf(Object2Proxy(item));
        }

        public virtual void Insert(int index, TObject item)
        {
            _data.Insert(index, Object2Proxy(item));
        }

        public virtual void RemoveAt(int index)
        {
            _data.RemoveAt(index);
        }

        public virtual TObject this[int index]
        {
            get { return Proxy2Object(_data[index]); }
            // The indexer converts on each access; a set stores the converted proxy without any
            // check.
            set { _data[index] = Object2Proxy(value); }
        }

        #endregion

        #region ICollection<TObject> Members

        public virtual void Add(TObject item)
        {
            var proxy = Object2Proxy(item);
            _data.Add(proxy);

        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only in DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        private void CheckProxy(TProxy proxy)
        {
            if (proxy != null)
            {
                var obj = Proxy2Object(proxy);
                if (obj == null)
                {
					Debugger.Break();
                    var objx = Proxy2Object(proxy);
                }
            }
        }

        public virtual void Clear()
        {
            _data.Clear();
        }

        public virtual bool Contains(TObject item)
        {
            return _data.Contains(Object2Proxy(item));
        }

        public virtual void CopyTo(TObject[] array, int arrayIndex)
        {
            // All items are converted into a temporary array first, so CopyTo's bounds checks
            // apply to the full count.
            _data.Select((p) => Proxy2Object(p)).ToArray().CopyTo(array, arrayIndex);
        }

        public virtual int Count { get { return _data.Count; } }

        public virtual bool IsReadOnly { get { return false; } }

        public virtual bool Remove(TObject item)
        {
            return _data.Remove(Object2Proxy(item));
        }

        #endregion

        #region IEnumerable<TObject> Members

        public virtual IEnumerator<TObject> GetEnumerator()
        {
            // Conversion is lazy per step, and changing _data during enumeration makes the List
            // enumerator throw InvalidOperationException.
            return _data.Select((p) => Proxy2Object(p)).GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }


    public class ManagedCollection<T> : ListProxy<T, T> 
        where T : class
    {
        public ManagedCollection() 
            : base() { }

        public ManagedCollection(IEnumerable<T> elements) 
            : base(elements) { }

        public ManagedCollection(params T[] elements)
            : this((IEnumerable<T>)elements) { }


        protected override T Object2Proxy(T obj)
        {
            return obj;
        }

        protected override T Proxy2Object(T proxy)
        {
            return proxy;
        }

        protected virtual XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            // args[0] must give the element name for each item, or serialization throws; the full
            // args array is passed on to SerializeAll.
            var elementName = CMFUtils.TryGetString(args, 0);
            if (elementName == null)
                throw new MissingSerializationArgsException(this.GetType(), true, "elementName");

            var content = ctx.SerializeAll(this, elementName, args);


            return new XElement(name, content);
        }

        protected virtual void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            // The optional args[0] filter limits items to child elements with that name; without
            // it every child element becomes an item.
            var nameFilter = CMFUtils.TryGetString(args, 0);

            IEnumerable<XElement> content;

            if (nameFilter != null)
                content = xml.Elements(nameFilter);
            else
                content = xml.Elements();

            var itemEnum = ctx.DeserializeAll<T>(content, args);

            AddRange(itemEnum);
        }

        internal override XObject _Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            return Serialize(ctx, name, args);
        }

        internal override void _Deserialize(XObject xml, ManagedDeserializationContext ctx, params object[] args)
        {
            Deserialize((XElement)xml, ctx, args);
        }

        /// <summary>
        /// Because proxies are the objects themselves, elements go straight into _data, skipping
        /// the base class's per-item check.
        /// </summary>
        public override void AddRange(IEnumerable<T> elements)
        {
            _data.AddRange(elements);
        }


        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            base.CopyDataIntoClone(clone, ctx);

            var clnColl = (ManagedCollection<T>)clone;
            // Each element is duplicated through the context, so the clone holds copies, not the
            // original items.
            clnColl.AddRange(this.Select((e) => ctx.Duplicate(e)));
        }
    }
}
