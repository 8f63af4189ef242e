using mireza.Migration.Core;
using mireza.Migration.SharePoint.MigrationApi.Interfaces;
using System;

namespace mireza.Migration.SharePoint.MigrationApi.Models
{
    /// <summary>
    /// One item waiting to be written into a package: its manifest arguments and the package
    /// (containers) it goes into.
    /// </summary>
    public class PackageWrapper
    {
        public IManifestArguments ManifestArguments { get; set; }
        public IProvisionedMigrationContainersInfo Container { get; set; }
    }

    /// <summary>
    /// What the queue monitor hands to the results processor for one job event: the job, its
    /// status, and the item result or fatal message it reported.
    /// </summary>
    public class ResultsJob
    {
        public Guid JobId { get; set; }
        public MigrationStatus MigrationStatus { get; set; }
        public MigrationApiBatchResult Result { get; set; }
        public string FatalErrorMessage { get; set; }
    }

    /// <summary>
    /// An item result of a Migration API job, with the error code the service reported.
    /// </summary>
    public class MigrationApiBatchResult : BatchResult
    {
        public MigrationApiBatchResult(string id, int code, string reason, bool bTimeIsLogged = false)
            : base(id, code, reason)
        {
            TimeIsLogged = bTimeIsLogged;
        }

        /// <summary>True when the time of the result is already in the job's log.</summary>
        public bool TimeIsLogged { get; set; }

        public string ErrorCode { get; set; }
    }
}
