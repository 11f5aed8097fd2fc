/*
 * Event payload holding when a server stopped; it defaults to the current UTC time when no time is
 * given.
 */
using System;

namespace ModuleShared
{
    public sealed class ServerStoppedEventArgs : EventArgs
    {
        public DateTime Time { get; private set; }

        public ServerStoppedEventArgs(DateTime? time = null)
        {
            Time = time ?? DateTime.UtcNow;
        }
    }
}
