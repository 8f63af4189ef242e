/*
 * Pairs a project with the id, name, domain, platform, creation time and test status of its source
 * connection and of its destination connection, plus a license key.
 */
using mireza.Migration.Core;
using System;

namespace PoweredBy.DataAccess.Models;

public class IncompleteProjectConnectionsEntry
{
    public Guid ProjectId { get; set; }
    public string ProjectName { get; set; } = string.Empty;

    /// <summary>
    /// Id, platform and creation time are nullable, so a row can lack this connection. The string
    /// fields keep their empty-string defaults unless set.
    /// </summary>
    public int? SourceConnectionId { get; set; }
    public string SourceConnectionName { get; set; } = string.Empty;
    public string SourceConnectionDomain { get; set; } = string.Empty;
    public int? SourceConnectionPlatformId { get; set; }
    public DateTime? SourceConnectionCreatedOn { get; set; }

    public int? DestinationConnectionId { get; set; }
    public string DestinationConnectionName { get; set; } = string.Empty;
    public string DestinationConnectionDomain { get; set; } = string.Empty;
    public int? DestinationConnectionPlatformId { get; set; }
    public DateTime? DestinationConnectionCreatedOn { get; set; }
    
    public PlatformConnectionStatus SourceConnectionTestStatus { get; set; } 
    public PlatformConnectionStatus DestinationConnectionTestStatus { get; set; }

    public string LicenseKey { get; set; }

}
