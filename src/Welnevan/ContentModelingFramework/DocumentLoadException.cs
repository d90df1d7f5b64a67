/*
 * Two exceptions that wrap an inner error, with a message naming the document id: one for an
 * invalid format and one for a failed load.
 */
using System;

namespace Welnevan.ContentModelingFramework
{
    public class InvalidDocumentException : Exception
    {
        public InvalidDocumentException(string id, Exception inner)
            : base(String.Format("Document <{0}> format is invalid !", id), inner)
        { }
    }

    public class DocumentLoadException : Exception
    {
        public DocumentLoadException(string id, Exception inner)
            : base(String.Format("Cannot load document <{0}> !", id), inner)
        { }
    }
}
