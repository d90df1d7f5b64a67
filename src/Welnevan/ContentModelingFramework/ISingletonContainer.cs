/*
 * Declares getting and setting an object stored under a Type key.
 */
using System;


namespace Welnevan.ContentModelingFramework
{
  public interface ISingletonContainer
  {
    object GetSingleton(Type type);
    void SetSingleton(Type type, object obj);
  }
}
