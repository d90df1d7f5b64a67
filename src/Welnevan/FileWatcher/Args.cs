/*
 * Names the kinds of watcher event arguments and declares handler signatures for extended watcher
 * events and path availability events.
 */
namespace Welnevan.FileWatcher
{
    public enum ArgumentType
    {
        FileSystem,
        Renamed,
        Error,
        StandardEvent,
        PathAvailability
    }

    public delegate void WatcherExEventHandler(object sender, WatcherExEventArgs e);
    public delegate void PathAvailabilityHandler(object sender, PathAvailablitiyEventArgs e);
}
