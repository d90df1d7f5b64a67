/*
 * Reports a type name that could not be resolved, quoting the name in the message.
 */
using System;

namespace Welnevan.AppFwExt.Serialization
{
	public class SerializationTypeLoadingException : System.Exception
	{
		public SerializationTypeLoadingException(string typeName) : base(string.Format("Unrecognized Type {0}! Probably it's assembly is not loaded yet.", typeName))
		{}
	}
}
