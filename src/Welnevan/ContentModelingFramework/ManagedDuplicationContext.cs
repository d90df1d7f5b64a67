namespace Welnevan.ContentModelingFramework {
    /// <summary>
    /// Duplication context that takes advantage of managed object model. Suitable for
    /// situations where querying of objects after duplication is expected. Suitable 
    /// only when the managed id is the _only_ way the object manager can identify
    /// the cloned content type.
    /// </summary>
    public class ManagedDuplicationContext : DuplicationContext {
        private IObjectCache Cache {
            get {
                return (IObjectCache) ParentContainer;
            }
        }
        
        /// <summary>
        /// The cache must also implement IObjectCache, since the Cache property casts to it and
        /// throws otherwise.
        /// </summary>
        public ManagedDuplicationContext(Library library, IObjectContainer cache)
            : base(library, cache, null) {
        }

        public override T Duplicate<T>(T obj) {
            if (obj == null) {
                return default(T);
            }
            
            string id = TryGetManagedId(obj);
            if (id != null) {
                // An existing copy with this id is returned as is, so duplicating one managed
                // object again yields the same copy. Proxy types are unwrapped so lookups and
                // stores use one key type.
                object existing = Cache.GetObject(CMFUtils.Unproxy(obj.GetType()), id, null, null);
                if (existing != null) {
                    return (T) existing;
                }
            }
            
            object clone = base.Duplicate(obj);
            if (clone != null && id != null) {
                Cache.StoreObject(CMFUtils.Unproxy(clone.GetType()), clone, id, null);
            }
            
            return (T)clone;
        }

        /// <summary>
        /// Null skips the cache.
        /// </summary>
        private string TryGetManagedId(object obj) {
            IObjectManager manager = Library.GetManager(obj.GetType());
            if (manager != null && manager.IsObjectManaged && manager.HasId) {
                return manager.GetObjectId(obj);
            }
            return null;
        }

        /// <summary>
        /// Registering here lets a later Duplicate with the same id find this clone.
        /// </summary>
        public override void StoreClone(object original, object clone) {
            base.StoreClone(original, clone);
            string id = TryGetManagedId(clone);
            if (id != null) {
                Cache.StoreObject(CMFUtils.Unproxy(clone.GetType()), clone, id, null);
            }
        }

        protected override void ObjectIdChanged(
                IObjectManager manager, 
                object obj, 
                string prevId) {
            CMFUtils.ChangeIdOfManagedObject(Cache, manager, obj, prevId);
        }
    }
}
