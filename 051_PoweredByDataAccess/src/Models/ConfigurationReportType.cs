/*
 * Report kinds with implicit values 0 to 3; Total is the default.
 */
namespace PoweredBy.DataAccess.Models
{
    public enum ConfigurationReportType
    {
        Total,
        Individual,
        TotalFailureItems,
        IndividualFailureItems
    }
}
