/*
 * Sets up a small library in a temp folder and runs it end to end. Main writes one XML planet
 * file, one text file and one PNG, registers a document definition for each file pattern, loads
 * the library and prints objects looked up by id. It then edits the planet through a document view
 * and saves it back to disk. Finally it writes an Orbit through SerializationContext into a zip
 * and reads it back through DeserializationContext.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Linq;
using Welnevan.AppFwExt;
using Welnevan.AppFwExt.Serialization;
using Welnevan.ContentModelingFramework;

namespace Welnevan.Example
{
    /// <summary>
    /// A managed type of the example's own, read from and written to XML documents.
    /// </summary>
    [Managed]
    public class Planet : ManagedObjectWithId
    {
        public virtual string Name { get; set; }
        public virtual ImageReference Icon { get; set; }

        /// <summary>
        /// Base runs first, so inherited data such as the id is read before the planet's own
        /// attributes. The icon attribute holds an id that the context turns into the
        /// ImageReference, as globe.png does in the sample file.
        /// </summary>
        protected override void Deserialize(XElement xml, ManagedDeserializationContext ctx, params object[] args)
        {
            base.Deserialize(xml, ctx, args);
            Name = xml.GetAttribute("name");
            Icon = ctx.GetObject<ImageReference>(xml.GetAttribute("icon"));
        }

        protected override XElement Serialize(ManagedSerializationContext ctx, string name, params object[] args)
        {
            var xml = base.Serialize(ctx, name, args);
            // Icon is written as its id, the form Deserialize turns back into an object.
            xml.Add(new XAttribute("name", Name), new XAttribute("icon", Icon.Id));
            return xml;
        }

        protected override void CopyDataIntoClone(object clone, DuplicationContext ctx)
        {
            // Name and Icon are assigned as they are, not duplicated through ctx.
            base.CopyDataIntoClone(clone, ctx);
            ((Planet)clone).Name = Name;
            ((Planet)clone).Icon = Icon;
        }
    }

    public class Orbit
    {
        public string Star;
        public List<double> Distances = new List<double>();
        public Dictionary<string, int> Moons = new Dictionary<string, int>();
    }

    public static class Program
    {
        public static void Main()
        {
            var folder = Path.Combine(Path.GetTempPath(), "welnevan-example");
            Directory.CreateDirectory(folder);
            // The planet file names globe.png as its icon, the image written just below.
            File.WriteAllText(Path.Combine(folder, "earth.planet"), "<Planet id='earth' name='Earth' icon='globe.png'/>");
            File.WriteAllText(Path.Combine(folder, "motto.txt"), "Mostly harmless.");
            using (var icon = new Bitmap(16, 16))
                icon.Save(Path.Combine(folder, "globe.png"), ImageFormat.Png);

            // Definitions are registered before Load is called; each one maps a file pattern to a
            // kind of document.
            var library = new Library(LibraryRoot.CreateMainRoot(folder));
            XmlDocumentDefinition.CreateAndRegister<Planet>(library, "*.planet");
            TextDocumentDefinition.CreateAndRegister(library, "*.txt");
            ImageDocumentDefinition.CreateAndRegister(library, "*.png");
            library.Load();

            var earth = library.GetObject<Planet>("earth");
            Console.WriteLine("Planet 'earth': {0}, icon {1} ({2}x{3})", earth.Name, earth.Icon.Id, earth.Icon.Image.Width, earth.Icon.Image.Height);
            Console.WriteLine("Text 'motto': {0}", library.GetObject<ManagedText>("motto").Text);

            foreach (var document in library.Documents)
            {
                if (document.FileName != "earth.planet")
                    continue;
                // Only the earth.planet document is edited. Its root object is changed through the
                // view, and Save writes the file that the next lines read back.
                var view = (DocumentView<Planet>)DocumentView.Create(document);
                view.EditedRootObject.Name = "Terra";
                view.Save();
            }
            Console.WriteLine("Saved earth.planet: {0}", File.ReadAllText(Path.Combine(folder, "earth.planet")).Trim());
            Console.WriteLine("Library now says: {0}", library.GetObject<Planet>("earth").Name);

            var orbit = new Orbit { Star = "Sun" };
            orbit.Distances.Add(0.39);
            orbit.Distances.Add(1.0);
            orbit.Moons["Earth"] = 1;
            orbit.Moons["Mars"] = 2;
            var zip = Path.Combine(folder, "orbit.zip");
            var writer = new SerializationContext();
            writer.Serialize(orbit);
            writer.Save(zip, "secret");

            // The zip is read with the same second argument that was passed to Save above.
            var copy = new DeserializationContext(zip, "secret").Deserialize<Orbit>();
            Console.WriteLine("Read back from {0}: star {1}, distances {2}, moons {3}", Path.GetFileName(zip), copy.Star,
                string.Join(", ", copy.Distances), string.Join(", ", copy.Moons));
        }
    }
}
