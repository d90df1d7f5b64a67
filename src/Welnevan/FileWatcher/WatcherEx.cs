/*
 * Start records whether WatchPath exists and, if it does, turns its watchers on, creating them on
 * first use. It can also start a timer that polls the path. Each time the path's existence flips,
 * MonitorPath either disables the watchers or rebuilds them, then raises EventPathAvailability.
 * Stop only disables the watchers, so a later Start reuses them, while Dispose also frees them.
 * Every change to _watchers, _monitor and _pathAvailable happens under _lock, whereas events from
 * the watchers arrive on their own threads without it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Welnevan.FileWatcher
{
	/// <summary>
	/// Watches WatchPath through one FileSystemWatcherEx for creations, deletions and renames and
	/// one for each flag of ChangesFilters, and reports when WatchPath goes away or comes back.
	/// Events arrive on the watchers' threads.
	/// </summary>
	public class WatcherEx : IDisposable
	{
		/// <summary>
		/// Both name flags are set so that files and folders alike are reported when created,
		/// deleted or renamed.
		/// </summary>
		private const NotifyFilters NameFilters = NotifyFilters.FileName | NotifyFilters.DirectoryName;

		private readonly object _lock = new object();
		private WatchersExList _watchers = new WatchersExList();
		/// <summary>
		/// Null when not started or after Stop; MonitorPath checks it so that a tick arriving after
		/// Stop does nothing.
		/// </summary>
		private Timer _monitor;
		/// <summary>
		/// The existence seen on the last check; only a change from this value is acted on.
		/// </summary>
		private bool _pathAvailable;

		public WatcherInfo Info { get; private set; }

		public event WatcherExEventHandler EventChangedAttribute;
		public event WatcherExEventHandler EventChangedCreationTime;
		public event WatcherExEventHandler EventChangedDirectoryName;
		public event WatcherExEventHandler EventChangedFileName;
		public event WatcherExEventHandler EventChangedLastAccess;
		public event WatcherExEventHandler EventChangedLastWrite;
		public event WatcherExEventHandler EventChangedSecurity;
		public event WatcherExEventHandler EventChangedSize;
		public event WatcherExEventHandler EventCreated;
		public event WatcherExEventHandler EventDeleted;
		public event WatcherExEventHandler EventRenamed;
		public event WatcherExEventHandler EventError;
		public event WatcherExEventHandler EventDisposed;
		public event WatcherExEventHandler EventPathAvailability;

		public WatcherEx(WatcherInfo info)
		{
			if (info == null)
				throw new ArgumentNullException("info");
			Info = info;
		}

		/// <summary>
		/// A WatchPath that does not exist yet is watched from the moment it appears.
		/// </summary>
		public void Start()
		{
			lock (_lock)
			{
				_pathAvailable = Directory.Exists(Info.WatchPath);
				if (_pathAvailable)
					EnableWatchers(true);
				// A second Start does not add a timer. The first poll comes one interval after
				// Start.
				if (_monitor == null && Info.MonitorPathInterval > 0)
					_monitor = new Timer(MonitorPath, null, Info.MonitorPathInterval, Info.MonitorPathInterval);
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_monitor != null)
				{
					_monitor.Dispose();
					_monitor = null;
				}
				// Watchers are kept rather than disposed, so EnableWatchers can switch the same
				// ones back on.
				foreach (var watcher in _watchers)
					watcher.EnableRaisingEvents = false;
			}
		}

		public void Dispose()
		{
			lock (_lock)
			{
				// Monitor locks are re-entrant, so Stop's own lock on _lock succeeds here.
				Stop();
				DisposeWatchers();
			}
		}

		private void EnableWatchers(bool enable)
		{
			// FileSystemWatcher's constructor rejects a directory that does not exist, so watchers
			// are built lazily, only once the path is known to be present.
			if (enable && _watchers.Count == 0)
				CreateWatchers();
			foreach (var watcher in _watchers)
				watcher.EnableRaisingEvents = enable;
		}

		private void CreateWatchers()
		{
			// If any one of the three change types is requested, all three events get handlers on
			// the shared watcher.
			if ((Info.WatchesFilters & (WatcherChangeTypes.Created | WatcherChangeTypes.Deleted | WatcherChangeTypes.Renamed)) != 0)
			{
				var main = AddWatcher(NameFilters);
				main.Created += (s, e) => Raise(EventCreated, new WatcherExEventArgs(main, e, ArgumentType.FileSystem));
				main.Deleted += (s, e) => Raise(EventDeleted, new WatcherExEventArgs(main, e, ArgumentType.FileSystem));
				main.Renamed += (s, e) => Raise(EventRenamed, new WatcherExEventArgs(main, e, ArgumentType.Renamed));
			}

			if ((Info.WatchesFilters & WatcherChangeTypes.Changed) != 0)
			{
				// Each selected flag gets its own watcher; for example, LastWrite | Size yields
				// two watchers, each reporting its own filter.
				foreach (NotifyFilters filter in Enum.GetValues(typeof(NotifyFilters)))
				{
					if ((Info.ChangesFilters & filter) == 0)
						continue;
					var watcher = AddWatcher(filter);
					// The event field is read when the change fires, not when the handler is
					// attached, so subscribers added after Start still receive it.
					watcher.Changed += (s, e) => Raise(GetChangedEvent(filter), new WatcherExEventArgs(watcher, e, ArgumentType.FileSystem, filter));
				}
			}
		}

		private FileSystemWatcherEx AddWatcher(NotifyFilters filter)
		{
			var watcher = new FileSystemWatcherEx(Info, filter);
			if (Info.WatchForError)
				watcher.Error += (s, e) => Raise(EventError, new WatcherExEventArgs(watcher, e, ArgumentType.Error));
			if (Info.WatchForDisposed)
				watcher.Disposed += (s, e) => Raise(EventDisposed, new WatcherExEventArgs(watcher, e, ArgumentType.StandardEvent));
			_watchers.Add(watcher);
			return watcher;
		}

		private WatcherExEventHandler GetChangedEvent(NotifyFilters filter)
		{
			switch (filter)
			{
				case NotifyFilters.Attributes: return EventChangedAttribute;
				case NotifyFilters.CreationTime: return EventChangedCreationTime;
				case NotifyFilters.DirectoryName: return EventChangedDirectoryName;
				case NotifyFilters.FileName: return EventChangedFileName;
				case NotifyFilters.LastAccess: return EventChangedLastAccess;
				case NotifyFilters.LastWrite: return EventChangedLastWrite;
				case NotifyFilters.Security: return EventChangedSecurity;
				// Size is the only NotifyFilters flag not listed above.
				default: return EventChangedSize;
			}
		}

		private void Raise(WatcherExEventHandler handler, WatcherExEventArgs args)
		{
			// The delegate was read once by the caller, so the null check and the call use the
			// same value.
			if (handler != null)
				handler(this, args);
		}

		private void DisposeWatchers()
		{
			foreach (var watcher in _watchers)
				watcher.Dispose();
			_watchers.Clear();
		}

		/// <summary>
		/// When WatchPath goes away its watchers stop; when it comes back they are made anew.
		/// </summary>
		private void MonitorPath(object state)
		{
			WatcherExEventArgs args;
			lock (_lock)
			{
				bool available = Directory.Exists(Info.WatchPath);
				// A tick racing Stop sees _monitor null; an unchanged state raises nothing.
				if (_monitor == null || available == _pathAvailable)
					return;
				_pathAvailable = available;

				if (available)
				{
					// The old watchers are disposed and a fresh set is built against the path as
					// it exists now.
					DisposeWatchers();
					EnableWatchers(true);
				}
				else
				{
					foreach (var watcher in _watchers)
						watcher.EnableRaisingEvents = false;
				}
				// Uses the first watcher as the event's watcher, or null when none exist, for
				// example because neither WatchesFilters branch created one.
				args = new WatcherExEventArgs(_watchers.FirstOrDefault(), new PathAvailablitiyEventArgs(available), ArgumentType.PathAvailability);
			}
			// Raised after the lock is released, so handlers run without holding _lock.
			Raise(EventPathAvailability, args);
		}
	}
}
