/*
 * Writes and reads configuration report entries through named stored procedures, with an insert
 * and a get procedure for each of four kinds: individual and total reports, and individual and
 * total failure-item reports. Individual kinds are keyed by configurationId plus migrationItemId.
 * Total kinds use configurationId alone, so the entry's MigrationItemId is not sent for them.
 * Execute, Get and ExecuteQuerySingleInternal come from BaseRepository and run a procedure with an
 * anonymous parameter object.
 */
using System;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.Repositories
{
    public partial class ConfigurationReportRepository : BaseRepository<ConfigurationReportEntry>,
        IConfigurationReportRepository
    {
        /// <summary>
        /// Dapper binds each anonymous-object property below to the procedure parameter of the same
        /// name. Renaming a property therefore changes the parameter sent, so names must stay in
        /// step with the database.
        /// </summary>
        private const string ADD_INDIVIDUAL_SP = "InsertIndividualConfigurationReport";
        private const string ADD_TOTAL_SP = "InsertTotalConfigurationReport";
        private const string GET_INDIVIDUAL_SP = "GetIndividualConfigurationReport";
        private const string GET_TOTAL_SP = "GetTotalConfigurationReport";
        private const string DELETE_SP = "DeleteConfigurationReports";
        private const string GET_REPORT_INFO_SP = "GetTotalConfigurationReportInfo";

        private const string ADD_INDIVIDUAL_FI_SP = "InsertIndividualFailureItemsConfigurationReport";
        private const string ADD_TOTAL_FI_SP = "InsertTotalFailureItemsConfigurationReport";
        private const string GET_INDIVIDUAL_FI_SP = "GetIndividualFailureItemsConfigurationReport";
        private const string GET_TOTAL_FI_SP = "GetTotalFailureItemsConfigurationReport";

        public ConfigurationReportRepository(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
            : base(connectionFactory, retryExecuter)
        {
        }

        public void AddIndividualReport(ConfigurationReportEntry reportEntry)
        {
            // GeneratedOn and ReportData are taken from the entry exactly as given; no timestamp
            // is set here.
            this.Execute(ADD_INDIVIDUAL_SP, new
            {
                configurationId = reportEntry.ConfigurationId,
                migrationItemId = reportEntry.MigrationItemId,
                generatedOn = reportEntry.GeneratedOn,
                reportData = reportEntry.ReportData
            });
        }

        public void AddTotalReport(ConfigurationReportEntry reportEntry)
        {
            this.Execute(ADD_TOTAL_SP, new
            {
                configurationId = reportEntry.ConfigurationId,
                generatedOn = reportEntry.GeneratedOn,
                reportData = reportEntry.ReportData
            });
        }

        public void Delete(Guid configurationId)
        {
            // Sends only configurationId; which report kinds are removed is decided by DELETE_SP
            // itself.
            Execute(DELETE_SP, new { configurationId = configurationId });
        }

        public ConfigurationReportEntry GetTotalReport(Guid configurationId)
        {
            return Get(GET_TOTAL_SP, new { configurationId = configurationId});
        }

        public ConfigurationReportEntry GetIndividualReport(Guid configurationId, string migrationItemId)
        {
            return Get(GET_INDIVIDUAL_SP, new { configurationId = configurationId, migrationItemId = migrationItemId });
        }

        public ConfigurationReportBaseEntry GetTotalReportInfo(Guid configurationId)
        {
            // Returns a ConfigurationReportBaseEntry rather than a full entry, and reads it
            // through a different base helper than Get.
            return ExecuteQuerySingleInternal<ConfigurationReportBaseEntry>(GET_REPORT_INFO_SP, new { configurationId = configurationId });
        }

        public void AddFailureItemsIndividualReport(ConfigurationReportEntry reportEntry)
        {
            // Has the same parameter shape as AddIndividualReport but targets
            // ADD_INDIVIDUAL_FI_SP, so callers must pick the method matching the report kind.
            this.Execute(ADD_INDIVIDUAL_FI_SP, new
            {
                configurationId = reportEntry.ConfigurationId,
                migrationItemId = reportEntry.MigrationItemId,
                generatedOn = reportEntry.GeneratedOn,
                reportData = reportEntry.ReportData
            });
        }

        public void AddFailureItemsTotalReport(ConfigurationReportEntry reportEntry)
        {
            this.Execute(ADD_TOTAL_FI_SP, new
            {
                configurationId = reportEntry.ConfigurationId,
                generatedOn = reportEntry.GeneratedOn,
                reportData = reportEntry.ReportData
            });
        }

        public ConfigurationReportEntry GetFailureItemsTotalReport(Guid configurationId)
        {
            // Reads the total failure-item report by configurationId alone, mirroring
            // GetTotalReport with its own procedure.
            return Get(GET_TOTAL_FI_SP, new { configurationId = configurationId });
        }

        public ConfigurationReportEntry GetFailureItemsIndividualReport(Guid configurationId, string migrationItemId)
        {
            return Get(GET_INDIVIDUAL_FI_SP, new { configurationId = configurationId, migrationItemId = migrationItemId });
        }
    }
}
