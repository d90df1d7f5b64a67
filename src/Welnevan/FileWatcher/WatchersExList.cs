namespace Welnevan.FileWatcher
{
	/// <summary>
	/// WatchersExList is a list that holds FileSystemWatcherEx watchers
	/// </summary>
	public class WatchersExList : System.Collections.Generic.List<FileSystemWatcherEx>
	{
	}
}
