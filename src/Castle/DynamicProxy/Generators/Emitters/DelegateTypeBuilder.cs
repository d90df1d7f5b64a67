/*
 * Maps generic argument names to emitted generic type parameter builders.
 */
namespace Castle.DynamicProxy.Generators.Emitters
{
	using System.Reflection.Emit;

	internal delegate GenericTypeParameterBuilder[] ApplyGenArgs(string[] argumentNames);
}
