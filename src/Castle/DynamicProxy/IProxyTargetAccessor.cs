namespace Castle.DynamicProxy
{
	/// <summary>
	/// Provides access to the proxy internal state.
	/// </summary>
	public interface IProxyTargetAccessor
	{
		/// <summary>
		/// Gets the target object behind the proxy.
		/// </summary>
		/// <returns>The target object.</returns>
		object DynProxyGetTarget();

		/// <summary>
		/// Gets the interceptors.
		/// </summary>
		IInterceptor[] GetInterceptors();
	}
}
