/*
 * Forwards both result queries to a remote IResultsService: the constructor builds one
 * ServiceClient for the named endpoint and machine, and each method passes its arguments unchanged
 * through client.Using.
 */
using mireza.Common.Database;
using PoweredBy.MigrationInterface;

namespace PoweredBy.ResultsProvider
{
    /// <summary>
    /// The configured WCF implementation of IResultsService.
    /// </summary>
    public class ResultsServiceClient : IResultsService
    {
        private readonly ServiceClient<IResultsService> client;

        public ResultsServiceClient(string endpointConfigurationName, string slaveName)
        {
            // Created once and reused by every call, so all calls from this instance target the
            // same slaveName machine.
            client = ServiceClient<IResultsService>.CreateForMachine(endpointConfigurationName, slaveName);
        }

        public ItemResultWrapper GetExportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null)
        {
            return client.Using(s => s.GetExportResults(applicationName, userId, paging, customerFolderPath));
        }

        public ItemResultWrapper GetImportResults(string applicationName, string userId, Paging paging = null, string customerFolderPath = null)
        {
            return client.Using(s => s.GetImportResults(applicationName, userId, paging, customerFolderPath));
        }
    }
}
