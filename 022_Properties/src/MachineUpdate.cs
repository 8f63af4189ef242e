using System;

using mireza.Common;
using mireza.Common.UI;

using NLog;

/// <summary>
/// Update result for one machine. The properties have no validation: string and Version members
/// stay null until assigned, Update defaults to false, and MachineName and IpAddress are not
/// checked against each other.
/// </summary>
public sealed class MachineUpdate
{
    /// <summary>
    /// Gets or sets a value indicating whether [update].
    /// </summary>
    /// <value>
    /// <c>true</c> if [update]; otherwise, <c>false</c>.
    /// </value>
    public bool Update { get; set; }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    /// <value>
    /// The version.
    /// </value>
    public Version Version { get; set; }

    /// <summary>
    /// Gets or sets the ip address.
    /// </summary>
    /// <value>
    /// The ip address.
    /// </value>
    public string IpAddress { get; set; }

    /// <summary>
    /// Gets or sets the name of the machine.
    /// </summary>
    /// <value>
    /// The name of the machine.
    /// </value>
    public string MachineName { get; set; }

    /// <summary>
    /// Gets or sets the update details.
    /// </summary>
    /// <value>
    /// The update details.
    /// </value>
    public string UpdateDetails { get; set; }

    /// <summary>
    /// Gets or sets the update status.
    /// </summary>
    /// <value>
    /// The update status.
    /// </value>
    public UpdateStatus UpdateStatus { get; set; }
}
