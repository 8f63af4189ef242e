/*
 * Carries the summary counters of a file scan report: the covered time range, unique and total
 * file and folder counts and sizes, and permission, error, negative-ACL and user-change tallies.
 * Subclasses such as the Google Drive analysis data add their own counters and reuse the copy
 * constructor to start from an existing summary.
 */
using System;

namespace mireza.Migration.Core.EnvironmentScan {
  public class FileReportDataBase {
    /// <summary>
    /// Leaves From and To null and every counter at zero.
    /// </summary>
    public FileReportDataBase() {
    }

    /// <summary>
    /// Copies each of the twenty properties declared here from baseData, so a derived report can be
    /// seeded from a plain summary. A property added to this class must also be copied here, or
    /// copies lose it. A null baseData throws NullReferenceException at the first read.
    /// </summary>
    public FileReportDataBase(FileReportDataBase baseData) {
      this.From = baseData.From;
      this.To = baseData.To;
      this.UniqueFileCount = baseData.UniqueFileCount;
      this.UniqueFolderCount = baseData.UniqueFolderCount;
      this.TotalFileCount = baseData.TotalFileCount;
      this.TotalFolderCount = baseData.TotalFolderCount;
      this.TotalPermissionCount = baseData.TotalPermissionCount;
      this.UniqueFileSize = baseData.UniqueFileSize;
      this.TotalFileSize = baseData.TotalFileSize;
      this.MigrationLimit = baseData.MigrationLimit;
      this.ErrorCount = baseData.ErrorCount;
      this.LimitationCount = baseData.LimitationCount;
      this.TotalSkippedFilesCount = baseData.TotalSkippedFilesCount;
      this.TotalExternalPermissionCount = baseData.TotalExternalPermissionCount;
      this.TotalUserLevelErrors = baseData.TotalUserLevelErrors;
      this.TotalUniqueUserLevelErrors = baseData.TotalUniqueUserLevelErrors;
      this.NegativeAclFolderCount = baseData.NegativeAclFolderCount;
      this.NegativeAclFileCount = baseData.NegativeAclFileCount;
      this.UserRemovedCount = baseData.UserRemovedCount;
      this.UserDowngradedCount = baseData.UserDowngradedCount;
    }

    /// <summary>
    /// Nullable, so a report can leave either end of its time range unset.
    /// </summary>
    public DateTime? From {
      get;
      set;
    }

    public DateTime? To {
      get;
      set;
    }

    public long UniqueFolderCount {
      get;
      set;
    }

    public long UniqueFileCount {
      get;
      set;
    }

    public long TotalFolderCount {
      get;
      set;
    }

    public long TotalFileCount {
      get;
      set;
    }
    public long TotalPermissionCount {
      get;
      set;
    }

    public long UniqueFileSize {
      get;
      set;
    }

    public long TotalFileSize {
      get;
      set;
    }
    public MigrationLimitType MigrationLimit {
      get;
      set;
    }
    public long TotalSkippedFilesCount {
      get;
      set;
    }
    public long ErrorCount {
      get;
      set;
    }
    public long LimitationCount {
      get;
      set;
    }
    public long TotalExternalPermissionCount {
      get;
      set;
    }
    public long TotalUserLevelErrors {
      get;
      set;
    }
    public long TotalUniqueUserLevelErrors {
      get;
      set;
    }

    /// <summary>
    /// Folders and files whose permissions deny access (negative ACL entries), and permissions
    /// whose user was removed or given a lower role on the target; the portal shows them.
    /// </summary>
    public long NegativeAclFolderCount { get; set; }

    public long NegativeAclFileCount { get; set; }

    public long UserRemovedCount { get; set; }

    public long UserDowngradedCount { get; set; }

  }
}
