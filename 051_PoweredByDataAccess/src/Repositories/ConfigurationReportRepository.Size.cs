using System;
using System.Data;
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ConfigurationReportRepository
    {
        private const string GET_REPORT_SIZE_SP = "GetConfigurationReportSize";

        /// <summary>
        /// MigrationItemId stays null when sizing a total report.
        /// </summary>
        public ConfigurationReportSizeEntry GetReportSize(Guid configurationId, ConfigurationReportType reportType, string migrationItemId = null)
        {
            return ExecuteSingleQueryInternal<ConfigurationReportSizeEntry>(GET_REPORT_SIZE_SP, null,
                new { ConfigurationId = configurationId, ReportType = (short)reportType, MigrationItemId = migrationItemId },
                CommandType.StoredProcedure);
        }
    }
}
