/*
 * Exception types for serialization errors: a base type, an error for a missing object carrying
 * its Guid and an optional field, and an error for an object referenced but never serialized as a
 * child. Message text is built on each read from the stored properties.
 */
using System;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace Welnevan.AppFwExt.Serialization
{
    public class SerializationException : Exception
    {
    }

    public class MissingObjectException : SerializationException
    {
        public Guid Id { get; private set; }

        public FieldInfo Field { get; private set; }

        /// <summary>
        /// The text depends on whether a field is known. For a field Customer declared in Order, it
        /// begins "Field Order.Customer references ...".
        /// </summary>
        public override string Message
        {
            get
            {
                return Field == null ?
                    string.Format("An object refers to an instance which is not serialized! ({0})", Id) :
                    string.Format("Field {0}.{1} references to an instance which is not serialized! ({2})", Field.DeclaringType.Name, Field.Name, Id);
            }
        }

        public MissingObjectException(Guid id, FieldInfo field = null)
        {
            Id = id;
            Field = field;
        }
    }

    /// <summary>
    /// Derives from Exception directly, so catching SerializationException does not catch this one.
    /// </summary>
    public class ReferencedObjectNotSerializedException : Exception
    {
        public RefXmlElementHolder Holder { get; private set; }

        public ReferencedObjectNotSerializedException(RefXmlElementHolder holder) : base()
        {
            Holder = holder;
        }

        public override string Message
        {
            get
            {
                return string.Format("Object {0} [{1}] is referenced by another object as [Ref] but is not serialized as [Child]!",
                    Holder.SerializedObject, Holder.Id);
            }
        }
    }
}
