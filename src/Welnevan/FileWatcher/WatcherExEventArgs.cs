using System.IO;

namespace Welnevan.FileWatcher {
	// A WatcherExEventArgs argument defines a WatcherEx triggered event. It holds the originating watcher, the event argument, its type and the change filter.
	public class WatcherExEventArgs {
		public FileSystemWatcherEx Watcher { get; set; }
		public NotifyFilters Filter { get; set; }
		public object Arguments { get; set; }
		public ArgumentType ArgType { get; set; }
		/// <summary>
		/// Filter tells which change kind fired; Arguments holds the underlying event data and may
		/// be null.
		/// </summary>
		public WatcherExEventArgs(FileSystemWatcherEx watcher, object arguments, ArgumentType argType, NotifyFilters filter) {
			Watcher = watcher;
			Arguments = arguments;
			ArgType = argType;
			Filter = filter;
		}
		/// <summary>
		/// Without a filter the event is reported as an Attributes change.
		/// </summary>
		public WatcherExEventArgs(FileSystemWatcherEx watcher, object arguments, ArgumentType argType)
			: this(watcher, arguments, argType, NotifyFilters.Attributes) {

		}
	}
}
