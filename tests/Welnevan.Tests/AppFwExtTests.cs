/*
 * xUnit tests for the application framework helpers. They cover per-application temporal and
 * persistent file areas and relative path computation, a static log that filters by level and
 * writes exception chains, and a batch command that records its first run so it can be undone and
 * replayed as one. They also cover XML helpers for attributes, geometry and CDATA payloads, small
 * naming, stream, dictionary, validation, timing and test-running utilities, and a wait cursor on
 * a form. The tests that touch files work inside a TempDir that is disposed when its using block
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Welnevan.AppFwExt;
using Welnevan.AppFwExt.Utils;
using Welnevan.Math.LinearAlgebra;
using Welnevan.Utils;
using Xunit;

namespace Welnevan.Tests
{
    public class AppFwExtTests
    {
        [Fact]
        public void AppDataMakesTemporalAndPersistentFilesAndClearsThem()
        {
            using (var dir = new TempDir())
            {
                var data = new AppData(Path.Combine(dir.Path, "app"));
                // NewTemporal returns a path inside the "work" temp directory ending in ".tmp";
                // the test writes the file itself, and ClearTemporalDir is then expected to report
                // true and remove it.
                var temporal = data.NewTemporal("work", "tmp");
                File.WriteAllText(temporal, "x");
                Assert.StartsWith(data.GetTempDirectory("work"), temporal);
                Assert.EndsWith(".tmp", temporal);
                Assert.True(data.ClearTemporalDir("work"));
                Assert.False(File.Exists(temporal));

                // GetPersistent gives the same path for the same folder and name, as the second
                // lookup below shows after the file is written.
                var persistent = data.GetPersistent("settings", "a.txt");
                File.WriteAllText(persistent, "x");
                Assert.True(File.Exists(data.GetPersistent("settings", "a.txt")));
                data.ClearPersistentDir("settings");
                Assert.False(File.Exists(persistent));

                // Matching ignores case, and the expected results come out lower-cased; a path
                // inside the base gets a ".\" prefix.
                Assert.Equal(@".\data\x.txt", AppData.GetRelativePath(@"C:\App\Data\x.txt", @"c:\app\"));
                // From c:\app\bin one level up reaches c:\app, then down into data, giving
                // "..\data".
                Assert.Equal(@"..\data", AppData.GetRelativePath(@"c:\app\data", @"c:\app\bin"));
                // "c:\application" starts with the same characters as "c:\app" but is not inside
                // it, so the common part must end at a directory boundary and the result climbs
                // one level.
                Assert.Equal(@"..\application\x.txt", AppData.GetRelativePath(@"c:\application\x.txt", @"c:\app"));
                // From c:\app\bin two levels up are needed before descending into application.
                Assert.Equal(@"..\..\application\x.txt", AppData.GetRelativePath(@"c:\application\x.txt", @"c:\app\bin"));

                string path;
                // Disposing the TemporalFile is expected to delete its file, which is checked once
                // the block has closed.
                using (var file = new TemporalFile(dir.Path))
                {
                    path = file.Path;
                    // Each stream is closed by its own using before the next opens, so the reader
                    // sees the single byte 7 that was written.
                    using (var stream = file.OpenForWrite())
                        stream.WriteByte(7);
                    using (var stream = file.OpenForRead())
                        Assert.Equal(7, stream.ReadByte());
                }
                Assert.False(File.Exists(path));
                // AppData.Local is a shared instance, separate from the AppData built for this
                // test, and its TempRoot must exist.
                Assert.True(Directory.Exists(AppData.Local.TempRoot));
            }
        }

        [Fact]
        public void LogWritesMessagesWithExceptionChainsToItsFile()
        {
            using (var dir = new TempDir())
            {
                var file = Path.Combine(dir.Path, "app.log");
                // Log.Init and Log.Level are static and affect the whole process; ClearListeners
                // at the end detaches the file before it is read back.
                Log.Init("LogTest", file);
                // At Warning level the Info call below is dropped and only the Error call reaches
                // the file.
                Log.Level = System.Diagnostics.SourceLevels.Warning;
                var log = Log.ForClass<AppFwExtTests>();
                log.Info("hidden {0}", 1);
                // The outer message holds braces that are not placeholders, and the test expects
                // them written literally, so the exception text must not pass through the
                // formatting applied to "failed {0}".
                log.Error(new InvalidOperationException("outer {brace}", new ArgumentException("inner")), "failed {0}", 42);
                // Flushing before ClearListeners makes sure buffered text is in the file when it
                // is read.
                Log.Flush();
                Log.ClearListeners();

                var text = File.ReadAllText(file);
                Assert.DoesNotContain("hidden", text);
                // The expected line is the full name of the class given to ForClass, then " : ",
                // then the formatted message.
                Assert.Contains("Welnevan.Tests.AppFwExtTests : failed 42", text);
                Assert.Contains("outer {brace}", text);
                Assert.Contains("InnerException: System.ArgumentException", text);
                Assert.Contains("inner", text);
            }
        }

        [Fact]
        public void DynamicBatchCollectsItsFirstRunAndRepeatsAndUndoesItAsOne()
        {
            var steps = new List<string>();
            int runs = 0;
            // The delegate receives a processor; on the first execution each action or command
            // handed to it runs at once and is recorded into the batch.
            var batch = new DynamicBatchCommand(p =>
            {
                runs++;
                p.ProcessAction(() => steps.Add("a"), () => steps.Add("-a"));
                p.ProcessCommand(new Command(() => steps.Add("b"), () => steps.Add("-b")));
            });

            // The first run fills steps with "a", "b" and leaves the batch holding 2 recorded
            // commands.
            SimpleCommandProcessor.Instance.ProcessCommand(batch);
            Assert.Equal(new[] { "a", "b" }, steps);
            Assert.Equal(2, batch.Commands.Count);
            // Once the first run has finished, the batch refuses new actions by throwing.
            Assert.Throws<Exception>(() => batch.ProcessAction(() => steps.Add("late")));

            // Unexecute undoes in reverse order ("-b" before "-a"), and Execute replays the record
            // without calling the delegate again, so runs stays 1.
            batch.Unexecute();
            batch.Execute();
            Assert.Equal(new[] { "a", "b", "-b", "-a", "a", "b" }, steps);
            Assert.Equal(1, runs);

            SimpleCommandProcessor.Instance.ProcessAction(() => steps.Add("c"));
            Assert.Equal("c", steps[steps.Count - 1]);
        }

        [Fact]
        public void XmlHelperWritesAndReadsAttributesVectorsMatricesAndBytes()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("root"));
            XmlHelper.AddAttribute(root, "f", 1.5f);
            XmlHelper.AddAttribute(root, "b", true);
            // Color (255, 128, 0) is written as "0xff8000", lower-case hex RGB with no alpha byte,
            // and GetHexColorAttribute reads it back to the same color.
            XmlHelper.AddAttribute(root, "c", Color.FromArgb(255, 128, 0));
            XmlHelper.AddNode(root, "v", new Vect3(1, 2.5, -3));
            var m = Matrix3x3.Identity;
            m.m23 = 7;
            XmlHelper.AddNode(root, "m", m);
            // The CDATA nodes carry the element names passed in, which is how root["bytes"] and
            // root["bmp"] find them below.
            root.AppendChild(XmlHelper.SaveToCData(doc, new byte[] { 1, 2, 3 }, "bytes"));
            // The bitmap is disposed after saving, so the later read must rebuild it from the
            // CDATA alone; the red pixel at (1, 1) checks the round trip.
            using (var bitmap = new Bitmap(2, 2))
            {
                bitmap.SetPixel(1, 1, Color.Red);
                root.AppendChild(XmlHelper.SaveBitmapToCData(doc, bitmap, "bmp"));
            }

            Assert.Equal("1.5", XmlHelper.GetAttribute(root, "f"));
            Assert.True(XmlHelper.GetBoolAttribute(root, "b"));
            Assert.Equal("0xff8000", XmlHelper.GetAttribute(root, "c"));
            Assert.Equal(Color.FromArgb(255, 128, 0), XmlHelper.GetHexColorAttribute(root, "c"));
            // A missing attribute makes GetAttribute on an XmlNode throw rather than return null.
            Assert.Throws<Exception>(() => XmlHelper.GetAttribute(root, "missing"));
            Assert.Equal(new Vect3(1, 2.5, -3), XmlHelper.ExtractVect3(root["v"]));
            Assert.Equal(m, XmlHelper.ExtractMatrix3x3(root["m"]));
            Assert.Equal(new byte[] { 1, 2, 3 }, XmlHelper.GetBytesFromCData(root["bytes"]));
            Assert.Equal(Color.Red.ToArgb(), XmlHelper.GetBitmapFromCData(root["bmp"]).GetPixel(1, 1).ToArgb());

            // The XElement extensions fall back when an attribute is missing: 0 for int, true for
            // bool, White for color; "#ff0000" parses to red.
            var element = XElement.Parse("<e n='3' t='false' col='#ff0000'><a><b>deep</b></a></e>");
            Assert.Equal(3, element.GetIntAttribute("n"));
            Assert.Equal(0, element.GetIntAttribute("none"));
            Assert.False(element.GetBoolAttribute("t"));
            Assert.True(element.GetBoolAttribute("none"));
            Assert.Equal(Color.Red.ToArgb(), element.GetColorAttribute("col").ToArgb());
            Assert.Equal(Color.White, element.GetColorAttribute("none"));
            // FirstDescendantValue searches below direct children (b sits under a) and returns
            // null when no element matches.
            Assert.Equal("deep", element.FirstDescendantValue("b"));
            Assert.Null(element.FirstDescendantValue("c"));
        }

        enum Shade { Light, Dark }

        class PassingTest : UnitTest
        {
            public bool Ran;
            /// <summary>
            /// Inside these nested classes, Assert resolves to the inherited UnitTest member rather
            /// than to xUnit's Assert class.
            /// </summary>
            public override void Run() { Ran = true; Assert(1 + 1 == 2, "sum"); }
        }

        class FailingTest : UnitTest
        {
            public override void Run() { Assert(() => false, "never"); }
        }

        [Fact]
        public void SmallUtilitiesNameParseCopyValidateMeasureAndRunTests()
        {
            // GetNewName picks the lowest free two-digit suffix: with 01 and 02 taken it gives 03,
            // and with 01 and 03 taken it gives 02; with no matching name it returns the base name
            // without its extension.
            Assert.Equal("doc_03.txt", MiscUtils.GetNewName(new[] { "doc_01.txt", "doc_02.txt" }, "doc.txt"));
            Assert.Equal("doc_02", MiscUtils.GetNewName(new[] { "doc_01", "doc_03" }, "doc"));
            Assert.Equal("other", MiscUtils.GetNewName(new[] { "doc_01" }, "other.txt"));
            // Parsing trims the text and ignores case, so " dark " gives Shade.Dark.
            Assert.Equal(Shade.Dark, MiscUtils.GetEnumValue<Shade>(" dark "));
            // Only the type and assembly names stay inside the generic argument; version, culture
            // and key token are removed.
            Assert.Equal("System.Collections.Generic.List`1[[System.Int32, mscorlib]]",
                MiscUtils.GetSimplyfiedTypeName(typeof(List<int>).FullName));

            // ReadWriteStream copies all three bytes although the source sits at position 2, while
            // ConvertStreamToByteArray reads from the current position, so position 1 gives {2,
            // 3}.
            var source = new MemoryStream(new byte[] { 1, 2, 3 });
            source.Position = 2;
            var target = new MemoryStream();
            MiscUtils.ReadWriteStream(source, target);
            Assert.Equal(new byte[] { 1, 2, 3 }, target.ToArray());
            source.Position = 1;
            Assert.Equal(new byte[] { 2, 3 }, MiscUtils.ConvertStreamToByteArray(source));

            var copy = new Dictionary<string, int> { { "x", 0 } };
            // CopyTo overwrites keys the target already has (x becomes 1) and adds the missing
            // ones.
            new Dictionary<string, int> { { "x", 1 }, { "y", 2 } }.CopyTo(copy);
            Assert.Equal(2, copy["y"]);
            Assert.Equal(1, copy["x"]);

            // Check passes for a non-null object and throws for an empty string, an empty array
            // and a zero IntPtr.
            Validator.Check((object)"ok", "value");
            Assert.Throws<Exception>(() => Validator.Check((string)"", "name"));
            Assert.Throws<Exception>(() => Validator.Check(new object[0], "array"));
            Assert.Throws<Exception>(() => Validator.Check(IntPtr.Zero, "ptr"));

            var messages = new List<string>();
            // Measure reports through the callback twice: "work ..." when created and, on
            // disposal, a tab-indented completion line spelled as the code writes it.
            using (var measure = new Measure("work", (msg, args) => messages.Add(string.Format(msg, args))))
                Assert.True(measure.ElapsedMilliseconds >= 0);
            Assert.Equal("work ...", messages[0]);
            Assert.StartsWith("\twork comlete in", messages[1]);

            var passing = new PassingTest();
            UnitTest.RunAll(new UnitTest[] { passing });
            Assert.True(passing.Ran);
            // RunAll surfaces a failing assertion as an Exception to its caller.
            Assert.Throws<Exception>(() => UnitTest.RunAll(new UnitTest[] { new FailingTest() }));
        }

        [Fact]
        public void WaitCursorSetsAndRestoresAFormsCursor()
        {
            using (var form = new Form())
            {
                form.Cursor = Cursors.Hand;
                var handle = new WindowHandle(form.Handle);
                Assert.Equal(form.Handle, handle.Handle);
                // While the WaitCursor is alive the form shows the wait cursor; disposing it
                // restores the Hand cursor set before.
                using (new WaitCursor(form))
                    Assert.Equal(Cursors.WaitCursor, form.Cursor);
                Assert.Equal(Cursors.Hand, form.Cursor);
            }
        }
    }
}
