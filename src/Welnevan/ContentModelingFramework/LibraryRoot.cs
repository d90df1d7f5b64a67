/*
 * Names a directory that holds library documents and resolves relative paths against it. Two roots
 * are equal when their runtime types and full directory paths match, whatever their names. A root
 * named MainRoot counts as the main root, whether or not it came from CreateMainRoot.
 */
using System;
using System.IO;

namespace Welnevan.ContentModelingFramework
{
    public class LibraryRoot : IEquatable<LibraryRoot>
    {
        public const string MainRootName = "MainRoot";

        public DirectoryInfo Directory
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public bool IsMainRoot
        {
            get { return Name == MainRootName; }
        }

        public string Path
        {
            get { return Directory.FullName; }
        }

        public LibraryRoot(string path, string name)
            : this(new DirectoryInfo(path), name)
        {
        }

        public LibraryRoot(DirectoryInfo directory, string name)
        {
            this.Directory = directory;
            this.Name = name;
        }

        public FileInfo GetSubfile(string relativePath)
        {
            string fullPath = this.GetFullPath(relativePath);

            return new FileInfo(fullPath);
        }

        public string GetFullPath(string relativePath)
        {
            // Path.Combine returns relativePath unchanged when it is rooted, so an absolute path
            // ignores this root. No normalization happens here.
            return System.IO.Path.Combine(this.Directory.FullName, relativePath);
        }

        public bool Contains(FileInfo fi)
        {
            return CMFUtils.IsInDirectory(Directory, fi);
        }

        public bool Contains(DirectoryInfo dir)
        {
            return CMFUtils.IsSameDirectoryOrSubdirectory(Directory, dir);
        }

        public static LibraryRoot CreateMainRoot(string path)
        {
            return new LibraryRoot(path, MainRootName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((LibraryRoot)obj);
        }

        public override int GetHashCode()
        {
            return HashCodeUtil.Hash(GetType(), Directory.FullName.GetHashCode());
        }

        #region IEquatable<LibraryRoot> Members

        public bool Equals(LibraryRoot other)
        {
            // Paths are compared with ordinal, case-sensitive string equality, so a difference in
            // casing or a trailing separator makes two roots unequal. The name is not compared.
            return other != null && this.Directory.FullName == other.Directory.FullName;
        }

        #endregion

        public DocumentView<T> EditNewDocument<T>(IDocumentDefinition definition)
        {
            // The cast throws InvalidCastException when the created view is not a DocumentView<T>.
            return (DocumentView<T>)DocumentView.CreateNew(this, definition);
        }
    }
}
