/*
 * Defines a document kind whose root object is one ManagedText holding a whole file's content. The
 * ManagedText manager acts as both the root manager and the only manager. Create expects that
 * manager already registered in the library, while CreateAndRegister registers
 * ObjectManager<ManagedText> and then the definition. Deserialize builds the text from the entire
 * stream, and Serialize writes it back unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Welnevan.ContentModelingFramework {
	/// <summary>
	/// Managed texts converted to simple txt documents.
	/// </summary>
	public class TextDocumentDefinition : DocumentDefinition {
		protected TextDocumentDefinition(IObjectManager rootManager, IEnumerable<string> searchPatterns)
			: base(rootManager, Enumerable.Repeat(rootManager, 1), searchPatterns) {

		}

		protected TextDocumentDefinition(IObjectManager rootManager, params string[] searchPatterns)
			: base(rootManager, Enumerable.Repeat(rootManager, 1), searchPatterns) {

		}

		public static TextDocumentDefinition Create(Library library, IEnumerable<string> searchPatterns) {
			var textMgr = library.GetManager<ManagedText>();
			return new TextDocumentDefinition(textMgr, searchPatterns);
		}

		public static TextDocumentDefinition CreateAndRegister(Library library, IEnumerable<string> searchPatterns) {
			// The manager is registered first so that GetManager on the next line can find it.
			library.Register<ObjectManager<ManagedText>>();
			var textMgr = library.GetManager<ManagedText>();
			var definition = new TextDocumentDefinition(textMgr, searchPatterns);
			library.Register(definition);
			return definition;
		}

		public static TextDocumentDefinition CreateAndRegister(Library library, params string[] searchPatterns) {
			// The cast selects the IEnumerable overload; without it the call would resolve to this
			// params overload again.
			return CreateAndRegister(library, (IEnumerable<string>)searchPatterns);
		}

		public override object Deserialize(Stream stream, ManagedDeserializationContext ctx) {
			// The reader is not disposed, so the caller's stream stays open. StreamReader defaults
			// to UTF-8 and detects a byte-order mark.
			StreamReader reader = new StreamReader(stream);
			var text = CMFUtils.CreateUninitialized<ManagedText>(ctx.Library);
			// The text is filled in before the manager is told of the object, so the manager sees
			// its full content.
			text.Text = reader.ReadToEnd();
			this.RootObjectManager.OnCreatedInDocument(text, ctx.CurrentDocument);
			this.RootObjectManager.StoreIntoDocument(text, ctx.CurrentDocument);
			return text;
		}

		/// <summary>
		/// Writes the text back as it is; the writer is flushed but not disposed, so the stream
		/// stays open for the caller.
		/// </summary>
		public override void Serialize(object rootObject, Stream stream, ManagedSerializationContext ctx) {
			// StreamWriter defaults to UTF-8 without a byte-order mark.
			var writer = new StreamWriter(stream);
			writer.Write(((ManagedText)rootObject).Text);
			writer.Flush();
		}
	}

}
