using System;

using PoweredBy.Common.Models;

/// <summary>
/// Per-machine details for one worker service. Version and VersionString are set separately, and
/// nothing here keeps them in step. Uptime is held as text, so it cannot be compared or summed.
/// </summary>
public sealed class MachineInfo
{
    /// <summary>
    /// Gets or sets the name of the machine.
    /// </summary>
    /// <value>
    /// The name of the machine.
    /// </value>
    public string MachineName { get; set; }

    /// <summary>
    /// Gets or sets the last migration start time.
    /// </summary>
    /// <value>
    /// The last migration start time.
    /// </value>
    public DateTime LastMigrationStartTime { get; set; }

    /// <summary>
    /// Gets or sets the uptime.
    /// </summary>
    /// <value>
    /// The uptime.
    /// </value>
    public string Uptime { get; set; }

    /// <summary>
    /// Gets or sets the number of running tasks.
    /// </summary>
    /// <value>
    /// The number of running tasks.
    /// </value>
    public int NumberOfRunningTasks { get; set; }

    /// <summary>
    /// Gets or sets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public SlaveStatus Status { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public Version Version { get; set; }

    /// <summary>
    /// Gets or sets the version string.
    /// </summary>
    /// <value>
    /// The version string.
    /// </value>
    public string VersionString { get; set; }

    /// <summary>
    /// Defaults to false; nothing in this class sets it.
    /// </summary>
    public bool IsPrimaryService { get; set; }
}
