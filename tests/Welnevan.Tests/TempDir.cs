/*
 * Creates a uniquely named folder under the temp path for one test, hands out paths inside it, and
 * deletes it with all its contents on Dispose.
 */
using System;
using System.IO;

namespace Welnevan.Tests
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted on Dispose.
    /// </summary>
    public sealed class TempDir : IDisposable
    {
        public string Path { get; private set; }

        public TempDir()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "welnevan-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Creates parent folders even for nested names. Without content no file is written, so
        /// callers just get a path to hand to a writer.
        /// </summary>
        public string File(string name, string content = null)
        {
            var path = System.IO.Path.Combine(Path, name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            if (content != null)
                System.IO.File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            // An IOException, such as a file still held open, leaves the folder behind rather than
            // failing the test.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
