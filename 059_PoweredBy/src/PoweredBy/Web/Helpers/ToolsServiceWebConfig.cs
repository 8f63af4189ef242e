/*
 * Supplies the tools service timeout from the web application configuration, which is fetched once
 * per instance in the constructor.
 */
using PoweredBy.MigrationInterface;
using PoweredBy.Web.Common;

namespace PoweredBy.Web.Helpers
{
    public class ToolsServiceWebConfig : IToolsServiceConfig
    {
        private readonly ApplicationConfiguration _applicationConfiguration;
        public ToolsServiceWebConfig()
        {
            _applicationConfiguration = ApplicationConfiguration.GetConfiguration();
        }

        /// <summary>
        /// Read on each access from the configuration object captured at construction.
        /// </summary>
        public int Timeout => _applicationConfiguration.ServiceTimeout;
    }
}
