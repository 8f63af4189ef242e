namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// MigrationItemsBatchType as the callers of the gRPC channel use it.
    /// </summary>
    public enum MigrationItemsBatchType
    {
        Custom,
        Default,
        Directly,
        Dummy,
        NoCondition,
        SplitMigration,
        Uploaded
    }
}
