using System;

namespace Castle.Core
{
  /// <summary>
  /// Represents a component that needs access to services just needs to implement
  /// this interface.
  /// </summary>
  public interface IServiceEnabledComponent
  {
    /// <summary>
    /// Hands the component the provider it should resolve its services from.
    /// </summary>
    void Service(IServiceProvider provider);
  }

  /// <summary>
  /// Extends the IServiceProvider contract with a typed service activator
  /// </summary>
  public interface IServiceProviderEx : IServiceProvider
  {
    /// <summary>
    /// Typed lookup. The class constraint lets an implementation return null for an absent service.
    /// </summary>
    T GetService<T>() where T : class;
  }

  /// <summary>
  /// This interface is used to provide access to the ServiceProvider implementation.
  /// The ServiceProvider will use this interface to configure the component.
  /// </summary>
  public interface IServiceProviderExAccessor
  {
    /// <summary>
    /// Gets the <see cref="IServiceProviderEx"/> for that component.
    /// Should not be null.
    /// </summary>
    /// <value>The service provider.</value>
    IServiceProviderEx ServiceProvider { get; }
  }
}
