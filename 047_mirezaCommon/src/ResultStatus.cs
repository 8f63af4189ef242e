using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ResultStatus
    {
        [Description("None")] None,
        [Description("Stopped")] Stopped,
        [Description("Success")] Success,
        /// <summary>
        /// Callers that show the Description text see "Warning" for NonFatalErrors, not the member
        /// name.
        /// </summary>
        [Description("Warning")] NonFatalErrors,
        [Description("Failed")] Failed,
        Cancelled,
        // A finished run (the report programs' exit code): the same value as Success, which is
        // what the service counts as a generated report.
        Completed = Success,
        Error,
        Failure,
        FailureAndSendErrorEmail,
        NoResult,
        PartiallyCompleted,
        Stoped,
        SuccessOfflineImport,
        Success_With_Warnings,
        Successful,
        Undefined,
        Unknown,
        UnknownException,
        Unspecified,
        UserStoppedByUser,
        Warning,
        WarningFileRelatedErrors
    }
}
