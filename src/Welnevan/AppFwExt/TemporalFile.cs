/*
 * Names a file under a root folder with a fresh GUID. Nothing is created until OpenForWrite, and
 * OpenForRead throws while the file is missing. Without a root, the roaming application data
 * folder is used.
 */
namespace Welnevan.AppFwExt
{
    using System;
    using System.IO;

    public class TemporalFile : IDisposable
    {
        private static readonly string AppDataRoot;
        private string mPath;

        static TemporalFile()
        {
            AppDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        public TemporalFile() : this(null)
        {
        }

        public TemporalFile(string pRoot)
        {
            pRoot = pRoot ?? AppDataRoot;
            mPath = System.IO.Path.Combine(pRoot, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Deletes the file only if it exists; streams from the Open methods should be closed
        /// before this runs.
        /// </summary>
        public void Dispose()
        {
            if (File.Exists(mPath))
            {
                File.Delete(mPath);
            }
        }

        public FileStream OpenForRead()
        {
            return new FileStream(mPath, FileMode.Open);
        }

        public FileStream OpenForWrite()
        {
            return new FileStream(mPath, FileMode.Create);
        }

        public string Path
        {
            get
            {
                return mPath;
            }
        }
    }
}
