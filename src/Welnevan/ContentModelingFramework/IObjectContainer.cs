using System;


namespace Welnevan.ContentModelingFramework
{
  /// <summary>
  /// These are wrapper objects that try to improve speed. When an object is asked for,
  /// a special data provider will make sure that the object comes from memory if poss-
  /// ible; otherwise, it can be retreived from the database.
  /// </summary>
  public interface IObjectContainer : IObjectContext, ISingletonContainer
  {
    Library Library { get; }

    /// <summary>
    /// Containers chain through ParentContainer. The root's parent is whatever the implementation
    /// returns.
    /// </summary>
    IObjectContainer ParentContainer { get; }

    void StoreObject(Type type, object obj, string id, object parameters = null); 

    /// <summary>
    /// Lets the container re-key obj after its id changed from prevId.
    /// </summary>
    void ObjectIdChanged(IObjectManager manager, object obj, string prevId);
  }
}
