/*
 * A named string parameter with a public flag, serialized as one XML element carrying name, value
 * and public attributes. The typed accessors read and write the same Value string using the
 * invariant culture, so numbers round-trip regardless of the current culture. Deserialize accepts
 * each attribute name in lowercase, capitalized or all-uppercase spelling.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Welnevan.AppFwExt;

namespace Welnevan.ContentModelingFramework
{
    [Managed]
    public class GenericParameter : ManagedObject
    {
        /// <summary>
        /// Gets the name of the parameter
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets and sets the parameter value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets if the parameter is public.
        /// </summary>
        public bool IsPublic { get; private set; }

        /// <summary>
        /// Invariant culture fixes the formats: DoubleValue = 1.5 stores "1.5" even where the
        /// current culture writes "1,5".
        /// </summary>
        private static readonly CultureInfo CInv = CultureInfo.InvariantCulture;
        /// <summary>
        /// Gets or sets the parameter value as integer.
        /// </summary>
        public int IntValue
        {
            // int.Parse throws on a null or non-integer Value; for example "12" gives 12 and "1.5"
            // throws a FormatException.
            get { return int.Parse(Value, CInv); }
            set { Value = value.ToString(CInv); }
        }

        /// <summary>
        /// Gets or sets the parameter value as double.
        /// </summary>
        public double DoubleValue
        {
            get { return double.Parse(Value, CInv); }
            set { Value = value.ToString(CInv); }
        }

        /// <summary>
        /// Gets or sets the parameter value as bool.
        /// </summary>
        public bool BoolValue
        {
            get
            {
                // The comparison ignores case, so "true", "True" and "TRUE" all give true, while
                // "1" or "yes" reach the FormatException.
                if (Value.Equals(bool.TrueString, StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (Value.Equals(bool.FalseString, StringComparison.InvariantCultureIgnoreCase))
                    return false;

                throw new FormatException("The value of 'Value' is not a boolean.");
            }
            // bool.ToString ignores the provider and stores "True" or "False", which the getter
            // reads back.
            set { Value = value.ToString(CInv); }
        }

        /// <summary>
        /// Leaves Name and Value null; Deserialize fills them in.
        /// </summary>
        public GenericParameter() { }
        public GenericParameter(string name, string value, bool isPublic = false)
        {
            Name = name;
            Value = value;
            IsPublic = isPublic;
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            // A clone of any other type is silently left untouched.
            var param = clone as GenericParameter;
            if (param == null)
                return;

            param.Name = Name;
            param.Value = Value;
            param.IsPublic = IsPublic;
        }

		protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
		{
			// The element name defaults to "Parameter"; Name and Value must be non-null here,
			// because XAttribute throws ArgumentNullException for a null value.
			return new XElement(name ?? "Parameter",
				new XAttribute("name", Name), new XAttribute("value", Value), new XAttribute("public", IsPublic));
		}

		protected override void Deserialize(XElement node, ManagedDeserializationContext ctx, params object[] args)
		{
            // Throws only when no name and no value attribute exists in any spelling; an element
            // with just a value passes and leaves Name unchanged.
            if (!node.HasAttribute("name") && !node.HasAttribute("Name") && !node.HasAttribute("NAME")
                && !node.HasAttribute("value") && !node.HasAttribute("Value") && !node.HasAttribute("VALUE"))
                throw new ArgumentException("Invalid node for GenericParameter.");

            // For each attribute, the lowercase spelling wins over the others when several are
            // present.
            if (node.HasAttribute("name"))
				Name = node.GetAttribute("name");
            else if (node.HasAttribute("Name"))
				Name = node.GetAttribute("Name");
            else if (node.HasAttribute("NAME"))
				Name = node.GetAttribute("NAME");

            if (node.HasAttribute("value"))
				Value = node.GetAttribute("value");
            else if (node.HasAttribute("Value"))
				Value = node.GetAttribute("Value");
            else if (node.HasAttribute("VALUE"))
				Value = node.GetAttribute("VALUE");

			// IsPublic is reset so that a missing flag means false, whereas an absent name or
			// value keeps the previous Name or Value.
			IsPublic = false;
			if (node.HasAttribute("public"))
				IsPublic = node.GetBoolAttribute("public");
			else if (node.HasAttribute("Public"))
				IsPublic = node.GetBoolAttribute("Public");
			else if (node.HasAttribute("PUBLIC"))
				IsPublic = node.GetBoolAttribute("PUBLIC");
		}
	}
}
