/*
 * Reports license events to a license server over HTTP and turns its replies into license data or
 * exceptions. The public entry points call SendLicenseEvent with an event kind, the key and
 * migration details. SendLicenseEvent posts camel-cased JSON and, on HTTP 200, hands the body to
 * CheckResponse. CheckResponse stores the parsed DomainLicenseData in Data and throws when a
 * license-granting type is in a failing state. If the body is not usable license data, it falls
 * back to CheckLicenseError. GetLicenseState and CheckLicenseStateAndThrow read Data, so they
 * depend on a response having already been stored.
 */
using mireza.Common;
using mireza.Migration.Core.LicenseV2;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using System;
using System.Linq;
using System.Net;
using System.Runtime.Remoting;
using DomainLicenseStat = mireza.Migration.Core.LicenseV2.DomainLicenseData.DomainLicenseStat;

namespace mireza.Migration.Core
{
    using RestSharp;

    /// <summary>
    /// Class ServerLicenseVerifier.
    /// </summary>
    public partial class ServerLicenseVerifier
    {
        /// <summary>
        /// These are paths relative to the license server endpoint. SendLicenseEvent posts to the
        /// literal "v2/data", which has the same value as DataEndpoint.
        /// </summary>
        public const string TrackerStatsEndpoint = "v2/stat";
        public const string TrackerUserEndpoint = "v2/userlic";
        public const string DataEndpoint = "v2/data";
        public const string StartDataEndpoint = "v2/startdata";

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly NLog.Logger Logger = LogManager.GetLogger("verifier");

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public DomainLicenseData Data { get; private set; }

        /// <summary>
        /// Sets the data.
        /// </summary>
        /// <param name="data">The data.</param>
        private void SetData(DomainLicenseData data)
        {
            Data = data;
        }

        /// <summary>
        /// Initialises the license data.
        /// </summary>
        /// <param name="key">The key.</param>
        public void InitialiseLicenseData(string key)
        {
            // Sends the Start event with only the key; the domain, platforms and desktop flag are
            // null and the user type is Unknown.
            SendLicenseEvent(MigrationLicenseEvent.Start, key, null, UserType.Unknown, null, null, null, null);
        }

        /// <summary>
        /// Checks the state of the license and throws an error if it's the scan and it's not running.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="key">The key.</param>
        /// <exception cref="LicenseException">end</exception>
        public void CheckLicenseStateAndThrow(Configuration configuration, string key)
        {
            // Data must already hold a server response; if it is null, the checks throw
            // NullReferenceException rather than LicenseException. For scans, only LicenseNotFound
            // is fatal; the other invalid states below are checked only for migrations.
            if (configuration.IsScan)
            {
                // Both non-desktop and desktop scans fail on LicenseNotFound but with different
                // messages. A non-desktop scan in any other state falls into the else branch,
                // which tests LicenseNotFound again and so passes.
                if (!configuration.IsDesktopScan && Data.State == (Int32)LicenseState.LicenseNotFound)
                {
                    throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessages0);
                }
                else
                {
                    if (Data.State == (Int32)LicenseState.LicenseNotFound)
                    {
                        throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage01);
                    }
                }
            }
            else
            {
                // For a migration, each failing state maps to its own message and is tested in
                // this order. Any state not listed returns without throwing.
                if (Data.State == (Int32)LicenseState.LicenseNotFound)
                {
                    throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage03);
                }
                else
                {

                    if (Data.State == (Int32)LicenseState.InvalidDestinationEnvironment)
                    {
                        throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage04);
                    }
                    else
                    {
                        if (Data.State == (Int32)LicenseState.InvalidDestinationDomain)
                        {
                            throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage05);
                        }
                        else
                        {
                            if (Data.State == (Int32)LicenseState.InvalidSourceEnvironment)
                            {
                                throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage06);
                            }
                            else
                            {
                                if (Data.State == (Int32)LicenseState.InvalidSourceDomain)
                                {
                                    throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage07);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the state of the license.
        /// </summary>
        /// <param name="key">the license key</param>
        /// <param name="domain">The domain.</param>
        /// <param name="exportPlatform">The source environment</param>
        /// <param name="importPlatform">The destination environment</param>
        /// <returns>LicenseState.</returns>
        public LicenseState GetLicenseState(string key, string domain, MigrationPlatformExport exportPlatform, MigrationPlatformImport importPlatform)
        {
            // The domain travels with the Check event. The result is whatever integer Data.State
            // holds after that call, cast back to LicenseState.
            SendLicenseEvent(MigrationLicenseEvent.Check, key, domain, UserType.Unknown, exportPlatform, importPlatform, null, null);

            return (LicenseState)Data.State;
        }

        /// <summary>
        /// Sends the required data to the license server before we migrate a user
        /// </summary>
        /// <param name="key"></param>
        /// <param name="userId"></param>
        public void UserMigrationStarting(string key, string userId, MigrationPlatformExport exportPlatform,
            MigrationPlatformImport importPlatform, UserType exportType, UserType importType, bool isDesktop)
        {
            // The userId is passed in the same argument position that the Check event uses for the
            // domain. Only importType is given as the user type, and exportType comes later in the
            // list.
            SendLicenseEvent(MigrationLicenseEvent.User, key, userId, importType, exportPlatform, importPlatform, exportType, isDesktop);
        }

        /// <summary>
        /// Sends the license event.
        /// </summary>
        /// <param name="eventData"></param>
        private void SendLicenseEvent(fb eventData)
        {
            // A new RestClient is built for every event, pointed at the configured license server
            // endpoint.
            RestClient client = new RestClient($"{Client.LicenceServerEndpoint}");

            // Both the read/write timeout and the overall timeout are 60 000 ms, so an
            // unresponsive server can block this call for up to a minute.
            client.ReadWriteTimeout = 60 * 1000; // 60 seconds
            client.Timeout = 60 * 1000; // 60 seconds

            client.UserAgent = Const.ToolName + " " + VersionHelper.GetAppVersionString();

            RestRequest request = new RestRequest("v2/data", Method.POST);

            // The event object is serialized with camelCase property names and sent as the raw
            // JSON request body.
            request.AddParameter("application/json", JsonConvert.SerializeObject(eventData,
                new JsonSerializerSettings()
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                }), ParameterType.RequestBody);

            IRestResponse restResponse = client.Execute(request);

            var statusCode = restResponse.StatusCode;
            if (statusCode == HttpStatusCode.OK)
            {
                try
                {
                    CheckResponse(restResponse.Content);
                }
                catch (Exception ex)
                {
                    // Any exception from CheckResponse, including a LicenseException, is rethrown
                    // as NonRetryableException carrying only its message.
                    throw new NonRetryableException(ex.Message);
                }
            }
            else
            {
                // Non-200 replies become ServerException. This includes transport failures, where
                // RestSharp reports no status. The HTTP status description is used, or RestSharp's
                // error message when the description is empty.
                string message = restResponse.StatusDescription;

                if (string.IsNullOrEmpty(message))
                {
                    message = restResponse.ErrorMessage;
                }

                throw new ServerException(message);
            }
        }

        /// <summary>
        /// Reads the response
        /// </summary>
        /// <param name="responseText"></param>
        public void CheckResponse(string responseText)
        {
            try
            {
                Logger.Log(LogLevel.Debug, $"Checking license server response: {responseText}");

                // Data is replaced before any checks run. If deserialization throws, Data keeps
                // its previous value. A body that deserializes to null sets Data to null, so the
                // next line throws and control goes to the fallback below.
                SetData(JsonConvert.DeserializeObject<DomainLicenseData>(responseText));

                // Only the first statistic with Active status is used. Without one, the
                // license-state check below can never throw.
                var activeStat = Data.Statistics.FirstOrDefault(f => f.Status == DomainLicenseStat.StatusEnum.Active);

                DomainLicenseStat.LicenceTypeEnum licenceType;

                // A key starting with "Off-" is always classed as Trial, and Data.Trial is
                // cleared. Later readers of Data therefore see Trial as false for such keys.
                if (Data.Key != null && Data.Key.StartsWith("Off-"))
                {
                    licenceType = DomainLicenseStat.LicenceTypeEnum.Trial;
                    Data.Trial = false;
                }
                else
                {
                    // Otherwise the order of precedence is Trial, then a distributor partner, then
                    // Master, then Standard. For example, Trial false, Partner null and Master
                    // true gives UnlimitedLicense.
                    licenceType = (Data.Trial
                        ? DomainLicenseStat.LicenceTypeEnum.Trial
                        : (Data.Partner != null && Data.Partner.IsDistributor)
                            ? DomainLicenseStat.LicenceTypeEnum.Partner
                            : Data.Master
                                ? DomainLicenseStat.LicenceTypeEnum.UnlimitedLicense
                                : DomainLicenseStat.LicenceTypeEnum.Standard);
                }

                // Only Standard and UnlimitedLicense count as granting a license; Trial and
                // Partner licenses never reach the throw below.
                bool givingLicense = licenceType == DomainLicenseStat.LicenceTypeEnum.Standard ||
                                     licenceType == DomainLicenseStat.LicenceTypeEnum.UnlimitedLicense;

                if (givingLicense && activeStat != null && (Data.State == (Int32)LicenseState.LicenseNotFound ||
                                                            Data.State == (Int32)LicenseState.InvalidDestinationEnvironment ||
                                                            Data.State == (Int32)LicenseState.InvalidDestinationDomain ||
                                                            Data.State == (Int32)LicenseState.InvalidSourceEnvironment ||
                                                            Data.State == (Int32)LicenseState.InvalidSourceDomain
                    ))
                {
                    // The active statistic's reason is appended after a colon when it is neither
                    // null nor empty. For example, a reason X yields the base message followed by
                    // ":X".
                    throw new LicenseException(Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage11 +
                                               (activeStat.InvalidLicenseReason != null && activeStat.InvalidLicenseReason != ""
                                                   ? $":{activeStat.InvalidLicenseReason}"
                                                   : ""));
                }
            }
            catch (LicenseException ex)
            {
                // LicenseExceptions are passed straight out so that the general handler below does
                // not treat them as unreadable responses.
                throw ex;
            }
            catch (Exception e)
            {
                // Any other failure, such as a plain-text body that is not JSON or missing
                // statistics, is logged. The raw text is then matched as a status word.
                Logger.Log(LogLevel.Error, e);

                // means can't read the licensing message, can't do anything in this case then
                this.CheckLicenseError(responseText, null);
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Only "ok", "success" and "valid" are accepted; any
        /// other text throws LicenseException. Known words get a mapped message and unknown text
        /// gets an empty message. For example, a body of "expired" fails JSON parsing in
        /// CheckResponse, ends here and throws with the expired message.
        /// </summary>
        private void CheckLicenseError(string responseText, string adminAccountsString)
        {
            var accepted = false;
            string licensingMessage = string.Empty;

            switch (responseText)
            {
                case "ok":
                    accepted = true;
                    break;
                case "protect":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage11;
                    break;
                case "drm":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage12;
                    break;
                case "add-on":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage13;
                    break;
                // "exportgroup" shares its message with "add-on".
                case "exportgroup":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage13;
                    break;
                case "expired":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage14;
                    break;
                case "success":
                    accepted = true;
                    break;
                case "valid":
                    accepted = true;
                    break;
                case "experror":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage15;
                    break;
                case "notfound":
                    licensingMessage = Resources.MigrationLicenseErrors.LicenseVerifierLicenseMessage16;
                    break;
                case "refresh":
                    // The message comes from the caller's admin accounts text. CheckResponse
                    // passes null for it, so this path throws with no supplied message.
                    licensingMessage = adminAccountsString;
                    break;
            }

            if (!accepted)
            {
                throw new LicenseException(licensingMessage);
            }
        }

        /// <summary>
        /// Import types User, MicrosoftTeam and UnifiedGroup always count as new. A Group import
        /// counts only when the export is not also a Group: export User to import Group gives true,
        /// and Group to Group gives false. Any other import type gives false.
        /// </summary>
        private static bool IsNewMigration(UserType exportType, UserType importType)
        {
            switch (importType)
            {
                case UserType.User:
                case UserType.MicrosoftTeam:
                case UserType.UnifiedGroup:
                    return true;
                case UserType.Group:
                    return exportType != UserType.Group;
            }

            return false;
        }
    }
}
