/*
 * Declares the contracts an app server exposes. These cover lifecycle state with change events
 * that carry the previous and next state, stop and kill, CPU, RAM and uptime readings, an optional
 * user list with a cap, and a map of named metrics. SupportedOS values are single bits, so several
 * platforms combine into one value.
 */
using System;
using System.Collections.Generic;

namespace ModuleShared
{
    /// <summary>
    /// Each member is a distinct bit, so a set is a bitwise OR: for example, Linux | MacOS is 2 | 4
    /// = 6, and membership is tested with &amp; or HasFlag.
    /// </summary>
    [Flags]
    public enum SupportedOS
    {
        Windows = 1 << 0,
        Linux = 1 << 1,
        MacOS = 1 << 2,
        BSD = 1 << 3
    }

    public class ApplicationStateChangeEventArgs : EventArgs
    {
        public ApplicationState PreviousState { get; private set; }
        public ApplicationState NextState { get; private set; }

        /// <summary>
        /// Both states are fixed at construction; the private setters stop handlers from altering
        /// them.
        /// </summary>
        public ApplicationStateChangeEventArgs(ApplicationState previous, ApplicationState next)
        {
            PreviousState = previous;
            NextState = next;
        }
    }

    public class ConsoleEntry
    {
        public string Contents { get; set; }
        public string Source { get; set; }
        public string Type { get; set; }
        public DateTime Timestamp { get; set; }
    }

    public interface IApplicationWrapper
    {
        ApplicationState State { get; }
        event EventHandler<ApplicationStateChangeEventArgs> StateChanged;
        void Stop();
        void Kill();
        int GetCPUUsage();
        int GetRAMUsage();
        int MaxRAMUsage { get; }
        TimeSpan Uptime { get; }
    }

    public class SimpleUser
    {
    }

    public class UserEventArgs : EventArgs
    {
    }

    public interface IHasSimpleUserList
    {
        List<SimpleUser> Users { get; }
        int MaxUsers { get; }
    }

    public interface IHasReadableConsole
    {
    }

    public interface IHasWriteableConsole
    {
    }

    public interface IReportMetrics
    {
        IDictionary<string, MetricInfo> Metrics { get; }
    }
}
