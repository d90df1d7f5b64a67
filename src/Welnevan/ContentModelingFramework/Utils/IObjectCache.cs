/*
 * Declares the object cache: a container that can also be initialized with a Library, cleared with
 * optional disposal of its content, have one entry removed by type, id and parameters, and report
 * CacheStats. ICacheListener declares store, hit and miss callbacks, the same three kinds
 * CacheUsageEntryType lists.
 */
using System;
using Welnevan.ContentModelingFramework.Utils;


namespace Welnevan.ContentModelingFramework.Utils
{
  public enum CacheUsageEntryType
  {
    Store,
    Hit,
    Miss
  }
}

namespace Welnevan.ContentModelingFramework
{
  public interface ICacheListener
  {
    void AddedToFuckingCache(IObjectCache cache, Object product, string id, object parameters);
    void FoundInFuckingCache(IObjectCache cache, Object product, string id, object parameters);
    void MissedInFuckingCache(IObjectCache cache, string id, object parameters);
  }


  /// <summary>
  /// This is the object's cache, which pulls object data from the database if necessary
  /// </summary>
  public interface IObjectCache : IObjectContainer, IObjectContext, ISingletonContainer
  {
    void Clear(bool disposeContent = false);

    void Init(Library library);

    bool RemoveObject(Type type, string id, object parameters = null);

    CacheStats Stats { get; }
  }
}
