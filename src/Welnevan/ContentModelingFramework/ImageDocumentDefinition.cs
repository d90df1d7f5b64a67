/*
 * Turns image files into ImageReference objects in a library. The factory methods register an
 * ObjectManager<ImageReference> and build the definition around it. EnumerateFiles gathers
 * candidate files, and Deserialize loads each stream as an image and attaches the result to the
 * current document. Serialize writes nothing, because the image data stays in its file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Welnevan.ContentModelingFramework
{
    public class ImageDocumentDefinition : DocumentDefinition
    {
        /// <summary>
        /// The single root manager is also the only entry of the manager sequence passed to the
        /// base.
        /// </summary>
        protected ImageDocumentDefinition(IObjectManager rootManager, IEnumerable<string> searchPatterns)
            : base(rootManager, Enumerable.Repeat(rootManager, 1), searchPatterns)
        {            
        }

        protected ImageDocumentDefinition(IObjectManager rootManager, params string[] searchPatterns)
            : base(rootManager, Enumerable.Repeat(rootManager, 1), searchPatterns)
        {
        }

        public override IEnumerable<FileInfo> EnumerateFiles(LibraryRoot root)
        {
            List<FileInfo> list = new List<FileInfo>();

            // Files found by the base come first. No duplicates are removed when pattern
            // directories add the same files again.
            list.AddRange(base.EnumerateFiles(root));

            foreach (string pattern in this.SearchPatterns)
            {
                // Path.GetDirectoryName drops the last segment of the pattern, so only the
                // directory part of the combined path has to exist before the search runs.
                string patternDirectory = Path.GetDirectoryName(Path.Combine(root.Directory.FullName, pattern));
                if (Directory.Exists(patternDirectory))
                {
                    // Matching directories are searched only at the root's top level. Each one
                    // contributes only its direct files, not the files of its subdirectories.
                    foreach (DirectoryInfo d in root.Directory.EnumerateDirectories(pattern))
                        list.AddRange(d.EnumerateFiles());
                }
            }

            return list;
        }

        public static ImageDocumentDefinition CreateAndRegister(Library library, params string[] searchPatterns)
        {
            return CreateAndRegister(library, (IEnumerable<string>)searchPatterns);
        }

        public static ImageDocumentDefinition CreateAndRegister(Library library, IEnumerable<string> searchPatterns)
        {
            library.Register<ObjectManager<ImageReference>>();

            IObjectManager manager = library.GetManager<ImageReference>();

            ImageDocumentDefinition definition = new ImageDocumentDefinition(manager, searchPatterns);

            library.Register(definition);

            return definition;
        }

        /// <summary>
        /// Unlike CreateAndRegister, this does not register the definition with the library; that
        /// step is left to the caller.
        /// </summary>
        public static ImageDocumentDefinition Create(Library library, IEnumerable<string> searchPatterns)
        {
            library.Register<ObjectManager<ImageReference>>();

            IObjectManager manager = library.GetManager<ImageReference>();

            return new ImageDocumentDefinition(manager, searchPatterns);
        }

        public override object Deserialize(Stream stream, ManagedDeserializationContext ctx)
        {
            ImageReference imageRef = CMFUtils.CreateUninitialized<ImageReference>(ctx.Library);
            try
            {
                // Image.FromStream throws ArgumentException for data that is not a readable image.
                // That case is rethrown as an exception naming the current document's file and
                // path, without the original exception as its inner exception.
                imageRef.Image = Image.FromStream(stream);
            }
            catch (ArgumentException)
            {
                string errMessage = String.Format("\r\n===============================================================================\r\nError reading image file during Content initialization !\r\nFile name: {0}\r\nFile path: {1}\r\n===============================================================================",
                    ctx.CurrentDocument.FileName, ctx.CurrentDocument.FullPath);

                throw new Exception(errMessage);
            }

            // wichtig: ObjectManager.InitializeObject() wird nicht für diese Objekte aufgerufen also muss zumindest hier
            // das Dokument referenziert werden indem die manager aufgrufen werden.
            RootObjectManager.OnCreatedInDocument(imageRef, ctx.CurrentDocument);
            // The object is attached before it is stored, the same order
            // XmlObjectManager.Deserialize uses.
            RootObjectManager.StoreIntoDocument(imageRef, ctx.CurrentDocument);

            return imageRef;
        }

        public override void Serialize(object rootObject, Stream stream, ManagedSerializationContext ctx)
        {       // nichts zu tun nötig:
                // die Image lebt außerhalb der ContentVerwaltung, daher nichts ins XML schreiben nötig
        }
    }
}
