/*
 * Decides which source platforms have an environment scan and turns stored JSON scan reports into
 * typed report objects, using camel-case System.Text.Json options. The file-report deserializer
 * picks a report class by platform, and the mail-report deserializers always read EmailStats.
 * Empty text, or JSON that is the literal null, gives a new empty report instead of null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using mireza.Migration.Core.EnvironmentScan;
using mireza.Migration.Core.EnvironmentScan.Dropbox;
using mireza.Migration.Core.EnvironmentScan.GoogleDrive;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Core.EnvironmentScan.SharePoint;
using PoweredBy.Domain.Platforms;

namespace PoweredBy.Domain.Utils;

public static class EnvironmentScanUtil
{
    /// <summary>
    /// Membership in this list is the only check CheckIsEnvironmentScanAvailable makes. The mail
    /// platforms here (Zimbra, Imap, Pst, HostedExchange, ExchangeNew) have no case of their own in
    /// DeserializeFileScanReport and fall to its default branch.
    /// </summary>
    private static readonly List<SourcePlatform> _sourcesWithFileReports =
    [
        SourcePlatform.FileSystem,
        SourcePlatform.GoogleApps,
        SourcePlatform.Dropbox,
        SourcePlatform.Box,
        SourcePlatform.Office,
        SourcePlatform.ExchangeNew,
        SourcePlatform.SharePoint,
        SourcePlatform.Zimbra,
        SourcePlatform.Imap,
        SourcePlatform.Pst,
        SourcePlatform.HostedExchange,
    ];

    public static bool CheckIsEnvironmentScanAvailable( SourcePlatform sourcePlatform )
    {
        return _sourcesWithFileReports.Contains( sourcePlatform );
    }

    public static object DeserializeFileScanReport( SourcePlatform source, string fileReport )
    {
        var reportEmpty = string.IsNullOrEmpty( fileReport );

        // Office and SharePoint share the SharePoint report type, while FileSystem and Box use the
        // base type. Any other platform gets an empty FileReportDataBase, and its text is not
        // parsed. Malformed JSON is not caught here, so the JsonException reaches the caller.
        switch ( source )
        {
            case SourcePlatform.GoogleApps:
                return !reportEmpty ? JsonSerializer.Deserialize<GoogleDriveReportAnalysisData>( fileReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new GoogleDriveReportAnalysisData() : new GoogleDriveReportAnalysisData();

            case SourcePlatform.FileSystem:
                return !reportEmpty ? JsonSerializer.Deserialize<FileReportDataBase>( fileReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new FileReportDataBase() : new FileReportDataBase();

            case SourcePlatform.Box:
                return !reportEmpty ? JsonSerializer.Deserialize<FileReportDataBase>( fileReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new FileReportDataBase() : new FileReportDataBase();

            case SourcePlatform.Dropbox:
                return !reportEmpty ? JsonSerializer.Deserialize<DropboxReportAnalysisData>( fileReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new DropboxReportAnalysisData() : new DropboxReportAnalysisData();

            case SourcePlatform.Office:
            case SourcePlatform.SharePoint:
                return !reportEmpty ? JsonSerializer.Deserialize<SharePointReportAnalysisDatabase>( fileReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new SharePointReportAnalysisDatabase() : new SharePointReportAnalysisDatabase();

            default:
                return new FileReportDataBase();
        }
    }

    /// <summary>
    /// The cast uses as, so a T that doesn't match the platform's type gives null. Example: asking
    /// for DropboxReportAnalysisData with SourcePlatform.Box returns null, because Box yields a
    /// plain FileReportDataBase.
    /// </summary>
    public static T DeserializeFileScanReportExplicit<T>( SourcePlatform source, string fileReport ) where T : FileReportDataBase
    {
        return DeserializeFileScanReport( source, fileReport ) as T;
    }

    /// <summary>
    /// Parses the same way as DeserializeMailScanReportExplicit, but the result is typed as object,
    /// like DeserializeFileScanReport.
    /// </summary>
    public static object DeserializeMailScanReport( string mailReport )
    {
        return !string.IsNullOrEmpty( mailReport ) ? JsonSerializer.Deserialize<EmailStats>( mailReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new EmailStats() : new EmailStats();
    }

    public static EmailStats DeserializeMailScanReportExplicit( string mailReport )
    {
        return !string.IsNullOrEmpty( mailReport ) ? JsonSerializer.Deserialize<EmailStats>( mailReport, PoweredBy.Common.Utils.SystemTextJsonOptions.CamelCase ) ?? new EmailStats() : new EmailStats();
    }
}
