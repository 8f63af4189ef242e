/*
 * Report generation outcomes; Completed is zero, so it is also the default.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum GenerateReportState
    {
        Completed,
        Failure,
        FailureBigZize,
        Failed,
        Generated,
        Success
    }
}
