/*
 * Copies mail scan totals for emails, folders, size and errors, plus the From/To range, from
 * EmailStats into a new portal mail scan data object.
 */
using mireza.Common.Mappers;
using mireza.Migration.Core.EnvironmentScan.MailScan.Email;
using mireza.Migration.Report.EnvironmentScan;
using System.Diagnostics.CodeAnalysis;

namespace PoweredBy.Domain.Mappers;

public class EmailStatsToEnvironmentScanMailScanPortalDataMapper : IMappingService<EmailStats, EnvironmentScanMailScanPortalData>
{
    public EnvironmentScanMailScanPortalData Map([NotNull] EmailStats source)
    {
        // Values are copied unchanged with no conversion or summing, so each portal total equals
        // its source property exactly.
        var destination = new EnvironmentScanMailScanPortalData()
        {
            From = source.From,
            To = source.To,
            TotalEmails = source.TotalEmails,
            TotalFolders = source.TotalFolders,
            TotalSizeBytes = source.TotalSizeBytes,
            TotalErrors = source.TotalErrors
        };
        return destination;
    }
}
