/*
 * Reads and writes configuration reports through named PostgreSQL functions, with one family for
 * regular reports and a parallel family for failure items. Total reports are keyed by
 * configuration id alone, while individual reports also carry a migration item id. Single rows
 * come back through the base Get or ExecuteSingleFunctionInternal, and size and summary lookups
 * map into their own entry types.
 */
using System;
using mireza.Common;
using PoweredBy.DataAccess.Models;
using PoweredBy.DataAccess.Repositories.Interfaces;

namespace PoweredBy.DataAccess.PostgreRepositories;

public class ConfigurationReportRepositoryPostgre : BaseRepositoryPostgre<ConfigurationReportEntry>, IConfigurationReportRepository
{
    /// <summary>
    /// Function names only. Regular and failure-item operations take the same parameter shapes but
    /// target separate functions.
    /// </summary>
    private const string ADD_INDIVIDUAL_SP = "InsertIndividualConfigurationReport";
    private const string ADD_TOTAL_SP = "InsertTotalConfigurationReport";
    private const string GET_INDIVIDUAL_SP = "GetIndividualConfigurationReport";
    private const string GET_TOTAL_SP = "GetTotalConfigurationReport";
    private const string DELETE_SP = "DeleteConfigurationReports";
    private const string GET_REPORT_INFO_SP = "GetTotalConfigurationReportInfo";
    private const string GET_REPORT_SIZE_SP = "GetConfigurationReportSize";
    private const string ADD_INDIVIDUAL_FI_SP = "InsertIndividualFailureItemsConfigurationReport";
    private const string ADD_TOTAL_FI_SP = "InsertTotalFailureItemsConfigurationReport";
    private const string GET_INDIVIDUAL_FI_SP = "GetIndividualFailureItemsConfigurationReport";
    private const string GET_TOTAL_FI_SP = "GetTotalFailureItemsConfigurationReport";

    public ConfigurationReportRepositoryPostgre(IConnectionFactory connectionFactory, IRetryExecuter retryExecuter)
        : base(connectionFactory, retryExecuter)
    {
    }

    public void AddIndividualReport(ConfigurationReportEntry reportEntry)
    {
        // Individual entries are stored with their MigrationItemId. The total variant below sends
        // the same fields without it.
        ExecuteFunction(ADD_INDIVIDUAL_SP, new { reportEntry.ConfigurationId, reportEntry.MigrationItemId, reportEntry.GeneratedOn, reportEntry.ReportData });
    }

    public void AddTotalReport(ConfigurationReportEntry reportEntry)
    {
        ExecuteFunction(ADD_TOTAL_SP, new { reportEntry.ConfigurationId, reportEntry.GeneratedOn, reportEntry.ReportData });
    }

    public void Delete(Guid configurationId)
    {
        // Only the configuration id is passed, so this function receives no report type or
        // migration item id to narrow the delete.
        ExecuteFunction(DELETE_SP, new { ConfigurationId = configurationId });
    }

    public ConfigurationReportEntry GetTotalReport(Guid configurationId)
    {
        return Get(GET_TOTAL_SP, new { ConfigurationId = configurationId });
    }

    public ConfigurationReportEntry GetIndividualReport(Guid configurationId, string migrationItemId)
    {
        return Get(GET_INDIVIDUAL_SP, new { ConfigurationId = configurationId, MigrationItemId = migrationItemId });
    }

    public ConfigurationReportBaseEntry GetTotalReportInfo(Guid configurationId)
    {
        // Maps the row into ConfigurationReportBaseEntry rather than the full
        // ConfigurationReportEntry that GetTotalReport returns.
        return ExecuteSingleFunctionInternal<ConfigurationReportBaseEntry>(GET_REPORT_INFO_SP, new { ConfigurationId = configurationId });
    }
    public void AddFailureItemsIndividualReport(ConfigurationReportEntry reportEntry)
    {
        // Same fields as AddIndividualReport, written through the failure-items function.
        ExecuteFunction(ADD_INDIVIDUAL_FI_SP, new { reportEntry.ConfigurationId, reportEntry.MigrationItemId, reportEntry.GeneratedOn, reportEntry.ReportData});
    }

    public void AddFailureItemsTotalReport(ConfigurationReportEntry reportEntry)
    {
        ExecuteFunction(ADD_TOTAL_FI_SP, new { reportEntry.ConfigurationId, reportEntry.GeneratedOn, reportEntry.ReportData });
    }

    public ConfigurationReportEntry GetFailureItemsTotalReport(Guid configurationId)
    {
        return Get(GET_TOTAL_FI_SP, new { ConfigurationId = configurationId });
    }

    public ConfigurationReportEntry GetFailureItemsIndividualReport(Guid configurationId, string migrationItemId)
    {
        return Get(GET_INDIVIDUAL_FI_SP, new { ConfigurationId = configurationId, MigrationItemId = migrationItemId });
    }

    public ConfigurationReportSizeEntry GetReportSize(Guid configurationId, ConfigurationReportType reportType, string? migrationItemId = null)
    {
        // The report type is sent as its short value, and migrationItemId stays null for lookups
        // that name no item, such as totals.
        return ExecuteSingleFunctionInternal<ConfigurationReportSizeEntry>(GET_REPORT_SIZE_SP, new { ConfigurationId = configurationId, ReportType = (short)reportType, MigrationItemId = migrationItemId });
    }
}
