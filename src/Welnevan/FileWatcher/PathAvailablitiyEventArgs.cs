/*
 * Event data carrying one settable flag that tells handlers whether a path is available.
 */
namespace Welnevan.FileWatcher
{
    using System;

    public class PathAvailablitiyEventArgs : EventArgs
    {
        public bool PathIsAvailable { get; set; }
        
        public PathAvailablitiyEventArgs(bool available)
        {
            PathIsAvailable = available;
        }
    }
}
