/*
 * Defines an XML-stored document type built from object managers that a Library supplies for a
 * list of types, with the first type's manager as the root. The static factories either only look
 * up the managers or also register the types and the finished definition with the library.
 * Serialize turns the root object into an XML element through CMFUtils and saves it; Deserialize
 * parses the stream into an XDocument and passes its root element to the context together with the
 * root manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;

namespace Welnevan.ContentModelingFramework
{
    public class XmlDocumentDefinition : DocumentDefinition
    {
        /// <summary>
        /// The root manager is also the only manager in the list.
        /// </summary>
        protected XmlDocumentDefinition(IObjectManager rootManager, params string[] searchPatterns)
            : base(rootManager, Enumerable.Repeat(rootManager, 1), searchPatterns)
        {
        }

        protected XmlDocumentDefinition(IObjectManager rootManager, IEnumerable<IObjectManager> managers, IEnumerable<string> searchPatterns)
            : base(rootManager, managers, searchPatterns)
        {
        }

        public static XmlDocumentDefinition Create(Library library, IEnumerable<string> searchPatterns, params Type[] types)
        {
            // The query is deferred, so GetManager runs again each time managers is enumerated,
            // First included. An empty types array makes First throw InvalidOperationException.
            var managers = types.Select(t => library.GetManager(t));
            return new XmlDocumentDefinition(managers.First(), managers, searchPatterns);
        }

        public static XmlDocumentDefinition CreateAndRegister(Library library, IEnumerable<string> searchPatterns, params Type[] types)
        {
            // Types are registered before their managers are looked up, and the definition is
            // registered only after it has been built from them.
            library.Register(types);

            var managers = types.Select(t => library.GetManager(t));
            var result = new XmlDocumentDefinition(managers.First(), managers, searchPatterns);
            library.Register(result);

            return result;
        }

        /// <summary>
        /// The generic overloads pass their type arguments in order, so T or T1 supplies the root
        /// manager; the CreateAndRegister forms also require IRegistratable.
        /// </summary>
        public static XmlDocumentDefinition Create<T>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T));
        }

        public static XmlDocumentDefinition CreateAndRegister<T>(Library library, params string[] searchPatterns)
            where T : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T));
        }

        public static XmlDocumentDefinition Create<T1, T2>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T1), typeof(T2));
        }

        public static XmlDocumentDefinition CreateAndRegister<T1, T2>(Library library, params string[] searchPatterns)
             where T1 : IRegistratable
             where T2 : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T1), typeof(T2));
        }

        public static XmlDocumentDefinition Create<T1, T2, T3>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3));
        }

        public static XmlDocumentDefinition CreateAndRegister<T1, T2, T3>(Library library, params string[] searchPatterns)
            where T1 : IRegistratable
            where T2 : IRegistratable
            where T3 : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3));
        }

        public static XmlDocumentDefinition Create<T1, T2, T3, T4>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        }

        public static XmlDocumentDefinition CreateAndRegister<T1, T2, T3, T4>(Library library, params string[] searchPatterns)
            where T1 : IRegistratable
            where T2 : IRegistratable
            where T3 : IRegistratable
            where T4 : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4));
        }

        public static XmlDocumentDefinition Create<T1, T2, T3, T4, T5>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
        }

        public static XmlDocumentDefinition Create<T1, T2, T3, T4, T5, T6>(Library library, params string[] searchPatterns) 
        {
            return Create(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));
        }

        public static XmlDocumentDefinition CreateAndRegister<T1, T2, T3, T4, T5>(Library library, params string[] searchPatterns)
            where T1 : IRegistratable
            where T2 : IRegistratable
            where T3 : IRegistratable
            where T4 : IRegistratable
            where T5 : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5));
        }

        public static XmlDocumentDefinition CreateAndRegister<T1, T2, T3, T4, T5, T6>(Library library, params string[] searchPatterns)
            where T1 : IRegistratable
            where T2 : IRegistratable
            where T3 : IRegistratable
            where T4 : IRegistratable
            where T5 : IRegistratable
            where T6 : IRegistratable
        {
            return CreateAndRegister(library, searchPatterns, typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));
        }

        public override void Serialize(object rootObject, Stream stream, ManagedSerializationContext ctx)
        {
            var xmlRoot = CMFUtils.Serialize(RootObjectManager, rootObject, ctx, null);
            var xmlDocument = new XDocument(xmlRoot);
            // XDocument.Save writes to the stream without closing it, so the caller keeps
            // ownership of the stream.
            xmlDocument.Save(stream);
        }

        public override object Deserialize(System.IO.Stream stream, ManagedDeserializationContext ctx)
        {
            // Internal DTDs are parsed, but with no resolver external ones are not fetched;
            // whitespace-only text is dropped.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null, IgnoreWhitespace = true };
            XDocument xmlDocument;
            // Disposing the reader leaves the stream open, because CloseInput is false by default.
            using (var reader = XmlReader.Create(stream, settings))
                xmlDocument = XDocument.Load(reader);
            return ctx.Deserialize(RootObjectManager, xmlDocument.Root);
        }
    }
}
