using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ModuleShared
{
    /// <summary>
    /// The application's running process, as an app server exposes it through ApplicationProcess.
    /// </summary>
    public class AMPProcess
    {
        /// <summary>
        /// True where the Unix code paths apply (Linux, macOS, BSD), whichever runtime is in use.
        /// </summary>
        public static bool RunningInMono { get; } = Environment.OSVersion.Platform == PlatformID.Unix;

        private readonly Process process;
        private TimeSpan lastCPUTime = TimeSpan.Zero;
        private DateTime lastReadTime;

        public AMPProcess(Process process)
        {
            this.process = process;
            lastReadTime = StartTime.ToUniversalTime();
        }

        public DateTime StartTime => process.StartTime;

        /// <summary>
        /// Percentage of the machine's CPU time used since the previous read (or since the process started).
        /// </summary>
        public int CPUUsage
        {
            get
            {
                process.Refresh();
                TimeSpan cpuTime = process.TotalProcessorTime;
                DateTime now = DateTime.UtcNow;
                double elapsedMs = (now - lastReadTime).TotalMilliseconds;
                double usedMs = (cpuTime - lastCPUTime).TotalMilliseconds;
                lastCPUTime = cpuTime;
                lastReadTime = now;

                if (elapsedMs <= 0)
                    return 0;

                return (int)Math.Round(usedMs / elapsedMs / Environment.ProcessorCount * 100);
            }
        }

        public int MemoryUsageMB
        {
            get
            {
                process.Refresh();
                return (int)(process.PrivateMemorySize64 / 1048576);
            }
        }

        public int PhysicalRAMUsageMB
        {
            get
            {
                process.Refresh();
                return (int)(process.WorkingSet64 / 1048576);
            }
        }

        public int SwapUsageMB
        {
            get
            {
                string status = $"/proc/{process.Id}/status";
                if (!File.Exists(status))
                    return 0;

                string line = File.ReadLines(status).FirstOrDefault(l => l.StartsWith("VmSwap:"));
                if (line == null)
                    return 0;

                return (int)(long.Parse(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]) / 1024);
            }
        }
    }
}
