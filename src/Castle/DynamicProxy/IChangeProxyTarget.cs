namespace Castle.DynamicProxy
{
	/// <summary>
	/// Allows replacing the target of an invocation or of the proxy itself.
	/// </summary>
	public interface IChangeProxyTarget
	{
		/// <summary>
		/// Affects the current invocation only; ChangeProxyTarget replaces the proxy's own target.
		/// </summary>
		void ChangeInvocationTarget(object target);

		void ChangeProxyTarget(object target);
	}
}
