/*
 * Round-trips object graphs through SerializationContext and DeserializationContext, either as
 * password-protected zip files or as the in-memory XmlDocument. The tests check plain values,
 * shared references, missing-reference handling, extender callback order and legacy readers.
 * Several tests edit ctx.Document between Serialize and Save, or before building a new
 * DeserializationContext, to imitate damaged or older files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Welnevan.AppFwExt.Serialization;
using Welnevan.Math.LinearAlgebra;
using Xunit;

namespace Welnevan.Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// Each call writes to a new Guid-named zip, so repeated round trips in one folder never
        /// overwrite each other. beforeSave runs before Serialize and beforeLoad runs before
        /// Deserialize, so registrations in either profile apply to the whole pass. Both sides use
        /// the same password.
        /// </summary>
        static T RoundTrip<T>(T root, TempDir dir, Action<SerializationContext> beforeSave = null, Action<DeserializationContext> beforeLoad = null)
        {
            var path = dir.File(Guid.NewGuid() + ".zip");
            var ctx = new SerializationContext();
            if (beforeSave != null)
                beforeSave(ctx);
            ctx.Serialize(root);
            ctx.Save(path, "secret");

            var reader = new DeserializationContext(path, "secret");
            if (beforeLoad != null)
                beforeLoad(reader);
            return reader.Deserialize<T>();
        }

        [Fact]
        public void ValuesOfEveryKindComeBackEqual()
        {
            using (var dir = new TempDir())
            {
                var graph = new ValueGraph { Image = new Bitmap(3, 2) };
                ((Bitmap)graph.Image).SetPixel(2, 1, Color.Blue);
                // One third and -0.1 - 0.2 (-0.30000000000000004) have no short decimal form, so
                // they compare equal only if every bit of the double is written.
                graph.Matrix.m23 = 1.0 / 3;
                graph.Matrix4.m34 = -0.1 - 0.2;
                graph.Bag["count"] = 3;
                graph.Bag["name"] = "bag";

                var path = dir.File("values.zip");
                var ctx = new SerializationContext();
                ctx.Serialize(graph);
                ctx.Save(path, "secret");
                // The test expects exactly three entries in the archive written for this graph.
                using (var zip = new ZipFile(path))
                    Assert.Equal(3, zip.Count);

                var copy = new DeserializationContext(path, "secret").Deserialize<ValueGraph>();
                // Compares, with Equals, every public field whose type is a value type, string or
                // Type; reference-typed fields are checked one by one below.
                foreach (var field in typeof(ValueGraph).GetFields().Where(f => f.FieldType.IsValueType || f.FieldType == typeof(string) || f.FieldType == typeof(Type)))
                    Assert.Equal(field.GetValue(graph), field.GetValue(copy));
                Assert.Null(copy.Nothing);
                Assert.Equal(5, copy.Boxed);
                Assert.Equal(graph.List, copy.List);
                Assert.Equal(graph.Array, copy.Array);
                Assert.Equal(graph.Dictionary, copy.Dictionary);
                Assert.Equal(graph.Sorted, copy.Sorted);
                Assert.Equal(graph.Set, copy.Set);
                Assert.Equal(3, copy.Bag["count"]);
                Assert.Equal("bag", copy.Bag["name"]);
                Assert.Equal(graph.Polygon.Points, copy.Polygon.Points);
                Assert.Equal(graph.Bytes, copy.Bytes);
                Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)copy.Image).GetPixel(2, 1).ToArgb());
                Assert.Equal("custom", copy.Custom.Text);
                Assert.Equal("info", copy.Managed.Id);
                Assert.Equal("Info", copy.Managed.DisplayName);

                // Opening with the wrong password must fail, at the latest when Deserialize is
                // called.
                Assert.ThrowsAny<Exception>(() => new DeserializationContext(path, "wrong").Deserialize<ValueGraph>());
                // A file that fails to load is let go.
                var refused = dir.File("refused.zip");
                ctx.Save(refused, "secret");
                // Here the failure is expected in the constructor itself. The exclusive open that
                // follows throws IOException if the failed constructor still holds the file, so it
                // proves the handle was released.
                Assert.ThrowsAny<Exception>(() => new DeserializationContext(refused, "wrong"));
                using (File.Open(refused, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
        }

        [Fact]
        public void SharedReferencedOrphanSkippedAndWeakFieldsComeBackLinked()
        {
            using (var dir = new TempDir())
            {
                var first = new Part("first");
                var lonely = new Nest { Name = "lonely", Inner = new Part("inner"), Back = first };
                var origin = new Part("origin");
                // first is reached through Early, First, Second, lonely.Back, both weak
                // collections and both Seat values; after loading, all of them must be one
                // instance.
                var graph = new ReferenceGraph { Early = first, First = first, Second = first, Lonely = lonely, Global = origin };
                graph.Skipped = "written?";
                graph.NotSerialized = "written?";
                graph.Weak = new System.Collections.Generic.List<Part> { lonely, first };
                graph.WeakBag = new ObjectDictionary();
                graph.WeakBag["x"] = first;
                graph.Plain = lonely;
                graph.Front = new Seat { Occupant = first, Row = 1 };
                graph.Seats = new System.Collections.Generic.List<Seat> { new Seat { Occupant = first, Row = 2 } };
                var ticket = new Ticket { Code = "a" };
                graph.Tickets = new System.Collections.Generic.List<Ticket> { ticket, new Ticket { Previous = ticket, Code = "b" } };
                ((SpecialPart)graph.Derived).PartKind = "base kind";
                ((SpecialPart)graph.Derived).SpecialKind = "own kind";

                // origin is registered as a global object on both sides, so the reader is expected
                // to hand back the very same instance rather than a copy.
                var copy = RoundTrip(graph, dir,
                    ctx => ctx.Profile.RegisterGlobalObject("origin", origin),
                    ctx => ctx.Profile.RegisterGlobalObject("origin", origin));

                Assert.Equal("first", copy.First.Name);
                Assert.Same(copy.First, copy.Second);
                // Early is marked Ref and declared before First, so it names an object that is
                // written and read later, yet it still resolves to that object.
                Assert.Same(copy.First, copy.Early);
                Assert.Equal("lonely", copy.Lonely.Name);
                Assert.Same(copy.Lonely, copy.Plain);
                Assert.Equal("inner", ((Nest)copy.Lonely).Inner.Name);
                Assert.Same(copy.First, ((Nest)copy.Lonely).Back);
                Assert.Same(copy.First, copy.Front.Occupant);
                Assert.Same(copy.First, copy.Seats[0].Occupant);
                Assert.Equal(2, copy.Seats[0].Row);
                // Tickets[1].Previous points at a Ticket whose hash depends on its Code, and the
                // link must still resolve to Tickets[0].
                Assert.Same(copy.Tickets[0], copy.Tickets[1].Previous);
                // Skip and NonSerialized fields come back with their initializer values, not the
                // values set before saving.
                Assert.Equal("skip", copy.Skipped);
                Assert.Equal("not", copy.NotSerialized);
                Assert.Same(copy.Lonely, copy.Weak[0]);
                Assert.Same(copy.First, copy.Weak[1]);
                Assert.Same(copy.First, copy.WeakBag["x"]);
                var derived = Assert.IsType<SpecialPart>(copy.Derived);
                Assert.Equal(3, derived.Extra);
                // Part and SpecialPart each have a private field named kind; getting both values
                // back shows the two same-named fields are kept apart.
                Assert.Equal("base kind", derived.PartKind);
                Assert.Equal("own kind", derived.SpecialKind);
                Assert.Same(origin, copy.Global);
                var profile = new SerializationProfile();
                profile.RegisterGlobalObject("origin", origin);
                Assert.True(profile.IsGlobalObjectName("#origin"));

                var unwritten = new ReferenceGraph { Early = new Part("nowhere") };
                // Early is a Ref to an object found nowhere else in the graph, so writing it is
                // expected to throw ReferencedObjectNotSerializedException.
                Assert.Throws<ReferencedObjectNotSerializedException>(() => new SerializationContext().Serialize(unwritten));
            }
        }

        [Fact]
        public void MissingReferencesThrowUnlessIgnored()
        {
            var graph = new ReferenceGraph { First = new Part("first") };
            graph.Early = graph.First;
            graph.Optional = graph.First;
            var ctx = new SerializationContext();
            ctx.Serialize(graph);
            var firstNode = (XmlElement)ctx.Document.SelectSingleNode("//RootObject/First");
            // Removing the id attribute in the serializer's namespace from First leaves the
            // references in Early and Optional pointing at an object the reader cannot find.
            firstNode.RemoveAttribute("id", SpecialNames.NamespaceUri);

            // Early has no IgnoreMissing, so without a handler loading is expected to throw
            // MissingObjectException.
            Assert.Throws<MissingObjectException>(() => new DeserializationContext(ctx.Document).Deserialize<ReferenceGraph>());

            var reader = new DeserializationContext(ctx.Document);
            // The handler marks each missing reference as handled: Early is ignored and the others
            // take their field default. Both reference fields end up null, while First itself
            // still loads.
            reader.HandleMissingObject = (Guid id, System.Reflection.FieldInfo field, DeserializationContext c, ref bool accepted) =>
            {
                accepted = true;
                return field.Name == "Early" ? MissingObjectHandlingMode.Ignore : MissingObjectHandlingMode.FieldDefault;
            };
            var copy = reader.Deserialize<ReferenceGraph>();
            Assert.Null(copy.Early);
            Assert.Null(copy.Optional);
            Assert.Equal("first", copy.First.Name);
        }

        [Fact]
        public void ExtendersRunInPriorityOrderAndSeeMissingFields()
        {
            using (var dir = new TempDir())
            {
                Calls.Log.Clear();
                var path = dir.File("extenders.zip");
                var ctx = new SerializationContext();
                // HighExtender has priority 5 and holds a LowExtender with priority 1; the
                // expected log shows the higher priority called first both before and after
                // writing.
                var root = new HighExtender();
                root.Low.Note = "changed";
                ctx.Serialize(root);
                Assert.Equal(new[] { "before high", "before low", "after high", "after low" }, Calls.Log);
                ((XmlElement)ctx.Document.SelectSingleNode("//Low")).RemoveAttribute("Note");
                // The saved Low element has lost its Note attribute, so the reader reports Note as
                // missing and keeps its initializer low instead of the saved changed.
                ctx.Save(path, null);

                Calls.Log.Clear();
                var copy = new DeserializationContext(path, null).Deserialize<HighExtender>();
                // Begin and full callbacks run high before low, while the partial callbacks run
                // low before high.
                Assert.Equal(new[] { "begin high", "begin low", "partial low", "partial high", "full high", "full low" }, Calls.Log);
                Assert.Equal("Note", copy.Low.Missing.Single().Name);
                Assert.Equal("low", copy.Low.Note);
            }
        }

        [Fact]
        public void OlderFilesAreReadByTheLegacyDeserializer()
        {
            using (var dir = new TempDir())
            {
                // LegacyCodeReader is registered only on the writing side, so Code is written as
                // one attribute. On reading, the UseLegacyDeserializer attributes pick the legacy
                // readers, which multiply by 10.
                var copy = RoundTrip(new Points(), dir, writer => writer.Profile.RegisterSerializer<Code>(new LegacyCodeReader()));
                // Legacy coming back as 20 and Current as 2 shows that the written file falls
                // under LegacyPoint's <99.0 bound but not under CurrentPoint's <0.5 bound.
                Assert.Equal(20, copy.Legacy.X);
                Assert.Equal(2, copy.Current.X);
                Assert.Equal(20, ((Code)copy.Boxed).Number);

                // A field that an older file holds under an accepted name is read from there.
                var ctx = new SerializationContext();
                ctx.Serialize(new Points { Label = "kept", Boxed = null });
                var root = (XmlElement)ctx.Document.SelectSingleNode("//RootObject");
                // Moving the value to OlderLabel, one of Label's AcceptNames, imitates an older
                // file; the reader is expected to pick the value up from there.
                root.SetAttribute("OlderLabel", root.GetAttribute("Label"));
                root.RemoveAttribute("Label");
                Assert.Equal("kept", new DeserializationContext(ctx.Document).Deserialize<Points>().Label);
            }
        }
    }
}
