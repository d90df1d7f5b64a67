/*
 * Declares the sample types that the serialization tests write and read. ValueGraph gathers values
 * of many kinds, and ReferenceGraph shares Part instances across plain, Ref, Orphan,
 * weak-collection and struct fields. The two extenders log their callbacks to Calls.Log, and
 * LegacyPointReader and LegacyCodeReader read older formats selected through
 * UseLegacyDeserializer. Both readers multiply the stored number by 10, so a test can tell from
 * the result which reader built an object.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Welnevan.AppFwExt.Serialization;
using Welnevan.ContentModelingFramework;
using Welnevan.Math.Geometry;
using Welnevan.Math.LinearAlgebra;
using Welnevan.Serialization.Attributes;

namespace Welnevan.Tests
{
    public enum Mood { Calm, Angry }

    public class Part
    {
        public string Name;
        /// <summary>
        /// Has the same name as SpecialPart's own private kind; the tests expect each value to
        /// round-trip separately.
        /// </summary>
        private string kind = "part";
        public string PartKind { get { return kind; } set { kind = value; } }

        public Part() { }
        public Part(string name) { Name = name; }
    }

    public class SpecialPart : Part
    {
        public int Extra;
        /// <summary>
        /// Shares its name with Part's private kind field, so the two must be told apart by
        /// declaring type.
        /// </summary>
        private string kind = "special";
        public string SpecialKind { get { return kind; } set { kind = value; } }
    }

    public class Nest : Part
    {
        /// <summary>
        /// In the tests, Inner holds an object reached only here, while Back points at an object
        /// that also appears elsewhere in the graph.
        /// </summary>
        [Orphan]
        public Part Inner;
        [Orphan]
        public Part Back;
    }

    /// <summary>
    /// A value type holding a reference, so a shared Part must be resolved inside a copied struct,
    /// both as a field and as a List element.
    /// </summary>
    public struct Seat
    {
        public Part Occupant;
        public int Row;
    }

    /// <summary>
    /// Hashes by its code, which is still unread when its Previous reference is met.
    /// </summary>
    public class Ticket
    {
        public Ticket Previous;
        public string Code;

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }
    }

    public class Payload : ICustomSerializable
    {
        public string Text;

        /// <summary>
        /// Writes Text as a single attribute on the node the context supplies; Deserialize reads
        /// the same attribute name back.
        /// </summary>
        public void Serialize(SerializationContext pContext, XmlElement pNode, params object[] pParamters)
        {
            pNode.SetAttribute("text", Text);
        }

        public void Deserialize(XmlElement pNode, DeserializationContext pContext, params object[] pParameters)
        {
            Text = pNode.GetAttribute("text");
        }
    }

    /// <summary>
    /// Every kind of value the serializers handle.
    /// </summary>
    public class ValueGraph
    {
        /// <summary>
        /// Values at type limits or needing full precision, such as long.MaxValue, a uint above
        /// int.MaxValue and 0.1 + 0.2, check that the writer loses nothing.
        /// </summary>
        public int Int = -7;
        public long Long = long.MaxValue;
        public ulong ULong = ulong.MaxValue;
        public short Short = -3;
        public ushort UShort = 3;
        public uint UInt = 4000000000;
        public double Double = 0.1 + 0.2;
        public float Float = 1.1f;
        public bool Bool = true;
        public string Text = "a \"quoted\" <text>";
        /// <summary>
        /// Strings shaped like special markers must come back as literal text.
        /// </summary>
        public string NullMarker = "#null";
        public string Escaped = "/!/!/kept";
        /// <summary>
        /// Left null, and the test expects null back.
        /// </summary>
        public string Nothing;
        public Mood Mood = Mood.Angry;
        public Guid Guid = Guid.NewGuid();
        public Type Type = typeof(Dictionary<string, int>);
        public object Boxed = 5;
        public List<int> List = new List<int> { 3, 1, 2 };
        /// <summary>
        /// The null element must come back as null in the same position.
        /// </summary>
        public string[] Array = { "x", null, "z" };
        public Dictionary<string, int> Dictionary = new Dictionary<string, int> { { "one", 1 }, { "two", 2 } };
        /// <summary>
        /// Inserted out of key order; equality compares the sorted content.
        /// </summary>
        public SortedDictionary<int, string> Sorted = new SortedDictionary<int, string> { { 2, "b" }, { 1, "a" } };
        public HashSet<string> Set = new HashSet<string> { "p", "q" };
        public ObjectDictionary Bag = new ObjectDictionary();
        public Vect2 Flat = new Vect2(1.0 / 3, 2);
        public Vect3 Vector = new Vect3(0.1 + 0.2, 1.0 / 3, System.Math.PI);
        public Matrix3x3 Matrix = Matrix3x3.Identity;
        public Matrix4x4 Matrix4 = Matrix4x4.Identity;
        public AABB3 Box = new AABB3(new Vect3(0, 0, 0), new Vect3(1, 2.0 / 3, 3));
        public Arc Arc = new Arc(new Vect2(1, 1), 2.0 / 3, 0, System.Math.PI);
        public LineSegment2 Segment = new LineSegment2(new Vect2(0, 0), new Vect2(3, 4));
        public SimplePolygon2 Polygon = new SimplePolygon2(new[] { new Vect2(0, 0), new Vect2(1, 0), new Vect2(0, 1) });
        /// <summary>
        /// Set by the test to a 3x2 bitmap with one blue pixel before saving.
        /// </summary>
        public Image Image;
        public byte[] Bytes = { 1, 2, 3, 255 };
        public Payload Custom = new Payload { Text = "custom" };
        public DisplayInfo Managed = new DisplayInfo { Id = "info", DisplayName = "Info" };
    }

    /// <summary>
    /// Shared objects and fields with serialization attributes.
    /// </summary>
    public class ReferenceGraph
    {
        /// <summary>
        /// Declared before First, so this reference is met before the object it names is written.
        /// </summary>
        [Ref]
        public Part Early;
        public Part First;
        public Part Second;
        /// <summary>
        /// Also reachable through Plain and Weak; the test expects all three to be one instance
        /// after loading.
        /// </summary>
        [Orphan]
        public Part Lonely;
        [Skip]
        public string Skipped = "skip";
        [NonSerialized]
        public string NotSerialized = "not";
        /// <summary>
        /// These hold references to objects written elsewhere in the graph, which must come back
        /// linked to those same instances.
        /// </summary>
        [WeakCollection]
        public List<Part> Weak;
        [WeakCollection(WeaknessMode.WeakValues)]
        public ObjectDictionary WeakBag;
        /// <summary>
        /// Declared as Part but holding a SpecialPart, so the concrete type must be recorded for
        /// Extra and SpecialKind to come back.
        /// </summary>
        public Part Derived = new SpecialPart { Name = "special", Extra = 3 };
        public Part Global;
        /// <summary>
        /// The missing-reference test expects this field to come back null when its target is gone.
        /// </summary>
        [Ref(IgnoreMissing = true)]
        public Part Optional;
        public Part Plain;
        public Seat Front;
        public List<Seat> Seats;
        public List<Ticket> Tickets;
    }

    public static class Calls
    {
        /// <summary>
        /// Static and shared, so tests that use it clear it before each phase.
        /// </summary>
        public static List<string> Log = new List<string>();
    }

    /// <summary>
    /// Priority 1 here against 5 on HighExtender decides the call order that the extender test
    /// expects.
    /// </summary>
    [SerializationCallbackPriority(1)]
    [DeserializationCallbackPriority(1)]
    public class LowExtender : ISerializationExtender, IDeserializationExtender
    {
        public string Note = "low";
        /// <summary>
        /// Filled from AfterPartialDeserialization with the fields the file lacked.
        /// </summary>
        public MissingFieldInfo[] Missing;

        public bool BeforeSerialization(SerializationContext context) { Calls.Log.Add("before low"); return false; }
        public bool AfterSerialization(SerializationContext context) { Calls.Log.Add("after low"); return false; }
        public void BeforeDeserialization(DeserializationContext ctx) { Calls.Log.Add("begin low"); }
        public void AfterPartialDeserialization(DeserializationContext ctx, MissingFieldInfo[] missingFields) { Missing = missingFields; Calls.Log.Add("partial low"); }
        public void AfterFullDeserialization(DeserializationContext ctx) { Calls.Log.Add("full low"); }
    }

    [SerializationCallbackPriority(5)]
    [DeserializationCallbackPriority(5)]
    public class HighExtender : ISerializationExtender, IDeserializationExtender
    {
        /// <summary>
        /// Nested in the high extender, so both extenders live in the same serialized graph.
        /// </summary>
        public LowExtender Low = new LowExtender();

        public bool BeforeSerialization(SerializationContext context) { Calls.Log.Add("before high"); return false; }
        public bool AfterSerialization(SerializationContext context) { Calls.Log.Add("after high"); return false; }
        public void BeforeDeserialization(DeserializationContext ctx) { Calls.Log.Add("begin high"); }
        public void AfterPartialDeserialization(DeserializationContext ctx, MissingFieldInfo[] missingFields) { Calls.Log.Add("partial high"); }
        public void AfterFullDeserialization(DeserializationContext ctx) { Calls.Log.Add("full high"); }
    }

    public class LegacyPointReader : XmlSerializer
    {
        /// <summary>
        /// The tests never register this reader for writing, so LegacyPoint is written by the
        /// default serializer.
        /// </summary>
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            throw new NotSupportedException();
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Reads X from an attribute of the node and multiplies it by 10, so a stored 2 becomes
            // 20.
            return new LegacyPoint { X = int.Parse(pNode.Attributes["X"].Value) * 10 };
        }

        public override bool SerializesToAttribute
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Files written by versions before 99.0 are read by LegacyPointReader.
    /// </summary>
    [UseLegacyDeserializer(typeof(LegacyPointReader), "<99.0")]
    public class LegacyPoint
    {
        public int X;
    }

    /// <summary>
    /// Uses the same reader as LegacyPoint but with a &lt;0.5 bound, which the test expects the
    /// written file not to meet.
    /// </summary>
    [UseLegacyDeserializer(typeof(LegacyPointReader), "<0.5")]
    public class CurrentPoint
    {
        public int X;
    }

    public class Points
    {
        /// <summary>
        /// OldLabel and OlderLabel are accepted as other names when reading Label.
        /// </summary>
        [Child(AcceptNames = "OldLabel, OlderLabel")]
        public string Label = "default";
        public LegacyPoint Legacy = new LegacyPoint { X = 2 };
        public CurrentPoint Current = new CurrentPoint { X = 2 };
        /// <summary>
        /// Declared as object; with LegacyCodeReader registered, the test reads it back as a Code
        /// holding 20.
        /// </summary>
        public object Boxed = new Code { Number = 2 };
    }

    /// <summary>
    /// Written as one attribute when LegacyCodeReader is registered for it; files before 99.0 are
    /// read by LegacyCodeReader.
    /// </summary>
    [UseLegacyDeserializer(typeof(LegacyCodeReader), "<99.0")]
    public class Code
    {
        public int Number;
    }

    public class LegacyCodeReader : XmlSerializer
    {
        protected override IXmlNodeHolder SerializeImpl(object pObject, SerializationContext pContext, string pNodeName, params object[] pParameters)
        {
            // Writes Number as an attribute named after the field node, so Number 2 becomes the
            // attribute value 2.
            var attribute = pContext.Document.CreateAttribute(pNodeName);
            attribute.Value = ((Code)pObject).Number.ToString();
            return new XmlAttributeHolder(attribute);
        }

        protected override object DeserializeImpl(XmlNode pNode, DeserializationContext pContext, Type pConcreteType, params object[] pParameters)
        {
            // Reads the attribute value and multiplies it by 10, so the 2 written above reads back
            // as 20.
            return new Code { Number = int.Parse(pNode.Value) * 10 };
        }

        public override bool SerializesToAttribute
        {
            // Must be true to match SerializeImpl, which returns an XmlAttributeHolder rather than
            // an element.
            get { return true; }
        }
    }
}
