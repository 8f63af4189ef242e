/*
 * Mutable data holder with no logic, grouping one service instance's identity, host, heartbeat
 * time, user capacity, session, version, primary flag and pending operation.
 */
#region

using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

#endregion

namespace PoweredBy.MasterService.Models; 

public class SlaveService
{
    public string SlaveId { get; set; }

    public string HostName { get; set; }

    public string VMName { get; set; }

    public DateTime LatestHeartbeatActivityTimeUtc { get; set; }

    public int MaxUsers { get; set; }

    /// <summary>
    /// Maps each string key to a list of processing items; it is null until a caller assigns it.
    /// </summary>
    public Dictionary<string, List<SecondaryServiceProcessingItem>> State { get; set; }

    public Guid SessionId { get; set; }

    public string Version { get; set; }

    public bool IsPrimary { get; set; }
    
    public PendingOperation PendingOperation { get; set; }
}
