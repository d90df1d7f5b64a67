/*
 * ManagedObjectInterceptor forwards each intercepted call to its manager's ProcessInvocation and
 * passes itself, so the manager can read and store per-property ids and raise change notifications
 * through it. Ids sit in a dictionary keyed by PropertyData. Notifications go to a static proxy's
 * own InvokePropertyChanged, or else through the PropertyChangedMixin; until OnProxyCreated runs,
 * Proxy is null and events carry a null sender.
 */
using Castle.DynamicProxy;
using Welnevan.ContentModelingFramework.Utils;

namespace Welnevan.ContentModelingFramework.Implementation
{
  public interface IInvocationProcessor
  {
    void Process(IInvocation invocation, IManagedObjectInterceptor interceptor);
  }

  public interface IManagedObjectInterceptor : IInterceptor
  {
    IObjectContainer CurrentContainer { get; }
    IObjectManager Manager { get; }

    string GetId(PropertyData property);
    void SetId(PropertyData property, string id);

    Welnevan.ContentModelingFramework.Utils.PropertyData GetManagedProperyData(string propertyName);
    void NotifyPropertyChanged(string propertyName);
  }

}

namespace Welnevan.ContentModelingFramework.Implementation
{
  using System.Collections.Generic;
  using System.ComponentModel;

  /// <summary>
  /// The interceptor of one managed object: it hands property calls to the manager and raises
  /// PropertyChanged for the proxy.
  /// </summary>
  public class ManagedObjectInterceptor : IManagedObjectInterceptor
  {
    /// <summary>
    /// GetId returns null for a property with no entry; SetId overwrites, so each property holds at
    /// most one id.
    /// </summary>
    private Dictionary<PropertyData, string> _ids = new Dictionary<PropertyData, string>();

    public IObjectContainer CurrentContainer { get; private set; }
    public IObjectManager Manager { get; private set; }
    public object Proxy { get; private set; }

    /// <summary>
    /// Mixed into Castle proxies, so they implement INotifyPropertyChanged.
    /// </summary>
    public PropertyChangedMixin PropertyChangedMixin { get; private set; }

    /// <summary>
    /// Manager is assigned only here and always from an IObjectManagerInternal, which is why the
    /// cast in Intercept succeeds.
    /// </summary>
    internal ManagedObjectInterceptor(IObjectManagerInternal manager, IObjectContainer container)
    {
      Manager = manager;
      CurrentContainer = container;
      PropertyChangedMixin = new PropertyChangedMixin();
    }

    public void OnProxyCreated(object target, object proxy)
    {
      Proxy = proxy;
    }

    public void Intercept(IInvocation invocation)
    {
      ((IObjectManagerInternal)Manager).ProcessInvocation(invocation, this);
    }

    public string GetId(PropertyData property)
    {
      string id;
      _ids.TryGetValue(property, out id);
      return id;
    }

    public void SetId(PropertyData property, string id)
    {
      _ids[property] = id;
    }

    public PropertyData GetManagedProperyData(string propertyName)
    {
      return Manager.GetPropertyData(propertyName);
    }

    public void NotifyPropertyChanged(string propertyName)
    {
      // A proxy that implements IStaticProxy raises its own event; any other proxy relies on the
      // mixin's event.
      var staticProxy = Proxy as IStaticProxy;
      if (staticProxy != null)
        staticProxy.InvokePropertyChanged(propertyName);
      else
        PropertyChangedMixin.Raise(Proxy, propertyName);
    }
  }

  public class PropertyChangedMixin : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    public void Raise(object sender, string propertyName)
    {
      // Copying the delegate first means a handler removed on another thread between the check and
      // the call cannot make it null.
      var handler = PropertyChanged;
      if (handler != null)
        handler(sender, new PropertyChangedEventArgs(propertyName));
    }
  }
}
