using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Utils;

namespace Welnevan.ContentModelingFramework.Implementation
{
  public interface IInvocationProcessor
  {
    void Process(IInvocation invocation, IManagedObjectInterceptor interceptor);
  }

  /// <summary>
  /// Adds the managed state to the interceptor: the current container, the manager and ids per
  /// property.
  /// </summary>
  public interface IManagedObjectInterceptor : IInterceptor
  {
    IObjectContainer CurrentContainer { get; }
    IObjectManager Manager { get; }

    /// <summary>
    /// Get and set the id recorded for one property.
    /// </summary>
    string GetId(PropertyData property);
    void SetId(PropertyData property, string id);

    Welnevan.ContentModelingFramework.Utils.PropertyData GetManagedProperyData(string propertyName);
    void NotifyPropertyChanged(string propertyName);
  }

}
