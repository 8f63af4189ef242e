using mireza.Common;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace mireza.Migration.Core
{
    /// <summary>
    /// Reports per-user migration status to the manage API over HTTP. GetManageStats copies fields
    /// from the configuration and the user statistics into a ManageAPIData record. The
    /// SendManageData overloads serialize one or many records to a camelCase JSON array, build a
    /// POST request with the licence key in the Authorization header, and hand it to SendData.
    /// SendData posts on a new background thread through the shared retry executer. Every public
    /// send method catches and logs its own exceptions, so a reporting failure never reaches the
    /// caller.
    /// </summary>
    public static class ManageHelper
    {
        private static IRetryExecuter executer = new RetryExecuterBase();
        private static readonly Logger logger = LogManager.GetLogger(nameof(ManageHelper));

        private static object _lock = new object();

        /// <summary>
        /// A null config or stats makes CheckIfDataIsValid throw, and the catch turns that into a
        /// null return. Callers check for null and skip sending.
        /// </summary>
        public static ManageAPIData GetManageStats(Configuration config, UserStatistics stats)
        {
            ManageAPIData apiResult = new ManageAPIData();
            try
            {
                CheckIfDataIsValid(config, stats);

                if (config != null)
                {
                    apiResult.ConfigurationId = config.ApplicationName;
                    apiResult.ConfigurationName = config.ConfigurationName;
                    // A DateTime converted to DateTimeOffset uses its Kind, so a UTC start of
                    // 1970-01-01 00:00:10 gives 10.
                    apiResult.RunDate = new DateTimeOffset(config.LastMigrationStartTime).ToUnixTimeSeconds();
                    apiResult.MigrationPhase = (int)config.MigrationPhase;
                    apiResult.SourcePlatform = (int)config.MigrationPlatform;
                }

                if (stats != null)
                {
                    apiResult.MigrationState = (int)stats.State;
                    apiResult.MigrationStatus = stats.Status;
                    apiResult.UserEmail = stats.UserExportName;
                    apiResult.UserStableId = stats.UserId;
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetManageStats", ex.Message);
                return null;
            }

            return apiResult;
        }

        /// <summary>
        /// With stats left at its default of null, GetManageStats returns null and nothing is sent.
        /// The single record is still wrapped in a list, so the body is a JSON array in the same
        /// shape as the batch overload.
        /// </summary>
        public static void SendManageData(Configuration config, UserStatistics stats = null, IRestClient client = null)
        {
            try
            {
                var result = GetManageStats(config, stats);

                if (result != null)
                {
                    var list = new List<ManageAPIData>();
                    list.Add(result);

                    // The camelCase resolver turns UserStableId into "userStableId" in the JSON
                    // body.
                    var value = JsonConvert.SerializeObject(list, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                    var request = BuildRestRequest(config.LicenseKey, list, value);
                    SendData(config.LicenseKey, client, value, request);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("SendManageData", ex.Message);
                return;
            }
        }

        /// <summary>
        /// A null list or an empty licence key throws, and the exception is caught and logged as a
        /// warning. Records without a UserStableId are removed from the caller's own list before
        /// serializing.
        /// </summary>
        public static void SendManageData(List<ManageAPIData> data, string licenceKey, IRestClient client = null)
        {
            try
            {
                CheckIfDataAndLicKeyIsValid(data, licenceKey);
                data.RemoveAll(x => string.IsNullOrEmpty(x.UserStableId));

                var value = JsonConvert.SerializeObject(data, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                var request = BuildRestRequest(licenceKey, data, value);
                SendData(licenceKey, client, value, request);
            }
            catch (Exception ex)
            {
                logger.Warn("SendManageData Multiple", ex.Message);
                return;
            }
        }

        /// <summary>
        /// Each user id is loaded into its own statistics object, and users whose record comes back
        /// null are left out. One exception anywhere abandons the whole batch, and nothing is sent
        /// unless at least one record was built.
        /// </summary>
        public static void SendBatchManageData(Configuration config, List<string> userList, IRestClient client = null)
        {
            try
            {
                var data = new List<ManageAPIData>(userList.Count);

                foreach (var item in userList)
                {
                    var statsUser = StatisticsManager.GetUserStatistics(config, item);
                    statsUser.Load(item);

                    var result = GetManageStats(config, statsUser);

                    if (result != null)
                    {
                        data.Add(result);
                    }
                }

                if (data.Count > 0)
                {
                    SendManageData(data, config.LicenseKey, client);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "SendBatchManageData {0}", ex.Message);
                return;
            }
        }

        /// <summary>
        /// The exit code is cast to ResultStatus. Any value that is not Failed, Success, Stopped or
        /// Warning maps to None.
        /// </summary>
        public static MigrationState MapResultToStatus(UserStatistics statistics, int exitCode)
        {
            switch ((ResultStatus)exitCode)
            {
                case ResultStatus.Failed:
                    return MigrationState.Failed;
                case ResultStatus.Success:
                    return MigrationState.Success;
                case ResultStatus.Stopped:
                    return MigrationState.Stopped;
                case ResultStatus.Warning:
                    return MigrationState.Warning;
                default:
                    return MigrationState.None;
            }
        }

        private static RestRequest BuildRestRequest(string key, List<ManageAPIData> list, string value)
        {
            // The header value is the Base64 of the key's UTF-8 bytes with no scheme prefix. For
            // example, "abc" becomes "YWJj".
            string basicAuth = Convert.ToBase64String(Encoding.UTF8.GetBytes(key));

            // The empty resource means the POST goes to the client's base URL.
            var request = new RestRequest(string.Empty, Method.POST);
            request.AddParameter("application/json", value, ParameterType.RequestBody);
            request.AddHeader("Authorization", basicAuth);

            return request;
        }

        /// <summary>
        /// Returns as soon as the thread has started, so the caller does not wait for the HTTP
        /// call. When no client is given, one is built for the manage URL with 10-second read/write
        /// and request timeouts.
        /// </summary>
        private static void SendData(string licenceKey, IRestClient client, string value, RestRequest request)
        {
            var t = new Thread(() =>
            {
                if (client == null)
                {
                    lock (_lock)
                    {
                        if (client == null)
                        {
                            client = new RestClient(APIData.API_URL_MANAGE)
                            {
                                ReadWriteTimeout = 10000,
                                Timeout = 10000,
                                UserAgent = VersionHelper.GetUserAgent()
                            };
                        }
                    }
                }

                try
                {
                    logger.Debug("Try sending data to manage");
                    // The request runs through the shared retry executer, and a failure after
                    // retries is logged only at Debug level.
                    var response = executer.Execute(() => client.Execute(request), "Send Manage Stat", null, false);
                    logger.Debug("Sent data to manage {0} Data: {1}", response.StatusCode, value);
                }
                catch (Exception ex)
                {
                    logger.Debug("Exception Sending data to manage {0}", ex.Message);
                }
            });

            t.Start();
        }

        private static void CheckIfDataIsValid(Configuration config, UserStatistics stats)
        {
            if (config == null)
            {
                throw new Exception("configuration cannot be null");
            }

            if (stats == null)
            {
                throw new Exception("stats cannot be null");
            }
        }

        private static void CheckIfDataAndLicKeyIsValid(List<ManageAPIData> data, string licenceKey)
        {
            if (data == null)
            {
                throw new Exception("data cannot be null");
            }

            if (string.IsNullOrEmpty(licenceKey))
            {
                throw new Exception("licence key cannot be null");
            }
        }
    }
}
