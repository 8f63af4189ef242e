/*
 * Fills the derived totals, percentages and formatted sizes of a TotalStatisticsData from a
 * TotalStatisticEntry, and exposes the percentage and size formatting it uses.
 */
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;

namespace PoweredBy.Domain.Utils;

public static class MigrationSummaryHelper
{
    public static void CalculateTotalStatisticsDependencyData(TotalStatisticsData? data, TotalStatisticEntry entry)
    {
        if (data is not null)
        {
            // The four totals are written first because the percentages below are computed from
            // them; a null data leaves everything untouched.
            data.TotalExportSuccess = TotalStatisticEntry.CalculateTotalExportSuccess(entry);
            data.TotalExportFailure = TotalStatisticEntry.CalculateTotalExportFailure(entry);
            data.TotalImportSuccess = TotalStatisticEntry.CalculateTotalImportSuccess(entry);
            data.TotalImportFailure = TotalStatisticEntry.CalculateTotalImportFailure(entry);

            data.ImportSuccessPercentage = CalculatePecentageMigration(
                data.TotalImportSuccess + data.TotalImportFailure, data.TotalImportSuccess);
            data.ImportFailurePercentage = CalculatePecentageMigration(
                data.TotalImportSuccess + data.TotalImportFailure, data.TotalImportFailure);

            data.ExportSuccessPercentage = CalculatePecentageMigration(
                data.TotalExportSuccess + data.TotalExportFailure, data.TotalExportSuccess);
            data.ExportFailurePercentage = CalculatePecentageMigration(
                data.TotalExportSuccess + data.TotalExportFailure, data.TotalExportFailure);

            data.SizeExportedFormatted = FormatSizeMigration(data.SizeExported);
            data.SizeImportedFormatted = FormatSizeMigration(data.SizeImported);
        }
    }

    /// <summary>
    /// Formats value/total as a percentage with two decimals in the current culture: total 8 and
    /// value 2 give 0.25, shown as 25.00% in en-US. A total of zero or less gives zero instead of
    /// dividing.
    /// </summary>
    public static string CalculatePecentageMigration(long total, long value)
    {
        double percentageValue = 0;
        if (total > 0)
        {
            percentageValue = (double)value / total;
        }

        return percentageValue.ToString(@"P2");
    }

    public static string FormatSizeMigration(long size)
    {
        return mireza.Common.StringUtil.GetFormattedBytes(size);
    }
}
