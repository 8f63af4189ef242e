namespace PoweredBy.DataAccess.Models;

/// <summary>
/// The side a platform connection serves in a project: where items are migrated from, or to.
/// </summary>
public enum PlatformProjectConnectionType
{
    Source,
    Destination
}
