/*
 * Fills two caller-supplied dictionaries, keyed by user id, with the export and import results
 * whose code is neither 200 nor 201. The user statistics decide which users get a key.
 */
using System.Collections.Generic;

using mireza.Migration.Core;

using NLog;

using CsvHelper;

using Pri.LongPath;

internal sealed class UserResultGrouper {
    /// <summary>Initializes a new instance of the <see cref="UserResultGrouper" /> class.</summary>
    public UserResultGrouper() { }

    /// <summary>
    /// Appends to entries already in the dictionaries, so running it twice over the same results
    /// lists each failure twice.
    /// </summary>
    public static void GroupFailedResultsByUser(List<UserStatistics> userStatistics, List<ItemResultExport> exportResults, List<ItemResultImport> importResults, System.Collections.Generic.Dictionary<string, List<ItemResultExport>> failedExportsByUser, System.Collections.Generic.Dictionary<string, List<ItemResultImport>> failedImportsByUser) {
        foreach (UserStatistics statistics in userStatistics) {
            // The check keeps duplicate user ids in the statistics from making Add throw.
            if (!failedExportsByUser.ContainsKey(statistics.UserId)) {
                failedExportsByUser.Add(statistics.UserId, new List<ItemResultExport>());
            }
            if (!failedImportsByUser.ContainsKey(statistics.UserId)) {
                failedImportsByUser.Add(statistics.UserId, new List<ItemResultImport>());
            }
        }
        foreach (ItemResultExport exportResult in exportResults) {
            // A 404 for a seeded user is added; a 201, or a user id without a key, is skipped.
            if (exportResult.Code != 200 && exportResult.Code != 201 && failedExportsByUser.ContainsKey(exportResult.UserId)) {
                failedExportsByUser[exportResult.UserId].Add(exportResult);
            }
        }
        foreach (ItemResultImport importResult in importResults) {
            if (importResult.Code != 200 && importResult.Code != 201 && failedImportsByUser.ContainsKey(importResult.UserId)) {
                failedImportsByUser[importResult.UserId].Add(importResult);
            }
        }
    }
}
