/*
 * Declares nested naming scopes that turn suggested names into unique ones.
 */
namespace Castle.DynamicProxy.Generators
{
	public interface INamingScope
	{
		INamingScope ParentScope { get; }

		string GetUniqueName(string suggestedName);

		INamingScope SafeSubScope();
	}
}
