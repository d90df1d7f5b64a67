/*
 * Resolves objects by asking an optional parent container first and falling back to the Library,
 * while stores are passed up to the parent. Subclasses can hook id changes through the overridable
 * ObjectIdChanged.
 */
using System;

namespace Welnevan.ContentModelingFramework
{
	public class ObjectContainer : IObjectContainer, IObjectContext, ISingletonContainer
	{
		public Library Library { get; protected set; }

		public IObjectContainer ParentContainer { get; protected set; }

		public ObjectContainer(Library library)
			: this(library, null)
		{
		}

		public ObjectContainer(Library library, IObjectContainer parentContainer)
		{
			Library = library;
			ParentContainer = parentContainer;
		}

		protected IObjectManager GetManager<T>()
		{
			return Library.GetManager<T>();
		}

		public virtual object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null)
		{
			// A non-null result from the parent wins. A null result falls through to Library, so
			// the parent always gets the first chance.
			if (ParentContainer != null)
			{
				// The parent must also implement IObjectContext, or this cast throws.
				var obj = ((IObjectContext)ParentContainer).GetObject(type, id, parameters, creationContext);

				if (obj != null)
				{
					return obj;
				}
			}

			return Library.GetObject(type, id, parameters, creationContext);
		}

		/// <summary>
		/// This does nothing by default and exists for subclasses to override.
		/// </summary>
		protected virtual void ObjectIdChanged(IObjectManager manager, object obj, string prevId)
		{
		}

		/// <summary>
		/// The explicit interface member routes calls to the virtual hook.
		/// </summary>
		void IObjectContainer.ObjectIdChanged(IObjectManager manager, object obj, string prevId)
		{
			ObjectIdChanged(manager, obj, prevId);
		}

		/// <summary>
		/// Storage is delegated entirely to ParentContainer, because this class holds no storage
		/// itself.
		/// </summary>
		public virtual void StoreObject(Type type, object obj, string id, object parameters = null)
		{
			ParentContainer.StoreObject(type, obj, id, parameters);
		}

		public object GetSingleton(Type type)
		{
			throw new NotImplementedException();
		}

		public void SetSingleton(Type type, object obj)
		{
			throw new NotImplementedException();
		}
	}
}
