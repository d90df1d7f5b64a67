/*
 * Declares generating a result of type T into a ClassEmitter.
 */
namespace Castle.DynamicProxy.Generators
{
	using Castle.DynamicProxy.Generators.Emitters;

	public interface IGenerator<T>
	{
		T Generate(ClassEmitter @class, ProxyGenerationOptions options, INamingScope namingScope);
	}
}
