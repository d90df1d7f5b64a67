/*
 * An immutable key made of a type, an id and an optional parameters object. Equality and hashing
 * cover all three parts, so the same type and id with different parameters are separate entries.
 */
using System;

namespace Welnevan.ContentModelingFramework.Utils
{
    /// <summary>
    /// Cache key: equal when type, id and parameters are equal.
    /// </summary>
    public class TypeIdParameters : IDuplicatable
    {
        public Type Type { get; private set; }
        public string Id { get; private set; }
        public object Parameters { get; private set; }

        public TypeIdParameters(Type type, string id, object parameters)
        {
            Type = type;
            Id = id;
            Parameters = parameters;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TypeIdParameters;
            // Ids compare by string value. Parameters go through the static object.Equals, so two
            // nulls are equal and otherwise the parameters' own Equals decides.
            return other != null && Type == other.Type && Id == other.Id && Equals(Parameters, other.Parameters);
        }

        public override int GetHashCode()
        {
            return HashCodeUtil.Hash(Type, Id, Parameters);
        }

        public object Duplicate(DuplicationContext ctx)
        {
            // Only Parameters is duplicated through the context; type and id are reused as they
            // are.
            return new TypeIdParameters(Type, Id, ctx.Duplicate(Parameters));
        }

        public override string ToString()
        {
            // With null parameters this gives "[Hero abc ]", since String.Format renders null as
            // empty.
            return String.Format("[{0} {1} {2}]", Type != null ? Type.Name : null, Id, Parameters);
        }
    }
}
