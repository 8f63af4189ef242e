/*
 * Handles results per customer and application: returns the latest reports, or those between two
 * dates, as a compressed stream, and cleans up results, fully only when fullCleanup is true.
 */
using MelveVia.Grpc.Common.Models;
using mireza.Migration.Core;

namespace PoweredBy.Domain.Results
{
    public interface IResultsManager
    {
        ActionResult<Stream> GetCompressedLatestReports(Configuration configuration, Guid customerId, string applicationName);
        ActionResult<bool> CleanupResults(Guid customerId, string applicationName, bool fullCleanup = false);
        ActionResult<Stream> GetCompressedReportByDate(Configuration configuration, Guid customerId, string applicationName, DateTime fromDate, DateTime toDate);
    }
}
