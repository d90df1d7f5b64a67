using System.IO;

namespace Welnevan.FileWatcher
{
	/// <summary>
	/// The settings of a WatcherEx.
	/// </summary>
	public class WatcherInfo
	{
		public string WatchPath { get; set; }
		public bool IncludeSubFolders { get; set; }
		/// <summary>
		/// A file name pattern such as "*.xml"; null or empty watches every file.
		/// </summary>
		public string FileFilter { get; set; }
		/// <summary>
		/// Each flag gets a watcher of its own, so a change names the filter that saw it.
		/// </summary>
		public NotifyFilters ChangesFilters { get; set; }
		public WatcherChangeTypes WatchesFilters { get; set; }
		public bool WatchForDisposed { get; set; }
		public bool WatchForError { get; set; }
		public int BufferKBytes { get; set; }
		/// <summary>
		/// How often, in milliseconds, WatchPath is checked for going away or coming back; 0
		/// checks never.
		/// </summary>
		public int MonitorPathInterval { get; set; }
	}
}
