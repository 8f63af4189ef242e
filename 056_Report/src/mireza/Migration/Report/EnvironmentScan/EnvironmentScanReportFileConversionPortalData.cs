/*
 * Plain data holders for the summary figures of an environment scan, with shared run details in a
 * base class and separate file-scan and mail-scan figures derived from it.
 * EnvironmentScanPortalData bundles one of each with a license key; none of these types has any
 * logic.
 */
using mireza.Migration.Core.EnvironmentScan;
using System;
using System.Collections.Generic;

namespace mireza.Migration.Report.EnvironmentScan
{
  /// <summary>
  /// The dates are nullable and stay null until a caller sets them.
  /// </summary>
  public class EnvironmentScanCommonPortalData
  {
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public string ReportType { get; set; }
    public string ExportDomain { get; set; }
    public DateTime? ScanStartDate { get; set; }
    public DateTime? ScanEndDate { get; set; }
    public string Status { get; set; }
  }

  /// <summary>
  /// The long counts default to zero when not set, whereas the nullable counts further down stay
  /// null, which lets a reader tell an unset figure from a real zero.
  /// </summary>
  public class EnvironmentScanFileScanPortalData : EnvironmentScanCommonPortalData
  {
    public long UniqueFolderCount { get; set; }
    public long UniqueFileCount { get; set; }
    public long TotalFolderCount { get; set; }
    public long TotalFileCount { get; set; }
    public long TotalPermissionCount { get; set; }
    public long UniquePermissionCount { get; set; }
    public long UniqueFileSize { get; set; }
    public long TotalFileSize { get; set; }
    public MigrationLimitType MigrationLimit { get; set; }
    public long TotalSkippedFilesCount { get; set; }
    public long ErrorCount { get; set; }
    public long LimitationCount { get; set; }
    public long TotalExternalPermissionCount { get; set; }
    public long NegativeAclFolderCount { get; set; }
    public long NegativeAclFileCount { get; set; }
    public long UserRemovedCount { get; set; }
    public long UserDowngradedCount { get; set; }
    /// <summary>
    /// The class never creates this dictionary; it stays null unless a caller assigns one.
    /// </summary>
    public Dictionary<string, string> RootFolderOwner { get; set; }
    public long? TotalSiteCollectionAdministrators { get; set; }
    public long? TotalLibraryCountLastModifiedOver12Months { get; set; }
    public long? TotalLibraryCountEmpty { get; set; }
    public long? TotalLibraryCountVersioningEnabled { get; set; }
    public long? TotalLibraryCount { get; set; }
    public long? TotalCheckedOutFiles { get; set; }
    public long? FolderCountSharedExternally { get; set; }
    public long? FileCountSharedExternally { get; set; }
    public long? FolderCountOwnedExternally { get; set; }
    public long? FileCountOwnedExternally { get; set; }
    public long? UniqueDomainUsers { get; set; }
    public long? UniqueExternalUsers { get; set; }
    public long? UsersDifferentfromOwnerCount { get; set; }
    public long? TeamFoldersCount { get; set; }
    public long? TeamFilesSize { get; set; }
    public long? TeamFilesCount { get; set; }
  }

  /// <summary>
  /// These figures are plain longs, so an unset one reads as zero.
  /// </summary>
  public class EnvironmentScanMailScanPortalData : EnvironmentScanCommonPortalData
  {
    public long TotalEmails { get; set; }
    public long TotalFolders { get; set; }
    public long TotalSizeBytes { get; set; }
    public long TotalErrors { get; set; }
  }

  /// <summary>
  /// Either report stays null unless a caller assigns it, since nothing here creates them.
  /// </summary>
  public class EnvironmentScanPortalData
  {
    public EnvironmentScanFileScanPortalData FileScanReport { get; set; }
    public EnvironmentScanMailScanPortalData MailScanReport { get; set; }
    public string LicenseKey { get; set; }
  }
}
