/*
 * Keeps objects in a dictionary keyed by a TypeIdParameters built from type, id and optional
 * parameters, and reports each store and lookup, but not removals, to a CacheStats that records
 * nothing until its Enabled flag is set. A separate per-type singleton dictionary sits beside the
 * entries. Init binds the cache to one Library. ThreadSafeObjectCache takes a lock on the entry
 * dictionary around store, lookup, removal and clearing.
 */
using System;
using System.Collections.Generic;

namespace Welnevan.ContentModelingFramework {
	public class BasicObjectCache : IObjectCache {
		public Library Library { get; internal set; }
		public Utils.CacheStats Stats { get; private set; }

		/// <summary>
		/// Protected so the thread-safe subclass can lock on this same instance. A lookup finds an
		/// entry only when its TypeIdParameters compares equal to the stored key.
		/// </summary>
		protected Dictionary<Utils.TypeIdParameters, object> _entries = new Dictionary<Utils.TypeIdParameters, object>();

		public BasicObjectCache() {
			this.Stats = new ContentModelingFramework.Utils.CacheStats(this);
		}

		IObjectContainer IObjectContainer.ParentContainer {
			get { return null; }
		}

		void IObjectCache.Init(Library library) {
			// A second call throws even when it passes the same library, so a cache serves at most
			// one library.
			if (this.Library != null)
				throw new CMFException("Cache already associated to a library!");

			this.Library = library;
		}

		public virtual void Clear(bool disposeContent = false) {
			// Entries are disposed before the dictionary is emptied, while they are still
			// reachable. Singletons are left in place either way.
			if (disposeContent) {
				foreach (object entry in _entries.Values) {
					if (entry is IDisposable)
						((IDisposable)entry).Dispose();
				}
			}
			_entries.Clear();
		}

		public virtual void StoreObject(Type type, object obj, string id, object parameters = null) {
			// A null obj also fails this check and throws, so GetObject never returns a value of
			// the wrong type or a stored null.
			if (!type.IsInstanceOfType(obj))
				throw new ArgumentException("BasicObjectCache.Store() 'obj' is not an object of 'type'!");
			var typeParams = new Utils.TypeIdParameters(type, id, parameters);
			// The indexer replaces an entry with the same key without disposing the object it
			// held.
			_entries[typeParams] = obj;
			this.Stats.Notify(Utils.CacheUsageEntryType.Store, typeParams, obj);
		}

		public virtual object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null) {
			var typeParams = new Utils.TypeIdParameters(type, id, parameters);
			object ret;
			bool entryFound = _entries.TryGetValue(typeParams, out ret);
			// On a miss ret stays null, and the stats receive that null as the product.
			this.Stats.Notify(entryFound ? Utils.CacheUsageEntryType.Hit : Utils.CacheUsageEntryType.Miss, typeParams, ret);
			return ret;
		}

		public virtual bool RemoveObject(Type type, string id, object parameters = null) {
			var typeParams = new Utils.TypeIdParameters(type, id, parameters);
			// Returns false when no entry has this key; removals are not reported to the stats.
			return _entries.Remove(typeParams);
		}

		void IObjectContainer.ObjectIdChanged(IObjectManager manager, object obj, string prevId) {
		}

		private Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

		/// <summary>
		/// One object per type, kept apart from the entries, so Clear leaves it.
		/// </summary>
		public virtual object GetSingleton(Type type) {
			object ret;
			_singletons.TryGetValue(type, out ret);
			return ret;
		}

		public virtual void SetSingleton(Type type, object obj) {
			_singletons[type] = obj;
		}
	}

	/// <summary>
	/// Locks on the entry dictionary for get, store, remove and clear.
	/// </summary>
	public class ThreadSafeObjectCache : BasicObjectCache {
		public override object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null) {
			// The lock also covers the stats notification made inside the base method.
			lock (_entries) {
				return base.GetObject(type, id, parameters, creationContext);
			}
		}

		public override void StoreObject(Type type, object obj, string id, object parameters = null) {
			lock (_entries)
				base.StoreObject(type, obj, id, parameters);
		}

		public override bool RemoveObject(Type type, string id, object parameters = null) {
			lock (_entries)
				return base.RemoveObject(type, id, parameters);
		}

		public override void Clear(bool disposeContent = false) {
			lock (_entries)
				base.Clear(disposeContent);
		}
	}
}
