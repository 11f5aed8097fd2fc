/*
 * Describes the host: OS, CPU, architecture, virtualization, installed and free RAM, free disk,
 * load average and thread queue length.
 */
namespace ModuleShared;

public enum VirtualizationType
{
    None
}

public interface IPlatformInfo
{
    SupportedOS OS { get; }
    ProcessorInfo CPUInfo { get; }
    Architecture SystemType { get; }
    int InstalledRAMMB { get; }
    string PlatformName { get; }
    VirtualizationType Virtualization { get; }
    bool DockerNetworkIsHostMode { get; }
    /// <summary>
    /// baseDirectory defaults to null, so callers can omit it.
    /// </summary>
    long GetFreeDiskSpaceMB(string baseDirectory = null);
    int GetFreeRAMMB();
    int GetLoadAvg();
    int GetThreadQueueLength();
}
