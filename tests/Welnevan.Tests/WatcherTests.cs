/*
 * Drives WatcherEx and DocumentWatcher against real files in a temp folder and waits on events
 * that arrive on other threads. WaitFor polls a condition so each check allows for the delay
 * between a file change and its event. Every shared list or counter is locked or updated with
 * Interlocked, because handlers and the test thread touch it at the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Welnevan.ContentModelingFramework;
using Welnevan.FileWatcher;
using Xunit;

namespace Welnevan.Tests
{
    public class WatcherTests
    {
        /// <summary>
        /// Checks the condition every 50 ms until it holds or the time runs out; returning false
        /// instead of throwing lets Assert.True report the timeout.
        /// </summary>
        static bool WaitFor(Func<bool> condition, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        [Fact]
        public void WatcherExReportsFileEventsAndThePathGoingAway()
        {
            using (var dir = new TempDir())
            {
                var folder = Path.Combine(dir.Path, "watched");
                Directory.CreateDirectory(folder);
                var events = new List<string>();
                // File events carry FileSystemEventArgs, so the entry uses the file name; other
                // arguments fall back to ToString.
                Action<string, WatcherExEventArgs> record = (kind, e) =>
                {
                    var path = e.Arguments as FileSystemEventArgs;
                    lock (events)
                        events.Add(kind + ":" + (path != null ? path.Name : e.Arguments.ToString()));
                };
                Func<string, bool> seen = entry => { lock (events) return events.Contains(entry); };

                var watcher = new WatcherEx(new WatcherInfo
                {
                    WatchPath = folder,
                    FileFilter = "*.txt",
                    ChangesFilters = NotifyFilters.LastWrite | NotifyFilters.FileName,
                    WatchesFilters = WatcherChangeTypes.All,
                    MonitorPathInterval = 100
                });
                watcher.EventCreated += (s, e) => record("created", e);
                watcher.EventDeleted += (s, e) => record("deleted", e);
                watcher.EventRenamed += (s, e) => record("renamed", e);
                // LastWrite changes come through their own event, which also reports the filter
                // that matched.
                watcher.EventChangedLastWrite += (s, e) => { Assert.Equal(NotifyFilters.LastWrite, e.Filter); record("changed", e); };
                watcher.EventPathAvailability += (s, e) => { lock (events) events.Add("available:" + ((PathAvailablitiyEventArgs)e.Arguments).PathIsAvailable); };
                watcher.Start();

                // Does not match the *.txt filter, so no recorded event may mention it.
                File.WriteAllText(Path.Combine(folder, "ignored.xml"), "x");
                var file = Path.Combine(folder, "a.txt");
                File.WriteAllText(file, "1");
                Assert.True(WaitFor(() => seen("created:a.txt")));
                File.AppendAllText(file, "2");
                Assert.True(WaitFor(() => seen("changed:a.txt")));
                File.Move(file, Path.Combine(folder, "b.txt"));
                // Mono's watcher reports a rename as the new name created and the old one deleted.
                Assert.True(WaitFor(() => seen("renamed:b.txt") || seen("created:b.txt") && seen("deleted:a.txt")));
                File.Delete(Path.Combine(folder, "b.txt"));
                Assert.True(WaitFor(() => seen("deleted:b.txt")));
                lock (events) Assert.DoesNotContain(events, e => e.Contains("ignored"));

                // After Stop, writing a new file must raise no event within half a second.
                watcher.Stop();
                lock (events) events.Clear();
                File.WriteAllText(Path.Combine(folder, "late.txt"), "x");
                Thread.Sleep(500);
                lock (events) Assert.Empty(events);

                watcher.Start();
                // Deleting the watched folder is expected to raise an availability event with
                // false and recreating it one with true, and back.txt then shows that watching has
                // resumed.
                Directory.Delete(folder, true);
                Assert.True(WaitFor(() => seen("available:False")));
                Directory.CreateDirectory(folder);
                Assert.True(WaitFor(() => seen("available:True")));
                File.WriteAllText(Path.Combine(folder, "back.txt"), "x");
                Assert.True(WaitFor(() => seen("created:back.txt")));
                watcher.Dispose();
            }
        }

        [Fact]
        public void DocumentWatcherMarksChangedAndDeletedDocumentsAndReportsNewFiles()
        {
            using (var dir = new TempDir())
            {
                dir.File("a.txt", "a");
                dir.File("b.txt", "b");
                // The library is rooted at the temp folder and treats *.txt files as text
                // documents, so a.txt and b.txt are loaded as documents before watching starts.
                var library = new Library(LibraryRoot.CreateMainRoot(dir.Path));
                TextDocumentDefinition.CreateAndRegister(library, "*.txt");
                library.Load();

                var watcher = new DocumentWatcher(library);
                var created = new List<string>();
                int changes = 0;
                // Created reports the new document's name without its extension, as in c for
                // c.txt.
                watcher.Created += (name, folder) => { lock (created) created.Add(name); };
                watcher.Changed = () => Interlocked.Increment(ref changes);
                watcher.Enabled = true;

                var a = library.Documents.Single(d => d.FileName == "a.txt");
                var b = library.Documents.Single(d => d.FileName == "b.txt");
                // A change on disk is expected to mark the loaded document Invalid, and a deletion
                // to mark it Deleted.
                File.AppendAllText(a.FullPath, "changed");
                Assert.True(WaitFor(() => a.Status == DocumentStatus.Invalid));
                File.Delete(b.FullPath);
                Assert.True(WaitFor(() => b.Status == DocumentStatus.Deleted));
                dir.File("c.txt", "new");
                Assert.True(WaitFor(() => { lock (created) return created.Contains("c"); }));
                Assert.True(WaitFor(() => changes > 0));

                // Turned off before TempDir deletes the folder.
                watcher.Enabled = false;
            }
        }
    }
}
