using MelveVia.Grpc.Common.Models.Enums;
using PoweredBy.Common.Models.CoExistence;

namespace PoweredBy.DataAccess.Models.OfficeCoExistence;

/// <summary>
/// One step of an Office co-existence process (prepare, licence, backup, sync, clean-up) with its
/// state and message; step and state are stored as smallint.
/// </summary>
public class OfficeCoExistenceProgressEntry
{
    public int Id { get; set; }
    public string OfficeCoExistenceId { get; set; }
    public OfficeCoExistenceProgressStep Step { get; set; }
    public OfficeCoExistenceProgressStepStatus Status { get; set; }
    public string Message { get; set; }
}
