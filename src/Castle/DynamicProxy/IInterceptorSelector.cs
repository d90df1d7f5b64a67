namespace Castle.DynamicProxy
{
  using System.Reflection;

  /// <summary>
  /// Used to select which interceptors should be used
  /// </summary>
  public interface IInterceptorSelector
  {
    /// <summary>
    /// Selects which interceptors should be used.
    /// </summary>
    /// <param name="type">The proxied type.</param>
    /// <param name="method">The method intercepted.</param>
    /// <param name="interceptors">Available interceptors from the proxy.</param>
    IInterceptor[] SelectInterceptors(System.Type type, MethodInfo method, IInterceptor[] interceptors);
  }
}
