/*
 * Wraps a failure from checking an assembly during serialization loading; a null assembly leaves
 * the name empty.
 */
using System;
using System.Reflection;

namespace Welnevan.AppFwExt.Serialization
{
	public class SerializationAssemblyVerificationFailedException : Exception
	{
		public SerializationAssemblyVerificationFailedException(Assembly ass, Exception innerException): base("Serialization: Failed checking loading assembly " + (ass != null ? ass.FullName : ""), innerException)
		{
		}
	}
}
