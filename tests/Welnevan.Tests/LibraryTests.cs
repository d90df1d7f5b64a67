/*
 * Integration tests that write a library folder of XML, text and PNG files and register document
 * definitions by file pattern before loading. Objects are then looked up by type and id, checked
 * as proxies that report changes, built as definition products, and edited through document views
 * that save, restore and save as. Most tests start from WriteLibrary and CreateLibrary; the
 * broken-document test writes only its bad file. A final reload from the same folder shows which
 * saves reached disk.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Welnevan.ContentModelingFramework;
using Xunit;

namespace Welnevan.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Writes a library folder: items, a display info naming an image, a text and the image.
        /// </summary>
        static void WriteLibrary(TempDir dir)
        {
            // Parameter values are strings: "3" reads as IntValue 3, and "true" with public='true'
            // as BoolValue and IsPublic.
            dir.File("a.item", "<Item id='a' name='First'><Parameters><Parameter name='size' value='3'/><Parameter name='on' value='true' public='true'/></Parameters></Item>");
            dir.File("b.item", "<Item id='b' name='Second'/>");
            dir.File("main.info", "<DisplayInfo id='main' displayName='Main' icon='icon.png'/>");
            dir.File("circle.shape", "<Shape id='circle' kind='round'/>");
            dir.File("plain.label", "<Label id='plain'/>");
            dir.File("shelf.pantry", "<Pantry id='shelf'><Ingredients><Ingredient id='flour'/><Ingredient id='egg'/></Ingredients></Pantry>");
            dir.File("readme.txt", "hello text");
            using (var bitmap = new Bitmap(4, 3))
                bitmap.Save(dir.File("icon.png"), ImageFormat.Png);
        }

        static Library CreateLibrary(string path, params Type[] extraTypes)
        {
            var library = new Library(LibraryRoot.CreateMainRoot(path));
            library.Register(extraTypes);
            // These types are needed so that Item and Pantry can read their parameter and
            // ingredient children.
            library.Register(typeof(ManagedParameterCollection), typeof(GenericParameter), typeof(ManagedCollection<Ingredient>), typeof(Ingredient));
            // The display info is registered before the images that it names: priority orders them.
            XmlDocumentDefinition.CreateAndRegister<DisplayInfo>(library, "*.info");
            XmlDocumentDefinition.CreateAndRegister<Item>(library, "*.item");
            XmlDocumentDefinition.CreateAndRegister<ShapeDefinition>(library, "*.shape");
            XmlDocumentDefinition.CreateAndRegister<LabelDefinition>(library, "*.label");
            XmlDocumentDefinition.CreateAndRegister<Pantry>(library, "*.pantry");
            // Text ids drop the extension (readme.txt is "readme"), while image ids keep it
            // ("icon.png").
            TextDocumentDefinition.CreateAndRegister(library, "*.txt");
            ImageDocumentDefinition.CreateAndRegister(library, "*.png");
            // SquareManager is registered directly, with no document behind it.
            library.Register<SquareManager>();
            // Load reads every matching file and throws for a broken one, as the test below
            // expects.
            library.Load();
            return library;
        }

        [Fact]
        public void LoadFindsXmlTextAndImageObjectsByTypeAndId()
        {
            using (var dir = new TempDir())
            {
                WriteLibrary(dir);
                var library = CreateLibrary(dir.Path);

                var item = library.GetObject<Item>("a");
                Assert.Equal("First", item.Name);
                Assert.Equal(3, item.Parameters["size"].IntValue);
                Assert.True(item.Parameters["on"].BoolValue);
                Assert.False(item.Parameters.HasParameter("missing"));
                Assert.Equal("Second", ((Item)library.GetObject(typeof(Item), "b")).Name);
                Assert.Null(library.GetObject(typeof(Item), "nothing"));

                var info = library.GetObject<DisplayInfo>("main");
                Assert.Equal("Main", info.DisplayName);
                // The info's icon resolves to the very ImageReference the library holds under
                // "icon.png".
                Assert.Same(library.GetObject<ImageReference>("icon.png"), info.Icon);
                Assert.Equal(4, info.Icon.Image.Width);
                Assert.Equal("hello text", library.GetObject<ManagedText>("readme").Text);
                // The eight documents are two items, the info, the shape, the label, the pantry,
                // the text and the image.
                Assert.Equal(8, library.Documents.Count());
                Assert.All(library.Documents, d => Assert.Equal(DocumentStatus.Valid, d.Status));

                // An overridden [Id] property still holds the id; each object read is initialized once.
                var pantry = library.GetObject<Pantry>("shelf");
                Assert.Equal(new[] { "flour", "egg" }, pantry.Ingredients.Select(i => i.Id));
                // An ingredient is reached both through its pantry and by its own id, as one
                // object.
                Assert.Same(pantry.Ingredients[0], library.GetObject<Ingredient>("flour"));
                Assert.All(pantry.Ingredients, i => Assert.Equal(1, i.Initializations));

                // A temporal container keeps what is stored in it out of the library.
                var temporal = library.CreateTemporalContainer();
                // The object is stored only in the temporal container, so the library's lookup
                // gives null.
                temporal.StoreObject(typeof(Item), item, "kept");
                Assert.Same(item, temporal.GetObject(typeof(Item), "kept"));
                Assert.Null(library.GetObject<Item>("kept"));
            }
        }

        [Fact]
        public void BrokenDocumentsNameTheDocument()
        {
            using (var dir = new TempDir())
            {
                dir.File("broken.item", "<Item id='x'");
                // An unclosed tag throws InvalidDocumentException; rewriting the same file with no
                // id throws DocumentLoadException; both messages name the file.
                var e = Assert.Throws<InvalidDocumentException>(() => CreateLibrary(dir.Path));
                Assert.Contains("broken.item", e.Message);

                File.WriteAllText(Path.Combine(dir.Path, "broken.item"), "<Item name='no id'/>");
                var e2 = Assert.Throws<DocumentLoadException>(() => CreateLibrary(dir.Path));
                Assert.Contains("broken.item", e2.Message);
            }
        }

        [Fact]
        public void ObjectsAreProxiesThatReportChangesAndMoveWithTheirId()
        {
            using (var dir = new TempDir())
            {
                WriteLibrary(dir);
                var library = CreateLibrary(dir.Path);
                var item = library.GetObject<Item>("a");
                Assert.True(CMFUtils.IsProxy(item));
                // The library returns a runtime subclass of Item, and Unproxy maps its type back
                // to Item.
                Assert.NotEqual(typeof(Item), item.GetType());
                Assert.Equal(typeof(Item), CMFUtils.Unproxy(item.GetType()));

                var changed = new List<string>();
                ((INotifyPropertyChanged)item).PropertyChanged += (s, e) => { Assert.Same(item, s); changed.Add(e.PropertyName); };
                // Each setter raises PropertyChanged with the proxy as sender, in order, and the
                // new id re-files the item: found under "z", gone under "a".
                item.Name = "Renamed";
                item.Id = "z";
                Assert.Equal(new[] { "Name", "Id" }, changed);
                Assert.Equal("Renamed", item.Name);
                Assert.Same(item, library.GetObject<Item>("z"));
                Assert.Null(library.GetObject<Item>("a"));
            }
        }

        [Fact]
        public void RegisteredStaticProxyIsUsedInsteadOfACastleProxy()
        {
            using (var dir = new TempDir())
            {
                WriteLibrary(dir);
                // With ItemStaticProxy registered, the library creates that class for Item instead
                // of a generated proxy.
                var library = CreateLibrary(dir.Path, typeof(ItemStaticProxy));
                var item = library.GetObject<Item>("b");
                var proxy = Assert.IsType<ItemStaticProxy>(item);
                Assert.Equal("Second", item.Name);

                string changed = null;
                proxy.PropertyChanged += (s, e) => changed = e.PropertyName;
                item.Name = "Changed";
                Assert.Equal("Name", changed);
                Assert.Equal("Changed", ((Item)proxy.DynProxyGetTarget()).Name);

                // A set chain that changes the value reaches the target.
                var nameData = library.GetManager<Item>().GetPropertyData("Name");
                nameData.SetInvocationProcessor = new TrimmingSetProcessor(nameData.SetInvocationProcessor);
                item.Name = "  Trimmed ";
                Assert.Equal("Trimmed", item.Name);
            }
        }

        [Fact]
        public void DefinitionsBuildProductsAndCacheableOnesOnce()
        {
            using (var dir = new TempDir())
            {
                WriteLibrary(dir);
                var library = CreateLibrary(dir.Path);
                // Builds is static, so it is reset before counting.
                ShapeDefinition.Builds = 0;

                // Equal parameters find the cached product: Builds stays 1 while the second result
                // is a separate object with the same data.
                var first = (Shape)library.GetObject(typeof(Shape), "circle", new ShapeParameters(2));
                var second = (Shape)library.GetObject(typeof(Shape), "circle", new ShapeParameters(2));
                Assert.Equal("round", first.Kind);
                Assert.Equal(2, second.Size);
                Assert.NotSame(first, second);
                Assert.Equal(1, ShapeDefinition.Builds);

                // No parameters gives size 1 through CreateEmptyParameterObject (build 2), and
                // size 5 is a new key (build 3).
                Assert.Equal(1, ((Shape)library.GetObject(typeof(Shape), "circle")).Size);
                Assert.Equal(5, ((Shape)library.GetObject(typeof(Shape), "circle", new ShapeParameters(5))).Size);
                Assert.Equal(3, ShapeDefinition.Builds);
                Assert.Null(library.GetObject(typeof(Shape), "square", new ShapeParameters(2)));

                Assert.Equal(4, ((Square)library.GetObject(typeof(Square), "any", new ShapeParameters(4))).Side);
                // LabelDefinition overrides no CreateProductObject, so asking for a Label throws
                // DefinitionImplementationException.
                Assert.Throws<DefinitionImplementationException>(() => library.GetObject(typeof(Label), "plain"));
            }
        }

        [Fact]
        public void DocumentViewsSaveRestoreAndSaveAs()
        {
            using (var dir = new TempDir())
            {
                WriteLibrary(dir);
                var library = CreateLibrary(dir.Path);
                var document = library.Documents.Single(d => d.FileName == "a.item");
                var itemFile = Path.Combine(dir.Path, "a.item");

                // The view edits its own copy of the root; changes reach the library object and
                // the file only on Save.
                var view = (DocumentView<Item>)DocumentView.Create(document);
                Assert.NotSame(library.GetObject<Item>("a"), view.EditedRootObject);
                view.EditedRootObject.Name = "Saved";
                view.EditedRootObject.Parameters["size"].Value = "9";
                view.Save();
                Assert.Contains("name=\"Saved\"", File.ReadAllText(itemFile));
                Assert.Contains("value=\"9\"", File.ReadAllText(itemFile));
                Assert.Equal("Saved", library.GetObject<Item>("a").Name);

                // Unsaved edits stay in the view, and Restore brings it back to the last saved
                // state.
                view.EditedRootObject.Name = "Unsaved";
                Assert.Equal("Saved", library.GetObject<Item>("a").Name);
                view.Restore();
                Assert.Equal("Saved", view.EditedRootObject.Name);

                var other = DocumentView.Create((ManagedDocument<Item>)library.Documents.Single(d => d.FileName == "b.item"));
                other.EditedRootObject.Name = "Copy";
                // SaveAs writes a new file and leaves b.item exactly as written.
                other.SaveAs("copy.item");
                Assert.Contains("name=\"Copy\"", File.ReadAllText(Path.Combine(dir.Path, "copy.item")));
                Assert.Equal("<Item id='b' name='Second'/>", File.ReadAllText(Path.Combine(dir.Path, "b.item")));

                var root = library.Roots.Single();
                // A new document gets a root with Parameters filled in; Save throws until SaveAs
                // has given it a file name.
                var newView = root.EditNewDocument<Item>(document.Definition);
                Assert.True(newView.IsNewDocument);
                Assert.NotNull(newView.EditedRootObject.Parameters);
                newView.EditedRootObject.Id = "fresh";
                newView.EditedRootObject.Name = "New";
                Assert.Throws<InvalidOperationException>(() => newView.Save());
                newView.SaveAs("fresh.item");
                Assert.False(newView.IsNewDocument);
                Assert.Equal("New", library.GetObject<Item>("fresh").Name);

                // A new document whose type links back to itself, directly or through another type.
                library.Register<Teacher>();
                // Creating a new Course must stop at its self-links: Next stays null, and the
                // Teacher is created with no Course.
                var course = root.EditNewDocument<Course>(XmlDocumentDefinition.CreateAndRegister<Course>(library, "*.course")).Document.RootObject;
                Assert.Null(course.Next);
                Assert.Null(course.Teacher.Course);

                // Saving and restoring keep the children of a root in the library.
                var pantryView = DocumentView.Create((ManagedDocument<Pantry>)library.Documents.Single(d => d.FileName == "shelf.pantry"));
                // Save and Restore keep the pantry's ingredients the same objects the library
                // files by id.
                pantryView.Save();
                Assert.Same(pantryView.Document.RootObject.Ingredients[0], library.GetObject<Ingredient>("flour"));
                pantryView.Restore();
                Assert.Same(pantryView.Document.RootObject.Ingredients[1], library.GetObject<Ingredient>("egg"));

                // A text document saved under a new name takes its id from that name.
                var readme = library.Documents.Single(d => d.FileName == "readme.txt");
                // A new text document takes its id from the file name given to SaveAs, without the
                // extension.
                var textView = root.EditNewDocument<ManagedText>(readme.Definition);
                textView.EditedRootObject.Text = "fresh text";
                textView.SaveAs("fresh-notes.txt");
                Assert.Equal("fresh text", library.GetObject<ManagedText>("fresh-notes").Text);
                var original = library.GetObject<ManagedText>("readme");
                // SaveAs of an existing text creates a copy under the new id and leaves the readme
                // object in place.
                DocumentView.Create(readme).SaveAs("copy-notes.txt");
                Assert.Equal("hello text", library.GetObject<ManagedText>("copy-notes").Text);
                Assert.Same(original, library.GetObject<ManagedText>("readme"));

                // An image lives outside the content, so saving its document leaves the file as it is.
                var iconFile = Path.Combine(dir.Path, "icon.png");
                var iconBytes = File.ReadAllBytes(iconFile);
                // Saving the image document leaves the bytes of the file unchanged.
                DocumentView.Create(library.Documents.Single(d => d.FileName == "icon.png")).Save();
                Assert.Equal(iconBytes, File.ReadAllBytes(iconFile));

                // A fresh library over the same folder sees the saved new item, the rename, the
                // public flag and the ingredients.
                var reloaded = CreateLibrary(dir.Path);
                Assert.Equal("New", reloaded.GetObject<Item>("fresh").Name);
                Assert.Equal("Saved", reloaded.GetObject<Item>("a").Name);
                Assert.True(reloaded.GetObject<Item>("a").Parameters["on"].IsPublic);
                Assert.Equal("egg", reloaded.GetObject<Ingredient>("egg").Id);
            }
        }
    }
}
