/*
 * Declares internal initialization of a collection with a manager and interceptor.
 */
using Welnevan.ContentModelingFramework.Implementation;

namespace Welnevan.ContentModelingFramework
{
  interface IManagedReferenceCollection
  {
    void Init(IObjectManager mgr, ManagedObjectInterceptor interceptor);
  }
}
