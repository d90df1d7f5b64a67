/*
 * Declares collecting the elements to proxy into a MetaType through a hook, and generating them
 * into a ClassEmitter.
 */
namespace Castle.DynamicProxy.Contributors
{
	using Castle.DynamicProxy.Generators;
	using Castle.DynamicProxy.Generators.Emitters;

	public interface ITypeContributor
	{
		void CollectElementsToProxy(IProxyGenerationHook hook, MetaType model);

		void Generate(ClassEmitter @class, ProxyGenerationOptions options);
	}
}
