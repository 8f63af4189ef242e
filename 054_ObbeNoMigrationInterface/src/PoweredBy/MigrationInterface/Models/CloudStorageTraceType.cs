/*
 * Kinds of trace files for cloud storage; Unknown is the default value.
 */
namespace PoweredBy.MigrationInterface.Models
{
    public enum CloudStorageTraceType
    {
        Unknown = 0,
        Migration = 1,
        Service = 2,
    }
}
