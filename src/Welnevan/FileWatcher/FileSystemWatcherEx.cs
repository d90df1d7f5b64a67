using System.IO;

namespace Welnevan.FileWatcher
{
	/// <summary>
	/// A FileSystemWatcher for one notify filter, set up from a WatcherInfo.
	/// </summary>
	public class FileSystemWatcherEx : FileSystemWatcher
	{
		public FileSystemWatcherEx(WatcherInfo info, NotifyFilters filter)
			: base(info.WatchPath)
		{
			NotifyFilter = filter;
			IncludeSubdirectories = info.IncludeSubFolders;
			if (!string.IsNullOrEmpty(info.FileFilter))
				Filter = info.FileFilter;
			if (info.BufferKBytes > 0)
				InternalBufferSize = System.Math.Max(4096, info.BufferKBytes * 1024);
		}
	}
}
