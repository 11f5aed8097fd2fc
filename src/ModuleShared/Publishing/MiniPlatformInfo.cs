/*
 * Supplies a minimal IPlatformInfo that detects only the operating system and CPU architecture and
 * reports zero or fixed values for everything else. OS and SystemType are computed when an
 * instance is created. CPUInfo keeps its default, so its model name is null.
 */
using System;
using System.IO;

namespace ModuleShared;

public class MiniPlatformInfo : IPlatformInfo
{
    private static bool RunningInMono => AMPProcess.RunningInMono;
    public SupportedOS OS { get; } = GetOS();
    public ProcessorInfo CPUInfo { get; }
    public Architecture SystemType { get; } = GetArch();
    public int InstalledRAMMB => 0;
    public string PlatformName => OS.ToString();
    public VirtualizationType Virtualization => VirtualizationType.None;
    public bool DockerNetworkIsHostMode => false;

    public static SupportedOS GetOS()
    {
        // Outside Mono the OS is reported as Windows without further probing.
        if (!RunningInMono)
        {
            return SupportedOS.Windows;
        }

        try
        {
            // macOS and BSD are detected by filesystem probes; no match, or any error while
            // probing, gives Linux.
            if (File.Exists("/mach_kernel"))
            {
                return SupportedOS.MacOS;
            }
            if (Directory.Exists("/compat/linux/") || File.Exists("/etc/freebsd-update.conf"))
            {
                return SupportedOS.BSD;
            }
        }
        catch
        {
            return SupportedOS.Linux;
        }

        return SupportedOS.Linux;
    }

    public static Architecture GetArch()
    {
        try
        {
            // Only Linux is probed further; Windows, macOS and BSD are all reported as x86_64.
            if (GetOS() == SupportedOS.Linux)
            {
                string arch = null;
                // An "arch" executable on the path is tried first, and "uname -m" only when that
                // gives nothing and /proc/cpuinfo exists.
                var path = Utilities.GetEnvPathContaining("arch");
                if (path != null)
                {
                    arch = Utilities.GetUtilityOutput(path).Trim();
                }
                if (string.IsNullOrEmpty(arch) && File.Exists("/proc/cpuinfo"))
                {
                    arch = Utilities.GetUtilityOutput("uname", "-m").Trim();
                }
                // If neither command produced output, arch is null and falls to the default case,
                // logged as ''.
                switch (arch)
                {
                    case "x86_64":
                        return Architecture.x86_64;
                    case "aarch64":
                        return Architecture.aarch64;
                    default:
                        Utilities.DefaultLogger.Info($"Arch wasn't recognised - got '{arch}'");
                        return Architecture.Unknown;
                }
            }
            else
            {
                return Architecture.x86_64;
            }
        }
        catch
        {
            return Architecture.Unknown;
        }
    }

    /// <summary>
    /// Returns fixed zeros, so anything computing disk, memory or load from this class sees zero.
    /// </summary>
    public long GetFreeDiskSpaceMB(string baseDirectory = null) => 0L;

    public int GetFreeRAMMB() => 0;

    public int GetLoadAvg() => 0;

    public int GetThreadQueueLength() => 0;
}
