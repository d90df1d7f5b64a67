using System.IO;

namespace Welnevan.FileWatcher
{
	/// <summary>
	/// A FileSystemWatcher that knows which notify filter it was made for.
	/// </summary>
	public class FileSystemWatcherEx : FileSystemWatcher
	{
		public NotifyFilters WatchedFilter { get; private set; }

		public FileSystemWatcherEx(WatcherInfo info, NotifyFilters filter)
			: base(info.WatchPath)
		{
			WatchedFilter = filter;
			NotifyFilter = filter;
			IncludeSubdirectories = info.IncludeSubFolders;
			if (!string.IsNullOrEmpty(info.FileFilter))
				Filter = info.FileFilter;
			if (info.BufferKBytes > 0)
				InternalBufferSize = System.Math.Max(4096, info.BufferKBytes * 1024);
		}
	}
}
