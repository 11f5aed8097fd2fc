/*
 * Declares shared constants and enums for exit codes, instance identity, CPU architecture,
 * container support, release streams, application lifecycle state and admin status, with no logic
 * of its own. Exit codes appear twice: as int constants in ExitCodes and as the AMPExitCode enum,
 * which has the same names and values plus BAD_CONFIGURATION. Several enums are [Flags] bit sets,
 * and their combined members are ORs of single bits.
 */
using System;
using System.Collections.Generic;
using System.Management;

using Mono.Unix;

namespace ModuleShared
{
    /// <summary>
    /// Plain int copies of the AMPExitCode values for places that need a raw int; a new code added
    /// to one list does not appear in the other by itself.
    /// </summary>
    public static class ExitCodes
    {
        public const int CATASTROPHIC_FAILURE = -1;
        public const int NOT_SPECIFIED = 0;
        public const int NO_MODULE = 16;
        public const int MODULE_INIT_FAILED = 17;
        /// <summary>
        /// CONFIG_ONLY has the same value 0 as NOT_SPECIFIED, so an exit value of 0 cannot tell the
        /// two apart.
        /// </summary>
        public const int CONFIG_ONLY = 0;
        public const int NO_LICENCE = 32;
        public const int PLATFORM_UNSUPPORTED_BY_APPLICATION = 48;
        public const int ENVIRONMENT_NOT_64BIT = 49;
        public const int OS_OUTDATED = 50;
        public const int MISSING_PROCFS = 64;
        public const int MISSING_PREREQUISITE = 65;
        public const int CANNOT_RUN_AS_ROOT_OR_ADMIN = 80;
        public const int ROOT_OR_ADMIN_REQUIRED = 81;
        public const int USER_MISMATCH = 85;
        public const int UPDATE_REQUESTED = 144;
        public const int MANDATORY_UPDATE = 146;
        public const int RESTART_REQUESTED = 256;
        public const int EMERGENCY_SHUTDOWN = 2457;
        public const int INSUFFICIENT_ARGUMENTS = 65537;
    }

    /// <summary>
    /// Typed form of the exit codes. BAD_CONFIGURATION (69632) exists only here. Because
    /// CONFIG_ONLY and NOT_SPECIFIED both equal 0, formatting the value 0 may show either name.
    /// </summary>
    public enum AMPExitCode
    {
        CATASTROPHIC_FAILURE = -1,
        NOT_SPECIFIED = 0,
        NO_MODULE = 16,
        MODULE_INIT_FAILED = 17,
        CONFIG_ONLY = 0,
        NO_LICENCE = 32,
        PLATFORM_UNSUPPORTED_BY_APPLICATION = 48,
        ENVIRONMENT_NOT_64BIT = 49,
        OS_OUTDATED = 50,
        MISSING_PROCFS = 64,
        MISSING_PREREQUISITE = 65,
        CANNOT_RUN_AS_ROOT_OR_ADMIN = 80,
        ROOT_OR_ADMIN_REQUIRED = 81,
        USER_MISMATCH = 85,
        UPDATE_REQUESTED = 144,
        MANDATORY_UPDATE = 146,
        RESTART_REQUESTED = 256,
        EMERGENCY_SHUTDOWN = 2457,
        INSUFFICIENT_ARGUMENTS = 65537,
        BAD_CONFIGURATION = 69632
    }

    /// <summary>
    /// Read-only view of the running instance; HasFeature asks about one LicenceFeatures value,
    /// while LicencedFeatures exposes the whole set.
    /// </summary>
    public interface IAMPInstanceInfo
    {
        Guid InstanceId { get; }
        bool InstanceIsManaged { get; }
        string InstanceName { get; }
        Version AMPVersion { get; }
        string AMPBuild { get; }
        AMPReleaseStreams ReleaseStream { get; }
        bool IsShared { get; }
        bool CommercialUsageAllowed { get; }
        IEnumerable<LicenceFeatures> LicencedFeatures { get; }
        bool HasFeature(LicenceFeatures Feature);
        string ModuleName { get; }
        int Port { get; }
        bool AnalyticsEnabled { get; }
    }

    /// <summary>
    /// Each real architecture is one bit, so one value can name several: All is 1|2 = 3. Unknown is
    /// 0, the value with no bits set, and HasFlag(Unknown) reports true for any value.
    /// </summary>
    [Flags]
	public enum Architecture
	{
		x86_64 = 1 << 0,
		aarch64 = 1 << 1,
		Unknown = 0,

		All = x86_64 | aarch64
	}

    [Flags]
    public enum Aarch64Support
    {
        /// <summary>
        /// Unknown is the zero default; the other three are single bits and can be combined.
        /// </summary>
        Unknown = 0,

        NotSupported = 1 << 0,
        Native = 1 << 1,
        Emulated = 1 << 2
    }

    /// <summary>
    /// Each platform gets its own bit at each level, and the combined members OR them: Supported =
    /// 2|4 = 6, Recommended = 8|16 = 24, Required = 32|64 = 96. NoPreference is 0.
    /// </summary>
    [Flags]
    public enum ContainerSupport
    {
        NoPreference = 0,
        NotSupported = 1 << 0,
        SupportedOnLinux = 1 << 1,
        SupportedOnWindows = 1 << 2,
        Supported = SupportedOnLinux | SupportedOnWindows,

        RecommendedOnLinux = 1 << 3,
        RecommendedOnWindows = 1 << 4,
        Recommended = RecommendedOnLinux | RecommendedOnWindows,

        RequiredOnLinux = 1 << 5,
        RequiredOnWindows = 1 << 6,
        Required = RequiredOnLinux | RequiredOnWindows,
    }

    /// <summary>
    /// Numeric values rise from LTS (5) to Bleeding (10000) with gaps between them. Preview and
    /// Development carry RequiresFeatures naming a licence feature, and NotSpecified, FastTrack,
    /// Nightly and Bleeding carry IgnoreSetting.
    /// </summary>
    public enum AMPReleaseStreams
    {
        [IgnoreSetting]
        NotSpecified = 0,
        LTS = 5,
        Mainline = 10,
        [RequiresFeatures(LicenceFeatures.PreviewBuilds)]
        Preview = 15,
        [RequiresFeatures(LicenceFeatures.DevelopmentBuilds)]
        Development = 20,
        [IgnoreSetting]
        FastTrack = 100,
        [IgnoreSetting]
        Nightly = 1000,
        [IgnoreSetting]
        Bleeding = 10000
    }

    /// <summary>
    /// Undefined is -1, below Stopped (0), so default(ApplicationState) is Stopped rather than
    /// Undefined.
    /// </summary>
    public enum ApplicationState
    {
        Undefined = -1,
        Stopped = 0,
        PreStart = 5,
        Configuring = 7,
        Starting = 10,
        Ready = 20,
        Restarting = 30,
        Stopping = 40,
        PreparingForSleep = 45,
        Sleeping = 50,
        Waiting = 60,
        Installing = 70,
        Updating = 75,
        AwaitingUserInput = 80,
        Failed = 100,
        Suspended = 200,
        Maintainence = 250,
        Indeterminate = 999,
    }

    /// <summary>
    /// Unknown is 0, so an unset AdminStatus reads as Unknown.
    /// </summary>
    public enum AdminStatus
    {
        Unknown = 0,
        NoAdmin = 1,
        RunningAsAdmin = 2,
        SudoUnprompted = 3
    }
}
