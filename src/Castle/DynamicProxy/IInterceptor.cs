namespace Castle.DynamicProxy
{
	/// <summary>
	/// Intercepts an invocation on a generated proxy.
	/// </summary>
	public interface IInterceptor
	{
		/// <summary>
		/// Intercepts an invocation.
		/// </summary>
		/// <param name="invocation">
		/// Invocation context which can be used to access the intercepted method
		/// and its arguments, modify the return value and decide whether to
		/// proceed with the original method call and/or replace it with some
		/// alternative implementation.
		/// </param>
		void Intercept(IInvocation invocation);
	}
}
