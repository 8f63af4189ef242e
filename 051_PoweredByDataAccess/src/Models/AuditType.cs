/*
 * Audit entry kinds with explicit values 1 to 3; no member is 0.
 */
namespace PoweredBy.DataAccess.Models
{
    public enum AuditType
    {
        Action = 1,
        Error = 2,
        Info = 3
    }
}
