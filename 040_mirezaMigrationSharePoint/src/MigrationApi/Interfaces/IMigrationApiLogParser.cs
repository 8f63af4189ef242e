/*
 * Parses a migration log file into a list of results per call, with a separate call for the final
 * results and a Clear method.
 */
using mireza.Migration.SharePoint.MigrationApi.Models;
using System.Collections.Generic;

namespace mireza.Migration.SharePoint.MigrationApi.Interfaces
{
    public interface IMigrationApiLogParser
    {
        List<MigrationApiLogParserResult> GetLogFileItems(string filePath, bool isFolder);
        void Clear();
        List<MigrationApiLogParserResult> GetFinalResults();
    }
}
