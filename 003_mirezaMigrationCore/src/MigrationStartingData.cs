/*
 * Gathers a snapshot of the host machine, the migration configuration and the runtime environment
 * at the start of a migration into one property bag. Two factory methods fill it: one queries a
 * SystemInfoHelper and the registry itself, the other takes values the caller has already measured
 * plus the outcome of a readiness check. Both derive the architecture, configuration text, domain,
 * platforms, license key, trace level, app version and machine name the same way from
 * Configuration and the process environment.
 */
using System;
using mireza.Common;

namespace mireza.Migration.Core
{
    public class MigrationStartingData
    {
        #region Properties

        /// <summary>
        /// Filled from configuration.LicenseKey by both factories, not from a domain value.
        /// </summary>
        public string DomainId { get; set; }

        /// <summary>
        /// The import domain, which the first factory also uses as the key for its registry
        /// drive-scan reads.
        /// </summary>
        public string Domain { get; set; }

        public string Version { get; set; }

        public bool IsMultiserver { get; set; }

        /// <summary>
        /// The first factory sets this from GetMaxClockSpeed, while CpuClockSpeed comes from
        /// GetCpu, so the two properties do not hold the same reading.
        /// </summary>
        public double CpuSpeed { get; set; }

        public double CpuCores { get; set; }

        public double CpuClockSpeed { get; set; }

        public double Memory { get; set; }

        public double FreeDiskSpace { get; set; }

        public double TotalDiskSpace { get; set; }

        public string TimeZone { get; set; }

        public bool AdjustForDaylightSavings { get; set; }

        public string SourcePlatform { get; set; }

        public string DestinationPlatform { get; set; }

        /// <summary>
        /// Set from Environment.OSVersion.VersionString.
        /// </summary>
        public string OperatingSystem { get; set; }

        /// <summary>
        /// Reflects whether the current process runs as 64-bit ("x64") or not ("x86"), which can
        /// differ from the operating system's own bitness.
        /// </summary>
        public string PlatformArchitecture { get; set; }

        public string NetFrameworkVersion { get; set; }

        /// <summary>
        /// The first factory reads a registry flag for the import domain; the second copies its
        /// readinessCompleted argument.
        /// </summary>
        public bool DriveScanRan { get; set; }

        /// <summary>
        /// Only the first factory sets this; objects from the second keep the type's default value.
        /// </summary>
        public DriveReadinessWarning DriveScanWarnings { get; set; }

        public string TraceLevel { get; set; }

        public string TorletraId { get; set; }

        /// <summary>
        /// A string copy of the migration configuration produced by CoreConfigurationUtils, not the
        /// Configuration object itself.
        /// </summary>
        public string Configuration { get; set; }

        public string MachineName { get; set; }

        public int ServerCount { get; set; }

        public bool IsDesktop { get; set; }

        /// <summary>
        /// Only the second factory sets this; objects from the first keep the type's default value.
        /// </summary>
        public MigrationReadinessWarning ReadinessWarnings { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new MigrationStartingData
        /// </summary>
        /// <param name="systemInfoHelper">Helper providing machine information</param>
        /// <param name="configuration">Migration configuration</param>
        /// <param name="isDesktop">Whether the migration runs from the desktop application</param>
        /// <returns>MigrationStartingData - Populated object of startup information.</returns>
        public static MigrationStartingData Create(SystemInfoHelper systemInfoHelper, Configuration configuration, bool isDesktop)
        {
            // Every hardware value is queried from the helper at the moment this runs, and the
            // drive-scan values are read from the registry under the import domain.
            var result = new MigrationStartingData
            {
                PlatformArchitecture = PlatformHelper.ExecutingAs64Bit() ? "x64" : "x86",
                Configuration = CoreConfigurationUtils.CopyConfigurationForStartDataAsString(configuration),
                CpuClockSpeed = systemInfoHelper.GetCpu(),
                CpuCores = systemInfoHelper.GetNumberOfCores(),
                CpuSpeed = systemInfoHelper.GetMaxClockSpeed(),
                Domain = configuration.ImportDomain,
                DriveScanRan = RegistryHelper.GetDriveScanRan(configuration.ImportDomain),
                DriveScanWarnings = RegistryHelper.GetDriveScanWarnings(configuration.ImportDomain),
                SourcePlatform = configuration.MigrationPlatform.ToString(),
                FreeDiskSpace = systemInfoHelper.GetFreeSpace(),
                DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
                IsMultiserver = configuration.MultiServerMigration,
                DomainId = configuration.LicenseKey,
                Memory = systemInfoHelper.GetMemory(),
                OperatingSystem = Environment.OSVersion.VersionString,
                NetFrameworkVersion = systemInfoHelper.GetNetFrameworkVersion(),
                TimeZone = systemInfoHelper.GetTimeZone(),
                TotalDiskSpace = systemInfoHelper.GetTotalSpace(),
                TraceLevel = configuration.TraceLevel.ToString(),
                Version = VersionHelper.GetInfoAppVersionString(),
                TorletraId = configuration.TorletraMigrationUuId,
                MachineName = Environment.MachineName,
                AdjustForDaylightSavings = systemInfoHelper.IsAdjustedForDaylightSavingTimeAutomatically(),
                IsDesktop = isDesktop
            };

            return result;
        }

        /// <summary>
        /// Creates a new MigrationStartingData from machine values the caller has read already and
        /// the result of the migration readiness check (newer callers: 027 ThreadController).
        /// </summary>
        public static MigrationStartingData Create(Configuration configuration, bool readinessCompleted,
            MigrationReadinessWarning readinessWarnings, string netFrameworkVersion, double cpuClockSpeed,
            double cpuCores, double cpuSpeed, double freeDiskSpace, double totalDiskSpace, double memory,
            string timeZone, bool adjustForDaylightSavings, bool isDesktop)
        {
            // This overload makes no SystemInfoHelper or registry calls, so the hardware figures
            // are exactly the ones passed in and no drive-scan warnings are set.
            return new MigrationStartingData
            {
                PlatformArchitecture = PlatformHelper.ExecutingAs64Bit() ? "x64" : "x86",
                Configuration = CoreConfigurationUtils.CopyConfigurationForStartDataAsString(configuration),
                CpuClockSpeed = cpuClockSpeed,
                CpuCores = cpuCores,
                CpuSpeed = cpuSpeed,
                Domain = configuration.ImportDomain,
                DriveScanRan = readinessCompleted,
                ReadinessWarnings = readinessWarnings,
                SourcePlatform = configuration.MigrationPlatform.ToString(),
                FreeDiskSpace = freeDiskSpace,
                DestinationPlatform = configuration.MigrationPlatformImport.ToString(),
                IsMultiserver = configuration.MultiServerMigration,
                DomainId = configuration.LicenseKey,
                Memory = memory,
                OperatingSystem = Environment.OSVersion.VersionString,
                NetFrameworkVersion = netFrameworkVersion,
                TimeZone = timeZone,
                TotalDiskSpace = totalDiskSpace,
                TraceLevel = configuration.TraceLevel.ToString(),
                Version = VersionHelper.GetInfoAppVersionString(),
                TorletraId = configuration.TorletraMigrationUuId,
                MachineName = Environment.MachineName,
                AdjustForDaylightSavings = adjustForDaylightSavings,
                IsDesktop = isDesktop
            };
        }

        #endregion Methods
    }
}
