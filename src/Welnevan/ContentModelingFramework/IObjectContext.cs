/*
 * Declares looking up an object by type and id, with optional parameters.
 */
using System;


namespace Welnevan.ContentModelingFramework
{
  public interface IObjectContext
  {
    object GetObject(Type type, string id, object parameters = null, ICreationContext creationContext = null);
  }
}
