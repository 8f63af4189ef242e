/*
 * Reads and writes a configuration's report entries of two kinds: total, and individual (per
 * migration item id). Each kind also has a failure-items variant, and Delete takes only the
 * configuration id, with no report kind.
 */
using PoweredBy.DataAccess.Models;

namespace PoweredBy.DataAccess.Repositories.Interfaces;

public interface IConfigurationReportRepository
{
    void AddIndividualReport(ConfigurationReportEntry reportEntry);
    void AddTotalReport(ConfigurationReportEntry reportEntry);
    void AddFailureItemsIndividualReport(ConfigurationReportEntry reportEntry);
    void AddFailureItemsTotalReport(ConfigurationReportEntry reportEntry);
    void Delete(Guid configurationId);
    ConfigurationReportEntry GetTotalReport(Guid configurationId);
    ConfigurationReportEntry GetIndividualReport(Guid configurationId, string migrationItemId);
    ConfigurationReportEntry GetFailureItemsTotalReport(Guid configurationId);
    ConfigurationReportEntry GetFailureItemsIndividualReport(Guid configurationId, string migrationItemId);
    ConfigurationReportBaseEntry GetTotalReportInfo(Guid configurationId);
    /// <summary>
    /// migrationItemId is optional and null by default, which matches the Get methods above, where
    /// only the individual reports take an item id.
    /// </summary>
    ConfigurationReportSizeEntry GetReportSize(Guid configurationId, ConfigurationReportType reportType, string migrationItemId = null);
}
