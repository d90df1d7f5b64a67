using System.ComponentModel;
using Castle.DynamicProxy;

namespace Welnevan.ContentModelingFramework.Implementation
{
  /// <summary>
  /// This is the interface for the static proxy.
  /// </summary>
  public interface IStaticProxy : IProxyTargetAccessor, INotifyPropertyChanged, IRegistratable
  {
    /// <summary>
    /// Binds the proxy to its target and the interceptor handling its calls.
    /// </summary>
    void Init(object target, IManagedObjectInterceptor interceptor);

    void InvokePropertyChanged(string propName);
  }
}
