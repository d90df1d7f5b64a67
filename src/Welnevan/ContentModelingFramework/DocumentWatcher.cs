/*
 * Watches registered documents and library roots through WatcherEx instances and turns file events
 * into document status changes. Each document's full path keys both _documents and a per-file
 * watcher, and each root gets a recursive watcher. Every event flows through
 * HandleFileWatcherEvent to HandleResourceChange: a known path becomes Invalid on change or
 * Deleted on deletion. An unknown created path is recorded, raises Created, and sets the flag that
 * makes FireEvents call Changed, so Changed fires only for new files. Watchers are built
 * unstarted; setting Enabled starts or stops them all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Welnevan.ContentModelingFramework {
	/// <summary>
	/// Watch a library's roots and documents for changes in monitored resources.
	/// </summary>
	public class DocumentWatcher {
		/// <summary>
		/// Keys must match the event's full path exactly under the default ordinal, case-sensitive
		/// string comparison.
		/// </summary>
		Dictionary<string, ManagedDocument> _documents = new Dictionary<string, ManagedDocument>();
		/// <summary>
		/// Holds per-document watchers keyed by document path and root watchers keyed by root path.
		/// </summary>
		Dictionary<string, FileWatcher.WatcherEx> _watchers = new Dictionary<string, FileWatcher.WatcherEx>();
		/// <summary>
		/// Set only when an unregistered file is created, and cleared by FireEvents, so each such
		/// event yields one Changed call.
		/// </summary>
		private bool _notifyChanged;
		private bool _enabled;
		List<FileInfo> _createdDocuments = new List<FileInfo>();

		private IEnumerable<FileWatcher.WatcherEx> Watchers { get { return _watchers.Values; } }

		internal IEnumerable<FileInfo> CreatedDocuments { get { return _createdDocuments; } }

		/// <summary>
		/// A plain delegate field, so outside code can assign or clear it directly.
		/// </summary>
		public Action Changed;
		/// <summary>
		/// Receives the file name without extension and its directory.
		/// </summary>
		public event Action<string, string> Created;

		public bool Enabled {
			get {
				return _enabled;
			}
			set {
				// The early return keeps watchers from being started or stopped a second time for
				// the same value.
				if (_enabled == value)
					return;
				_enabled = value;
				EnableWatchers(value);
			}
		}

		/// <summary>
		/// _enabled starts false, so no watcher runs until Enabled is set to true.
		/// </summary>
		public DocumentWatcher(IEnumerable<ManagedDocument> documents) {
			RegisterDocuments(documents);
		}

		public DocumentWatcher(Library library)
			: this(library.Documents) {
			foreach (var r in library.Roots) {
				// Roots are watched recursively with "*.*", so files created anywhere below a root
				// are reported.
				_watchers[r.Path] = GetWatcher(r.Path, true, "*.*", true);
			}
		}

		#region Event handlers

		private void fileWatcher_EventRenamed(object sender, FileWatcher.WatcherExEventArgs e) {
			HandleFileWatcherEvent("Renamed", "N/A", (e.Arguments == null) ? "Null argument object" : ((RenamedEventArgs)e.Arguments).FullPath);
		}

		private void fileWatcher_EventDeleted(object sender, FileWatcher.WatcherExEventArgs e) {
			HandleFileWatcherEvent("Deleted", "N/A", (e.Arguments == null) ? "Null argument object" : ((FileSystemEventArgs)e.Arguments).FullPath);
			// The document itself stays in _documents with status Deleted; only its watcher is
			// disposed and dropped.
			RemoveWatcher(((FileSystemEventArgs)e.Arguments).FullPath);
		}

		private void fileWatcher_EventCreated(object sender, FileWatcher.WatcherExEventArgs e) {
			HandleFileWatcherEvent("Created", "N/A", (e.Arguments == null) ? "Null argument object" : ((FileSystemEventArgs)e.Arguments).FullPath);
		}

		private void fileWatcher_EventChanged(object sender, FileWatcher.WatcherExEventArgs e) {
			HandleFileWatcherEvent("Change", e.Filter.ToString(), (e.Arguments == null) ? "Null argument object" : ((FileSystemEventArgs)e.Arguments).FullPath);
		}

		private void fileWatcher_EventPathAvailability(object sender, FileWatcher.WatcherExEventArgs e) {
			var args = e.Arguments as Welnevan.FileWatcher.PathAvailablitiyEventArgs;
			// A path that becomes available again is ignored.
			if (args == null || args.PathIsAvailable)
				return;

			// Stop watching if path is not available
			string path = System.IO.Path.Combine(e.Watcher.Path, e.Watcher.Filter);
			HandleResourceChange("Deleted", path);
			UnregisterResource(path);
		}

		#endregion Event handlers

		#region File watching

		/// <summary>
		/// For a document "docs/a.txt" with a null filter, WatchPath is "docs" and FileFilter is
		/// "a.txt". For an existing directory, WatchPath is the directory itself. With useFilter
		/// false the filter is null.
		/// </summary>
		private FileWatcher.WatcherEx GetWatcher(string path, bool useFilter = true, string filter = null, bool includeSubFolders = false) {
			var ret = new FileWatcher.WatcherEx(new FileWatcher.WatcherInfo {
				ChangesFilters = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime,
				IncludeSubFolders = includeSubFolders,
				WatchesFilters = WatcherChangeTypes.All,
				FileFilter = (useFilter) ? (!String.IsNullOrEmpty(filter) ? filter : System.IO.Path.GetFileName(path)) : null,
				WatchForDisposed = false,
				WatchForError = false,
				WatchPath = (System.IO.Directory.Exists(path)) ? path : System.IO.Path.GetDirectoryName(path),
				BufferKBytes = 8,
				MonitorPathInterval = 250
			});
			// Handlers are attached here, but the watcher is not started until Enabled is set.
			ManageEventHandlers(ret, true);
			return ret;
		}

		private void RemoveWatcher(string fileName) {
			if (!_watchers.ContainsKey(fileName))
				return;
			FileWatcher.WatcherEx watcher = _watchers[fileName];
			_watchers.Remove(fileName);

			watcher.Dispose();
			watcher = null;
		}

		/// <summary>
		/// Removing with new delegate instances works because delegates compare equal when their
		/// target and method match.
		/// </summary>
		private void ManageEventHandlers(FileWatcher.WatcherEx fileWatcher, bool add) {
			if (fileWatcher != null) {
				if (add) {
					fileWatcher.EventChangedAttribute += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedCreationTime += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedDirectoryName += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedFileName += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedLastAccess += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedLastWrite += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedSecurity += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedSize += new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);

					fileWatcher.EventCreated += new FileWatcher.WatcherExEventHandler(fileWatcher_EventCreated);
					fileWatcher.EventDeleted += new FileWatcher.WatcherExEventHandler(fileWatcher_EventDeleted);
					fileWatcher.EventRenamed += new FileWatcher.WatcherExEventHandler(fileWatcher_EventRenamed);
					fileWatcher.EventPathAvailability += new FileWatcher.WatcherExEventHandler(fileWatcher_EventPathAvailability);
				} else {
					fileWatcher.EventChangedAttribute -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedCreationTime -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedDirectoryName -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedFileName -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedLastAccess -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedLastWrite -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedSecurity -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);
					fileWatcher.EventChangedSize -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventChanged);

					fileWatcher.EventCreated -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventCreated);
					fileWatcher.EventDeleted -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventDeleted);
					fileWatcher.EventRenamed -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventRenamed);
					fileWatcher.EventPathAvailability -= new FileWatcher.WatcherExEventHandler(fileWatcher_EventPathAvailability);
				}
			}
		}

		private void HandleFileWatcherEvent(string eventName, string filterName, string fileName) {
			// The status update runs first; FireEvents then raises Changed only if that step
			// flagged a created file.
			HandleResourceChange(eventName, fileName);
			FireEvents();
		}

		private void HandleResourceChange(string eventName, string fileName) {
			ManagedDocument doc = null;
			// For a path that is not a registered document, only creation matters; other events
			// are dropped.
			if (!_documents.TryGetValue(fileName, out doc)) {
				if (eventName == "Created") {
					// Stored as a FileInfo so CheckCreatedDocuments can later test whether the
					// file still exists.
					_createdDocuments.Add(new FileInfo(fileName));
					if (Created != null) Created(System.IO.Path.GetFileNameWithoutExtension(fileName), System.IO.Path.GetDirectoryName(fileName));
					_notifyChanged = true;
				}
				return;
			}

			// Created and Renamed on a registered path match no case and leave its status
			// unchanged.
			switch (eventName) {
				case "Change":
					doc.Status = DocumentStatus.Invalid;
					break;
				case "Deleted":
					doc.Status = DocumentStatus.Deleted;
					break;
			}
		}

		private void EnableWatchers(bool enable) {
			foreach (FileWatcher.WatcherEx watcher in _watchers.Values) {
				if (enable)
					watcher.Start();
				else
					watcher.Stop();
			}

			// Stale created files are pruned only when watching is turned off.
			if (!enable)
				CheckCreatedDocuments();
		}

		private void CheckCreatedDocuments() {
			// Iterates over a copy because entries are removed from the list inside the loop.
			foreach (var fi in _createdDocuments.ToArray()) {
				if (!fi.Exists)
					_createdDocuments.Remove(fi);
			}
		}

		private void FireEvents() {
			if (!_notifyChanged)
				return;
			// The flag is cleared before the handler runs, so one flagged event produces a single
			// Changed call.
			_notifyChanged = false;

			if (Changed != null)
				Changed();
		}

		private void RegisterDocument(string path, ManagedDocument resource) {
			// If two documents share a path, the first one registered keeps it.
			if (_documents.ContainsKey(path))
				return;
			_documents[path] = resource;
			// With a null filter, GetWatcher narrows the watcher to this file's name in its
			// directory.
			_watchers[path] = GetWatcher(path, true, null);
		}

		private void UnregisterResource(string path) {
			// Paths that are not registered documents, such as roots, are ignored.
			if (!_documents.ContainsKey(path))
				return;
			_documents.Remove(path);
			RemoveWatcher(path);
		}

		#endregion File watching

		#region Public methods

		public void RegisterDocument(ManagedDocument document) {
			this.RegisterDocument(document.FullPath, document);
		}

		public void RegisterDocuments(IEnumerable<ManagedDocument> documents) {
			foreach (var doc in documents)
				RegisterDocument(doc);
		}

		/// <summary>
		/// Only forgets the recorded files; the watchers keep running.
		/// </summary>
		public void ClearCreatedDocuments() {
			_createdDocuments.Clear();
		}

		#endregion Public methods
	}
}
