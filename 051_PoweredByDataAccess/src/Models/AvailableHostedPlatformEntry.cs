/*
 * Records a platform a customer can use, with its connection type and creation time, keyed by an
 * int from EntityBase.
 */
using mireza.Migration.Core;
using System;

namespace PoweredBy.DataAccess.Models;

public class AvailableHostedPlatformEntry : EntityBase<int>
{
    public Guid CustomerId { get; set; }
    public int PlatformId { get; set; }
    public PlatformConnectionType ConnectionType { get; set; }
    public DateTime CreatedOn { get; set; }
}
