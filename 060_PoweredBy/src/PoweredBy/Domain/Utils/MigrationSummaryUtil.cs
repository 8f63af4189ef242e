/*
 * Turns migration run data into display strings: byte sizes, two-decimal percentages, derived
 * statistic totals, an elapsed running time and a localized text for the process state. The size,
 * percentage and totals methods compute the same values as MigrationSummaryHelper.
 */
using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using mireza.Migration.Report;
using PoweredBy.DataAccess.Models;
using PoweredBy.Domain.Models.Statistics;
using PoweredBy.Localization.Properties;

namespace PoweredBy.Domain.Utils;

using Resources = PoweredBy.Localization.Properties.Resources;  // the namespace PoweredBy.Domain.Resources would hide the class

public static class MigrationSummaryUtil
{
    public static string FormatSizeMigration(long size)
    {
        return mireza.Common.StringUtil.GetFormattedBytes(size);
    }
    /// <summary>
    /// A total of zero or less yields zero in percent form; otherwise the result is value/total, so
    /// 3 of 4 gives 0.75, formatted as 75.00% in en-US.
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

    public static void CalculateTotalStatisticsDependencyData(TotalStatisticsData? data, TotalStatisticEntry entry)
    {
        if (data is not null)
        {
            // Totals come first because the four percentages read them. Success and failure in
            // each pair share one denominator, their sum.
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
    /// Time from start to completion (to now while the run has no completion time), as hh:mm:ss
    /// with the hours counted past 24; a start that is not set gives 00:00:00.
    /// </summary>
    public static string BuildRunningTime(DateTime startTime, DateTime? completedTime)
    {
        if (startTime == default(DateTime))
        {
            return "00:00:00";
        }
        // The clock matches the start's kind: UTC now for a UTC start, local now otherwise.
        // DateTime subtraction ignores Kind, so mixing the two would skew the time by the UTC
        // offset.
        DateTime end = completedTime ?? (startTime.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now);
        // An end at or before the start gives zero rather than a negative span.
        TimeSpan running = end > startTime ? end - startTime : TimeSpan.Zero;
        // Hours are the whole TotalHours, not the Hours component, so 27 h 5 min 3 s prints
        // 27:05:03 rather than 03:05:03.
        return $"{(int)running.TotalHours:00}:{running.Minutes:00}:{running.Seconds:00}";
    }

    public static string MapMigrationProcessState(
        MigrationProcessState state,
        StopReason stopReason = StopReason.None)
    {
        // The stop reason is read only for Stopped; any state not listed returns an empty string.
        switch (state)
        {
            case MigrationProcessState.PreparingData:
                return Resources.Preparing;
            case MigrationProcessState.Running:
                return Resources.InProgress;
            case MigrationProcessState.SourceMergeInProgress:
                return Resources.SourceMergingData;
            case MigrationProcessState.Note:
                return Resources.DiscoveringMapping;
            case MigrationProcessState.Stopping:
                return Resources.Stopping;
            case MigrationProcessState.Stopped:
                switch (stopReason)
                {
                    case StopReason.PlatformDoesNotSupportExchangeW:
                        return Resources.ExchangeWebServicesNotEnabledForSource;
                    case StopReason.RetryConnectionTimeout:
                        return Resources.RetryConnectionTimeoutMessage;
                    // Any other stop reason, None included, is reported with the StoppedByUser
                    // text.
                    default:
                        return Resources.StoppedByUser;
                }
            case MigrationProcessState.Pausing:
                return Resources.Pausing;
            case MigrationProcessState.Paused:
                return Resources.Paused;
            default:
                return string.Empty;
        }
    }
}
