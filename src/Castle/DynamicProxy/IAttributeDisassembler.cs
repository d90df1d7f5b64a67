namespace Castle.DynamicProxy
{
	using System;
	using System.Reflection.Emit;

	/// <summary>
	/// Allows disassembling attributes into CustomAttributeBuilder.
	/// </summary>
	public interface IAttributeDisassembler
	{
		/// <summary>
		/// Turns an attribute instance into a builder so it can be applied to emitted types.
		/// </summary>
		CustomAttributeBuilder Disassemble(Attribute attribute);
	}
}
