using System;
using System.Collections.Generic;
using Welnevan.ContentModelingFramework.Utils;


namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// This object is in charge of defining objects for a datastore
  /// </summary>
  public interface IObjectManager : IRegistratable
  {
    #region Data Pouring

    Library Library { get; }

    /// <summary>
    /// Returns the type of the objects being managed
    /// </summary>
    Type ObjectType { get; }

    /// <summary>
    /// Management status. If true, the objects are asynchronously managed and need to specify id's for identity management. 
    /// If false, they are not and an id may or may not exist
    /// </summary>
    bool IsObjectManaged { get; }

    /// <summary>
    /// Reports whether this manager's objects can be duplicated.
    /// </summary>
    bool IsObjectDuplicatable { get; }

    /// <summary>
    /// When false, GetObjectId and IdPropertyData have no id to refer to.
    /// </summary>
    bool HasId { get; }

    /// <summary>
    /// During serialization, can be determined whether the objects we produce
    /// should have an id as an attribute
    /// </summary>
    bool EnableStaticProxy { get; }

    /// <summary>
    /// Returns the id of obj as a string.
    /// </summary>
    string GetObjectId(object obj);

    SerializationManager Serialization { get; }

    IEnumerable<PropertyData> PropertyData { get; }

    /// <summary>
    /// Looks up a single entry of PropertyData by property name.
    /// </summary>
    PropertyData GetPropertyData(string propertyName);

    /// <summary>
    /// The property entry that holds each object's id.
    /// </summary>
    PropertyData IdPropertyData { get; }

    /// <summary>
    /// Create an uninitialized object, but register it with the container
    /// </summary>
    object CreateUninitialized(IObjectContainer container);

    /// <summary>
    /// Registers the object with this manager
    /// </summary>
    void InitializeObject(object obj, params Object[] args);

    /// <summary>
    /// Called very early in the initialization stage for all objects under 
    /// the library being initialized. 
    /// Mostly to copy the library reference over.
    /// </summary>
    /// <param name="library"></param>
    void Init1(Library library);

    /// <summary>
    /// Called very early in the initialization stage for all objects under 
    /// the library being initialized. Not really optimal
    /// </summary>
    void Init2();

    /// <summary>
    /// OnCreatedInDocument reacts to a new obj in document; StoreIntoDocument writes obj into it.
    /// </summary>
    void OnCreatedInDocument(object obj, ManagedDocument document);

    void StoreIntoDocument(object obj, ManagedDocument document);

    #endregion
  }

  /// <summary>
  /// Internal, so proxy invocations are routed to the manager only from inside this assembly.
  /// </summary>
  internal interface IObjectManagerInternal : IObjectManager, IRegistratable
  {
    void ProcessInvocation(Castle.DynamicProxy.IInvocation invocation, Welnevan.ContentModelingFramework.Implementation.IManagedObjectInterceptor interceptor);
  }
}
