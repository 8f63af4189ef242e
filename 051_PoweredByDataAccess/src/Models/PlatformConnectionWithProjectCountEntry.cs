/*
 * Summary row for a connection: its platform, domain, name, project connection type, test status,
 * creation time and the number of projects that use it.
 */
using mireza.Migration.Core;
using mireza.Migration.Core.Enums;
using System;

namespace PoweredBy.DataAccess.Models;

public class PlatformConnectionWithProjectCountEntry
{
    public int Id { get; set; }
    public int Platform { get; set; }
    public string Domain { get; set; }
    public string Name { get; set; }
    public PlatformProjectConnectionType ConnectionType { get; set; }
    public PlatformConnectionStatus TestStatus { get; set; }
    public DateTime CreatedOn { get; set; }
    public int NumberOfConnectedProjects { get; set; }
}
