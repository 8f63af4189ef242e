/*
 * Checks migration licenses against a remote licensing service and decides which user migrations
 * use up a license. The public license operations pass this verifier and their arguments to the
 * shared Mandrill.Instance, which produces the result. ExecuteRequest posts a DataRequest as
 * camelCase JSON and passes a 200 reply to CheckResponse, which also goes through
 * Mandrill.Instance. ValidateLicense turns a service result code into either success or a
 * LicenseException. IsLicensableMigration holds the rules for which export and import type pairs
 * count against a license. A cache provider must be supplied at construction.
 */
using System;
using System.Net;
using NLog;
using RestSharp;
using Newtonsoft.Json;
using mireza.Migration.Core.LicenseV2;
using mireza.Common;

namespace mireza.Migration.Core
{
    public partial class ServerLicenseVerifier : IServerLicenseVerifier
    {
        /// <summary>
        /// Used by TraceResponse to write trace-level records for each attempt.
        /// </summary>
        private static readonly Logger logger = LogManager.GetLogger("ServerLicenseVerifier");
        private static readonly object syncVerifier = new object();
        /// <summary>
        /// Readonly and checked by the constructor, so it is non-null for the whole life of the
        /// instance.
        /// </summary>
        private readonly ICacheProvider cacheProvider;

        public ServerLicenseVerifier(ICacheProvider cacheProvider)
        {
            if (cacheProvider == null)
            {
                throw new ArgumentNullException($"{nameof(cacheProvider)} cannot be null!");
            }
            this.cacheProvider = cacheProvider;
        }

        /// <summary>
        /// Paths are relative to the base URL given to RestClient. ExecuteRequest posts to
        /// DataEndpoint.
        /// </summary>
        public const string TrackerStatsEndpoint = "v2/stat";
        public const string TrackerUserEndpoint = "v2/userlic";
        public const string DataEndpoint = "v2/data";
        public const string StartDataEndpoint = "v2/startdata";

        /// <summary>
        /// Each of these public methods hands this verifier and its arguments to Mandrill.Instance
        /// and returns its result unchanged, adding no logic of its own.
        /// </summary>
        public DomainLicenseData GetLicenseData(string key)
        {
            return Mandrill.Instance.GetLicenseData(this, key);
        }

        public void CheckLicenseStateAndThrow(Configuration configuration, string key)
        {
            Mandrill.Instance.CheckLicenseStateAndThrow(this, configuration, key);
        }

        public LicenseState GetLicenseState(string key, string domain, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
        {
            return (LicenseState) Mandrill.Instance.GetLicenseState(this, key, domain, exportPlatform, importPlatform);
        }

        public void UserMigrationStarting(Configuration configuration, string userId, string stableId, UserType exportType, UserType importType, bool isDesktop)
        {
            Mandrill.Instance.UserMigrationStarting(this, configuration, userId, stableId, exportType, importType, isDesktop);
        }

        private void ExecuteRequest(DataRequest request)
        {
            // A new client is built for every request, with 60000 ms (60 s) for both the
            // read/write and the overall timeout, and the application's user agent.
            var client = new RestClient("http://licensing.example/api");
            client.ReadWriteTimeout = 60000;
            client.Timeout = 60000;
            client.UserAgent = VersionHelper.GetUserAgent();
            var restRequest = new RestRequest(DataEndpoint);
            // The request is serialized with camelCase property names and sent as an
            // application/json body, so a property such as UserId goes out as userId.
            restRequest.AddParameter("application/json", JsonConvert.SerializeObject(request, new JsonSerializerSettings() {ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() }), ParameterType.RequestBody);
            restRequest.Method = Method.POST;
            var response = client.Execute(restRequest);
            // Only HTTP 200 counts as delivered. Any other status, including other 2xx codes,
            // falls through to the error path below.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    CheckResponse(response.Content);
                }
                catch (Exception e)
                {
                    // Any failure while checking a 200 reply is rethrown as NonRetryableException
                    // carrying only the message, so the original exception type and stack trace
                    // are lost.
                    throw new NonRetryableException(e.Message);
                }
                return;
            }
            // Uses the HTTP status text and falls back to RestSharp's ErrorMessage when that text
            // is empty, for example when no HTTP response was received. Either way, it is thrown
            // as ApplicationException.
            var err = response.StatusDescription;
            if (string.IsNullOrEmpty(err))
            {
                err = response.ErrorMessage;
            }
            throw new ApplicationException(err);
        }

        private void CheckResponse(string responseString)
        {
            Mandrill.Instance.CheckResponse(this, responseString);
        }

        /// <summary>
        /// Success, AlreadyLicensed and UserAlreadyMigrated pass. Every other listed code throws
        /// LicenseException with a fixed message, except Generic, which passes the server-supplied
        /// errorMessage through.
        /// </summary>
        private void ValidateLicense(string responseResult, string errorMessage)
        {
            bool valid = false;
            string defaultError = string.Empty;
            switch (responseResult)
            {
                case StatisticsResult.Success:
                    valid = true;
                    break;
                case StatisticsResult.Generic:
                    defaultError = errorMessage;
                    break;
                case StatisticsResult.InvalidKey:
                    defaultError = Constants.InvalidLicense;
                    break;
                case StatisticsResult.MaximumDomainUsersReached:
                    defaultError = "Your maximum configured users have already been migrated!";
                    break;                
                case StatisticsResult.InvalidMigrationProvider:
                    defaultError = Constants.InvalidLicense;
                    break;
                case StatisticsResult.MigrationNotAllowed:
                    defaultError = "Your license does not allow any migrations right now!";
                    break;
                case StatisticsResult.MigrationMaxUsersReached:
                    defaultError = "Your maximum configured users have already been migrated! Cannot migrate user.";
                    break;
                case StatisticsResult.InvalidUserMigrationTypes:
                    defaultError = "Your license does not allow these migration types. Setting licensing may have changed!";
                    break;
                case StatisticsResult.BadVersion:
                    defaultError = "This version is no longer supported. Please update to the latest version!";
                    break;
                case StatisticsResult.AlreadyLicensed:
                    valid = true;
                    break;
                case StatisticsResult.UserAlreadyMigrated:
                    valid = true;
                    break;
            }
            // A code that matches no case leaves valid false and defaultError empty, so it throws
            // LicenseException with an empty message.
            if (!valid)
            {
                throw new LicenseException(defaultError);
            }            
        }

        /// <summary>
        /// Public entry point for the licensing rules; it returns exactly what
        /// IsLicensableMigration decides.
        /// </summary>
        public static bool ShouldConsumeLicenseForUserMigration(UserType exportObjectType, UserType importObjectType)
        {
            return IsLicensableMigration(exportObjectType, importObjectType);
        }

        /// <summary>
        /// Rules are checked in order, so the first match wins. Any import into a user (mailbox) always counts.
        /// Group imports count unless the source is also a Group, so Group to Group is free.
        /// Example: Group to UnifiedGroup is free, User to UnifiedGroup counts.
        /// </summary>
        private static bool IsLicensableMigration(UserType exportType, UserType importType)
        {
            if (importType == UserType.User)
            {
                return true;
            }
            // GoogleSpace targets count only when the source is a GoogleSpace or a MicrosoftTeam.
            // Group to GoogleSpace reaches none of the checks below and returns false.
            if (exportType == UserType.GoogleSpace && importType == UserType.GoogleSpace)
            {
                return true;
            }
            if (exportType == UserType.MicrosoftTeam && importType == UserType.GoogleSpace)
            {
                return true;
            }
            if (importType == UserType.UnifiedGroup && exportType != UserType.Group)
            {
                return true;
            }
            // MicrosoftTeam targets follow the same rule as UnifiedGroup: Group to MicrosoftTeam
            // is free, and any other source counts.
            if (importType == UserType.MicrosoftTeam && exportType != UserType.Group)
            {
                return true;
            }
            if (importType == UserType.Group && !(exportType == UserType.Group))
            {
                return true;
            }
            // An import type other than User, GoogleSpace, UnifiedGroup, MicrosoftTeam or Group
            // never counts, whatever the source.
            return false;
        }

        /// <summary>
        /// Logs one attempt, numbered by count. A null response gets a single line, and the error
        /// message is logged only when it is non-empty.
        /// </summary>
        private static void TraceResponse(IRestResponse<DomainLicenseData> response, int count)
        {
            if (response == null)
            {
                logger.Trace("[TRY {0}] No response detected", count);
            }
            else
            {
                logger.Trace("[TRY {0}] Status: {1}", count, response.StatusCode);
                logger.Trace("Status description   :{0}", response.StatusDescription);
                if (!string.IsNullOrEmpty(response.ErrorMessage))
                {
                    logger.Trace("Error message        :{0}", response.ErrorMessage);
                }
            }
        }
    }
}
