/*
 * Exceptions of the content modeling framework: a base that carries a message and an optional
 * inner exception, and two kinds that build their message from a type.
 */
using System;

namespace Welnevan.ContentModelingFramework
{
    public class CMFException : Exception
    {
        public CMFException(string message)
            : base(message)
        { }

        public CMFException(string message, Exception inner)
            : base(message, inner)
        { }
    }

    /// <summary>
    /// A definition type overrides none of the members that build its product.
    /// </summary>
    public class DefinitionImplementationException : CMFException
    {
        public DefinitionImplementationException(Type definitionType)
            : base(String.Format("Definition {0} does not implement CreateProductObject!", definitionType))
        { }
    }

    public class MissingSerializationArgsException : CMFException
    {
        public MissingSerializationArgsException(Type type, bool serializing, string argumentName)
            : base(String.Format("{0} of {1} needs the argument '{2}'!", serializing ? "Serialization" : "Deserialization", type, argumentName))
        { }
    }
}
