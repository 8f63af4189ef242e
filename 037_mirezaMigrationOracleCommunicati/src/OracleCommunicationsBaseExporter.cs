/*
 * Shared base for the exporters that talk to the server over HTTP: it holds the configuration,
 * user settings, statistics and monitor, and forwards requests to a web request helper.
 * InitWebRequestHelper must run before either Execute overload is used, since both call the helper
 * without a null check. ParseResponse checks that a response starts with a fixed prefix and
 * deserializes the JSON that follows it.
 */
namespace mireza.Migration.Oracle.Communications
{
    using System.Collections.Generic;

    using mireza.Migration.Core;
    using mireza.Migration.Core.Interfaces;

    using Newtonsoft.Json;

    using NLog;

    public abstract class OracleCommunicationsBaseExporter
    {
        /// <summary>
        /// Number of leading characters compared with ResponsePrefix and then stripped; a prefix of
        /// any other length could never match the comparison below.
        /// </summary>
        private const int TrimCharCount = 4;

        private static readonly string ResponsePrefix = StringResources.GetText(1213404461);

        private static Logger _logger = LogManager.GetLogger("GaussianDevLogger.cs");

        private IOracleCommunicationsWebRequestHelper _requestHelper;

        protected UserConfiguration _userConfiguration;

        protected IUserStatistics _userStatistics;

        protected IImportMonitor _monitor;

        protected Configuration _configuration;

        protected abstract string Username { get; }

        protected abstract string Password { get; }

        protected OracleCommunicationsBaseExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, IImportMonitor monitor)
        {
            this._configuration = configuration;
            this._userStatistics = statistics;
            this._userConfiguration = userConfiguration;
            this._monitor = monitor;
        }

        public void InitWebRequestHelper(IOracleCommunicationsWebRequestHelper requestHelper)
        {
            this._requestHelper = requestHelper;
        }

        /// <summary>
        /// UserId is null when no user configuration is set, which is the case in connection tests.
        /// </summary>
        protected string UserId => this._userConfiguration?.ImportName;

        protected string UserEmail => EmailAddressUtil.GetEmail(this._userConfiguration?.ExportName, this._configuration?.ExportDomain);

        protected string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null)
        {
            string response = this._requestHelper.Execute(actionInfo, url, method, contentType, payLoad);
            return response;
        }

        protected string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null)
        {
            string response = this._requestHelper.Execute(actionInfo, url, queryStringParams, method, contentType, payLoad);
            return response;
        }

        protected T ParseResponse<T>(string response)
        {
            // A null response also throws: the lifted comparison null <= 4 is false, but null !=
            // ResponsePrefix is true. For a 10-character response whose first four characters
            // equal the prefix, the last six characters are deserialized.
            if (response?.Length <= TrimCharCount || response?.Substring(0, TrimCharCount) != ResponsePrefix)
            {
                throw new OracleCommunicationExporterException("OracleCommunicationsExporter.Execute didn't throw. The response is: " + response);
            }

            var model = JsonConvert.DeserializeObject<T>(response.Substring(TrimCharCount));

            return model;
        }
    }
}
